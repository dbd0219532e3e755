using Fenratro.Utility;

namespace Fenratro.Data
{
    /// <summary>
    /// What an inner art gives while it is the one in use.
    /// </summary>
    public static class SkillTreeItemExtensions
    {
        /// <summary>
        /// Fills properties with the sum of PropertyAddValue over the inner art's Operative nodes
        /// that the character has learned (every stat is written, those without a bonus as 0).
        /// The Passive and PropertyAdd nodes are not counted: their bonuses hold whichever inner
        /// art is in use.
        /// </summary>
        public static void GetNeigongPassiveProperties(this SkillTreeItem neigong, LearnedSkillTree learned, ref EnumDictionary<CharacterProperty, int> properties)
        {
            if (properties == null)
            {
                properties = new EnumDictionary<CharacterProperty, int>();
            }
            properties.Clear();
            var learn = learned?[neigong.Id];
            if (learn == null || neigong.SkillTree == null)
            {
                return;
            }
            foreach (var node in neigong[SkillNodeType.Operative])
            {
                if (node.PropertyAddValue == null || !learn.ClickedNodes.Contains(node.Id))
                {
                    continue;
                }
                foreach (var pair in node.PropertyAddValue)
                {
                    properties[pair.Key] += pair.Value;
                }
            }
        }
    }
}
