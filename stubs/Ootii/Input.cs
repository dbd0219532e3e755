// Stand-in for ootii's input source (not the product): the values the game feeds to the camera's input source are kept as they are set.
using UnityEngine;

namespace com.ootii.Input
{
    /// <summary>What a camera controller reads its input from.</summary>
    public interface IInputSource
    {
    }

    /// <summary>The input source that the camera reads; the game sets its view activator, right stick and triggers.</summary>
    public class UnityInputSource : MonoBehaviour, IInputSource
    {
        /// <summary>Which input turns the view; the game sets 0 or 2 and puts back the value it read.</summary>
        public int ViewActivator;

        /// <summary>The right stick's direction, fed in by the player state machine.</summary>
        public Vector2 RightJoyStickMove;

        /// <summary>The combined LT/RT trigger value, fed in by the player state machine.</summary>
        public float LTRTValue;
    }
}
