/*
 * Exchanges the values held by two variables of any one type in place.
 */
namespace Fenratro.Utility
{
    /// <summary>
    /// Small general helpers.
    /// </summary>
    public static class Utilities
    {
        public static void Swap<T>(ref T a, ref T b)
        {
            // The old value of a is kept here, since the next line overwrites it.
            T temp = a;
            a = b;
            b = temp;
        }
    }
}
