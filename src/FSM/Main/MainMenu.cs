/*
 * Runs the main-menu state. On enable it opens and shows the main-menu UI and listens for its
 * button clicks. On disable it stops listening and closes the UI. New Game and Load Game clicks
 * become state machine events, and Exit ends the process.
 */
using MessagePack;
using System.Diagnostics;
using UnityEngine;

namespace Fenratro.FSM.Main
{
    public class MainMenu : MainState
    {
        private UI.UIMainMenu mainMenu;

        protected override void OnEnable()
        {
            mainMenu = Game.UI.Open<UI.UIMainMenu>();
            // Open can return null; then nothing is shown or subscribed, and OnDisable skips
            // cleanup.
            if (mainMenu != null)
            {
                mainMenu.Show();
                // Unsubscribed in OnDisable before Close, so clicks reach this state only while it
                // is enabled.
                mainMenu.OnButtonClick += OnButtonClick;
            }
        }

        protected override void OnDisable()
        {
            Logger.Log("Movie OnDisable");
            if (mainMenu != null)
            {
                mainMenu.OnButtonClick -= OnButtonClick;
                mainMenu.Close();
            }
        }

        public void OnButtonClick(UI.UIMainMenu.ButtonType type)
        {
            Logger.Log($"you click : {type.ToString()}");
            switch (type)
            {
                case UI.UIMainMenu.ButtonType.NewGame:
                    SendEvent(GameBlackboard.NewGame);
                    break;

                case UI.UIMainMenu.ButtonType.LoadGame:
                    SendEvent(GameBlackboard.LoadGame);
                    break;

                case UI.UIMainMenu.ButtonType.ExitGame:
                    // Ends the process at once, with no state event sent.
                    Process.GetCurrentProcess().Kill();
                    break;

                // Other button types are ignored.
                default:
                    break;
            }
        }

        private void OnDestroy()
        {
            Logger.Log("Movie OnDestroy");
        }
    }
}
