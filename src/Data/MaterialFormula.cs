/*
 * Range and HurtRang are plain data holders labelled by DisplayName. HurtRang groups a level
 * range, an inventory level, a damage range, a float rate percentage and an effect string.
 */
using FileHelpers;
using System.ComponentModel;

namespace Fenratro.Data
{
    public class Range
    {
        [DisplayName("最小值")]
        public int Min { get; set; }

        [DisplayName("最大值")]
        public int Max { get; set; }
    }

    public class HurtRang
    {
        /// <summary>
        /// Declared as a field rather than an auto-property like its siblings.
        /// </summary>
        [DisplayName("階級稀有等級區間")]
        public Range LevelRange;
        [DisplayName("階級")]
        public InventoryLevel Level { get; set; }
        [DisplayName("傷害範圍")]
        public Range HurtRange { get; set; }
        [DisplayName("浮動比率 %")]
        public float FloatRate { get; set; }
        [DisplayName("特殊效果")]
        public string Buufer { get; set; }
    }
}
