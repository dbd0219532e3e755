/*
 * Runs the skill-aiming step of a unit's turn. OnEnable checks that the unit is alive and can pay
 * the skill's AP and MP. It then launches at once for self skills or AI units, or hands input to
 * the UI for a player. For a player, the base class's per-frame raycast calls OnRaycastChange,
 * which re-collects the skill's reach into a shared buffer, focuses matching units and counts
 * them, and OnAction launches only while that count is nonzero. ChangeSkill must be called before
 * entry, since OnEnable reads the skill.
 */
using Fenratro.Battle;
using Fenratro.Controller;
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.FSM.Battle
{
    /// <summary>
    /// Aiming a skill. The player points with the mouse: the units the skill would reach from the
    /// current unit are marked, a click queues the skill there (ATTACK) and Cancel goes back
    /// (FINISHED). An AI unit aims at once at its AI's decision. A skill on the unit itself needs
    /// no aim.
    /// </summary>
    public class Attack : MouseInteractiveState
    {
        /// <summary>
        /// Allocated once and refilled by Collect each time the cursor moves, sized to the battle's
        /// most units.
        /// </summary>
        private readonly BattleUnit[] result = new BattleUnit[BattleController.MaxUnitCount];

        private ISkillNode skill;

        /// <summary>
        /// Units the current cursor point would affect. Entry, a lost ray and every recollection
        /// reset it, and OnAction refuses to launch while it is zero.
        /// </summary>
        private int targetCount;

        /// <summary>
        /// Sets the skill to aim with when the state is entered.
        /// </summary>
        public void ChangeSkill(ISkillNode skill)
        {
            this.skill = skill;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            targetCount = 0;
            var current = fsm.Controller.Current;
            if (current == null || skill == null || current.HP <= 0)
            {
                SendEvent(BattleStateMachine.FINISHED);
                return;
            }

            // A cost of -1 is checked as 1 AP, so a unit with 0 AP is still refused.
            var cost = skill.ActionPointCost == -1 ? 1 : skill.ActionPointCost;
            if (current.AP < cost)
            {
                fsm.Controller.Print(current, "MsgAPNotEnough");
                SendEvent(BattleStateMachine.FINISHED);
                return;
            }
            if (current.MP < skill.ManaCost)
            {
                fsm.Controller.Print(current, "MsgMPNotEnough");
                SendEvent(BattleStateMachine.FINISHED);
                return;
            }

            // Self skills skip aiming and land on the unit's own position.
            if (skill.AffectedType == Affected.Myself)
            {
                Launch(current.Position);
                return;
            }

            if (fsm.IsAI)
            {
                var ai = fsm.Controller.isUseOldAI ? fsm.AI : current.AI;
                // Without an AI object, the AI aims at its own position.
                Launch(ai != null ? ai.DecisionPosition : current.Position);
                return;
            }

            fsm.ui.Enter(this);
        }

        protected override void OnDisable()
        {
            // Clears every focus marker so none outlives the aiming.
            fsm.Controller.Unit.ForEach(unit => unit.OnSelecterLeave());
            base.OnDisable();
        }

        protected override void Update()
        {
            if (fsm.IsAI)
            {
                return;
            }
            base.Update();
        }

        protected override void OnRaycastChange(Vector3 point)
        {
            base.OnRaycastChange(point);
            var current = fsm.Controller.Current;
            fsm.Controller.Unit.ForEach(unit => unit.OnSelecterLeave());

            targetCount = 0;
            var count = skill.Selector.Collect(current.Position, point, fsm.Controller.Unit, result, current.SkillRangeAdd);
            for (int i = 0; i < count; i++)
            {
                var unit = result[i];
                var enemy = current.IsEnemy(unit);
                // Enemy skills count only enemies, and any other affected type counts only
                // non-enemies, such as allies.
                if (skill.AffectedType == Affected.Enemy ? enemy : !enemy)
                {
                    unit.OnFocus();
                    targetCount++;
                }
            }
        }

        protected override void OnRaycastLost()
        {
            base.OnRaycastLost();
            targetCount = 0;
            fsm.Controller.Unit.ForEach(unit => unit.OnSelecterLeave());
        }

        protected override void OnAction(RaycastHit hit)
        {
            if (fsm.IsAI)
            {
                return;
            }
            // A click that would reach nobody is not an attack.
            if (targetCount == 0)
            {
                return;
            }
            Launch(hit.point);
        }

        public override void OnKeyUp(InputEventArgs e)
        {
            base.OnKeyUp(e);
            switch (e.Key)
            {
                case Key.Cancel:
                case Key.MouseRight:
                    SendEvent(BattleStateMachine.FINISHED);
                    break;
            }
        }

        private void Launch(Vector3 point)
        {
            var current = fsm.Controller.Current;
            fsm.CameraPos(point);
            fsm.Controller.CreateAttackEvent(current, point, skill, true);
            SendEvent(BattleStateMachine.ATTACK);
        }
    }
}
