using MessagePack;
using MessagePack.Formatters;

namespace Fenratro.Data.Converter
{
    /// <summary>
    /// Writes the characters as a map from id to character, and reads them back into a
    /// CharacterDictionary (ids compared without case).
    /// </summary>
    public class CharacterDictionaryFormatter : IMessagePackFormatter<CharacterDictionary>
    {
        public int Serialize(ref byte[] bytes, int offset, CharacterDictionary value, IFormatterResolver formatterResolver)
        {
            if (value == null)
            {
                return MessagePackBinary.WriteNil(ref bytes, offset);
            }
            var start = offset;
            var formatter = formatterResolver.GetFormatterWithVerify<Character>();
            offset += MessagePackBinary.WriteMapHeader(ref bytes, offset, value.Count);
            foreach (var pair in value)
            {
                offset += MessagePackBinary.WriteString(ref bytes, offset, pair.Key);
                offset += formatter.Serialize(ref bytes, offset, pair.Value, formatterResolver);
            }
            return offset - start;
        }

        public CharacterDictionary Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
        {
            if (MessagePackBinary.IsNil(bytes, offset))
            {
                readSize = 1;
                return null;
            }
            var start = offset;
            var formatter = formatterResolver.GetFormatterWithVerify<Character>();
            int size;
            var count = MessagePackBinary.ReadMapHeader(bytes, offset, out size);
            offset += size;
            var result = new CharacterDictionary(count);
            for (int i = 0; i < count; i++)
            {
                var key = MessagePackBinary.ReadString(bytes, offset, out size);
                offset += size;
                var character = formatter.Deserialize(bytes, offset, formatterResolver, out size);
                offset += size;
                result[key] = character;
            }
            readSize = offset - start;
            return result;
        }
    }
}
