/*
 * Turns the controller's drawing events into widgets: nodes go into WgNodes keyed by talent id and
 * edges into WgEdges keyed by edge key. Learned nodes change their image when the controller
 * reports them, and all widgets are destroyed together when the controller clears the tree.
 */
using Fenratro.Data;
using Fenratro.Data.Graph;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// A talent tree view: a node per talent (named after it, with its name, lit once learned) and
    /// an edge per link, drawn by WgTalentTreeController, to which it hands the nodes' clicks and
    /// selections; the points left show in the point text.
    /// </summary>
    public class WgTalentTree : WgTree
    {
        private WgTalentTreeController controller;

        public override Controller<Character> Controller
        {
            get => controller;
            set
            {
                // The previous controller is unhooked first, so it no longer drives this view once
                // another one is set.
                if (controller != null)
                {
                    controller.CreateNode -= CreateWgNode;
                    controller.CreateEdge -= CreateWgEdge;
                    controller.ClearNode -= ClearAll;
                    controller.NodeLearned -= NodeLearned;
                    controller.EdgeChangeOpen -= WgEdgeChange;
                    controller.UpdatePoint -= UpdatePoint;
                }
                // A value of any other Controller type leaves controller null and hooks no events.
                controller = value as WgTalentTreeController;
                if (controller != null)
                {
                    controller.CreateNode += CreateWgNode;
                    controller.CreateEdge += CreateWgEdge;
                    controller.ClearNode += ClearAll;
                    controller.NodeLearned += NodeLearned;
                    controller.EdgeChangeOpen += WgEdgeChange;
                    controller.UpdatePoint += UpdatePoint;
                }
            }
        }

        private void CreateWgNode(TalentNode node, bool learned)
        {
            var id = node.Item.Id;
            var wgNode = CreateUIWidget<WgTreeNode>(nodeLayer, wgNodePrefab, id, node.Postion);
            // The key is the talent's id, which NodeLearned looks up later; a repeated id replaces
            // the earlier entry.
            WgNodes[id] = wgNode;
            var label = wgNode.GetComponentInChildren<Text>(true);
            if (label != null)
            {
                label.text = node.Item.Name;
            }
            // Learned nodes start with the Clicked image, the others with the enum's default.
            wgNode.ChangeImage(learned ? eSkillNodeType.Clicked : default(eSkillNodeType));
            // Clicks and selections are passed back to the controller, which decides whether to
            // learn the node and shows its tip.
            wgNode.Confrim.DownEvent.AddListener(() => controller.NodeClick(node));
            wgNode.SelectEvent.AddListener(() => controller.OnSelectNode(wgNode.transform as RectTransform, node));
            wgNode.DeselectEvent.AddListener(controller.OnDeselectNode);
        }

        private void CreateWgEdge(string key, Vector3 from, Vector3 to, bool open)
        {
            // The edge widget sits halfway between its ends; from (0,0,0) to (100,40,0) places it
            // at (50,20,0).
            var edge = CreateUIWidget<WgTreeEdge>(edgeLayer, wgEdgePrefab, key, (from + to) * 0.5f);
            WgEdges[key] = edge;
            edge.ChangeOpen(open);
        }

        private void NodeLearned(string id)
        {
            // An id with no drawn node is ignored.
            if (WgNodes.TryGetValue(id, out var node))
            {
                node.ChangeImage(eSkillNodeType.Clicked);
            }
        }

        private void ClearAll()
        {
            foreach (var node in WgNodes.Values)
            {
                DestroyImmediate(node.gameObject);
            }
            // Both dictionaries are emptied after their widgets are destroyed, so the next
            // drawing, which raises ClearNode first, starts without leftover entries.
            WgNodes.Clear();
            foreach (var edge in WgEdges.Values)
            {
                DestroyImmediate(edge.gameObject);
            }
            WgEdges.Clear();
        }
    }
}
