/*
 * Stores a character's equipment slots keyed by EquipType, uses custom MessagePack and JSON
 * converters to serialize them, and sums the weight of what is equipped.
 */
using Fenratro.Data.Converter;
using Fenratro.Utility;
using MessagePack;
using Newtonsoft.Json;

namespace Fenratro.Data
{
    [MessagePackFormatter(typeof(EnumArrayFormatter<EquipType, InventoryEx, CharacterEquipArray>))]
    [JsonConverter(typeof(CharacterEquipArrayJsonConverter))]
    public class CharacterEquipArray : EventBasedEnumArray<EquipType, InventoryEx>
    {
        public int Weight
        {
            get
            {
                var weight = 0;
                for (int i = 0; i < Count; i++)
                {
                    // Empty slots and slots whose item is not equipment add nothing, so an empty
                    // array weighs 0.
                    if (this[i] != null && this[i].Item != null && this[i].Item is EquipInventoryItem)
                    {
                        weight += this[i].Weight;
                    }
                }
                return weight;
            }
        }
    }
}
