using System;

namespace Fenratro.Events
{
    /// <summary>
    /// The experience the party won in a battle, which the growing NPCs share.
    /// </summary>
    public class NpcExpEventArgs : EventArgs
    {
        public int Exp { get; set; }
    }
}
