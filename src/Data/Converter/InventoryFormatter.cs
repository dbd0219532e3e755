using MessagePack;
using MessagePack.Formatters;

namespace Fenratro.Data.Converter
{
    /// <summary>
    /// Writes a bag as the array of its entries and reads it back into an Inventory (MessagePack
    /// would read a non-generic list's entries as maps).
    /// </summary>
    public class InventoryFormatter : IMessagePackFormatter<Inventory>
    {
        public int Serialize(ref byte[] bytes, int offset, Inventory value, IFormatterResolver formatterResolver)
        {
            if (value == null)
            {
                return MessagePackBinary.WriteNil(ref bytes, offset);
            }
            var start = offset;
            var formatter = formatterResolver.GetFormatterWithVerify<InventoryEx>();
            offset += MessagePackBinary.WriteArrayHeader(ref bytes, offset, value.Count);
            for (int i = 0; i < value.Count; i++)
            {
                offset += formatter.Serialize(ref bytes, offset, value[i], formatterResolver);
            }
            return offset - start;
        }

        public Inventory Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
        {
            if (MessagePackBinary.IsNil(bytes, offset))
            {
                readSize = 1;
                return null;
            }
            var start = offset;
            var formatter = formatterResolver.GetFormatterWithVerify<InventoryEx>();
            int size;
            var count = MessagePackBinary.ReadArrayHeader(bytes, offset, out size);
            offset += size;
            var result = new Inventory();
            for (int i = 0; i < count; i++)
            {
                var entry = formatter.Deserialize(bytes, offset, formatterResolver, out size);
                offset += size;
                if (entry != null)
                {
                    result.Add(entry);
                }
            }
            readSize = offset - start;
            return result;
        }
    }
}
