using Fenratro.Battle;

namespace Fenratro.Data
{
    public static class CharacterPropertyExtensions
    {
        /// <summary>
        /// The battle value of the same number: the two enums share their numbers.
        /// </summary>
        public static BattleProperty ToBattleProperty(this CharacterProperty property)
        {
            return (BattleProperty)(int)property;
        }
    }
}
