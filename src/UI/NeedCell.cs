/*
 * Holds an inventory item together with a have count and a need count.
 */
using Fenratro.Data;

namespace Fenratro.UI
{
    public class NeedCell
    {
        public InventoryItem Item { get; set; }
        public int HaveCount { get; set; }
        public int NeedCount { get; set; }
    }
}
