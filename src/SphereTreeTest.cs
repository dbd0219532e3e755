/*
 * Defines a nested tree node that accepts items by 2D position, holding a center, a radius, a
 * position getter, an item list and child nodes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class SphereTreeTest : MonoBehaviour
{
    public class SphereTree<T>
    {
        Vector2 position;
        float radius;
        System.Func<T, Vector2> positionGetter;

        List<T> list = new List<T>();
        List<SphereTree<T>> child = new List<SphereTree<T>>();

        public SphereTree(Vector2 position, float radius, System.Func<T, Vector2> positionGetter)
        {
            this.position = position;
            this.radius = radius;
            this.positionGetter = positionGetter;
        }

        public bool Add(T item)
        {
            // Squared distances avoid a square root; with center (0,0) and radius 2, an item at
            // (1,2) gives 5 > 4 and is rejected.
            if ((positionGetter.Invoke(item) - position).sqrMagnitude > radius * radius)
            {
                return false;
            }


            if (child.Count == 0 && list.Count < 1)
            {
                list.Add(item);
            }
            return false;
        }
    }
}
