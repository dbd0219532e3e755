/*
 * Wraps the player's scene object and state machine behind IPlayerController, exposing position,
 * facing, visibility and activity. The constructor stores the object and the camera transform.
 * Only Initialize fetches the state machine from Game.PlayerFSM. Most members pass straight
 * through to the object's Transform. The FaceTo overloads turn the object toward a point on the
 * horizontal plane only.
 */
using System;
using Artemis;
using Fenratro.FSM.Player;
using UnityEngine;

namespace Fenratro.Features
{
    public class PlayerController : IPlayerController
    {
        private Entity _playerEntity;
        private PlayerStateMachine _playerStateMachine;
        private Transform _mainCameraTransform;
        private IPlayerGameObject _playerGameObject;
        private bool _isActive;

        public PlayerController(IPlayerGameObject playerGameObject, Transform mainCameraTransform)
        {
            _playerGameObject = playerGameObject;
            _mainCameraTransform = mainCameraTransform;
        }

        /// <summary>
        /// Replaces the object and camera transform given to the constructor, so later members act
        /// on whatever this call passes in.
        /// </summary>
        public void Initialize(Entity playerEntity, IPlayerGameObject playerGameObject, Transform mainCameraTransform)
        {
            _playerEntity = playerEntity;
            _playerGameObject = playerGameObject;
            _mainCameraTransform = mainCameraTransform;
            _playerStateMachine = Game.PlayerFSM;
        }

        public bool IsActive
        {
            get => _isActive;
            set
            {
                // Requires Initialize, which takes the player's state machine; the state machine is
                // toggled before the object is made movable, and the flag is stored last.
                if (value)
                    _playerStateMachine.Resume();
                else
                    _playerStateMachine.Pause();

                // Setting false pauses the state machine and makes the object immovable; setting
                // true reverses both.
                _playerGameObject.IsMovable = value;
                _isActive = value;
            }
        }

        public bool IsHide
        {
            get => _playerGameObject.IsHideBody;
            set => _playerGameObject.IsHideBody = value;
        }

        public Vector3 Position
        {
            get => _playerGameObject.Transform.position;
            set => _playerGameObject.Transform.position = value;
        }

        /// <summary>
        /// Reads the local y angle, but writing replaces the world rotation with pure yaw and drops
        /// any pitch or roll.
        /// </summary>
        public float Direction
        {
            get => _playerGameObject.Transform.localEulerAngles.y;
            set => _playerGameObject.Transform.eulerAngles = new Vector3(0, value, 0);
        }

        public Vector3 Forward => _playerGameObject.Transform.forward;

        public Vector3 Right => _playerGameObject.Transform.right;

        public void FaceTo(Vector3 targetPosition)
        {
            var dir = targetPosition - _playerGameObject.Transform.position;
            // Zeroing y keeps the turn horizontal. For example, a target at (3,5,4) seen from the
            // origin gives a forward of (0.6,0,0.8).
            dir.y = 0;

            _playerGameObject.Transform.forward = dir.normalized;
        }

        /// <summary>
        /// Returns without turning when the entity is null or has no PositionComponent. Otherwise
        /// it makes the same horizontal turn as the point overload.
        /// </summary>
        public void FaceTo(Entity entity)
        {
            if (entity == null)
                return;

            var position = entity.GetComponent<PositionComponent>();

            if (position == null)
                return;

            var dir = position.Position - _playerGameObject.Transform.position;

            dir.y = 0;

            _playerGameObject.Transform.forward = dir.normalized;
        }

        public void RemoveEntity()
        {
            _playerEntity = null;
        }

        public void SetEntity(Entity playerEntity)
        {
            _playerEntity = playerEntity;
        }

        /// <summary>
        /// Delegates to the scene object, which receives onFinished as its completion callback.
        /// </summary>
        public void PlayAudio(AudioClip audioClip, Action onFinished)
        {
            _playerGameObject.PlayAudio(audioClip, onFinished);
        }
    }
}
