using System;

namespace Fenratro.Utility
{
    /// <summary>
    /// A time in cron form, "minute hour day month weekday": each field is "*", a number, a range
    /// "a-b" or a comma list of those. A text that is not one throws FormatException.
    /// </summary>
    public class CronSyntex
    {
        private static readonly int[][] Bounds = { new[] { 0, 59 }, new[] { 0, 23 }, new[] { 1, 31 }, new[] { 1, 12 }, new[] { 0, 6 } };

        public CronSyntex(string expression)
        {
            var parts = (expression ?? string.Empty).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 5)
                throw new FormatException("A cron time has five fields: " + expression);
            for (int i = 0; i < 5; i++)
                Parse(parts[i], Bounds[i][0], Bounds[i][1]);
        }

        private static void Parse(string field, int min, int max)
        {
            if (field == "*")
                return;
            foreach (var item in field.Split(','))
            {
                var range = item.Split('-');
                int from = int.Parse(range[0]);
                int to = range.Length > 1 ? int.Parse(range[1]) : from;
                if (range.Length > 2 || from < min || to > max || from > to)
                    throw new FormatException("Bad cron field " + field);
            }
        }
    }
}
