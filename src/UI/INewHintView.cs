using System;

namespace Fenratro.UI
{
    /// <summary>
    /// A form whose tab carries a "new" hint; the callback clears it when the form is left.
    /// </summary>
    public interface INewHintView
    {
        void OnViewExit(Action callback);
    }
}
