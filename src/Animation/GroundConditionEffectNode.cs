/*
 * Effect node that fires only when the ground under the player matches groundType, judged by
 * whether the player's closest hit collider sits on the Water layer. Without a player state
 * machine, it compares groundType against a static test value instead.
 */
using UnityEngine;
using Newtonsoft.Json;
using Fenratro.Flow;
using Fenratro.Events;
using Fenratro.FSM.Player;
using Fenratro.Data.Converter;

namespace Fenratro.Animation
{
    /// <summary>
    /// 播放特效(地板類型)
    /// </summary>
    [EventNode("播放特效 (地板類型)")]
    public class GroundConditionEffectNode : EffectEventNode
    {
        static int waterLayer;
        static GroundType testGroundType;

        [InputField("地板類型", false)]
        public GroundType groundType;

        static GroundConditionEffectNode()
        {
            // The Water layer index is looked up once and shared by all instances.
            waterLayer = LayerMask.NameToLayer("Water");
        }

        public override void Execute(GameObject parent)
        {
            if (Game.PlayerFSM == null)
            {
                // Without a player state machine, the effect plays only when groundType equals
                // testGroundType.
                if (testGroundType == groundType)
                    base.Execute(parent);
                return;
            }

            var hit = Game.PlayerFSM.ClosetHit;
            var collider = hit.collider;
            // No ground hit means no effect for either ground type.
            if (collider == null)
                return;

            switch (groundType)
            {
                // Normal matches any layer except Water, not just a specific ground layer.
                case GroundType.Normal:
                    if (collider.gameObject.layer != waterLayer)
                    {
                        base.Execute(parent);
                    }
                    break;

                case GroundType.Water:
                    if (collider.gameObject.layer == waterLayer)
                    {
                        base.Execute(parent);
                    }
                    break;

                default:
                    break;
            }
        }
    }
}
