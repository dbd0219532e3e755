using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// The sundial of the rest form: a cell for each of the 24 hours. Selecting an hour previews
    /// resting until then (updateRest with the hours), confirming it asks for the rest
    /// (onRestConfirm). PlayRestAnimation then passes the hours one by one: each moves the clock
    /// (updateNow), runs onRestAnHour and moves the mark of the hour now; at the end the rest is
    /// cleared (resetRest) and onRestCompleted runs.
    /// </summary>
    public class WgSundial : UIBlock
    {
        /// <summary>Seconds an hour takes to pass in the rest animation.</summary>
        [SerializeField]
        private float hourTime = 0.5f;

        private readonly List<WgTimeCell> cells = new List<WgTimeCell>();

        private int nowHour;

        private bool resting;

        public Action<int> updateNow;
        public Action<int> updateRest;
        public Action resetRest;
        public Action<WgTimeCell, int> onRestConfirm;
        public Action onRestCompleted;
        public Func<string, string> getStringTable;
        public Action onRestAnHour;

        protected override void Awake()
        {
            base.Awake();
            cells.AddRange(GetComponentsInChildren<WgTimeCell>(true));
            for (int hour = cells.Count; hour < 24; hour++)
            {
                var go = new GameObject("Hour" + hour, typeof(RectTransform));
                go.layer = gameObject.layer;
                go.transform.SetParent(transform, false);
                cells.Add(go.AddComponent<WgTimeCell>());
            }
            for (int i = 0; i < cells.Count; i++)
            {
                var cell = cells[i];
                cell.SetTime(i % 24);
                cell.SelectEvent.AddListener(() => OnSelectCell(cell));
                cell.Confrim.DownEvent.AddListener(() => OnConfirmCell(cell));
            }
        }

        /// <summary>Marks the hour now.</summary>
        public void DisplayNow(int hour)
        {
            nowHour = ((hour % 24) + 24) % 24;
            foreach (var cell in cells)
            {
                cell.Refresh(cell.Hour == nowHour, false);
            }
        }

        /// <summary>Passes the hours from nowTime up to restTime (an hour past midnight counts on from 24).</summary>
        public void PlayRestAnimation(WgTimeCell cell, int idx, int nowTime, int restTime)
        {
            if (resting)
            {
                return;
            }
            StartCoroutine(Rest(cell, nowTime, restTime));
        }

        private IEnumerator Rest(WgTimeCell target, int from, int to)
        {
            resting = true;
            for (int hour = from + 1; hour <= to; hour++)
            {
                yield return new WaitForSeconds(hourTime);
                updateNow?.Invoke(1);
                onRestAnHour?.Invoke();
                DisplayNow(hour);
                foreach (var cell in cells)
                {
                    if (Passed(cell.Hour, from, hour))
                    {
                        cell.Refresh(false, true);
                    }
                }
                updateRest?.Invoke(to - hour);
            }
            if (target != null)
            {
                target.SetHour(default(SundialState), target, 0);
            }
            DisplayNow(to);
            resetRest?.Invoke();
            resting = false;
            onRestCompleted?.Invoke();
        }

        private void OnSelectCell(WgTimeCell cell)
        {
            if (!resting)
            {
                updateRest?.Invoke(HoursTo(cell));
            }
        }

        private void OnConfirmCell(WgTimeCell cell)
        {
            if (resting)
            {
                return;
            }
            int hours = HoursTo(cell);
            updateRest?.Invoke(hours);
            onRestConfirm?.Invoke(cell, hours);
        }

        /// <summary>The hours from now until the cell's hour comes round (0 for the hour now).</summary>
        private int HoursTo(WgTimeCell cell)
        {
            return (cell.Hour - nowHour + 24) % 24;
        }

        /// <summary>Whether the clock hour lies after from and before now, counting on past midnight.</summary>
        private static bool Passed(int cellHour, int from, int now)
        {
            for (int hour = from + 1; hour < now; hour++)
            {
                if (hour % 24 == cellHour)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
