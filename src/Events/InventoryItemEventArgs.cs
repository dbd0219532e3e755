using System;
using Fenratro.Data;
using Fenratro.Flow;

namespace Fenratro.Events
{
    /// <summary>
    /// Changes the count of an item in a character's inventory: State says how (add, take away,
    /// set to Count, clear). Handlers may change Count before the change is made.
    /// </summary>
    public class InventoryItemEventArgs : EventArgs
    {
        public Character Character { get; set; }
        public InventoryEx ItemEx { get; set; }
        public SetFlagAction.Method State { get; set; }
        public int Count { get; set; }
    }
}
