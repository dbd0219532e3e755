using System.Collections.Generic;
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// A tree view (skills, talents): node widgets on the node layer and edge widgets on the edge
    /// layer, by id, made from their prefabs; the points left show in the point text. Its
    /// controller draws it through events.
    /// </summary>
    public class WgTree : UIBlock, IView<Character>
    {
        [SerializeField]
        protected Transform nodeLayer;

        [SerializeField]
        protected Transform edgeLayer;

        [SerializeField]
        protected GameObject wgNodePrefab;

        [SerializeField]
        protected GameObject wgEdgePrefab;

        [SerializeField]
        private Text pointText;

        protected Dictionary<string, WgTreeNode> WgNodes = new Dictionary<string, WgTreeNode>();

        protected Dictionary<string, WgTreeEdge> WgEdges = new Dictionary<string, WgTreeEdge>();

        public virtual Controller<Character> Controller { get; set; }

        protected override void Awake()
        {
            base.Awake();
            foreach (var prefab in new[] { wgNodePrefab, wgEdgePrefab })
            {
                if (prefab != null && prefab.transform.IsChildOf(transform))
                {
                    prefab.SetActive(false);
                }
            }
        }

        /// <summary>The tree is drawn by its controller's events, not from the model.</summary>
        public virtual void UpdateView(Character model)
        {
        }

        /// <summary>A copy of the prefab (a new object when there is none) named id, at position on the layer.</summary>
        protected T CreateUIWidget<T>(Transform layer, GameObject prefab, string id, Vector3 position) where T : Component
        {
            var parent = layer != null ? layer : transform;
            GameObject go;
            if (prefab != null)
            {
                go = Instantiate(prefab, parent, false);
            }
            else
            {
                go = new GameObject(id, typeof(RectTransform));
                go.layer = gameObject.layer;
                go.transform.SetParent(parent, false);
            }
            go.name = id;
            go.transform.localPosition = position;
            go.SetActive(true);
            return go.GetComponent<T>() ?? go.AddComponent<T>();
        }

        /// <summary>Shows the points (or experience) left.</summary>
        protected void UpdatePoint(int point)
        {
            if (pointText != null)
            {
                pointText.text = point.ToString();
            }
        }

        /// <summary>Opens or closes the edge of that key.</summary>
        protected void WgEdgeChange(string key, bool isOpen)
        {
            if (WgEdges.TryGetValue(key, out var edge) && edge != null)
            {
                edge.ChangeOpen(isOpen);
            }
        }
    }
}
