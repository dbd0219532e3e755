using System.Collections.Generic;
using Fenratro.Battle;
using Fenratro.Data;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// The skill list of the unit information panel: the skills the unit fights with, those set
    /// on its shortcuts first in slot order.
    /// </summary>
    public class WgUnitSkillController : WgBattleSkillController
    {
        public override string TitleName => Game.Data?.GetString("BattleInfoUnitSkill") ?? string.Empty;

        protected override IEnumerable<SkillNodeItem> GetSkills(BattleUnit unit)
        {
            var ordered = new List<SkillNodeItem>();
            foreach (var index in unit.Shortcut)
            {
                if (index >= 0 && index < unit.Skills.Count && !ordered.Contains(unit.Skills[index]))
                {
                    ordered.Add(unit.Skills[index]);
                }
            }
            foreach (var skill in unit.Skills)
            {
                if (!ordered.Contains(skill))
                {
                    ordered.Add(skill);
                }
            }
            return ordered;
        }
    }
}
