using System;

namespace Fenratro.Events
{
    /// <summary>
    /// A short notice for the player: its kind, and the names and value the notice text shows.
    /// </summary>
    public class HintEventArgs : EventArgs
    {
        public HintType Type { get; set; }
        public string StringName { get; set; }
        public string StateName { get; set; }
        public string Value { get; set; }
    }
}
