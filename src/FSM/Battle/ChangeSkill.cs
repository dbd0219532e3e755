/*
 * While this state is active the battle UI plays its non-skill-mode animation entering the scene,
 * and leaving the state plays it out again.
 */
using Artemis.Attributes;

using DG.Tweening;

using Fenratro.Battle;

namespace Fenratro.FSM.Battle
{
    public class ChangeSkill : BattleStateMachine.BattleState
    {
        protected override void OnEnable()
        {
            base.OnEnable();
            fsm.ui.DoAnimaion(isSkillMode: false, isIntoScene: true);
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            fsm.ui.DoAnimaion(isSkillMode: false, isIntoScene: false);
        }
    }
}
