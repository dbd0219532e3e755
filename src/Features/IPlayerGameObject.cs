using System;
using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// The player's scene object as the PlayerController drives it.
    /// </summary>
    public interface IPlayerGameObject
    {
        /// <summary>
        /// Whether input may move the player.
        /// </summary>
        bool IsMovable { get; set; }

        /// <summary>
        /// Whether the player's body is hidden.
        /// </summary>
        bool IsHideBody { get; set; }

        Transform Transform { get; }

        /// <summary>
        /// Plays the clip on the player and calls onFinished when it has played.
        /// </summary>
        void PlayAudio(AudioClip audioClip, Action onFinished);
    }
}
