using System.Collections.Generic;

namespace Fenratro.Data
{
    /// <summary>
    /// The learning conditions of a skill node or a talent.
    /// </summary>
    public static class ConditionExtensions
    {
        /// <summary>
        /// Checks every condition for the character, each keeping its result in IsOK for the tips;
        /// true when all hold or there are none.
        /// </summary>
        public static bool CheckAll(this IEnumerable<Condition> conditions, Character character)
        {
            bool ok = true;
            if (conditions != null)
            {
                foreach (var condition in conditions)
                {
                    if (condition != null && !condition.CheckCondition(character))
                    {
                        ok = false;
                    }
                }
            }
            return ok;
        }
    }
}
