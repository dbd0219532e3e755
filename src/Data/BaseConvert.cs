/*
 * Converts text cells to typed field values and back, for use with FileHelpers record classes.
 * Each converter's StringToField reads one text format, and its FieldToString writes a form that
 * the same reader accepts. Some converters reuse others: the Vector3 list delegates each item to
 * Vector3Converter, and the enum list delegates each item to EnumConverter. Dictionary converters
 * share one "(key,value)(key,value)" reader and writer, and subclasses plug in KeyParse,
 * ValueParse and CreateDictionary. Several readers treat "0" or empty text as an empty value.
 */
using Fenratro.Flow;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Fenratro.Data.Converter;
using Fenratro.Data.Converter.NodeParser;
using Fenratro.Utility;
using FileHelpers;
using UnityEngine;
using System.Globalization;
using UniRx.Async;
using Fenratro.Flow.Battle;
using Newtonsoft.Json;
using System.Diagnostics.Contracts;

namespace Fenratro.Data
{
    /// <summary>
    /// Reads three comma-separated floats as a Vector3, using the invariant culture so "1.5" always
    /// means one and a half.
    /// </summary>
    public class Vector3Converter : ConverterBase
    {
        /// <summary>
        /// Reads the three parts starting at index. Any failure, such as too few parts or a part
        /// that is not a number, yields Vector3.zero instead of an exception.
        /// </summary>
        public object StringToField(string[] from, int index = 0)
        {
            try
            {
                var x = float.Parse(from[index].Trim(), System.Globalization.CultureInfo.InvariantCulture);
                var y = float.Parse(from[index + 1].Trim(), System.Globalization.CultureInfo.InvariantCulture);
                var z = float.Parse(from[index + 2].Trim(), System.Globalization.CultureInfo.InvariantCulture);
                return new Vector3(x, y, z);
            }
            catch (Exception e)
            {
                return Vector3.zero;
            }
        }

        public override object StringToField(string from)
        {
            // Empty text and a lone "0" both mean zero. Any other text, for example "1.5, 2, -3",
            // splits into parts that the overload trims and parses to (1.5, 2, -3).
            if (string.IsNullOrEmpty(from) || from.Trim() == "0")
            {
                return Vector3.zero;
            }
            return StringToField(from.Split(','));
        }

