using BehaviourMachine;
using UnityEngine;

namespace Fenratro.FSM.Main
{
    /// <summary>
    /// The title's load menu (GameBlackboard.LoadGame). Choosing a save closes the menu, shows the
    /// loading mask and has Game.Load send LOADING; a menu closed with no mask up was cancelled,
    /// and FINISHED returns to the main menu.
    /// </summary>
    public class LoadGame : MainState
    {
        protected override void OnEnable()
        {
            Game.UI.Open<UI.UILoad>();
        }

        private void Update()
        {
            if (!Game.UI.Get<UI.UILoad>() && !Game.UI.Get<UIMask>())
            {
                SendEvent(GlobalBlackboard.FINISHED);
            }
        }

        protected override void OnDisable()
        {
            if (Game.UI.Get<UI.UILoad>())
            {
                Game.UI.Close<UI.UILoad>();
            }
        }
    }
}
