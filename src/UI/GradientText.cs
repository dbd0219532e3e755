/*
 * Tints text by recolouring part of each quad in the UI mesh with gradientColor. The remaining
 * vertices keep their colour, so the graphic blends between the two.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{

    public class GradientText : BaseMeshEffect
    {
        /// <summary>
        /// Reused buffer for the vertex stream, cleared after each rebuild.
        /// </summary>
        List<UIVertex> list = new List<UIVertex>();
        static UIVertex[] vertex = new UIVertex[6];
        [SerializeField] Color gradientColor;
        public override void ModifyMesh(VertexHelper vh)
        {
            if (!IsActive())
            {
                return;
            }


            vh.GetUIVertexStream(this.list);

            // The triangle stream holds six vertices per quad, as two triangles.
            for (int i = 0; i < list.Count; i += 6)
            {
                vertex[0] = list[i];
                vertex[1] = list[i + 1];
                vertex[2] = list[i + 2];
                vertex[3] = list[i + 3];
                vertex[4] = list[i + 4];
                vertex[5] = list[i + 5];


                // Only stream positions 2, 3 and 4 of each group take gradientColor.
                vertex[2].color = vertex[3].color = vertex[4].color = gradientColor;
                list[i] = vertex[0];
                list[i + 1] = vertex[1];
                list[i + 2] = vertex[2];

                list[i + 3] = vertex[3];
                list[i + 4] = vertex[4];
                list[i + 5] = vertex[5];

            }
            // Replaces the mesh with the modified stream.
            vh.Clear();
            vh.AddUIVertexTriangleStream(list);
            list.Clear();
        }


    }

}
