/*
 * Runs the movie state. On enable it opens and shows the movie UI and waits for its finish. On
 * finish it sends FINISHED. On disable it detaches and closes the UI.
 */
using Fenratro.UI;
using UnityEngine;

namespace Fenratro.FSM.Main
{
    public class Movie : MainState
    {
        private UIMovie movie;

        protected override void OnEnable()
        {
            movie = Game.UI.Open<UIMovie>();
            // A Unity object test, false for null or destroyed objects.
            if (movie)
            {
                movie.OnFinish += OnFinish;
                movie.Show();
            }
        }

        protected override void OnDisable()
        {
            Logger.Log("Movie OnDisable");
            if(movie != null)
            {
                movie.OnFinish -= OnFinish;
                movie.Close();
            }
        }

        private void OnDestroy()
        {
            Logger.Log("Movie OnDestroy");
        }

        private void OnFinish()
        {
            SendEvent("FINISHED");
            Logger.Log("Movie OnFinish");
        }
    }
}
