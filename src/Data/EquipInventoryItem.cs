using System.Collections.Generic;
using FileHelpers;
using Fenratro.Utility;

namespace Fenratro.Data
{
    /// <summary>
    /// A weapon or a piece of armour: the model worn, the stats it gives while equipped, its
    /// damage by type, weight, durability, quench holes and starting effects.
    /// </summary>
    [DelimitedRecord("\t")]
    public class EquipInventoryItem : InventoryItem
    {
        /// <summary>
        /// The model, e.g. "wp_sword01"; Weapon.GetAttachPoint reads the attach point from its
        /// prefix.
        /// </summary>
        [FieldOrder(30), DisplayName("模型名稱")]
        public string ModelName;

        /// <summary>
        /// Stats added while equipped, e.g. "(MaxHP,30)(Neigong,5)".
        /// </summary>
        [FieldOrder(35), DisplayName("數值")]
        [FieldConverter(typeof(EnumIntArrayConverter<CharacterProperty>))]
        public EnumArray<CharacterProperty, int> Property;

        /// <summary>
        /// Damage by type, e.g. "(Sword,40)".
        /// </summary>
        [FieldOrder(40), DisplayName("傷害")]
        [FieldConverter(typeof(EnumIntArrayConverter<HurtType>))]
        public EnumArray<HurtType, int> Hurt;

        /// <summary>
        /// How far damage spreads around Hurt, in percent: 10 gives 90% to 110%.
        /// </summary>
        [FieldOrder(45), DisplayName("浮動比率 %")]
        public float FloatRate;

        [FieldOrder(50), DisplayName("重量")]
        public int Weight;

        /// <summary>
        /// The durability of a new piece.
        /// </summary>
        [FieldOrder(55), DisplayName("耐久")]
        public int Durability;

        [FieldOrder(60), DisplayName("淬鍊孔數")]
        public int QuenchHoleCount;

        /// <summary>
        /// BufferItem ids a new piece carries, e.g. "bf001,bf002".
        /// </summary>
        [FieldOrder(65), DisplayName("初始效果")]
        [FieldConverter(typeof(StringListConverter))]
        public List<string> Effect;
    }
}
