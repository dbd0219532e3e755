/*
 * Draws one skill book's tree for a character and learns its nodes, reaching the view only through
 * the public Action fields, any of which may be left unset. SetData or ChangeTree redraws the
 * whole tree from the character's LearnSkill record for the book. NodeClick followed by
 * ConfirmClick learns the selected node, and Learn then updates only what that node changes.
 * Setting Model hooks the character's SkillLearned event so nodes learned elsewhere light up;
 * Remove sets Model to null, which unhooks it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using Fenratro.Data.Graph;
using UnityEngine;

namespace Fenratro.UI.Skill
{
    /// <summary>
    /// Draws a skill book's tree for a character through its view's events and learns its nodes.
    /// A node can be learned when the book's experience reaches its NeedExp, its learning conditions
    /// hold and it starts the tree or follows a learned node; learning it lights it and the edges
    /// leaving it, flashes the nodes it boosts and reports the points left. An inner-art book can
    /// be put in use once its first node is learned. A mastered book can hand its experience to
    /// the book being studied.
    /// </summary>
    public class WgSkillTreeController : Controller<Character>
    {
        /// <summary>
        /// CreateNode gets, in this order: the node, its icon, a one-element description array, its
        /// state, its item type and whether it has no incoming edges (a start node).
        /// </summary>
        public Action<object[]> CreateNode;
        /// <summary>
        /// CreateEdge gets, in this order: the edge key, the source and target positions, whether
        /// the source is learned and whether the target is still unlearned.
        /// </summary>
        public Action<object[]> CreateEdge;
        public Action ClearNode;
        public Action<string, eSkillNodeType> NodeClicked;
        public Action<int> UpdateCurrentExp;
        public Action<string, bool> EdgeChangeOpen;
        public Action<string> UpdateTitle;
        public Action<bool> ShowConfirmButton;
        public Action<bool> ShowUseNeigongButton;
        public Action<bool, bool> SetUseNiegongButtonState;
        public Action ShowLearnedEffect;
        public Action<string, List<SkillNodeItem>> PlayAffectedEffect;
        public Action<RectTransform, SkillNode, eSkillNodeType, int> ShowSkillTip;
        public Action HideTip;
        public Action UpdateTree;
        public Action<bool> ShowBookExpertText;
        public Action<int> OnSkillPointChanged;

        /// <summary>
        /// The book shown. It is null before SetData and after Remove, and Draw then shows an empty
        /// title and zero experience.
        /// </summary>
        private SkillTreeItem tree;

        /// <summary>
        /// Cleared whenever the tree changes, so ConfirmClick cannot learn a node of the previous
        /// book.
        /// </summary>
        private SkillNode selected;

        public override Character Model
        {
            get { return base.Model; }
            set
            {
                // Unhooks the old character so it no longer drives this view.
                if (base.Model != null)
                {
                    base.Model.SkillLearned -= OnSkillLearned;
                }
                base.Model = value;
                if (base.Model != null)
                {
                    // Removing before adding keeps the handler from being attached twice when the
                    // same character is set again.
                    base.Model.SkillLearned -= OnSkillLearned;
                    base.Model.SkillLearned += OnSkillLearned;
                }
            }
        }

        public void SetData(Character character, SkillTreeItem item)
        {
            Model = character;
            ChangeTree(item);
        }

        public void ChangeTree(SkillTreeItem item)
        {
            tree = item;
            selected = null;
            Draw();
        }

        /// <summary>A click on a node selects it; the confirm button shows while it can be learned.</summary>
        public void NodeClick(SkillNode node)
        {
            selected = node;
            // The button only reflects the state at click time; Learn checks CanLearn again before
            // learning.
            ShowConfirmButton?.Invoke(CanLearn(node));
        }

        /// <summary>Learns the node clicked last.</summary>
        public void ConfirmClick()
        {
            if (selected != null)
            {
                Learn(selected);
            }
        }

        public void OnSelectNode(RectTransform rect, SkillNode node, eSkillNodeType state)
        {
            // The tip shows which conditions hold for the character.
            node?.Item?.LearningCondition.CheckAll(Model);
            ShowSkillTip?.Invoke(rect, node, state, LearnOf(tree)?.CurrentExp ?? 0);
        }

        public void OnDeselectNode()
        {
            HideTip?.Invoke();
        }

        /// <summary>Puts the inner art shown in use, once its first node is learned.</summary>
        public void UseNeigongClick()
        {
            // Nothing happens unless the book is an inner art, a character is set, the book is not
            // already in use and its first skill is learned.
            if (!IsNeigong(tree) || Model == null || Model.CurrentNeiGongID == tree.Id || !FirstLearned())
            {
                return;
            }
            Model.CurrentNeiGongID = tree.Id;
            // False because the book is now in use; true because FirstLearned held in the guard.
            SetUseNiegongButtonState?.Invoke(false, true);
            UpdateTree?.Invoke();
        }

        /// <summary>
        /// Hands the experience of the book shown, once mastered, to the book being studied, up to
        /// what that one still lacks.
        /// </summary>
        public void TransferExp()
        {
            var from = LearnOf(tree);
            var to = Model?.LearningSkillNode as LearnSkill;
            // from == to stops a book from handing experience to itself.
            if (from == null || to == null || from == to || !IsExpert(from) || to.CurrentExp >= to.MaxExp)
            {
                return;
            }
            // Example: the mastered book has 300 and the studied one has 800 of 1000, so amount is
            // 200; the first keeps 100 and the second reaches 1000.
            int amount = Mathf.Min(from.CurrentExp, to.MaxExp - to.CurrentExp);
            if (amount <= 0)
            {
                return;
            }
            from.CurrentExp -= amount;
            to.CurrentExp += amount;
            UpdateCurrentExp?.Invoke(from.CurrentExp);
            OnSkillPointChanged?.Invoke(Model.SkillTree.CurrentActiveCount());
            UpdateTree?.Invoke();
        }

        /// <summary>Stops following the character and clears the view.</summary>
        public void Remove()
        {
            Model = null;
            tree = null;
            selected = null;
            ClearNode?.Invoke();
        }

        private void Draw()
        {
            // Every redraw starts from an empty view with no tip and no confirm button.
            ClearNode?.Invoke();
            HideTip?.Invoke();
            ShowConfirmButton?.Invoke(false);
            var learn = LearnOf(tree);
            var graph = tree?.SkillTree;
            if (Model == null || graph == null)
            {
                UpdateTitle?.Invoke(string.Empty);
                ShowUseNeigongButton?.Invoke(false);
                UpdateCurrentExp?.Invoke(0);
                ShowBookExpertText?.Invoke(false);
                return;
            }
            UpdateTitle?.Invoke(tree.Name);

            foreach (var node in graph.Vertices)
            {
                if (node.Item == null)
                {
                    continue;
                }
                // Nodes without an item are not drawn, yet their edges are still passed to
                // CreateEdge.
                CreateNode?.Invoke(new object[]
                {
                    node,
                    node.Item.Icon,
                    new[] { node.Item.Description ?? string.Empty },
                    State(node, learn),
                    node.Item.Type,
                    graph.InDegree(node) == 0
                });
            }
            foreach (var edge in graph.Edges)
            {
                var args = new object[]
                {
                    EdgeKey(edge.Source, edge.Target),
                    edge.Source.Postion,
                    edge.Target.Postion,
                    IsLearned(edge.Source, learn),
                    !IsLearned(edge.Target, learn)
                };
                try
                {
                    CreateEdge?.Invoke(args);
                }
                catch (Exception e)
                {
                    // A view that cannot draw an edge still shows the rest of the tree.
                    Logger.LogException(e);
                }
            }

            UpdateCurrentExp?.Invoke(learn?.CurrentExp ?? 0);
            bool isNeigong = IsNeigong(tree);
            ShowUseNeigongButton?.Invoke(isNeigong);
            if (isNeigong)
            {
                // The first argument is true while this book is not the inner art in use.
                SetUseNiegongButtonState?.Invoke(Model.CurrentNeiGongID != tree.Id, FirstLearned());
            }
            ShowBookExpertText?.Invoke(IsExpert(learn));
        }

        private void Learn(SkillNode node)
        {
            // Model.LearnSkillNode can still refuse after CanLearn passes, and the view is then
            // left unchanged.
            if (!CanLearn(node) || !Model.LearnSkillNode(tree.Id, node.Item.Id))
            {
                return;
            }
            var learn = LearnOf(tree);
            var graph = tree.SkillTree;
            ShowConfirmButton?.Invoke(false);
            // Learn updates only the learned node, its outgoing edges and the buttons, and does
            // not redraw the tree.
            NodeClicked?.Invoke(node.Id, eSkillNodeType.Clicked);
            ShowLearnedEffect?.Invoke();
            // These edges open because their targets now follow a learned node.
            foreach (var edge in graph.OutEdges(node))
            {
                EdgeChangeOpen?.Invoke(EdgeKey(edge.Source, edge.Target), true);
            }
            // A null affectedSkill list is passed on as an empty list.
            PlayAffectedEffect?.Invoke(node.Id, node.Item.affectedSkill ?? new List<SkillNodeItem>());
            if (IsNeigong(tree))
            {
                SetUseNiegongButtonState?.Invoke(Model.CurrentNeiGongID != tree.Id, FirstLearned());
            }
            ShowBookExpertText?.Invoke(IsExpert(learn));
            OnSkillPointChanged?.Invoke(Model.SkillTree.CurrentActiveCount());
            UpdateTree?.Invoke();
        }

        private void OnSkillLearned(Character character, string nodeId)
        {
            // Nodes learned elsewhere (a story event) show at once.
            var node = tree?.SkillTree?.Vertices.FirstOrDefault(n => n.Item != null && n.Item.Id == nodeId);
            // Ids that are not in the book shown are ignored.
            if (node != null)
            {
                NodeClicked?.Invoke(node.Id, eSkillNodeType.Clicked);
            }
        }

        private bool CanLearn(SkillNode node)
        {
            var learn = LearnOf(tree);
            var graph = tree?.SkillTree;
            // A node already learned, one whose NeedExp exceeds the book's current experience, or
            // one whose conditions fail for the character cannot be learned.
            if (Model == null || learn == null || graph == null || node?.Item == null
                || learn.ClickedNodes.Contains(node.Item.Id) || node.Item.NeedExp > learn.CurrentExp
                || !node.Item.LearningCondition.CheckAll(Model))
            {
                return false;
            }
            // Example: with edges A→C and B→C and only B learned, C can be learned; a node with no
            // incoming edge needs no parent.
            return graph.InDegree(node) == 0 || graph.InEdges(node).Any(edge => IsLearned(edge.Source, learn));
        }

        private static eSkillNodeType State(SkillNode node, LearnSkill learn)
        {
            // Unlearned nodes get the enum's default value.
            return IsLearned(node, learn) ? eSkillNodeType.Clicked : default(eSkillNodeType);
        }

        private static bool IsLearned(SkillNode node, LearnSkill learn)
        {
            return learn != null && node?.Item != null && learn.ClickedNodes.Contains(node.Item.Id);
        }

        private bool IsExpert(LearnSkill learn)
        {
            // Null entries are skipped, and a book with no nodes counts as mastered because All is
            // true on an empty sequence.
            return learn != null && tree != null && tree.GetNodes().All(item => item == null || learn.ClickedNodes.Contains(item.Id));
        }

        private bool FirstLearned()
        {
            var first = tree?.FirstSkill;
            // Checks the character's skill list, not the book's ClickedNodes.
            return first != null && Model != null && Model.SkillTree.HasSkill(first.Id);
        }

        private LearnSkill LearnOf(SkillTreeItem item)
        {
            // The character's learning record is looked up by the book's id.
            return item == null || Model == null ? null : Model.SkillTree[item.Id];
        }

        private static bool IsNeigong(SkillTreeItem item)
        {
            return item != null && item.Type == InventoryType.Neigong_Book;
        }

        private static string EdgeKey(SkillNode source, SkillNode target)
        {
            // Draw and Learn build the same key, so EdgeChangeOpen reaches the edge that
            // CreateEdge drew.
            return source.Id + "_" + target.Id;
        }
    }
}
