using System;
using Fenratro.Utility;
using MessagePack;
using MessagePack.Formatters;

namespace Fenratro.Data.Converter
{
    /// <summary>
    /// Writes the Base of every stat as a map from stat name to value. Extra is not kept: it is
    /// the bonuses that CharacterEventHandler.OnInitial and Character.Initialized add again when
    /// a character is loaded.
    /// </summary>
    public class CharacterPropertyArrayFormatter : IMessagePackFormatter<CharacterPropertyArray>
    {
        public int Serialize(ref byte[] bytes, int offset, CharacterPropertyArray value, IFormatterResolver formatterResolver)
        {
            if (value == null)
            {
                return MessagePackBinary.WriteNil(ref bytes, offset);
            }
            var start = offset;
            var members = EnumCacheFor<CharacterProperty>.Members;
            offset += MessagePackBinary.WriteMapHeader(ref bytes, offset, members.Count);
            for (int i = 0; i < members.Count; i++)
            {
                offset += MessagePackBinary.WriteString(ref bytes, offset, members[i].name);
                offset += MessagePackBinary.WriteInt32(ref bytes, offset, value[members[i].value]?.Base ?? 0);
            }
            return offset - start;
        }

        public CharacterPropertyArray Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
        {
            if (MessagePackBinary.IsNil(bytes, offset))
            {
                readSize = 1;
                return null;
            }
            var start = offset;
            var result = new CharacterPropertyArray();
            int size;
            var count = MessagePackBinary.ReadMapHeader(bytes, offset, out size);
            offset += size;
            for (int i = 0; i < count; i++)
            {
                var name = MessagePackBinary.ReadString(bytes, offset, out size);
                offset += size;
                CharacterProperty key;
                if (Enum.TryParse(name, out key))
                {
                    result[key].Base = MessagePackBinary.ReadInt32(bytes, offset, out size);
                }
                else
                {
                    size = MessagePackBinary.ReadNextBlock(bytes, offset);
                }
                offset += size;
            }
            readSize = offset - start;
            return result;
        }
    }
}
