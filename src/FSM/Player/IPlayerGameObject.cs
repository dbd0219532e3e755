using System;
using UnityEngine;

namespace Fenratro.FSM.Player
{
    /// <summary>
    /// The player's body in the scene, as PlayerController drives it.
    /// </summary>
    public interface IPlayerGameObject
    {
        bool IsMovable { set; }

        bool IsHideBody { get; set; }

        Transform Transform { get; }

        /// <summary>
        /// Plays the clip on the body and calls onFinished when it has played.
        /// </summary>
        void PlayAudio(AudioClip audioClip, Action onFinished);
    }
}
