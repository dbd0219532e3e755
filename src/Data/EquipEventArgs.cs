using System;

namespace Fenratro.Data
{
    /// <summary>
    /// Put ItemEx in Character's Type slot (a null ItemEx empties the slot); NormalEventController
    /// does it and then calls CallBack.
    /// </summary>
    public class EquipEventArgs : EventArgs
    {
        public InventoryEx ItemEx { get; set; }

        public ICharacter Character { get; set; }

        public EquipType Type { get; set; }

        public Action CallBack { get; set; }
    }
}
