using Fenratro.Features;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// An hour of the sundial: its hour's name, marked as the hour now, as passed in a rest, or
    /// as the hour a rest was confirmed to.
    /// </summary>
    public class WgTimeCell : WgButton
    {
        [SerializeField]
        private Text label;

        [SerializeField]
        private Color nowColor = Color.yellow;

        [SerializeField]
        private Color passedColor = Color.gray;

        [SerializeField]
        private Color confirmColor = Color.red;

        /// <summary>The clock hour of the cell, 0 to 23.</summary>
        public int Hour { get; private set; }

        public SundialState State { get; private set; }

        public void SetTime(int hour)
        {
            Hour = hour;
            name = "Hour" + hour;
            if (label == null)
            {
                label = GetComponent<Text>() ?? gameObject.AddComponent<Text>();
            }
            label.text = ChineseTime.GetHour(hour);
            Refresh(false, false);
        }

        /// <summary>Sets the state of the cell (the state of an ordinary hour is 0).</summary>
        public void SetHour(SundialState state, WgTimeCell cell, int idx)
        {
            if (cell != null && cell != this)
            {
                cell.SetHour(state, cell, idx);
                return;
            }
            State = state;
            Refresh(false, false);
        }

        /// <summary>Shows the cell as the hour now, as an hour passed, or plain.</summary>
        public void Refresh(bool isNow, bool isPassed)
        {
            if (label == null)
            {
                return;
            }
            label.color = State == SundialState.Confirm ? confirmColor
                : isNow ? nowColor
                : isPassed ? passedColor
                : Color.white;
        }
    }
}
