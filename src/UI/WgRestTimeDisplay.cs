using System;
using Fenratro.Features;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// The time panel of the rest form: the hour now, and the hours chosen to rest with the hour
    /// the rest ends at.
    /// </summary>
    public class WgRestTimeDisplay : UIWidget
    {
        [SerializeField]
        private Text nowText;

        [SerializeField]
        private Text restText;

        public Func<string, string> getStringTable;

        /// <summary>The clock hour now, 0 to 23.</summary>
        public int NowTime { get; private set; }

        /// <summary>The hours chosen to rest.</summary>
        public int RestTime { get; set; }

        public void Initialized(int hour)
        {
            NowTime = hour;
            RestTime = 0;
            ShowNow();
            UpdateRest();
        }

        /// <summary>Follows the game clock when an hour passes.</summary>
        public void UpdateNow()
        {
            if (Game.Time != null)
            {
                NowTime = Game.Time.CurrentTime.Hour;
            }
            ShowNow();
        }

        public void UpdateRest()
        {
            if (restText == null)
            {
                return;
            }
            if (RestTime <= 0)
            {
                restText.text = string.Empty;
                return;
            }
            int end = (NowTime + RestTime) % 24;
            restText.text = RestTime + " " + Text("UIRestHour") + " → " + ChineseTime.GetHour(end);
        }

        public void ResetRestTime()
        {
            RestTime = 0;
            UpdateRest();
        }

        private void ShowNow()
        {
            if (nowText != null)
            {
                nowText.text = ChineseTime.GetHour(NowTime);
            }
        }

        private string Text(string key)
        {
            return getStringTable != null ? getStringTable(key) : key;
        }
    }
}
