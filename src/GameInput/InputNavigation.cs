using UnityEngine;
using UnityEngine.Serialization;

namespace Fenratro.GameInput
{
    /// <summary>
    /// Per-direction targets for keyboard and gamepad focus movement between menu items.
    /// </summary>
    [System.Serializable]
    public class InputNavigation : MonoBehaviour
    {
        // Specify the method of navigation.
        [FormerlySerializedAs("mode")]
        [SerializeField]
        public Mode m_Mode ;

        // The selectable object to select when pressing up.
        [FormerlySerializedAs("selectOnUp")]
        [SerializeField]
        public InputNavigation m_SelectOnUp ;

        // The selectable object to select when pressing down.
        [SerializeField]
        [FormerlySerializedAs("selectOnDown")]
        public InputNavigation m_SelectOnDown ;

        // The selectable object to select when pressing left.
        [FormerlySerializedAs("selectOnLeft")]
        [SerializeField]
        public InputNavigation m_SelectOnLeft ;

        // The selectable object to select when pressing right.
        [FormerlySerializedAs("selectOnRight")]
        [SerializeField]
        public InputNavigation m_SelectOnRight ;
        /// <summary>
        /// Has no FormerlySerializedAs attribute, unlike the fields above.
        /// </summary>
        public UIInputSelectable m_ParentInputSelectable ;

        /// <summary>
        /// A component cannot be made with new, so each read makes a new GameObject carrying one.
        /// </summary>
        public static InputNavigation defaultNavigation
        {
            get
            {
                var navigation = new GameObject(nameof(InputNavigation)).AddComponent<InputNavigation>();
                navigation.m_Mode = Mode.Automatic;
                return navigation;
            }
        }

        /// <summary>
        /// Automatic equals Horizontal | Vertical; Explicit is a separate bit.
        /// </summary>
        [System.Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

    }
}
