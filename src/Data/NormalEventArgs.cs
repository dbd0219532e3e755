using System;

namespace Fenratro.Data
{
    /// <summary>
    /// Use one of ItemEx (medicine, food, …) on Character; NormalEventController does it.
    /// </summary>
    public class NormalEventArgs : EventArgs
    {
        public InventoryEx ItemEx { get; set; }

        public ICharacter Character { get; set; }
    }
}
