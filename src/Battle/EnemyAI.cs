namespace Fenratro.Battle
{
    /// <summary>
    /// The former battle AI, shared by the whole battle: it decides for whichever unit is set as
    /// Current, with the default rules and hatred of MotivationalAI.
    /// </summary>
    public class EnemyAI : MotivationalAI
    {
        public EnemyAI(BattleController controller) : base(null, controller)
        {
        }

        /// <summary> The unit the AI decides for. </summary>
        public BattleUnit Current
        {
            get => unit as BattleUnit;
            set => unit = value;
        }
    }
}
