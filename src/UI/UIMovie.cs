using System;
using System.Collections;
using Fenratro.Controller;

namespace Fenratro.UI
{
    /// <summary>
    /// The opening movies (GameConfig.LogoVideo, then GameConfig.OpeiningVideo). There is no video
    /// player here, so each plays nothing and the form finishes a frame after it is shown, or at
    /// once on a confirm, cancel or click when GameConfig.CanSkipFirstOpening allows; either way
    /// OnFinish is raised once.
    /// </summary>
    public class UIMovie : UIForm
    {
        public event Action OnFinish;

        private bool playing;
        private bool finished;

        public override void Show()
        {
            base.Show();
            if (playing || finished)
            {
                return;
            }
            playing = true;
            Game.Input?.Push(this);
            Game.Audio?.SetPlayingVideo(true);
            StartCoroutine(Play());
        }

        public override void Close()
        {
            Stop();
            base.Close();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            if (GameConfig.CanSkipFirstOpening && (e.Key == Key.Confrim || e.Key == Key.Cancel || e.Key == Key.MouseLeft))
            {
                Finish();
            }
        }

        private IEnumerator Play()
        {
            foreach (var video in new[] { GameConfig.LogoVideo, GameConfig.OpeiningVideo })
            {
                Logger.Log("Movie " + video + ": no video player, nothing is played");
            }
            // A frame passes, so that a listener added right after Show hears the end.
            yield return null;
            Finish();
        }

        private void Finish()
        {
            if (finished)
            {
                return;
            }
            finished = true;
            Stop();
            OnFinish?.Invoke();
        }

        private void Stop()
        {
            if (!playing)
            {
                return;
            }
            playing = false;
            StopAllCoroutines();
            Game.Input?.Pop(this);
            Game.Audio?.SetPlayingVideo(false);
        }
    }
}
