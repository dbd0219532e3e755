using System.Collections.Generic;

namespace Fenratro.Data
{
    /// <summary>
    /// A character's progress in one skill book: the experience gathered towards its MaxExp, the
    /// points left and the nodes learned.
    /// </summary>
    public class LearnSkill : IDefaultSkill, ILearningSkillNode
    {
        public string BookId { get; set; }

        public int Point { get; set; }

        public int CurrentExp { get; set; }

        /// <summary>
        /// The experience that masters the book (SkillTreeItem.MaxExp).
        /// </summary>
        public int MaxExp { get; set; }

        public List<string> ClickedNodes { get; set; } = new List<string>();

        /// <summary>
        /// Learned but not yet looked at by the player.
        /// </summary>
        public bool IsNew { get; set; }

        public LearnSkill()
        {
        }

        /// <summary>
        /// The progress a template gives (a DefaultSkillItem), copied.
        /// </summary>
        public LearnSkill(IDefaultSkill skill, int maxExp, bool isNew)
        {
            BookId = skill.BookId;
            Point = skill.Point;
            CurrentExp = skill.CurrentExp;
            MaxExp = maxExp;
            if (skill.ClickedNodes != null)
            {
                ClickedNodes.AddRange(skill.ClickedNodes);
            }
            IsNew = isNew;
        }
    }
}
