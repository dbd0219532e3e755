/*
 * Node that maps the game clock onto day and night. Start raises onDay or onNight for the current
 * hour. After that, the hourly event raises onDay exactly on the day hour and onNight exactly on
 * the night hour.
 */
using Fenratro.Features;
using Fenratro.Events;
using Fenratro.Utility;
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.VisualScripting
{
    ///  遊戲時間
    [Node("遊戲時間")]
    public class GameTime : MonoBehaviour
    {
        [Output("白天")]
        public VoidEvent onDay;
        [Output("晚上")]
        public VoidEvent onNight;
        /// 白天時間(6時)
        [Argument("白天時間(6時)")] public int dayTime = -1;
        /// 晚上時間(20時)
        [Argument("晚上時間(20時)")] public int nightTime = -1;

        void Awake()
        {
            Game.Time.OnHour += Time_OnHour;
            if (dayTime == -1)
                dayTime = 6;
            if (nightTime == -1)
                nightTime = 20;
        }

        public void Start()
        {
            // Day is the half-open range from dayTime up to nightTime, so with the defaults hours
            // 6 to 19 are day and 20 to 5 are night. If dayTime is not below nightTime, Start
            // always reports night.
            if (Game.Time.CurrentTime.Hour >= dayTime && Game.Time.CurrentTime.Hour < nightTime)
            {
                onDay?.Invoke();
            }
            else
            {
                onNight?.Invoke();
            }
        }

        private void OnDestroy()
        {
            // Unsubscribing stops the shared clock from calling into a destroyed component.
            Game.Time.OnHour -= Time_OnHour;
        }

        private void Time_OnHour()
        {
            // Only the exact boundary hours fire, so the node reacts to the change rather than
            // repeating the state every hour.
            if (Game.Time.CurrentTime.Hour == dayTime)
            {
                onDay?.Invoke();
            }
            else if (Game.Time.CurrentTime.Hour == nightTime)
            {
                onNight?.Invoke();
            }
        }
    }
}
