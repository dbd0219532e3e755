/*
 * Encodes a Vector3 for MessagePack as a three-element array of singles. Serialize returns the
 * bytes written, and Deserialize reports the bytes consumed so the caller knows where the next
 * value starts.
 */
using MessagePack;
using MessagePack.Formatters;
using UnityEngine;

namespace Fenratro.Data.Converter
{
    /// <summary>
    /// Writes a Vector3 as the array [x, y, z].
    /// </summary>
    public class Vector3Formatter : IMessagePackFormatter<Vector3>
    {
        public int Serialize(ref byte[] bytes, int offset, Vector3 value, IFormatterResolver formatterResolver)
        {
            var start = offset;
            offset += MessagePackBinary.WriteArrayHeader(ref bytes, offset, 3);
            offset += MessagePackBinary.WriteSingle(ref bytes, offset, value.x);
            offset += MessagePackBinary.WriteSingle(ref bytes, offset, value.y);
            offset += MessagePackBinary.WriteSingle(ref bytes, offset, value.z);
            // This is the byte count of this value alone, measured from its start offset.
            return offset - start;
        }

        public Vector3 Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
        {
            var start = offset;
            int size;
            var count = MessagePackBinary.ReadArrayHeader(bytes, offset, out size);
            offset += size;
            var values = new float[3];
            // Every announced element is consumed even past three, so [1,2,3,4] reads all four but
            // gives (1, 2, 3). An array of two leaves z at 0.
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
            return new Vector3(values[0], values[1], values[2]);
        }
    }
}
