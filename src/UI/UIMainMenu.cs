using System;
using Fenratro.Audio;
using Fenratro.GameInput;

namespace Fenratro.UI
{
    /// <summary>
    /// The title menu: the buttons NewGame, LoadGame and ExitGame raise OnButtonClick with their
    /// type; the keys move between them while the menu is on top of the input.
    /// </summary>
    public class UIMainMenu : UIForm
    {
        public enum ButtonType
        {
            NewGame,
            LoadGame,
            ExitGame
        }

        public WgButton NewGame;

        public WgButton LoadGame;

        public WgButton ExitGame;

        public event Action<ButtonType> OnButtonClick;

        private bool pushed;

        protected override void Awake()
        {
            base.Awake();
            NewGame.Confrim.DownEvent.AddListener(() => Click(ButtonType.NewGame));
            LoadGame.Confrim.DownEvent.AddListener(() => Click(ButtonType.LoadGame));
            ExitGame.Confrim.DownEvent.AddListener(() => Click(ButtonType.ExitGame));
            SetInput(1, GetComponent<UIInputSelectable>());
        }

        public override void Show()
        {
            base.Show();
            if (!pushed)
            {
                pushed = true;
                Game.Input?.Push(this);
                // The title banner stands with the menu (UILoad closes it when a save loads) and
                // the title music plays.
                Game.UI.Open<UITitle>();
                Game.Audio?.Play(GameAudioType.Bgm, GameConfig.BGMPath + GameConfig.TitleBGM);
            }
            EnterState(1);
        }

        public override void Close()
        {
            if (pushed)
            {
                pushed = false;
                Game.Input?.Pop(this);
            }
            base.Close();
        }

        private void Click(ButtonType type)
        {
            if (type == ButtonType.NewGame)
            {
                Game.UI.Close<UITitle>();
            }
            OnButtonClick?.Invoke(type);
        }
    }
}
