using System;
using Fenratro.Utility;
using MessagePack;
using MessagePack.Formatters;

namespace Fenratro.Data.Converter
{
    /// <summary>
    /// Writes an EnumArray as a map from member name to value, so saves survive members being
    /// added or reordered; names a save has but the enum no longer has are skipped.
    /// </summary>
    public class EnumArrayFormatter<TEnum, TValue, TArray> : IMessagePackFormatter<TArray>
        where TEnum : struct, Enum
        where TArray : EnumArray<TEnum, TValue>, new()
    {
        public int Serialize(ref byte[] bytes, int offset, TArray value, IFormatterResolver formatterResolver)
        {
            if (value == null)
            {
                return MessagePackBinary.WriteNil(ref bytes, offset);
            }
            var start = offset;
            var formatter = formatterResolver.GetFormatterWithVerify<TValue>();
            var members = EnumCacheFor<TEnum>.Members;
            offset += MessagePackBinary.WriteMapHeader(ref bytes, offset, members.Count);
            for (int i = 0; i < members.Count; i++)
            {
                offset += MessagePackBinary.WriteString(ref bytes, offset, members[i].name);
                offset += formatter.Serialize(ref bytes, offset, value[members[i].value], formatterResolver);
            }
            return offset - start;
        }

        public TArray Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
        {
            if (MessagePackBinary.IsNil(bytes, offset))
            {
                readSize = 1;
                return null;
            }
            var start = offset;
            var formatter = formatterResolver.GetFormatterWithVerify<TValue>();
            var result = new TArray();
            int size;
            var count = MessagePackBinary.ReadMapHeader(bytes, offset, out size);
            offset += size;
            for (int i = 0; i < count; i++)
            {
                var name = MessagePackBinary.ReadString(bytes, offset, out size);
                offset += size;
                TEnum key;
                if (Enum.TryParse(name, out key))
                {
                    result[key] = formatter.Deserialize(bytes, offset, formatterResolver, out size);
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
