/*
 * Names the three ways a battle can end.
 */
namespace Fenratro.Battle
{
    public enum BattleResult
    {
        Win,
        Lose,
        Draw,
    }
}
