using Fenratro.Controller;
using UnityEngine.EventSystems;

namespace Fenratro.GameInput
{
    /// <summary>
    /// The event data of a game key given to a UI element, as the event system hands pointer data
    /// to one.
    /// </summary>
    public class KeyEventData : BaseEventData
    {
        public Key Key { get; set; }

        public KeyEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }
    }
}
