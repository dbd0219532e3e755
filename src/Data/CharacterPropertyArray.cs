/*
 * Holds one Property for each CharacterProperty value and passes each property's change
 * notification to the array's OnValueChanged under that property's enum key. Listeners on the
 * array therefore hear about edits made on single properties.
 */
using System.Dynamic;
using Fenratro.Data.Converter;
using Fenratro.Utility;
using MessagePack;
using Newtonsoft.Json;

namespace Fenratro.Data
{
    [JsonConverter(typeof(CharacterPropertyArrayJsonConverter))]
    [MessagePackFormatter(typeof(CharacterPropertyArrayFormatter))]
    public class CharacterPropertyArray : EventBasedEnumArray<CharacterProperty, Property>
    {
        public override Property this[int index]
        {
            get { return base[index]; }
            set
            {
                // The integer indexer converts the position to its enum key first, so both
                // indexers hook the same slot under the same key.
                var key = indexToEnumMapping[index];
                if (base[key] != null)
                {
                    base[key].PropertyChanged -= (last, prop) => OnValueChanged(key, prop);
                }
                base[key] = value;
                base[key].PropertyChanged += (last, prop) => OnValueChanged(key, prop);
            }
        }

        public override Property this[CharacterProperty index]
        {
            get { return base[index]; }
            set
            {
                if (base[index] != null)
                {
                    base[index].PropertyChanged -= (last, prop) => OnValueChanged(index, prop);
                }
                base[index] = value;
                base[index].PropertyChanged += (last, prop) => OnValueChanged(index, prop);
            }
        }

        public CharacterPropertyArray()
        {
            // Filling every slot through the overriding indexer hooks each new Property at
            // construction, so every slot starts as a hooked, non-null Property.
            for (int i = 0; i < Count; i++)
            {
                this[i] = new Property();
            }
        }
    }
}
