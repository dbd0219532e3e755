/*
 * GetValue finds what stands for the object: the player's body, or the entity's model,
 * PositionComponent and NpcMoveComponent. It then works out the start and end, and either arrives
 * at once or tweens a factor from 0 to 1 over the duration. At each step, Place writes the point
 * between start and end into every part that exists. Arrive writes the end, moves the model when
 * the mode asks for it, and completes. Pause, Resume and Stop act only on the tween.
 */
using System;
using DG.Tweening;
using Fenratro.Features;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Flow
{
    /// <summary>
    /// Moves an object (an entity id, or the player) to a place given relative to the movie's
    /// anchor (the graph's "Transform" variable), over the duration, and is complete on arrival;
    /// with isTurn it faces the way it goes. What moves is the object's logic: the entity's
    /// PositionComponent and NpcMoveComponent, and for the player its body. LogicODisplayX also
    /// puts an entity's model at the new place on arrival; LogicOnly leaves the model where it is.
    /// </summary>
    [Description("Movie/移動物件")]
    public class ObjectTransformAction : RunnableAction
    {
        [InputField("物件 ID (Player = 玩家)", true)]
        public string objectId;

        [InputField("變化類型", true)]
        public TransformType type;

        [InputField("目標位置 (以 Movie 基準點為準)", true)]
        public Vector3 vector;

        [InputField("時間(秒)", true)]
        public float duration;

        [InputField("方式 (LogicODisplayX = 模型到達時一起移過去, LogicOnly = 只移動邏輯位置)", true)]
        public ObjectMode mode;

        [InputField("面向移動方向", true)]
        public bool isTurn;

        private Tweener tween;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            // Move is the only type handled; any other type completes at once and gives false.
            if (type != TransformType.Move)
            {
                Logger.LogError("不支援的變化類型 " + type);
                OnComplete();
                return false;
            }

            var isPlayer = objectId.IsNullOrEmpty() == false && objectId.Equals(GameConfig.PlayerTag, StringComparison.OrdinalIgnoreCase);
            var entity = GetEntity(objectId);
            var body = isPlayer ? Game.PlayerFSM?.Player : null;
            // The model is only looked up for an entity, never for the player.
            var model = isPlayer ? null : entity?.GetBaseComponent<ObjectComponent>()?.Object;
            var logic = entity?.GetComponent<PositionComponent>();
            // The action fails only when neither a body nor a PositionComponent was found.
            if (body == null && logic == null)
            {
                Logger.LogError("找不到要移動的物件 " + objectId);
                OnComplete();
                return false;
            }

            // The move starts from the body when there is one, else from the logic position.
            var start = body != null ? body.transform.position : logic.Position;
            var anchor = Graph?.GetVariable("Transform") as Transform;
            var end = anchor != null ? anchor.position + anchor.rotation * vector : vector;
            var way = end - start;
            way.y = 0f;
            // Facing changes only when the level way is longer than 0.01, so a purely vertical or
            // zero move keeps the old facing.
            var turn = isTurn && way.sqrMagnitude > 0.0001f;
            var move = entity?.GetComponent<NpcMoveComponent>();

            void Place(Vector3 position)
            {
                if (body != null)
                {
                    body.transform.position = position;
                    if (turn)
                    {
                        body.transform.forward = way.normalized;
                    }
                }
                if (logic != null)
                {
                    logic.Position = position;
                    if (turn)
                    {
                        logic.Forward = way.normalized;
                    }
                }
                if (move != null)
                {
                    move.Position = position;
                    if (turn)
                    {
                        move.Forward = way.normalized;
                    }
                }
            }

            void Arrive()
            {
                tween = null;
                Place(end);
                // The model moves only here, at the end; during the tween it stays where it was.
                if (model != null && mode == ObjectMode.LogicODisplayX)
                {
                    model.transform.position = end;
                    if (turn)
                    {
                        model.transform.forward = way.normalized;
                    }
                }
                OnComplete();
            }

            tween?.Kill();
            // A zero or negative duration arrives, and so completes, before GetValue returns.
            if (duration <= 0f)
            {
                Arrive();
            }
            else
            {
                // The getter always gives 0, so the tween runs its value from 0 to 1; at 0.5, with
                // start (0,0,0) and end (4,0,0), Place gets (2,0,0).
                tween = DOTween.To(() => 0f, x => Place(Vector3.Lerp(start, end, x)), 1f, duration).OnComplete(Arrive);
            }
            return base.GetValue();
        }

        public override void Pause()
        {
            tween?.Pause();
        }

        public override void Resume()
        {
            tween?.Play();
        }

        public override void Stop()
        {
            // Killing the tween leaves the object where it was and skips Arrive, so OnComplete is
            // not called.
            tween?.Kill();
            tween = null;
        }

        public override string ToString()
        {
            return $"{objectId ?? "NULL"} {type} {vector} {duration} 秒";
        }
    }
}