        /// <summary>
        /// 以 <see cref="float.ToString"/> 搭配 InvariantCulture 進行轉換，不受地區設定影響。
        /// 因此可使用<see cref="FileHelperEngine"/>提供的 <see cref="FileHelperEngine.WriteFile(string)"/>方法。
        /// </summary>
        /// <param name="from"></param>
        /// <returns></returns>
        public override string FieldToString(object from)
        {
            var data = (Vector3)from;
            // Parts use the invariant culture so the decimal mark is always a dot and reads back
            // as one part.
            return data.x.ToString(CultureInfo.InvariantCulture) + ", " + data.y.ToString(CultureInfo.InvariantCulture) + ", " + data.z.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class JsonConverter<T> : ConverterBase
    {
        /// <summary>
        /// The whole cell is JSON for T. Writing uses Json.NET's default settings.
        /// </summary>
        public override object StringToField(string from)
        {
            Type type = typeof(T);
            return JsonConvert.DeserializeObject(from, type);
        }

        public override string FieldToString(object from)
        {
            return JsonConvert.SerializeObject(from);
        }
    }

    /// <summary>
    /// TSetting supplies the Json.NET settings used for both reading and writing.
    /// </summary>
    public class JsonConverter<T, TSetting> : ConverterBase
        where TSetting : JsonSerializerSettings, new()
    {
        JsonSerializerSettings setting;

        public JsonConverter()
        {
            // One settings instance is created per converter and reused for every cell it handles.
            setting = Activator.CreateInstance<TSetting>();
        }

        public override object StringToField(string from)
        {
            return JsonConvert.DeserializeObject<T>(from, setting);
        }

        public override string FieldToString(object from)
        {
            return JsonConvert.SerializeObject(from, setting);
        }
    }

    /// <summary>
    /// Stores a node graph in a cell. Reading builds a new T and sets its Output to the parsed
    /// node. Writing produces "0" when there is nothing worth storing.
    /// </summary>
    public abstract class NodeGraphConverter<T> : FileHelpers.ConverterBase
        where T : INodeGraph, new()
    {
        private const string EmptyString = "0";

        /// <summary>
        /// Subclasses decide whether an output node holds enough content to be written; false makes
        /// the cell "0".
        /// </summary>
        protected abstract bool CheckOutput(IOutput output);

        public override object StringToField(string from)
        {
            // Any text starting with "0", not only "0" itself, reads as no graph.
            if (from == EmptyString || from.StartsWith("0"))
            {
                return null;
            }
            // The node is parsed with FastOutputNodeConvert, while writing uses
            // OutputNodeConvert.Serialize.
            var temp = FastOutputNodeConvert.Deserialize(from, false);
            T flowGraph = new T();
            flowGraph.Output = temp as IOutput;
            return flowGraph; ;
        }

        public override string FieldToString(object from)
        {
            if (from == null) return EmptyString;
            var graph = from as INodeGraph;
            if (graph.Output == null) return EmptyString;
            // A graph whose output node fails the subclass check is written as "0", so the next
            // read gives null.
            if (CheckOutput(graph.Output))
            {
                return OutputNodeConvert.Serialize(graph.Output);
            }
            else
                return EmptyString;
        }
    }

    public class BaseFlowGraphConverter : NodeGraphConverter<BaseFlowGraph>
    {
        /// <summary>
        /// A LogicalNode with no inputs, or a MultiAction with no actions, counts as empty. Every
        /// other node type is always written.
        /// </summary>
        protected override bool CheckOutput(IOutput output)
        {
            switch (output)
            {
                case LogicalNode logicalNode:
                    if (logicalNode.inputListNode is null || logicalNode.inputListNode.Count == 0)
                    {
                        return false;
                    }
                    break;
                case MultiAction multiAction:
                    if (multiAction.actionListNode is null || multiAction.actionListNode.Count == 0)
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }
    }

    public class BattleBehaviourConverter : NodeGraphConverter<BattleBehaviourGraph>
    {
        /// <summary>
        /// An EventCollectionNode with no children counts as empty. Every other node type is always
        /// written.
        /// </summary>
        protected override bool CheckOutput(IOutput output)
        {
            switch (output)
            {
                case EventCollectionNode eventCollectionNode:
                    if (eventCollectionNode.child is null || eventCollectionNode.child.Count == 0)
                    {
                        return false;
                    }
                    break;
            }
            return true;
        }
    }

    public class StringArrayConverter : ConverterBase
    {
        /// <summary>
        /// One builder is shared by every instance of this converter and is cleared at the start of
        /// each write.
        /// </summary>
        static StringBuilder sb = new StringBuilder();

        public override object StringToField(string from)
        {
            if (from.IsNullOrEmpty())
            {
                return null;
            }
            // Parts are trimmed, so " a, b" reads as ["a", "b"]. Null or empty text reads as null,
            // not as an empty array.
            var t = from.Split(',');
            for (int i = 0; i < t.Length; i++)
            {
                t[i] = t[i].Trim();
            }
            return t;
        }

        public override string FieldToString(object from)
        {
            sb.Clear();
            if (from == null)
            {
                return string.Empty;
            }
            var array = from as string[];
            if (array.Length == 0)
            {
                return string.Empty;
            }
            // Parts are joined with a bare comma. A null or empty array writes an empty cell.
            sb.Append(array[0]);
            for (int i = 1; i < array.Length; i++)
            {
                sb.Append(',');
                sb.Append(array[i]);
            }
            return sb.ToString();
        }
    }

    public class StringListConverter : ConverterBase
    {
        public override object StringToField(string from)
        {
            var listString = new List<string>();
            // There is no empty check here, so an empty cell yields a list holding one empty
            // string.
            var temp = from.Split(',');
            listString.AddRange(temp);
            for (int i = 0; i < listString.Count; i++)
            {
                listString[i] = listString[i].Trim();
            }
            return listString;
        }

        public override string FieldToString(object from)
        {
            var result = string.Empty;
            if (from == null)
            {
                return result;
            }
            var tList = from as List<string>;
            if (tList.Count == 0)
            {
                return result;
            }
            else if (tList.Count == 1)
            {
                return tList[0];
            }
            foreach (var t in tList)
            {
                result += t + ",";
            }
            // Drops the trailing comma, so ["a", "b"] writes "a,b".
            result = result.Substring(0, result.Length - 1);
            return result;
        }
    }

    public class FloatArrayConverter : ConverterBase
    {
        public override object StringToField(string from)
        {
            var strs = from.Split(',');
            float[] floats = new float[strs.Length];
            for (int i = 0; i < strs.Length; i++)
            {
                // A part that fails to parse keeps the array's default of 0, so "1, x, 3" reads as
                // [1, 0, 3].
                if (float.TryParse(strs[i].Trim(), out var temp))
                {
                    floats[i] = temp;
                }
            }
            return floats;
        }

        public override string FieldToString(object from)
        {
            if (from is float[] args)
            {
                if (args.Length == 0)
                {
                    return string.Empty;
                }
                // "0.##" keeps at most two decimals and drops trailing zeros, so [1.256, 2] writes
                // "1.26, 2".
                string result = string.Format("{0:0.##}", args[0]);
                for (int i = 1; i < args.Length; i++)
                {
                    result += string.Format(", {0:0.##}", args[i]);
                }
                return result;
            }
            else
            {
                return string.Empty;
            }
        }
    }

    public class Vector3ListConverter : ConverterBase
    {
        static Vector3Converter converter = new Vector3Converter();

        public override object StringToField(string from)
        {
            List<Vector3> vector3s = new List<Vector3>();
            // The first and last characters are cut as the outer parentheses, so "(1,2,3),(4,5,6)"
            // becomes "1,2,3*4,5,6" and splits into one string per vector.
            string[] strings = from.Substring(1, from.Length - 2).Replace("),(", "*").Split('*');
            foreach (var str in strings)
            {
                var v = (Vector3)converter.StringToField(str);
                vector3s.Add(v);
            }
            return vector3s;
        }

        public override string FieldToString(object from)
        {
            var vector3s = from as List<Vector3>;
            string result = string.Empty;
            foreach (var v in vector3s)
            {
                result += "(" + converter.FieldToString(v) + "),";
            }
            // An empty list writes an empty cell; otherwise this cuts the final comma.
            if (result.Length > 0)
                result = result.Substring(0, result.Length - 1);
            return result;
        }
    }

    public class EnumConverter<TEnum> : ConverterBase
    {
        public override object StringToField(string from)
        {
            // Enum.Parse accepts a member name or a numeric string, which lets the numbers written
            // by FieldToString read back.
            return (TEnum)Enum.Parse(typeof(TEnum), from);
        }

        public override string FieldToString(object from)
        {
            // Writes the numeric value, so a member whose value is 3 writes "3".
            if (from is TEnum || from is int)
            {
                return ((int)from).ToString();
            }
            else
            {
                return string.Empty;
            }
        }
    }

    public class EnumListConverter<TEnum> : ConverterBase
    {
        public override object StringToField(string from)
        {
            EnumConverter<TEnum> convent = new EnumConverter<TEnum>();
            List<TEnum> result = new List<TEnum>();
            // Each comma-separated part goes through EnumConverter, so "1,4" reads as the members
            // with values 1 and 4.
            from.Split(',').ForEach(s => result.Add((TEnum)convent.StringToField(s)));
            return result;
        }

        public override string FieldToString(object from)
        {
            EnumConverter<TEnum> converter = new EnumConverter<TEnum>();
            var result = string.Empty;
            if (from == null)
            {
                return result;
            }
            var tList = from as List<TEnum>;
            if (tList.Count == 0)
            {
                return result;
            }
            else if (tList.Count == 1)
            {
                return converter.FieldToString(tList[0]);
            }
            foreach (var t in tList)
            {
                result += converter.FieldToString(t) + ",";
            }
            result = result.Substring(0, result.Length - 1);
            return result;
        }
    }

    public class TimeRangeListConverter : ConverterBase
    {
        public override object StringToField(string from)
        {
            var result = new List<(int, int)>();
            string[] timePairs = from.Split(',');
            foreach (var s in timePairs)
            {
                // Each pair is "start-end", so "0-10, 20-30" reads as [(0, 10), (20, 30)].
                var pair = s.Trim().Split('-');
                var t0 = int.Parse(pair[0].Trim());
                var tn = int.Parse(pair[1].Trim());
                var t = (t0, tn);
                result.Add(t);
            }
            return result;
        }

        public override string FieldToString(object from)
        {
            var list = from as List<(int, int)>;
            string result = string.Empty;
            if (list != null && list.Count > 0)
            {
                foreach (var l in list)
                {
                    result += l.Item1 + "-" + l.Item2 + ", ";
                }
                // Cuts the final ", " that the loop leaves behind.
                result = result.Substring(0, result.Length - 2);
            }
            return result;
        }
    }

    public class ValueTupleIntConverter : ConverterBase
    {
        public override object StringToField(string from)
        {
            // "5" reads as (5, 0) because a missing second part stays 0, and "5, 7" reads as (5,
            // 7).
            var strs = from.Split(',');
            int t0 = int.Parse(strs[0].Trim());
            int tn = 0;
            if (strs.Length > 1)
            {
                tn = int.Parse(strs[1].Trim());
            }
            return (t0, tn);
        }

        public override string FieldToString(object from)
        {
            var tValue = ((int, int))from;

            return tValue.Item1 + "," + tValue.Item2;
        }
    }

    public class ColorConverter : ConverterBase
    {
        /// <summary>
        /// Scale factor from a byte in 0 to 255 to a channel in 0 to 1.
        /// </summary>
        const float n = 1f / 255f;

        public override object StringToField(string from)
        {
            // Only the "#RRGGBBAA" form, nine characters, is read. Any other text gives white.
            if (from.Length == 9 && from[0] == '#')
            {
                // The eight hex digits hold the channels from high byte to low byte: red, green,
                // blue, alpha.
                int value = int.Parse(from.Substring(1, 8), NumberStyles.HexNumber);
                var color = Color.white;
                // Each step takes the low byte of what is left. For example, "#FF000080" gives
                // alpha 128/255 (about 0.5) and red 1.
                color.a = (byte)value * n;
                value >>= 8;
                color.b = (byte)value * n;
                value >>= 8;
                color.g = (byte)value * n;
                value >>= 8;
                color.r = (byte)value * n;
                return color;
            }
            return Color.white;
        }

        public override string FieldToString(object from)
        {
            var value = (Color)from;
            // Each channel times 255 is cut to a byte and packed as RRGGBBAA. "X8" writes the
            // packed int as eight hex digits, even when it is negative.
            int v = ((byte)(value.r * 255f) << 24) + ((byte)(value.g * 255f) << 16) + ((byte)(value.b * 255f) << 8) + (byte)(value.a * 255f);
            return "#" + v.ToString("X8");
        }
    }

    /// <summary>
    /// 字典轉換器的基類。
    /// </summary>
    /// <typeparam name="TKey">鍵的類型。</typeparam>
    /// <typeparam name="TValue">值的類型。</typeparam>
    public abstract class DictionaryConverter<TKey, TValue> : ConverterBase
    {
        /// <summary>
        /// 鍵的解析方式。
        /// </summary>
        protected abstract TKey KeyParse(string str);

        /// <summary>
        /// 值的解析方式。
        /// </summary>
        protected abstract TValue ValueParse(string str);

        /// <summary>
        /// Subclasses override this to give the dictionary its own key comparer.
        /// </summary>
        protected virtual Dictionary<TKey, TValue> CreateDictionary()
        {
            return new Dictionary<TKey, TValue>();
        }

        public override object StringToField(string from)
        {
            var dic = CreateDictionary();

            if (string.IsNullOrEmpty(from))
            {
                return dic;
            }
            // Text such as "(a,1)(b,2)" loses its outer parentheses, and each ")(" becomes a split
            // mark, giving "a,1" and "b,2".
            string[] pairs = from.Substring(1, from.Length - 2).Replace(")(", "*").Split('*');
            foreach (var s in pairs)
            {
                // Only the first two comma-separated parts of each pair are used.
                var pair = s.Split(',');
                var key = pair[0].Trim();
                var value = pair[1].Trim();
                // Dictionary.Add throws if two pairs parse to the same key.
                dic.Add(KeyParse(key), ValueParse(value));
            }
            return dic;
        }

        public override string FieldToString(object from)
        {
            var result = string.Empty;
            if (from == null)
            {
                return result;
            }
            var dic = from as Dictionary<TKey, TValue>;
            if (dic.Count == 0)
            {
                return result;
            }
            result += "(";
            foreach (var pair in dic)
            {
                // Keys and values are written with their ToString, so {a:1, b:2} first builds
                // "(a,1)(b,2)(".
                result += pair.Key + "," + pair.Value + ")(";
            }
            // Dropping the last character leaves "(a,1)(b,2)", the form that StringToField reads.
            result = result.Substring(0, result.Length - 1);
            return result;
        }

        protected int IntCoverter(string from)
        {
            // Text that is not an integer leaves result at 0.
            int.TryParse(from, out var result);
            return result;
        }
    }

    /// <summary>
    /// <para>鍵不為列舉的情況無法使用</para>
    /// <para>確保生成的字典包含指定列舉值的所有列舉型別</para>
    /// </summary>
    /// <typeparam name="TKey"></typeparam>
    public class EnumDictionaryConverter<TKey, TValue> : DictionaryConverter<TKey, TValue> where TKey : struct, Enum
    {
        /// <summary>
        /// 鍵為列舉時使用的比較器
        /// </summary>
        static EnumComparer comparer = new EnumComparer();

        /// <summary>
        /// 可以比較列舉的比較器
        /// </summary>
        class EnumComparer : IEqualityComparer<TKey>
        {
            public bool Equals(TKey x, TKey y)
            {
                return EnumsNET.Enums.Equals<TKey>(x, y);
            }

            /// <summary>
            /// Hashes an enum key by its 32-bit numeric value.
            /// </summary>
            public int GetHashCode(TKey obj)
            {
                return EnumsNET.Enums.ToInt32<TKey>(obj);
            }
        }

        /// <summary>
        /// Keys are compared with EnumComparer instead of the default comparer.
        /// </summary>
        protected override Dictionary<TKey, TValue> CreateDictionary()
        {
            return new Dictionary<TKey, TValue>(comparer);
        }

        /// <summary>
        /// 將對象轉換為字典，確保所有列舉值皆包含。
        /// </summary>
        public override object StringToField(string from)
        {
            // After the text is read, every member of TKey missing from it is added with the
            // default value. For example, "(A,5)" for members A and B gives {A: 5, B: 0} when the
            // value type is int.
            var dic = base.StringToField(from) as Dictionary<TKey, TValue>;
            var values = Enum.GetValues(typeof(TKey));
            foreach (TKey key in values)
            {
                if (!dic.ContainsKey(key))
                {
                    dic.Add(key, default);
                }
            }
            return dic;
        }

        protected override TKey KeyParse(string str)
        {
            // Key names are matched ignoring case, so "fire" and "Fire" parse to the same key.
            return EnumCoverter<TKey>(str);
        }

        protected override TValue ValueParse(string str)
        {
            // This base class ignores the value text and stores the default. Subclasses override
            // this method to read values.
            return default;
        }

        /// <summary>
        /// <para>列舉轉換。當Enum<c>T1</c>不為列舉時會回傳列舉型別的第一項。</para>
        /// </summary>
        protected T1 EnumCoverter<T1>(string from)
        {
            // Text that fails to parse gives default(T1). Two such keys in one cell collide on the
            // same key in Dictionary.Add.
            if (EnumsNET.NonGeneric.NonGenericEnums.TryParse(typeof(T1), from, true, out var result))
            {
                return (T1)result;
            }
            else
            {
                return default;
            }
        }
    }

    /// <summary>
    /// 生成字典物件的轉換器。鍵的型別為列舉。
    /// </summary>
    public class EnumIntDictionaryConverter<T> : EnumDictionaryConverter<T, int> where T : struct, Enum
    {
        /// <summary>
        /// A value that is not an integer reads as 0.
        /// </summary>
        protected override int ValueParse(string str)
        {
            return IntCoverter(str);
        }
    }

    /// <summary>
    /// Fixes the key enum to HurtType.
    /// </summary>
    public class HurtDictionaryConverter : EnumIntDictionaryConverter<HurtType>
    {
    }

    /// <summary>
    /// Fixes the key enum to CharacterProperty.
    /// </summary>
    public class CharacterPropertyDictionaryConverter : EnumIntDictionaryConverter<CharacterProperty>
    {
    }

    /// <summary>
    /// 生成字典物件的轉換器。鍵的型別為列舉。
    /// </summary>
    public class EquipDictionaryConverter : EnumDictionaryConverter<EquipType, string>
    {
        /// <summary>
        /// Values are kept as written, and members missing from the text get null.
        /// </summary>
        protected override string ValueParse(string str) => str;
    }

    /// <summary>
    /// 生成字典物件的轉換器。鍵的型別為列舉，值的型別為字串。
    /// </summary>
    public class EnumStringDictionaryConverter<T> : EnumDictionaryConverter<T, string> where T : struct, Enum
    {
        /// <summary>
        /// Values are kept as written, and members missing from the text get null.
        /// </summary>
        protected override string ValueParse(string str) => str;
    }

    /// <summary>
    /// 生成字典物件的轉換器。鍵為字串 <c>string</c>
    /// </summary>
    public class StringDictionaryConverter : DictionaryConverter<string, int>
    {
        /// <summary>
        /// Keys are kept as written, already trimmed by the base reader.
        /// </summary>
        protected override string KeyParse(string str)
        {
            return str;
        }

        protected override int ValueParse(string str)
        {
            return IntCoverter(str);
        }
    }
}
