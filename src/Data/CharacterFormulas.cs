/*
 * Holds four formula items loaded by fixed ids and evaluates them against a character's current
 * stats, giving the exp factor, the HP and MP maximums and the carrying capacity. A formula
 * missing from the data falls back to a constant: 1 for the exp factor and 9999 for the others.
 */
namespace Fenratro.Data
{
    public class CharacterFormulas
    {
        private FormulaItem levelUpAddHP;
        private FormulaItem levelUpAddMP;
        private FormulaItem maxWeight;
        private FormulaItem experience;

        public CharacterFormulas(IDataProvider data)
        {
            maxWeight = data.Get<FormulaItem>("fm_weight");
            levelUpAddHP = data.Get<FormulaItem>("fm_lv_up_add_hp");
            levelUpAddMP = data.Get<FormulaItem>("fm_lv_up_add_mp");
            experience = data.Get<FormulaItem>("fm_exp");
        }

        public float GetExpFactor(Character character)
        {
            // The stat value is bound under the variable name "Intelligence", so the formula must
            // use that name exactly; the same holds for the names in the methods below.
            if (experience != null)
                return experience.Evaluate(("Intelligence", character.Data[CharacterProperty.Intelligence].Value));
            return 1f;
        }

        /// <summary>
        /// 依據當前等級取得 HP 上限
        /// </summary>
        public int GetMaxHpByLevel(Character character)
        {
            if (levelUpAddHP != null)
                return levelUpAddHP.EvaluateToInt(("Physique", character.Data[CharacterProperty.Physique].Value));
            return 9999;
        }

        /// <summary>
        /// 依內功取得 MP 上限
        /// </summary>
        public int GetMaxMpByLevel(Character character)
        {
            if (levelUpAddMP != null)
                return levelUpAddMP.EvaluateToInt(("Neigong", character.Data[CharacterProperty.Neigong].Value));
            return 9999;
        }

        /// <summary>
        /// 依據當前內功， 體力， 和等級取得負重上限
        /// </summary>
        public int GetMaxWeight(Character character)
        {
            // Level is passed as a plain int alongside the two property values.
            if (maxWeight != null)
                return maxWeight.EvaluateToInt(
                    ("Neigong", character.Data[CharacterProperty.Neigong].Value),
                    ("Physique", character.Data[CharacterProperty.Physique].Value),
                    ("Level", character.Level));
            return 9999;
        }
        
    }
}
