using Fenratro.Data.Converter.NodeParser;
using Fenratro.Flow;
using MessagePack;
using MessagePack.Formatters;

namespace Fenratro.Data.Converter
{
    /// <summary>
    /// Writes a flow node (and the nodes it holds) as its text form, e.g.
    /// SetFlagAction(flagName: "met", value: 1), and reads it back.
    /// </summary>
    public class OutputNodeFormatter<T> : IMessagePackFormatter<T> where T : OutputNode, IOutput
    {
        public int Serialize(ref byte[] bytes, int offset, T value, IFormatterResolver formatterResolver)
        {
            var output = value as IOutput;
            if (output == null)
            {
                return MessagePackBinary.WriteNil(ref bytes, offset);
            }
            return MessagePackBinary.WriteString(ref bytes, offset, OutputNodeConvert.Serialize(output));
        }

        public T Deserialize(byte[] bytes, int offset, IFormatterResolver formatterResolver, out int readSize)
        {
            if (MessagePackBinary.IsNil(bytes, offset))
            {
                readSize = 1;
                return null;
            }
            var text = MessagePackBinary.ReadString(bytes, offset, out readSize);
            return FastOutputNodeConvert.Deserialize(text, true) as T;
        }
    }
}
