using UnityEngine;

namespace Fenratro.FSM.Battle
{
    /// <summary>
    /// The dotted path shown while choosing where to walk, with a ring at its end the size of the
    /// walking unit.
    /// </summary>
    public class DottedLine : MonoBehaviour
    {
        /// <summary> The ring at the end of the path. </summary>
        [SerializeField]
        private Transform destination = null;

        /// <summary> Distance between two dots. </summary>
        [SerializeField]
        private float dotSpacing = 0.3f;

        private Vector3[] points = new Vector3[0];

        private Vector3[] dots = new Vector3[0];

        /// <summary> The path, corner by corner; the ring moves to its last corner. </summary>
        public Vector3[] line
        {
            get => points;
            set
            {
                points = value ?? new Vector3[0];
                dots = MakeDots(points, dotSpacing);
                if (destination && points.Length > 0)
                {
                    destination.position = points[points.Length - 1];
                }
            }
        }

        /// <summary> Where the dots are drawn along the path. </summary>
        public Vector3[] Dots => dots;

        /// <summary>
        /// Sizes the ring at the end of the path, e.g. to the walking unit's diameter.
        /// </summary>
        public void SetDestinationSize(float size)
        {
            if (destination)
            {
                destination.localScale = new Vector3(size, destination.localScale.y, size);
            }
        }

        private static Vector3[] MakeDots(Vector3[] path, float spacing)
        {
            if (path.Length < 2 || spacing <= 0)
            {
                return (Vector3[])path.Clone();
            }

            var result = new System.Collections.Generic.List<Vector3> { path[0] };
            var carried = 0f;
            for (int i = 1; i < path.Length; i++)
            {
                var from = path[i - 1];
                var segment = path[i] - from;
                var length = segment.magnitude;
                var distance = spacing - carried;
                while (distance <= length)
                {
                    result.Add(from + segment * (distance / length));
                    distance += spacing;
                }
                carried = length - (distance - spacing);
            }
            return result.ToArray();
        }
    }
}
