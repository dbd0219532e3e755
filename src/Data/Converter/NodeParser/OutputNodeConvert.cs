using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Fenratro.Flow;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Data.Converter.NodeParser
{
    /// <summary>
    /// Writes a flow graph in its text form, the one FastOutputNodeConvert reads: a node is its
    /// type name and, in parentheses, each serialized member whose value differs from a new
    /// node's, e.g. SetFlagAction(flagName: "met", value: 1).
    /// </summary>
    public static class OutputNodeConvert
    {
        /// <summary>
        /// Returns the text of one output; a value that is not a node is written in its plain form,
        /// e.g. a list as [1, 2].
        /// </summary>
        public static string Serialize(IOutput output)
        {
            var sb = new StringBuilder();
            Write(sb, output);
            return sb.ToString();
        }

        /// <summary>
        /// Public fields and those marked SerializeField or JsonProperty, base class first; none
        /// marked JsonIgnore.
        /// </summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            // A stack turns the walk up the base chain around, so base-class fields come out
            // before the derived class's own.
            var chain = new Stack<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                chain.Push(t);
            foreach (var t in chain)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool marked = field.IsDefined(typeof(SerializeField), true) || field.IsDefined(typeof(JsonPropertyAttribute), true);
                    // Readonly fields are left out, since a reader could not set them back.
                    if ((field.IsPublic || marked) && !field.IsInitOnly && !field.IsDefined(typeof(JsonIgnoreAttribute), true)
                        && !field.Name.Contains("<"))
                        yield return field;
                }
            }
        }

        private static void Write(StringBuilder sb, object value)
        {
            switch (value)
            {
                case null:
                    sb.Append("null");
                    break;
                // Strings must stay ahead of the IEnumerable case, which would otherwise write
                // them as a list of characters.
                case string text:
                    // Backslashes are escaped first so the ones added for quotes are not doubled
                    // again: a"b is written as "a\"b".
                    sb.Append('"').Append(text.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t")).Append('"');
                    break;
                case bool flag:
                    sb.Append(flag ? "true" : "false");
                    break;
                case Enum member:
                    // A value with no single name, such as combined flags, is written as its
                    // number, so no "A, B" list enters the comma-separated text.
                    sb.Append(Enum.IsDefined(member.GetType(), member) ? member.ToString() : Convert.ToInt64(member).ToString(CultureInfo.InvariantCulture));
                    break;
                case float number:
                    // "R" writes enough digits for the float to read back to the same value, and
                    // the invariant culture keeps 0.5 from becoming 0,5.
                    sb.Append(number.ToString("R", CultureInfo.InvariantCulture));
                    break;
                case double number:
                    sb.Append(number.ToString("R", CultureInfo.InvariantCulture));
                    break;
                // Without the IsPrimitive test, decimal and DateTime would land here; they fall
                // through to the later cases instead.
                case IConvertible number when value.GetType().IsPrimitive:
                    sb.Append(number.ToString(CultureInfo.InvariantCulture));
                    break;
                // Nodes are matched before IEnumerable, so a node type that is also enumerable is
                // still written as a node.
                case OutputNode node:
                    WriteNode(sb, node);
                    break;
                case IEnumerable list:
                    sb.Append('[');
                    bool first = true;
                    foreach (var item in list)
                    {
                        if (!first)
                            sb.Append(", ");
                        first = false;
                        Write(sb, item);
                    }
                    sb.Append(']');
                    break;
                default:
                    // Any other object is written in braces with all of its serialized members,
                    // because no fresh instance is given to compare against.
                    sb.Append('{');
                    WriteMembers(sb, value, null);
                    sb.Append('}');
                    break;
            }
        }

        private static void WriteNode(StringBuilder sb, OutputNode node)
        {
            var type = node.GetType();
            sb.Append(TypeName(type)).Append('(');
            // A newly made node serves as the baseline for skipping default members; the type
            // needs a parameterless constructor, which may be non-public.
            WriteMembers(sb, node, Activator.CreateInstance(type, true));
            sb.Append(')');
        }

        private static void WriteMembers(StringBuilder sb, object value, object fresh)
        {
            bool first = true;
            foreach (var field in SerializedFields(value.GetType()))
            {
                var member = field.GetValue(value);
                // Comparing the text forms compares lists and nested objects by content, so an
                // empty list on both sides is left out.
                if (fresh != null && Serialize(member) == Serialize(field.GetValue(fresh)))
                    continue;
                if (!first)
                    sb.Append(", ");
                first = false;
                sb.Append(field.Name).Append(": ");
                Write(sb, member);
            }
        }

        private static string Serialize(object value)
        {
            var sb = new StringBuilder();
            Write(sb, value);
            return sb.ToString();
        }

        private static string TypeName(Type type)
        {
            if (!type.IsGenericType)
                return type.Name;
            // Drops the arity suffix and writes the arguments, e.g. Dictionary`2 of string and int
            // becomes Dictionary<String, Int32>.
            var name = type.Name.Substring(0, type.Name.IndexOf('`'));
            return name + "<" + string.Join(", ", type.GetGenericArguments().Select(TypeName)) + ">";
        }
    }
}
