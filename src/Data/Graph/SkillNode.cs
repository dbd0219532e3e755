using UnityEngine;

namespace Fenratro.Data.Graph
{
    /// <summary>
    /// A node of a skill book's tree: where it is drawn and the skill it teaches.
    /// </summary>
    public class SkillNode
    {
        public string Id { get; set; }

        /// <summary>
        /// The position of the node in the tree view.
        /// </summary>
        public Vector3 Postion { get; set; }

        public SkillNodeItem Item { get; set; }

        public override string ToString()
        {
            return Id + " " + Item?.Id;
        }
    }
}
