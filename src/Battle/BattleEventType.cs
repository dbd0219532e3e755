namespace Fenratro.Battle
{
    /// <summary>
    /// An event that buffers and battle scripts handle; a Lua handler has the member's name.
    /// </summary>
    public enum BattleEventType
    {
        BeginBattle,
        BeginTurn,
        BeginUnit,
        BeginMove,
        EndMove,
        OtherEndMove,
        EnterCounterAttackRange,
        BeginAttack,
        Attack,
        Hurt,
        Heal,
        EndAttack,
        UseItem,
        EndUnit,
        EndTurn,
        UnitAdd,
        UnitRemove,
        Waiting,
        EnterArea,
        LeaveArea,
        TeammateAdded,
        MoneyGet,
        QuestAccepted,
        QuestCompleted,
        QuestFailed,
    }
}
