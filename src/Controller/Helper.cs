using System.Collections.Generic;

namespace Fenratro.Controller
{
    /// <summary>
    /// Uses a list as a stack whose top is the last element.
    /// </summary>
    public static class Helper
    {
        public static void Push<T>(List<T> list, T item)
        {
            list.Add(item);
        }

        /// <summary>
        /// Removes and returns the top, or the default value when the list is empty.
        /// </summary>
        public static T Pop<T>(List<T> list)
        {
            if (list.Count == 0)
                return default(T);

            var top = list[list.Count - 1];
            list.RemoveAt(list.Count - 1);
            return top;
        }

        /// <summary>
        /// The top, or the default value when the list is empty.
        /// </summary>
        public static T Peek<T>(List<T> list)
        {
            return list.Count == 0 ? default(T) : list[list.Count - 1];
        }
    }
}
