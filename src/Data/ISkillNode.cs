using Fenratro.Battle;

namespace Fenratro.Data
{
    /// <summary>
    /// A skill as battle uses it: its cost, whom it affects, the area it picks and the formula of
    /// its damage (which battle may replace).
    /// </summary>
    public interface ISkillNode
    {
        string Id { get; }

        string Name { get; }

        int ActionPointCost { get; }

        int ManaCost { get; }

        Affected AffectedType { get; }

        HurtType HurtType { get; }

        UnitSelector Selector { get; }

        FormulaItem AttackFormula { get; set; }
    }
}
