/*
 * Encodes a Vector2 for MessagePack as a two-element array of singles. Serialize returns the
 * number of bytes written, and Deserialize reports the bytes consumed so the caller can continue
 * reading after the value.
 */
using MessagePack;
using MessagePack.Formatters;
using UnityEngine;

namespace Fenratro.Data.Converter
{
    /// <summary>
    /// Writes a Vector2 as the array [x, y].
    /// </summary>
    public class Vector2Formatter : IMessagePackFormatter<Vector2>
    {
        public int Serialize(ref byte[] bytes, int offset, Vector2 value, IFormatterResolver formatterResolver)
        {
            var start = offset;
            offset += MessagePackBinary.WriteArrayHeader(ref bytes, offset, 2);
            offset += MessagePackBinary.WriteSingle(ref bytes, offset, value.x);
            offset += MessagePackBinary.WriteSingle(ref bytes, offset, value.y);
            // Returns the byte count measured from where this value began, not the new offset.
            return offset - start;
        }

        public Vector2 Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
        {
            var start = offset;
            int size;
            var count = MessagePackBinary.ReadArrayHeader(bytes, offset, out size);
            offset += size;
            var values = new float[2];
            // Every element the header announces is read so that readSize stays correct, but only
            // the first two are kept. A shorter array leaves the missing axes at 0: [4] gives (4,
            // 0).
            for (int i = 0; i < count; i++)
            {
                var value = MessagePackBinary.ReadSingle(bytes, offset, out size);
                offset += size;
                if (i < values.Length)
                {
                    values[i] = value;
                }
            }
            readSize = offset - start;
            return new Vector2(values[0], values[1]);
        }
    }
}
