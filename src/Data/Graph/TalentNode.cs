using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Data.Graph
{
    /// <summary>
    /// A node of a talent tree: where it is drawn, the talent it gives, the points it costs and
    /// whether the tree starts from it. CurrentState is its state in the view.
    /// </summary>
    public class TalentNode
    {
        public string Id { get; set; }

        public Vector3 Postion { get; set; }

        public TalentItem Item { get; set; }

        public bool IsStart { get; set; }

        public int NeedPoints { get; set; } = 1;

        [JsonIgnore]
        public eSkillNodeType CurrentState { get; set; }

        public override string ToString()
        {
            return Id + " " + Item?.Id;
        }
    }
}
