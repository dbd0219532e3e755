using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Controller
{
    /// <summary>
    /// One binding of a device (ID, the game key and the physical key code), and the event raised
    /// when that binding is pressed, held or released. The hotkey files store the bindings; Type is
    /// filled in by the device that raises the event.
    /// </summary>
    public class InputEventArgs : EventArgs
    {
        public string ID { get; set; }

        public Key Key { get; set; }

        public KeyCode KeyCode { get; set; }

        [JsonIgnore]
        public InputType Type { get; set; }
    }
}
