using Fenratro.Controller;
using Fenratro.FSM.Main;
using Fenratro.GameInput;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// The system menu: Save (in the world only), Load, Setting, Help, Title (back to the main
    /// menu), Exit (quits) and Back. It takes the input while open; Cancel closes it.
    /// </summary>
    public class UISystem : UIForm
    {
        public WgButton Save;

        public WgButton Load;

        public WgButton Setting;

        public WgButton Help;

        public WgButton Title;

        public WgButton Exit;

        public WgButton Back;

        protected override void Awake()
        {
            base.Awake();
            Save.Confrim.DownEvent.AddListener(() => Game.UI.Open<UISave>());
            Load.Confrim.DownEvent.AddListener(() => Game.UI.Open<UILoad>());
            Setting.Confrim.DownEvent.AddListener(() => Game.UI.Open<UISetting>());
            Help.Confrim.DownEvent.AddListener(() => Game.UI.Open<UIHelp>());
            Title.Confrim.DownEvent.AddListener(ToTitle);
            Exit.Confrim.DownEvent.AddListener(Application.Quit);
            Back.Confrim.DownEvent.AddListener(Close);
            SetInput(1, GetComponent<UIInputSelectable>());
        }

        public override void Show()
        {
            base.Show();
            // Saving belongs to the world, not to a battle or a cutscene.
            Save.Interactable = Game.FSM != null && Game.FSM.enabledState is InGame;
            TakeInput(true);
            EnterState(1);
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            if (e.Key == Key.Cancel || e.Key == Key.System)
            {
                Close();
                return;
            }
            base.OnKeyDown(e);
        }

        /// <summary>Leaves the game: the world is parked, then the main menu comes back.</summary>
        private void ToTitle()
        {
            Close();
            Game.FSM.QuitGame();
            Game.FSM.SendEvent(MainStateMachine.TITLE);
        }
    }
}
