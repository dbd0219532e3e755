using UnityEngine;

namespace Fenratro.FSM.Battle
{
    /// <summary>
    /// Builds in code the battle state machine that the battle prefab held: the machine with its
    /// states and the navigation updater on one object (the states find each other with
    /// GetComponent), and the transitions along the event names the states send. TALK is added by
    /// the machine itself while a talk opens, and FORCE_FINISH leads from every state to the end.
    /// </summary>
    public static class BattleStateMachineBuilder
    {
        /// <summary>
        /// Creates the machine as a prefab would be: active, under an inactive holder made under
        /// parent, so it sleeps until it is cloned.
        /// </summary>
        public static BattleStateMachine Build(Transform parent)
        {
            var holder = new GameObject("BattlePrefab");
            holder.SetActive(false);
            holder.transform.SetParent(parent, false);

            var go = new GameObject(nameof(BattleStateMachine));
            go.transform.SetParent(holder.transform, false);

            var fsm = go.AddComponent<BattleStateMachine>();
            go.AddComponent<BattleNavMeshUpdater>();

            // The layers the prefab named: units stand on the ground, and buildings and big
            // objects block the sight between units.
            fsm.mask = LayerMask.GetMask("Default", "Ground");
            fsm.groundMask = LayerMask.GetMask("Default", "Ground");
            fsm.visibilityMask = LayerMask.GetMask("Building", "BigObjects", "RockWithCollider");

            // The battlefield ring is drawn by a mesh under its indicator, tinted through its
            // material.
            if (fsm.battlefieldIndicator && !fsm.battlefieldIndicator.GetComponentInChildren<MeshRenderer>())
            {
                var ring = new GameObject("Ring");
                ring.transform.SetParent(fsm.battlefieldIndicator.transform, false);
                ring.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = "BattlefieldRing" };
            }

            // The first state added is the start state.
            var initial = fsm.AddState(go.AddComponent<Initial>());
            var beginBattle = fsm.AddState(go.AddComponent<BeginBattle>());
            var beginTurn = fsm.AddState(go.AddComponent<BeginTurn>());
            var beginUnit = fsm.AddState(go.AddComponent<BeginUnit>());
            var idle = fsm.AddState(go.AddComponent<Idle>());
            var move = fsm.AddState(go.AddComponent<Move>());
            var attack = fsm.AddState(go.AddComponent<Attack>());
            var performAttack = fsm.AddState(go.AddComponent<PerformAttack>());
            var itemSelection = fsm.AddState(go.AddComponent<ItemSelection>());
            var changeSkill = fsm.AddState(go.AddComponent<ChangeSkill>());
            var aiUseItem = fsm.AddState(go.AddComponent<AIUseItem>());
            var endUnit = fsm.AddState(go.AddComponent<EndUnit>());
            var endTurn = fsm.AddState(go.AddComponent<EndTurn>());
            var talk = fsm.AddState(go.AddComponent<Talk>());
            var endBattle = fsm.AddState(go.AddComponent<EndBattle>());
            var summary = fsm.AddState(go.AddComponent<Summary>());

            // Opening: entrance, then the first turn.
            fsm.AddTransition(initial, BattleStateMachine.FINISHED, beginBattle);
            fsm.AddTransition(beginBattle, BattleStateMachine.FINISHED, beginTurn);
            fsm.AddTransition(beginTurn, BattleStateMachine.FINISHED, beginUnit);

            // A unit's turn: it acts from Idle until it rests or has no AP left.
            fsm.AddTransition(beginUnit, BattleStateMachine.FINISHED, idle);
            fsm.AddTransition(beginUnit, BattleStateMachine.SKIP_UNIT, endUnit);

            fsm.AddTransition(idle, BattleStateMachine.MOVE, move);
            fsm.AddTransition(idle, BattleStateMachine.CHANGE_SKILL, attack);
            fsm.AddTransition(idle, BattleStateMachine.USE_ITEM, itemSelection);
            fsm.AddTransition(idle, BattleStateMachine.OPEN_SKILL_UI, changeSkill);
            // The overlay button opens the skill panel over the field as well.
            fsm.AddTransition(idle, BattleStateMachine.OPEN_OVERLAY, changeSkill);
            fsm.AddTransition(idle, BattleStateMachine.AI_USE_ITEM, aiUseItem);
            fsm.AddTransition(idle, BattleStateMachine.FINISHED, endUnit);

            fsm.AddTransition(move, BattleStateMachine.ATTACK, performAttack);
            fsm.AddTransition(move, BattleStateMachine.FINISHED, idle);

            fsm.AddTransition(attack, BattleStateMachine.ATTACK, performAttack);
            fsm.AddTransition(attack, BattleStateMachine.FINISHED, idle);

            fsm.AddTransition(itemSelection, BattleStateMachine.USE_ITEM, performAttack);
            fsm.AddTransition(itemSelection, BattleStateMachine.OPEN_SKILL_UI, changeSkill);
            fsm.AddTransition(itemSelection, BattleStateMachine.FINISHED, idle);

            fsm.AddTransition(changeSkill, BattleStateMachine.CHANGE_SKILL, attack);
            fsm.AddTransition(changeSkill, BattleStateMachine.USE_ITEM, itemSelection);
            fsm.AddTransition(changeSkill, BattleStateMachine.FINISHED, idle);

            fsm.AddTransition(aiUseItem, BattleStateMachine.FINISHED, performAttack);
            fsm.AddTransition(performAttack, BattleStateMachine.FINISHED, idle);

            // After a unit: the next unit, or the end of the turn; then the next turn.
            fsm.AddTransition(endUnit, BattleStateMachine.NEXT, beginUnit);
            fsm.AddTransition(endUnit, BattleStateMachine.FINISHED, endTurn);
            fsm.AddTransition(endTurn, BattleStateMachine.NEXT, beginTurn);
            fsm.AddTransition(endTurn, BattleStateMachine.FINISHED, beginUnit);

            // The result (or an escape) ends the battle from wherever it stands.
            foreach (var state in fsm.states)
            {
                // Talk borrows the transitions of the state it interrupts, this one included.
                if (state != endBattle && state != summary && state != talk)
                {
                    fsm.AddTransition(state, BattleStateMachine.FORCE_FINISH, endBattle);
                }
            }
            fsm.AddTransition(endBattle, BattleStateMachine.FINISHED, summary);

            return fsm;
        }
    }
}
