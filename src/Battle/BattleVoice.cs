using System.Collections.Generic;

namespace Fenratro.Battle
{
    /// <summary>
    /// The voice lines of one unit: names of talk audio clips, one picked at random each time.
    /// </summary>
    public class BattleVoice
    {
        public List<string> Portrait { get; set; } = new List<string>();

        public List<string> SkillLong { get; set; } = new List<string>();

        public List<string> SkillShort { get; set; } = new List<string>();

        public List<string> Dead { get; set; } = new List<string>();
    }
}
