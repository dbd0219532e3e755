using System;
using Fenratro.Data;

namespace Fenratro.Events
{
    /// <summary>
    /// The player entered (Enter) or left the trigger box of an area.
    /// </summary>
    public class AreaEventEventArgs : EventArgs
    {
        public AreaItem Item { get; set; }
        public bool Enter { get; set; }
    }
}
