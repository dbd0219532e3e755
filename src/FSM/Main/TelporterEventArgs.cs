/*
 * Event arguments that carry one settable Unity Vector3 position to handlers.
 */
using UnityEngine;

namespace Fenratro.FSM.Main
{
    public class TelporterEventArgs : System.EventArgs
    {
        /// <summary>
        /// Defaults to Vector3.zero if never assigned.
        /// </summary>
        public Vector3 Position { get; set; }
    }
}
