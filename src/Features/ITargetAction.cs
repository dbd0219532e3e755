using Fenratro.Data;

namespace Fenratro.Features
{
    /// <summary>
    /// An action offered on a targeted entity.
    /// </summary>
    public interface ITargetAction
    {
        MouseClickType Type { get; }

        /// <summary>
        /// Runs the action and gives its result.
        /// </summary>
        object Invoke();
    }
}
