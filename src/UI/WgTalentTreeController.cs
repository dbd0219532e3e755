using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using Fenratro.Data.Graph;
using Fenratro.Utility;
using QuikGraph;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// Draws a talent tree (the file Talent/{type}_TalentTree) for a character through its view's
    /// events and learns its nodes with the character's talent points (TalentData.NewPoint). A node
    /// can be learned when it is not yet, the points cover its NeedPoints, it starts the tree or
    /// touches a learned node, and its learning conditions hold (a start node's talent conditions
    /// aside, as its tip leaves them out). Learning it gives its values and properties, spends its
    /// points and gives the node it opens (OpenNextId) for free, as the tree's own learning does.
    /// </summary>
    public class WgTalentTreeController : Controller<Character>
    {
        /// <summary>A node: the node, whether it is learned.</summary>
        public Action<TalentNode, bool> CreateNode;

        /// <summary>An edge: its key, its ends' positions, whether its first node is learned.</summary>
        public Action<string, Vector3, Vector3, bool> CreateEdge;

        public Action ClearNode;

        public Action<string> NodeLearned;

        public Action<string, bool> EdgeChangeOpen;

        public Action<int> UpdatePoint;

        public Action<ITalnetRadar> UpdateRadar;

        public Action<RectTransform, TalentNode, int, int> ShowTip;

        public Action HideTip;

        public Action<int> OnTalentPointChanged;

        private GameBidirectionalTree<TalentNode> graph;

        public void SetData(Character character, TalentType type)
        {
            Model = character;
            ChangeTree(type);
        }

        public void ChangeTree(TalentType type)
        {
            graph = GameBidirectionalTree<TalentNode>.Load($"Talent/{type}_TalentTree", new TalentTreeSerializerSettings(Game.Data));
            Draw();
        }

        /// <summary>A click on a node learns it when it can be learned.</summary>
        public void NodeClick(TalentNode node)
        {
            if (Model == null || graph == null || !CanLearn(node))
            {
                return;
            }
            var talent = Model.TalentData;
            talent.NewPoint -= node.NeedPoints;
            Learn(node.Item);
            var next = node.Item.OpenNextId.IsNullOrEmpty() ? null : Game.Data.Get<TalentItem>(node.Item.OpenNextId);
            if (next != null && !talent.ClickedNodes.Contains(next.Id))
            {
                Learn(next);
            }
            foreach (var n in graph.Vertices.Where(n => n.Item != null && talent.ClickedNodes.Contains(n.Item.Id)))
            {
                n.CurrentState = eSkillNodeType.Clicked;
                NodeLearned?.Invoke(n.Item.Id);
                foreach (var edge in graph.OutEdges(n))
                {
                    EdgeChangeOpen?.Invoke(EdgeKey(edge), true);
                }
            }
            UpdatePoint?.Invoke(talent.NewPoint);
            UpdateRadar?.Invoke(talent);
            OnTalentPointChanged?.Invoke(talent.NewPoint);
        }

        /// <summary>The node's tip, with the state of its conditions for the character.</summary>
        public void OnSelectNode(RectTransform rect, TalentNode node)
        {
            if (Model == null || node?.Item == null)
            {
                return;
            }
            Conditions(node).CheckAll(Model);
            ShowTip?.Invoke(rect, node, Model.TalentData.NewPoint, LearnedNeighbours(node));
        }

        public void OnDeselectNode()
        {
            HideTip?.Invoke();
        }

        private void Draw()
        {
            ClearNode?.Invoke();
            HideTip?.Invoke();
            if (Model == null || graph == null)
            {
                return;
            }
            var talent = Model.TalentData;
            foreach (var node in graph.Vertices.Where(n => n.Item != null))
            {
                bool learned = talent.ClickedNodes.Contains(node.Item.Id);
                node.CurrentState = learned ? eSkillNodeType.Clicked : default(eSkillNodeType);
                CreateNode?.Invoke(node, learned);
            }
            foreach (var edge in graph.Edges.Where(e => e.Source.Item != null && e.Target.Item != null))
            {
                CreateEdge?.Invoke(EdgeKey(edge), edge.Source.Postion, edge.Target.Postion, talent.ClickedNodes.Contains(edge.Source.Item.Id));
            }
            UpdatePoint?.Invoke(talent.NewPoint);
            UpdateRadar?.Invoke(talent);
        }

        private bool CanLearn(TalentNode node)
        {
            var talent = Model.TalentData;
            return node?.Item != null && !talent.ClickedNodes.Contains(node.Item.Id) && talent.NewPoint >= node.NeedPoints
                && (node.IsStart || LearnedNeighbours(node) > 0) && Conditions(node).CheckAll(Model);
        }

        /// <summary>The node's learning conditions; a start node's talent conditions are left out.</summary>
        private static IEnumerable<Condition> Conditions(TalentNode node)
        {
            return (node.Item.LearningCondition ?? Enumerable.Empty<Condition>())
                .Where(c => c != null && !(node.IsStart && c.Type == ConditionType.Talent));
        }

        /// <summary>The learned nodes joined to the node by an edge, either way.</summary>
        private int LearnedNeighbours(TalentNode node)
        {
            var clicked = Model.TalentData.ClickedNodes;
            return graph.InEdges(node).Count(e => e.Source.Item != null && clicked.Contains(e.Source.Item.Id))
                + graph.OutEdges(node).Count(e => e.Target.Item != null && clicked.Contains(e.Target.Item.Id));
        }

        private void Learn(TalentItem item)
        {
            var talent = Model.TalentData;
            talent.ClickedNodes.Add(item.Id);
            if (item.Values.HasData())
            {
                talent.AddValues(item.Values);
            }
            if (item.PropertyValues.HasData())
            {
                Model.PropertiesChange(item.PropertyValues, true, false);
            }
            talent.TalentLearned?.Invoke(item.Id);
        }

        private static string EdgeKey(Edge<TalentNode> edge)
        {
            return edge.Source.Item.Id + "_" + edge.Target.Item.Id;
        }
    }
}
