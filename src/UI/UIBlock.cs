using System;
using Fenratro.GameInput;

namespace Fenratro.UI
{
    /// <summary>
    /// An input block of a form: EnterBlock is raised when one of its items gets selected (by the
    /// keys or the pointer), so the form can switch its input state to the block.
    /// </summary>
    public class UIBlock : UISelectableWidget
    {
        private UIInputSelectable enterSource;

        public event Action EnterBlock;

        protected override void Awake()
        {
            base.Awake();
            enterSource = InputSelectable;
            enterSource.OnEnter += OnEnterBlock;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (enterSource != null)
            {
                enterSource.OnEnter -= OnEnterBlock;
            }
        }

        private void OnEnterBlock()
        {
            EnterBlock?.Invoke();
        }
    }
}
