using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.FSM.Battle;
using UnityEngine;

namespace Fenratro.FSM.Main
{
    /// <summary>
    /// What follows a battle, and the battle state machine built in code where the battle prefab
    /// is missing.
    /// </summary>
    public partial class Battle
    {
        private void Awake()
        {
            // A machine without states is the blank stand-in of the missing prefab: it is replaced
            // by a built one before it can wake.
            if (battleStateMachine && battleStateMachine.states.Count > 0)
            {
                return;
            }
            if (battleStateMachine)
            {
                battleStateMachine.gameObject.SetActive(false);
                UnityEngine.Object.Destroy(battleStateMachine.gameObject);
            }
            battleStateMachine = BattleStateMachineBuilder.Build(transform);
        }

        /// <summary>
        /// Called by the battle machine when its summary is over. A win plays the closing movie or
        /// goes back to exploring; a loss plays the losing movie, or goes back to exploring when
        /// the battle allows losing, or else leaves the world and ends the game; a draw (an escape) goes back to
        /// exploring.
        /// </summary>
        private void OnEndBattle(BattleResult result)
        {
            if (runtimeBattleStateMachine)
            {
                runtimeBattleStateMachine.EndBattle -= OnEndBattle;
            }
            Logger.Log("戰鬥結果 " + result);

            switch (result)
            {
                case BattleResult.Win:
                    if (!string.IsNullOrEmpty(Config?.AfterMovieId))
                    {
                        PlayMovie(Config.AfterMovieId);
                    }
                    else
                    {
                        ResumeExploration();
                    }
                    break;
                case BattleResult.Lose:
                    if (!string.IsNullOrEmpty(Config?.LoseMovieId))
                    {
                        PlayMovie(Config.LoseMovieId);
                    }
                    else if (Config != null && Config.ContinueGameWhenLose)
                    {
                        ResumeExploration();
                    }
                    else
                    {
                        Game.FSM.QuitGame();
                        Game.FSM.SendEvent(MainStateMachine.GAMEOVER);
                    }
                    break;
                default:
                    ResumeExploration();
                    break;
            }
        }
    }
}
