using FileHelpers;
using Fenratro.Utility;

namespace Fenratro.Data
{
    /// <summary>
    /// An item that is used rather than worn: medicine, food, poison, forging materials and other
    /// stuff. Using it adds Property to the character and may start a food buff (normalBuffer).
    /// </summary>
    [DelimitedRecord("\t")]
    public class NormalInventoryItem : InventoryItem
    {
        /// <summary>
        /// Where it can be used: in battle, outside it, or both.
        /// </summary>
        [FieldOrder(30), DisplayName("使用時機")]
        [FieldConverter(typeof(EnumConverter<InventoryUseTime>))]
        public InventoryUseTime UseTIme;

        /// <summary>
        /// Stats added when used, e.g. "(HP,100)".
        /// </summary>
        [FieldOrder(35), DisplayName("數值")]
        [FieldConverter(typeof(EnumIntArrayConverter<CharacterProperty>))]
        public EnumArray<CharacterProperty, int> Property;

        /// <summary>
        /// Hardness, weight and durability are what a forging material gives to what is forged
        /// from it.
        /// </summary>
        [FieldOrder(40), DisplayName("硬度")]
        public int Hardness;

        [FieldOrder(45), DisplayName("重量")]
        public int Weight;

        [FieldOrder(50), DisplayName("耐久")]
        public int Durability;

        [FieldOrder(55), DisplayName("食物效果")]
        [LinkTo(nameof(normalBuffer))]
        public string NormalBufferId;

        /// <summary>
        /// The food buff that using the item starts, or null.
        /// </summary>
        [FieldHidden]
        public NormalBufferItem normalBuffer;
    }
}
