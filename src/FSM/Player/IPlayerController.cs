using System;
using Artemis;
using UnityEngine;

namespace Fenratro.FSM.Player
{
    /// <summary>
    /// The player as one object: its entity, body and state machine (Features.PlayerController).
    /// </summary>
    public interface IPlayerController
    {
        /// <summary>
        /// Whether the player takes input (the state machine resumed) and can move.
        /// </summary>
        bool IsActive { get; set; }

        bool IsHide { get; set; }

        Vector3 Position { get; set; }

        /// <summary>
        /// The facing as an angle about the vertical axis, in degrees.
        /// </summary>
        float Direction { get; set; }

        Vector3 Forward { get; }

        Vector3 Right { get; }

        void Initialize(Entity playerEntity, IPlayerGameObject playerGameObject, Transform mainCameraTransform);

        void FaceTo(Vector3 targetPosition);

        void FaceTo(Entity entity);

        void RemoveEntity();

        void SetEntity(Entity playerEntity);

        void PlayAudio(AudioClip audioClip, Action onFinished);
    }
}
