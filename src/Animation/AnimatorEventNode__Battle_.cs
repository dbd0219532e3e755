/*
 * Battle event nodes registered under display names through EventNode; only the attack node acts,
 * sending an AnimationAttackEventArgs through Game.Event, while the other two nodes do nothing.
 */
using UnityEngine;
using Fenratro;
using Fenratro.FSM.Battle;

namespace Fenratro.Animation
{
    [EventNode("打擊點")]
    public class BattleAttackEventNode : AnimatorEventNode
    {
        public override void Execute()
        {
            Game.Event.Send(new BattleStateMachine.AnimationAttackEventArgs());
        }

        /// <summary>
        /// The parent object is ignored, so the attack event carries no source.
        /// </summary>
        public override void Execute(GameObject parent)
        {
            Execute();
        }
    }

    [EventNode("閃現點")]
    public class BattleBlinkEventNode : AnimatorEventNode
    {
        public override void Execute()
        {
        }

        public override void Execute(GameObject parent)
        {
        }
    }

    [EventNode("閃避點")]
    public class BattleDodgeEventNode : AnimatorEventNode
    {
        public override void Execute()
        {
        }

        public override void Execute(GameObject parent)
        {
        }
    }
}
