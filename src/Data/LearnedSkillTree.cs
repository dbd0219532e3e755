using System.Linq;
using Fenratro.Utility;

namespace Fenratro.Data
{
    /// <summary>
    /// The skill books a character has learned, by book id, and the book being studied.
    /// </summary>
    public class LearnedSkillTree
    {
        public EventBasedDictionary<string, LearnSkill> LearnedSkill { get; set; } = new EventBasedDictionary<string, LearnSkill>();

        /// <summary>
        /// The book being studied (the one in the Book slot), or empty.
        /// </summary>
        public string CurrentSkillTreeId { get; set; } = string.Empty;

        /// <summary>
        /// The progress in a book, or null when it is not learned.
        /// </summary>
        public LearnSkill this[string bookId]
        {
            get
            {
                if (bookId.IsNullOrEmpty())
                {
                    return null;
                }
                LearnSkill learn;
                return LearnedSkill.TryGetValue(bookId, out learn) ? learn : null;
            }
        }

        /// <summary>
        /// Whether a skill node is learned in any book.
        /// </summary>
        public bool HasSkill(string nodeId)
        {
            return LearnedSkill.Values.Any(learn => learn.ClickedNodes != null && learn.ClickedNodes.Contains(nodeId));
        }

        /// <summary>
        /// How many nodes of the book being studied can be learned now.
        /// </summary>
        public int CurrentActiveCount()
        {
            var learn = this[CurrentSkillTreeId];
            return learn == null ? 0 : CurrentActiveCount(learn.CurrentExp);
        }

        /// <summary>
        /// How many nodes of the book being studied could be learned with that much book
        /// experience: the nodes not learned yet whose NeedExp it reaches and that start the tree
        /// or follow a learned node.
        /// </summary>
        public int CurrentActiveCount(int exp)
        {
            var learn = this[CurrentSkillTreeId];
            var book = Game.Data?.Get<SkillTreeItem>(CurrentSkillTreeId);
            if (learn == null || book == null || book.SkillTree == null)
            {
                return 0;
            }
            var tree = book.SkillTree;
            var count = 0;
            foreach (var node in tree.Vertices)
            {
                if (node.Item == null || learn.ClickedNodes.Contains(node.Item.Id) || node.Item.NeedExp > exp)
                {
                    continue;
                }
                if (tree.InDegree(node) == 0 || tree.InEdges(node).Any(edge => edge.Source.Item != null && learn.ClickedNodes.Contains(edge.Source.Item.Id)))
                {
                    count++;
                }
            }
            return count;
        }
    }
}
