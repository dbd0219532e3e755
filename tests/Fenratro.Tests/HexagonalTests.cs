/*
 * Builds a Hexagonal graphic and checks the fan mesh it makes.
 */
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
    public class HexagonalTests
    {
        [Fact]
        public void MeshFansSixCornersFromTheCentreScaledByTheirValues()
        {
            Host.Reset();
            var hex = new GameObject("hex", typeof(RectTransform)).AddComponent<Hexagonal>();
            hex.value[3] = 0.5f;

            var mesh = hex.PopulateMesh();

            // Seven vertices are the centre and six corners; eighteen indices are six triangles of
            // three.
            Assert.Equal(7, mesh.currentVertCount);
            Assert.Equal(18, mesh.currentIndexCount);
            Assert.Equal(new Vector3(0f, 0f), mesh.GetPosition(0));
            // Corners run clockwise from the left at radius 50. Vertex 4, at 0°, is value[3], so
            // 0.5 halves it to (25, 0).
            Assert.Equal(new Vector3(-50f, 0f), mesh.GetPosition(1));
            Assert.Equal(new Vector3(-25f, 50f * 0.866025f), mesh.GetPosition(2));
            Assert.Equal(new Vector3(25f, 0f), mesh.GetPosition(4));
        }
    }
}
