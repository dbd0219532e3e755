/*
 * Holds one tab-delimited NPC growth record that FileHelpers fills in FieldOrder order: the
 * experience percentage, the ManualLearnTalent switch, the level cap and the per-level property
 * gains. The type has no logic of its own, and each setter raises OnPropertyChanged only when the
 * value differs.
 */
using FileHelpers;
using Fenratro.Resource;
using Fenratro.Utility;

namespace Fenratro.Data
{
    [DelimitedRecord("\t")]
    public class NpcGrowingItem : Item
    {
        [FieldOrder(5)]
        [DisplayName("經驗值比例 %")]
        public int ExpPercentage
        {
            get => _ExpPercentage;
            set
            {
                if (_ExpPercentage == value)
                {
                    return;
                }
                _ExpPercentage = value;
                OnPropertyChanged();
            }
        }
        private int _ExpPercentage;

        /// <summary>
        /// Parsed as a plain int, so the parser accepts any number, but the column header text
        /// lists only 0 and 1.
        /// </summary>
        [FieldOrder(10)]
        [DisplayName("手動學感悟 (0會自動學,1會留給手動學)")]
        public int ManualLearnTalent
        {
            get => _ManualLearnTalent;
            set
            {
                if (_ManualLearnTalent == value)
                {
                    return;
                }
                _ManualLearnTalent = value;
                OnPropertyChanged();
            }
        }
        private int _ManualLearnTalent;

        [FieldOrder(15)]
        [DisplayName("等級上限")]
        public int MaxLevel
        {
            get => _MaxLevel;
            set
            {
                if (_MaxLevel == value)
                {
                    return;
                }
                _MaxLevel = value;
                OnPropertyChanged();
            }
        }
        private int _MaxLevel;

        /// <summary>
        /// EnumIntArrayConverter turns the column into one int per CharacterProperty. Like the
        /// other setters, this one notifies only when == reports a change.
        /// </summary>
        [FieldOrder(20)]
        [DisplayName("每升一級時增加的能力")]
        [FieldConverter(typeof(EnumIntArrayConverter<CharacterProperty>))]
        public EnumArray<CharacterProperty, int> Property
        {
            get => _Property;
            set
            {
                if (_Property == value)
                {
                    return;
                }
                _Property = value;
                OnPropertyChanged();
            }
        }
        private EnumArray<CharacterProperty, int> _Property;
    }
}
