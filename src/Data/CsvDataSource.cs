/*
 * Builds a table of T rows keyed by Id from tab-separated UTF-8 text. The column list is worked
 * out once per T by reflection and shared by every table of that type. The constructor splits the
 * bytes into numbered data lines, parses each line by cell position into a new T, and stores it
 * under its Id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using FileHelpers;

namespace Fenratro.Data
{
    /// <summary>
    /// One table read from tab-separated text: a header line, then a row per line with the
    /// FieldOrder members of T and its bases in order. FieldHidden members are skipped, a
    /// FieldConverter turns its cell into the value, and an empty cell leaves the default. A cell
    /// that cannot be read raises ConvertException with its line, column and field.
    /// </summary>
    public class CsvDataSource<T> : Dictionary<string, T> where T : Item
    {
        protected class Column
        {
            public MemberInfo Member;
            public Type Type;
            public ConverterBase Converter;

            /// <summary>
            /// Member is always a FieldInfo or a PropertyInfo because ReadColumns admits nothing
            /// else, so this cast holds.
            /// </summary>
            public void Set(object item, object value)
            {
                if (Member is FieldInfo field)
                    field.SetValue(item, value);
                else
                    ((PropertyInfo)Member).SetValue(item, value);
            }
        }

        /// <summary>
        /// Computed once for each closed T when the type is first used, then shared by all its
        /// instances.
        /// </summary>
        protected static readonly Column[] Columns = ReadColumns();

        public CsvDataSource(byte[] data)
        {
            var lines = SplitLines(data);
            for (int i = 0; i < lines.Count; i++)
            {
                Add(ParseLine(lines[i].Key, lines[i].Value));
            }
        }

        protected void Add(T item)
        {
            // Rows without an Id are dropped. A repeated Id overwrites the earlier row, so the
            // last one wins.
            if (item != null && item.Id != null)
                this[item.Id] = item;
        }

        private static Column[] ReadColumns()
        {
            var members = new List<KeyValuePair<int, Column>>();
            // Walks from T up through its bases so that columns declared on a base class, even
            // private ones, are found. DeclaredOnly stops a member from being collected twice.
            for (var type = typeof(T); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (var member in type.GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!(member is FieldInfo) && !(member is PropertyInfo))
                        continue;
                    var order = member.GetCustomAttribute<FieldOrderAttribute>();
                    if (order == null || member.IsDefined(typeof(FieldHiddenAttribute)))
                        continue;
                    var converter = member.GetCustomAttribute<FieldConverterAttribute>();
                    members.Add(new KeyValuePair<int, Column>(order.Order, new Column
                    {
                        Member = member,
                        Type = member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType,
                        Converter = converter?.Converter,
                    }));
                }
            }
            // Sorts by FieldOrder across all levels: base orders 10 and 20 plus a subclass's 30
            // give columns 10, 20, 30. Cells map to array positions, not to order numbers, so gaps
            // such as 35 to 40 add no empty cell. OrderBy is stable, so equal orders keep their
            // discovery order, subclass first.
            return members.OrderBy(m => m.Key).Select(m => m.Value).ToArray();
        }

        /// <summary>
        /// The rows after the header line, each with its line number; blank lines are skipped.
        /// </summary>
        protected static List<KeyValuePair<int, string>> SplitLines(byte[] data)
        {
            var lines = new List<KeyValuePair<int, string>>();
            if (data == null)
                return lines;
            // Passing true lets a byte order mark choose the encoding; without a mark the text is
            // read as UTF-8.
            using (var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8, true))
            {
                string line;
                for (int number = 1; (line = reader.ReadLine()) != null; number++)
                {
                    if (number > 1 && line.Trim().Length > 0)
                        lines.Add(new KeyValuePair<int, string>(number, line));
                }
            }
            return lines;
        }

        protected static T ParseLine(int lineNumber, string line)
        {
            var cells = line.Split('\t');
            var item = (T)Activator.CreateInstance(typeof(T), true);
            // Cells beyond the last column are ignored, and a short row leaves its trailing
            // members at their defaults.
            for (int i = 0; i < Columns.Length && i < cells.Length; i++)
            {
                var column = Columns[i];
                // String cells keep their spaces while other cells are trimmed, so a cell of only
                // spaces counts as empty except in a string column.
                var cell = column.Type == typeof(string) ? cells[i] : cells[i].Trim();
                if (cell.Length == 0)
                    continue;
                object value;
                try
                {
                    value = column.Converter != null ? column.Converter.StringToField(cell) : ConvertCell(cell, column.Type);
                }
                catch (Exception e)
                {
                    // The column is reported one-based: the first cell is column 1.
                    throw new ConvertException(cell, column.Type, column.Member.Name, lineNumber, i + 1, e.Message, e);
                }
                column.Set(item, value);
            }
            return item;
        }

        private static object ConvertCell(string cell, Type type)
        {
            // A Nullable<int> column converts as int.
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string))
                return cell;
            // Enum names match in any case, and a numeric cell such as "2" also parses.
            if (type.IsEnum)
                return Enum.Parse(type, cell, true);
            // "1" gives true and "0" gives false. Anything else goes to bool.Parse, so "True"
            // gives true while "yes" throws and is reported by ParseLine.
            if (type == typeof(bool))
                return cell == "1" || (cell != "0" && bool.Parse(cell));
            return Convert.ChangeType(cell, type, CultureInfo.InvariantCulture);
        }
    }
}
