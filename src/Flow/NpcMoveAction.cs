/*
 * GetValue works out the destination, then takes one of three paths: the player is tweened by
 * WalkPlayer, an NPC with an NpcMoveComponent is sent off by Walk, and one without it is put at
 * the destination at once. Walk starts the NPC and queues CheckArrived for the next frame, and
 * CheckArrived queues itself again each frame until the NPC is close enough. Pause and Resume
 * share the paused flag with that loop. The walker and tween fields hold the current move, and
 * Stop clears them without completing.
 */
using System;
using DG.Tweening;
using Fenratro.Features;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Flow
{
    /// <summary>
    /// Walks an NPC (or the player) to a place given relative to the movie's anchor (the graph's
    /// "Transform" variable) at walking speed, and is complete on arrival. An NPC walks by its
    /// NpcMoveComponent; one without a model yet is put there at once. The player walks there in
    /// a straight line.
    /// </summary>
    [Description("Movie/NPC 移動")]
    public class NpcMoveAction : RunnableAction
    {
        /// <summary>
        /// The walking speed, that of NpcMoveComponent's walks.
        /// </summary>
        private const float WalkSpeed = 1.25f;

        /// <summary>
        /// This is the arrival radius; CheckArrived compares squared distances, so the real test is
        /// against 0.0025.
        /// </summary>
        private const float ArriveDistance = 0.05f;

        [InputField("NPC ID (Player = 玩家)", true)]
        public string NpcID;

        [InputField("目的地 (以 Movie 基準點為準)", true)]
        public Vector3 position;

        private Tweener tween;
        private NpcMoveComponent walker;
        private PositionComponent walkerPosition;
        private Vector3 destination;
        private bool paused;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            var anchor = Graph?.GetVariable("Transform") as Transform;
            // The offset is turned by the anchor's rotation and added to the anchor's position: an
            // anchor at (10,0,0) turned 90° about y with position (0,0,2) gives (12,0,0). With no
            // anchor, position is taken as a world point.
            destination = anchor != null ? anchor.position + anchor.rotation * position : position;

            if (!NpcID.IsNullOrEmpty() && NpcID.Equals(GameConfig.PlayerTag, StringComparison.OrdinalIgnoreCase))
            {
                WalkPlayer();
                return base.GetValue();
            }

            var entity = GetEntity(NpcID);
            if (entity == null)
            {
                Logger.LogError("找不到要移動的 NPC " + NpcID);
                OnComplete();
                // An NPC id that finds no entity completes at once and gives false.
                return false;
            }

            walker = entity.GetComponent<NpcMoveComponent>();
            walkerPosition = entity.GetComponent<PositionComponent>();
            // With no NpcMoveComponent, the PositionComponent (if any) is set straight to the
            // destination, and the action completes at once but still returns the base value.
            if (walker == null)
            {
                if (walkerPosition != null)
                {
                    walkerPosition.Position = destination;
                }
                OnComplete();
                return base.GetValue();
            }

            Walk();
            return base.GetValue();
        }

        private void WalkPlayer()
        {
            var body = Game.PlayerFSM?.Player;
            if (body == null)
            {
                OnComplete();
                return;
            }
            var way = destination - body.transform.position;
            // Height is dropped only for the facing; DOMove still goes to the full destination,
            // height included.
            way.y = 0f;
            if (way.sqrMagnitude > 0.0001f)
            {
                body.transform.forward = way.normalized;
            }
            tween?.Kill();
            // The duration is distance over speed, so 5 units take 4 seconds.
            tween = body.transform.DOMove(destination, way.magnitude / WalkSpeed).OnComplete(() =>
            {
                tween = null;
                // On arrival the player's PositionComponent takes the body's new place and facing.
                var logic = Game.EntityManager.GetPlayerEntity()?.GetComponent<PositionComponent>();
                if (logic != null)
                {
                    logic.Position = destination;
                    logic.Forward = body.transform.forward;
                }
                OnComplete();
            });
        }

        private void Walk()
        {
            paused = false;
            walker.GoToTarget(destination, WalkSpeed);
            Game.Updater.Frame.RunOnce(CheckArrived);
        }

        /// <summary>
        /// Checked every frame while the NPC walks.
        /// </summary>
        private void CheckArrived()
        {
            if (walker == null || paused)
            {
                return;
            }
            // If the NPC is not there yet, the check is queued again for the next frame.
            if ((walker.Position - destination).sqrMagnitude > ArriveDistance * ArriveDistance)
            {
                Game.Updater.Frame.RunOnce(CheckArrived);
                return;
            }
            walker.Stand();
            // The walker is cleared before OnComplete, so a later Pause or Stop leaves the NPC
            // alone.
            walker = null;
            if (walkerPosition != null)
            {
                walkerPosition.Position = destination;
            }
            OnComplete();
        }

        public override void Pause()
        {
            tween?.Pause();
            if (walker != null)
            {
                // The flag makes the next CheckArrived return without queuing itself again; Resume
                // restarts the loop.
                paused = true;
                walker.Stand();
            }
        }

        public override void Resume()
        {
            tween?.Play();
            if (walker != null && paused)
            {
                // Walk sends the NPC to the same destination again, starting from where it stood.
                Walk();
            }
        }

        public override void Stop()
        {
            // Stop ends the move where it is and does not call OnComplete.
            tween?.Kill();
            tween = null;
            if (walker != null)
            {
                walker.Stand();
                walker = null;
            }
        }

        public override string ToString()
        {
            return $"{NpcID ?? "NULL"} 移動到 {position}";
        }
    }
}
