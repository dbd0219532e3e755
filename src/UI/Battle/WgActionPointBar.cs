/*
 * Draws the action points as pips cloned from a hidden template, and writes the points as
 * "point/max" text. Pips are added when the maximum grows. When the maximum shrinks, the extra
 * pips are hidden rather than destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// The action points as a row of pips, one per point up to the maximum, lit for the points
    /// left, with the number beside them.
    /// </summary>
    public class WgActionPointBar : UIWidget
    {
        [SerializeField]
        private Image pipTemplate = null;

        [SerializeField]
        private Text textPoint = null;

        [SerializeField]
        private Color colorOn = Color.white;

        [SerializeField]
        private Color colorOff = new Color(1, 1, 1, 0.2f);

        private readonly List<Image> pips = new List<Image>();

        public int Point { get; private set; }

        public int MaxPoint { get; private set; }

        public void SetPoint(int point, int maxPoint)
        {
            // Negative inputs are raised to 0, so SetPoint(-2, 3) lights no pips and shows "0/3".
            // A point above the maximum is not lowered: SetPoint(5, 3) lights all 3 pips and shows
            // "5/3".
            Point = Mathf.Max(0, point);
            MaxPoint = Mathf.Max(0, maxPoint);

            if (pipTemplate)
            {
                // Pips are only ever added. After a maximum of 5 and then 3, the list keeps 5 pips
                // and the loop below hides the last 2.
                while (pips.Count < MaxPoint)
                {
                    var pip = Instantiate(pipTemplate, pipTemplate.transform.parent);
                    pip.gameObject.SetActive(true);
                    pips.Add(pip);
                }
                for (int i = 0; i < pips.Count; i++)
                {
                    pips[i].gameObject.SetActive(i < MaxPoint);
                    pips[i].color = i < Point ? colorOn : colorOff;
                }
                // Each clone was activated on its own, so the template can be hidden here without
                // hiding them.
                pipTemplate.gameObject.SetActive(false);
            }

            if (textPoint)
            {
                textPoint.text = Point + "/" + MaxPoint;
            }
        }
    }
}
