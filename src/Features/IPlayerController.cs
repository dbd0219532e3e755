using System;
using Artemis;
using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// The player as the world sees it (PlayerController): where it stands and faces, whether it
    /// can move or be seen, and its voice.
    /// </summary>
    public interface IPlayerController
    {
        bool IsActive { get; set; }

        bool IsHide { get; set; }

        Vector3 Position { get; set; }

        /// <summary>
        /// Yaw in degrees.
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
