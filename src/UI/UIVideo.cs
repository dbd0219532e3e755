using System.Collections;
using Fenratro.Controller;

namespace Fenratro.UI
{
    /// <summary>
    /// A full-screen video over the game. There is no video player here, so the video plays
    /// nothing and the form closes a frame after it is shown (a confirm or cancel closes it at
    /// once); Loading waits while one is open.
    /// </summary>
    public class UIVideo : UIForm
    {
        private bool pushed;

        public override void Show()
        {
            base.Show();
            if (pushed)
            {
                return;
            }
            pushed = true;
            Game.Input?.Push(this);
            Game.Audio?.SetPlayingVideo(true);
            StartCoroutine(Play());
        }

        public override void Close()
        {
            if (pushed)
            {
                pushed = false;
                Game.Input?.Pop(this);
                Game.Audio?.SetPlayingVideo(false);
            }
            base.Close();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            if (e.Key == Key.Confrim || e.Key == Key.Cancel)
            {
                Close();
            }
        }

        private IEnumerator Play()
        {
            yield return null;
            Close();
        }
    }
}
