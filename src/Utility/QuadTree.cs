/*
 * Keeps items of T in a quadtree on the x-z plane, where each item's position comes from the
 * positionGetter given to the constructor. Add walks down from the root to the deepest node whose
 * quarter holds the position, and a node splits when it grows too full. Queries prune nodes whose
 * flat area misses a box, then filter each remaining item by its current position into a
 * caller-supplied set. Enumeration and drawing walk every node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.Utility
{
    /// <summary>
    /// Items placed by their position on the x-z plane, for finding those within a sphere or a box
    /// quickly. A node holding more than NodeCapacity items splits into four quarters; items
    /// outside the tree's bounds stay in the root.
    /// </summary>
    public class QuadTree<T> : IEnumerable<T>
    {
        /// <summary>
        /// A leaf splits when it holds more than this many items, so a node at depth 0 splits on
        /// its ninth item.
        /// </summary>
        private const int NodeCapacity = 8;
        /// <summary>
        /// Nodes at this depth never split and keep any number of items.
        /// </summary>
        private const int MaxDepth = 8;

        /// <summary>
        /// The getter is called at Add time and again on every query and split, so an item that
        /// moves after Add stays in the node chosen by its old position and may be pruned from
        /// queries that cover its new one.
        /// </summary>
        private readonly Func<T, Vector3> positionGetter;
        private readonly Node root;

        public QuadTree(Bounds bounds, Func<T, Vector3> positionGetter)
        {
            this.positionGetter = positionGetter;
            root = new Node(bounds, 0);
        }

        public void Add(T item)
        {
            // Adding the same item twice stores it twice. Enumeration then yields it twice, while
            // queries collapse it through their HashSet.
            root.Add(item, positionGetter(item), positionGetter);
        }

        /// <summary>
        /// Adds to result the items whose position lies in the sphere.
        /// </summary>
        public void Query(BoundingSphere sphere, ref HashSet<T> result)
        {
            if (result == null)
            {
                result = new HashSet<T>();
            }
            // The square around the sphere only prunes nodes. For a sphere at (10, 0, 10) with
            // radius 5, nodes outside x and z from 5 to 15 are skipped.
            var box = new Bounds(sphere.position, Vector3.one * sphere.radius * 2f);
            float sqrRadius = sphere.radius * sphere.radius;
            // A ref parameter cannot be captured by a lambda, so the set is copied to a local
            // first.
            HashSet<T> found = result;
            root.Query(box, (item, position) =>
            {
                // The exact test uses full 3D distance, so unlike the box query this one also
                // checks height.
                if ((position - sphere.position).sqrMagnitude <= sqrRadius)
                {
                    found.Add(item);
                }
            }, positionGetter);
        }

        /// <summary>
        /// Adds to result the items whose position lies in the box (its height is not checked, as
        /// the tree is flat).
        /// </summary>
        public void Query(Bounds bounds, ref HashSet<T> result)
        {
            if (result == null)
            {
                result = new HashSet<T>();
            }
            HashSet<T> found = result;
            root.Query(bounds, (item, position) =>
            {
                if (position.x >= bounds.min.x && position.x <= bounds.max.x
                    && position.z >= bounds.min.z && position.z <= bounds.max.z)
                {
                    found.Add(item);
                }
            }, positionGetter);
        }

        /// <summary>
        /// Draws the outline of every node with the current gizmo colour.
        /// </summary>
        public void DrawDebug()
        {
            root.Draw();
        }

        public IEnumerator<T> GetEnumerator()
        {
            // The items are copied into a list, so the tree may change during enumeration without
            // affecting it. Each node's own items come before its children's.
            var items = new List<T>();
            root.Collect(items);
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private class Node
        {
            private readonly Bounds bounds;
            private readonly int depth;
            private readonly List<T> items = new List<T>();
            private Node[] children;

            public Node(Bounds bounds, int depth)
            {
                this.bounds = bounds;
                this.depth = depth;
            }

            public void Add(T item, Vector3 position, Func<T, Vector3> positionGetter)
            {
                if (children != null)
                {
                    // The children tile this node exactly, so a null child means the position lies
                    // outside the node, which happens only at the root.
                    Node child = ChildAt(position);
                    if (child != null)
                    {
                        child.Add(item, position, positionGetter);
                        return;
                    }
                }
                items.Add(item);
                // Only a leaf splits. A node that already has children keeps an out-of-bounds item
                // in its own list without splitting again.
                if (children == null && items.Count > NodeCapacity && depth < MaxDepth)
                {
                    Split(positionGetter);
                }
            }

            public void Query(Bounds box, Action<T, Vector3> visit, Func<T, Vector3> positionGetter)
            {
                // The root keeps items outside its bounds, so it is always searched.
                if (depth > 0 && !OverlapsFlat(box))
                {
                    return;
                }
                // Items are passed on without any test, and the caller's visit delegate decides
                // whether each one matches.
                for (int i = 0; i < items.Count; i++)
                {
                    visit(items[i], positionGetter(items[i]));
                }
                if (children != null)
                {
                    for (int i = 0; i < children.Length; i++)
                    {
                        children[i].Query(box, visit, positionGetter);
                    }
                }
            }

            public void Collect(List<T> result)
            {
                result.AddRange(items);
                if (children != null)
                {
                    for (int i = 0; i < children.Length; i++)
                    {
                        children[i].Collect(result);
                    }
                }
            }

            public void Draw()
            {
                Vector3 min = bounds.min;
                Vector3 max = bounds.max;
                // The outline is drawn flat at the node's centre height.
                float y = bounds.center.y;
                Gizmos.DrawLine(new Vector3(min.x, y, min.z), new Vector3(max.x, y, min.z));
                Gizmos.DrawLine(new Vector3(max.x, y, min.z), new Vector3(max.x, y, max.z));
                Gizmos.DrawLine(new Vector3(max.x, y, max.z), new Vector3(min.x, y, max.z));
                Gizmos.DrawLine(new Vector3(min.x, y, max.z), new Vector3(min.x, y, min.z));
                if (children != null)
                {
                    for (int i = 0; i < children.Length; i++)
                    {
                        children[i].Draw();
                    }
                }
            }

            private void Split(Func<T, Vector3> positionGetter)
            {
                // Only x and z are halved, and the height is kept. A node of size 100 by 100
                // centred at the origin gets 50 by 50 children centred at plus or minus 25.
                Vector3 size = new Vector3(bounds.size.x * 0.5f, bounds.size.y, bounds.size.z * 0.5f);
                Vector3 quarter = new Vector3(size.x * 0.5f, 0f, size.z * 0.5f);
                children = new Node[4];
                children[0] = new Node(new Bounds(bounds.center + new Vector3(-quarter.x, 0f, -quarter.z), size), depth + 1);
                children[1] = new Node(new Bounds(bounds.center + new Vector3(quarter.x, 0f, -quarter.z), size), depth + 1);
                children[2] = new Node(new Bounds(bounds.center + new Vector3(-quarter.x, 0f, quarter.z), size), depth + 1);
                children[3] = new Node(new Bounds(bounds.center + new Vector3(quarter.x, 0f, quarter.z), size), depth + 1);

                // Existing items are moved down to the new children, which may split again if they
                // receive too many. Items outside every quarter, only possible at the root, stay
                // in this node.
                var old = items.ToArray();
                items.Clear();
                foreach (T item in old)
                {
                    Vector3 position = positionGetter(item);
                    Node child = ChildAt(position);
                    if (child != null)
                    {
                        child.Add(item, position, positionGetter);
                    }
                    else
                    {
                        items.Add(item);
                    }
                }
            }

            private Node ChildAt(Vector3 position)
            {
                // Edges are inclusive and the first match wins, so a point on the centre line goes
                // to the lower-index child. For example, a point at x equal to the centre with z
                // below it goes to child 0.
                for (int i = 0; i < children.Length; i++)
                {
                    if (children[i].ContainsFlat(position))
                    {
                        return children[i];
                    }
                }
                return null;
            }

            private bool ContainsFlat(Vector3 position)
            {
                return position.x >= bounds.min.x && position.x <= bounds.max.x
                    && position.z >= bounds.min.z && position.z <= bounds.max.z;
            }

            private bool OverlapsFlat(Bounds box)
            {
                // Touching edges count as overlap, matching the inclusive containment test.
                return box.min.x <= bounds.max.x && box.max.x >= bounds.min.x
                    && box.min.z <= bounds.max.z && box.max.z >= bounds.min.z;
            }
        }
    }
}
