using UnityEngine;

namespace Fenratro.Animation
{
    /// <summary>
    /// Something that runs on its own, or on behalf of a game object.
    /// </summary>
    public interface IExecutable
    {
        void Execute();

        void Execute(GameObject parent);
    }
}
