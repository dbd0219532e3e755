/*
 * Converts table cells to and from structured field values for FileHelpers records.
 * EnumIntArrayConverter turns text like "(Key,Value)(Key,Value)" into an EnumArray of ints, and
 * writes back only the nonzero entries. FormulaConverter wraps the raw expression text in a
 * Formula. SelectorConverter reads and writes skill-range text such as "circle : { pos }, min,
 * max" as UnitSelector subclasses, and hands the position part to a Vector3Converter.
 * IgnoreCastBoolConverter reads "true" in any letter case as true and writes booleans in upper
 * case.
 */
using FileHelpers;
using Fenratro.Battle;
using Fenratro.Flow;
using Fenratro.Utility;
using System.Text;
using UnityEngine;

namespace Fenratro.Data
{
    /// <summary>
    /// 資料表的欄位為Enum[陣列] -> Array[陣列]
    /// </summary>
    public class EnumIntArrayConverter<TEnum> : ConverterBase
        where TEnum : struct, System.Enum
    {
        /// <summary>
        /// One builder is shared by every call for the same TEnum, because a static field in a
        /// generic class exists once per closed type. FieldToString clears it before each use.
        /// </summary>
        private static StringBuilder sb = new StringBuilder();

        /// <summary>
        /// Scans for "(name,number)" groups in any order. For example, "(Fire,3)(Water,2)" sets
        /// arr[Fire]=3 and arr[Water]=2. Enum members that are not listed keep the EnumArray's
        /// default. Empty or null text gives null instead of an empty array.
        /// </summary>
        public override object StringToField(string from)
        {
            if (string.IsNullOrEmpty(from)) return null;

            var min = EnumCacheFor<TEnum>.MinValue;
            EnumArray<TEnum, int> arr = new EnumArray<TEnum, int>();

            // After a group is read, i is moved to its closing ')' so the loop's increment resumes
            // right after it. Text between groups is skipped.
            for (int i = 0; i < from.Length; i++)
            {
                if (from[i] == '(')
                {
                    // Here ind always equals i, because from[i] is '('. If the comma or the ')' is
                    // missing, i has already advanced, and the scan continues from there without
                    // writing a value.
                    int ind = from.IndexOf('(', i);

                    if (ind == -1)
                        continue;

                    i = ind;
                    int end = from.IndexOf(',', ind);
                    if (end == -1)
                        continue;

                    i = end;
                    int end2 = from.IndexOf(')', i);
                    if (end2 == -1)
                        continue;

                    i = end2;

                    // str1 is the text between '(' and ',', and str2 is the text between ',' and
                    // ')'. Neither is trimmed before parsing.
                    var str1 = from.Substring(ind + 1, (end - ind - 1));
                    var str2 = from.Substring(end + 1, end2 - end - 1);

                    // An unknown name resolves to the enum's minimum value. A value that is not an
                    // integer becomes 0.
                    var key = (TEnum)ParseObject(str1);
                    var value = ParseInt(str2);

                    arr[key] = value;
                }
            }
            return arr;
        }

        /// <summary>
        /// Walks the enum members in EnumCacheFor's order and emits a "(name,value)" group only for
        /// entries that are not zero. An array with every entry at zero therefore writes an empty
        /// string.
        /// </summary>
        public override string FieldToString(object from)
        {
            if (from == null)
                return string.Empty;

            var arr = from as EnumArray<TEnum, int>;
            var list = EnumCacheFor<TEnum>.Members;

            if (arr == null)
                return "";

            sb.Clear();
            for (int i = 0; i < list.Count; i++)
            {
                if (arr[list[i].value] != 0)
                {
                    sb.Append('(');
                    sb.Append(list[i].name);
                    sb.Append(',');
                    sb.Append(arr[i]);
                    sb.Append(')');
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Parses the enum name with EnumsNET's non-generic TryParse and falls back to
        /// EnumCacheFor&lt;TEnum&gt;.MinValue when the name is not recognised.
        /// </summary>
        private object ParseObject(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }
            if (EnumsNET.NonGeneric.NonGenericEnums.TryParse(typeof(TEnum), str, out object item))
            {
                return EnumsNET.NonGeneric.NonGenericEnums.ToObject(typeof(TEnum), item);
            }
            return EnumCacheFor<TEnum>.MinValue;
        }
        /// <summary>
        /// Uses the current culture's Int32.TryParse. Malformed or overflowing text yields 0 rather
        /// than throwing.
        /// </summary>
        private int ParseInt(string str)
        {
            if (System.Int32.TryParse(str, out int value))
            {
                return value;
            }
            return 0;
        }
    }

    /// <summary>
    /// The Formula's Expression string is the whole stored cell. Null writes as an empty string.
    /// </summary>
    public class FormulaConverter : ConverterBase
    {
        public override string FieldToString(object from)
        {
            if(from != null)
            {
                return (from as Formula).Expression;
            }
            return string.Empty;
        }

        public override object StringToField(string from)
        {
            return new Formula(from);
        }
    }

    /// <summary>
    /// One static Vector3Converter is reused by all instances for the position part.
    /// </summary>
    public class SelectorConverter : ConverterBase
    {
        private static Vector3Converter converter = new Vector3Converter();

        /// <summary>
        /// Writes the full type keyword, the position in braces, then the type's numeric
        /// parameters, comma separated. For example, a CircleSelector writes "circle : { v3 }, min,
        /// max". Types not matched below fall to "single" with MinRange and Range.
        /// </summary>
        public override string FieldToString(object from)
        {
            if (from == null)
            {
                return string.Empty;
            }

            var selc = from as UnitSelector;

            string v3 = converter.FieldToString(selc.Position);

            string str = string.Empty;

            // Type patterns are tested top to bottom, so a selector type that derives from another
            // listed type must appear before it to get its own format.
            switch (selc)
            {
                case SegmentSelector s:

                    str += $"sector : {{ {v3} }}, ";
                    str += $"{s.MinRadius}, ";
                    str += $"{s.MaxRadius}, ";
                    str += $"{s.Direction}, ";
                    str += $"{s.Degree}";
                    break;
                case MovableCircleSelector m:

                    str += $"movecircle : {{ {v3} }}, ";
                    str += $"{m.MinRadius}, ";
                    str += $"{m.MaxRadius}";
                    break;
                case CircleSelector c:

                    str += $"circle : {{ {v3} }}, ";
                    str += $"{c.MinRadius}, ";
                    str += $"{c.MaxRadius}";
                    break;
                case ChargeSelector cr:

                    str += $"charge : {{ {v3} }}, ";
                    str += $"{cr.MinLength}, ";
                    str += $"{cr.MaxLength}, ";
                    str += $"{cr.Direction}, ";
                    str += $"{cr.Width}";
                    break;
                case RectangleSelector r:

                    str += $"rect : {{ {v3} }}, ";
                    str += $"{r.MinLength}, ";
                    str += $"{r.MaxLength}, ";
                    str += $"{r.Direction}, ";
                    str += $"{r.Width}";
                    break;
                case MoveSelector mr:

                    str += $"move : {{ {v3} }}, ";
                    str += $"{mr.MinRange}, ";
                    str += $"{mr.Range}";
                    break;
                case BlinkSelector bs:
                    str += $"blink : {{ {v3} }}, ";
                    str += $"{bs.MinRange}, ";
                    str += $"{bs.Range}";
                    break;
                case UnitAirSelector us:
                    str += $"air : {{ {v3} }}, ";
                    str += $"{us.MinRange}, ";
                    str += $"{us.Range}";
                    break;
                default:
                    str += $"single : {{ {v3} }}, ";
                    str += $"{selc.MinRange}, ";
                    str += $"{selc.Range}";
                    break;
            }

            return str;
        }

        /// <summary>
        /// Expects "kind : { x,y,z }, a, b, ...". Empty text or "0" gives a default UnitSelector.
        /// The short aliases (c, mc, s, r, ch, m) are accepted here, but FieldToString always
        /// writes the full names.
        /// </summary>
        public override object StringToField(string from)
        {
            if (from.IsNullOrEmpty() || from == "0")
            {
                return new UnitSelector();
            }

            UnitSelector selector = null;
            // str[0] is the kind and str[1] is the rest. The brace-delimited Vector3 text is
            // picked out by the Select extension and parsed by the shared Vector3Converter.
            string[] str = from.Split(':');
            string v3Str = str[1].Select('{', '}');

            Vector3 pos = (Vector3)converter.StringToField(v3Str);

            // Skips past '}' and the comma after it, so only the numeric parameters remain. For
            // example, " { 0,0,0 }, 1, 5" leaves " 1, 5", which gives args [1, 5].
            int end = str[1].IndexOf('}');
            end = str[1].IndexOf(',', end + 1);

            var param = str[1].Substring(end + 1).Split(',');

            var args = new float[param.Length];

            for (int i = 0; i < args.Length; i++)
            {
                // The invariant culture keeps '.' as the decimal separator whatever the machine's
                // locale is.
                args[i] = float.Parse(param[i].Trim(), System.Globalization.CultureInfo.InvariantCulture);
            }

            // Each kind reads a fixed number of leading args. Sector, rect and charge use four,
            // and the others use two.
            switch (str[0].Trim().ToLower())
            {
                case "c":
                case "circle":
                    selector = new CircleSelector { MinRadius = args[0], MaxRadius = args[1] };
                    break;
                case "mc":
                case "movecircle":
                    selector = new MovableCircleSelector { MinRadius = args[0], MaxRadius = args[1] };
                    break;
                case "s":
                case "sector":
                    selector = new SegmentSelector { MinRadius = args[0], MaxRadius = args[1], Direction = args[2], Degree = args[3] };
                    break;
                case "r":
                case "rect":
                    selector = new RectangleSelector { MinLength = args[0], MaxLength = args[1], Direction = args[2], Width = args[3] };
                    break;
                case "ch":
                case "charge":
                    selector = new ChargeSelector { MinLength = args[0], MaxLength = args[1], Direction = args[2], Width = args[3] };
                    break;
                case "m":
                case "move":
                    selector = new MoveSelector { MinRange = args[0], Range = args[1] };
                    break;
                case "single":
                    selector = new UnitSelector { MinRange = args[0], Range = args[1] };
                    break;
                case "air":
                    selector = new UnitAirSelector { MinRange = args[0], Range = args[1] };
                    break;
                case "blink":
                    selector = new BlinkSelector { MinRange = args[0], Range = args[1] };
                    break;
                // An unknown kind is logged, but it still produces a plain UnitSelector with the
                // parsed position.
                default:
                    selector = new UnitSelector();
                    Logger.LogError("技能範圍解析錯誤 " + from + " !!");
                    break;
            }

            selector.Position = pos;
            return selector;
        }
    }

    /// <summary>
    /// Stores the flag as "TRUE"/"FALSE" text and accepts any letter case on read.
    /// </summary>
    public class IgnoreCastBoolConverter : ConverterBase
    {
        public override object StringToField(string from)
        {
            // Any text other than "true" (ignoring case), including "1" or "yes", parses as false.
            return from.Equals("true", System.StringComparison.OrdinalIgnoreCase) ? true : false;
        }
        public override string FieldToString(object from)
        {
            // bool.ToString gives "True" or "False", and ToUpper turns these into "TRUE" or
            // "FALSE".
            return from.ToString().ToUpper();
        }
    }

}
