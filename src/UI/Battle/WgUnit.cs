using Fenratro.Battle;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// One unit in the turn order: its portrait and name, framed while it acts, tinted by side.
    /// </summary>
    public class WgUnit : WgButton
    {
        [SerializeField]
        private Image imagePortrait = null;

        [SerializeField]
        private Text textName = null;

        /// <summary> Frame shown while the unit acts. </summary>
        [SerializeField]
        private GameObject actionFrame = null;

        [SerializeField]
        private Image imageParty = null;

        [SerializeField]
        private Color colorAlly = new Color(0.3f, 0.6f, 1f);

        [SerializeField]
        private Color colorEnemy = new Color(1f, 0.3f, 0.3f);

        private BattleUnit unit;

        public BattleUnit Unit
        {
            get => unit;
            set
            {
                unit = value;
                if (unit == null)
                {
                    return;
                }
                if (imagePortrait)
                {
                    imagePortrait.overrideSprite = unit.Portrait;
                }
                if (textName)
                {
                    textName.text = unit.Name;
                }
                if (imageParty)
                {
                    var ally = unit.UnitParty == Party.Player || unit.UnitParty == Party.Companion || unit.UnitParty == Party.PlayerAssistance;
                    imageParty.color = ally ? colorAlly : colorEnemy;
                }
                ExitAction();
            }
        }

        /// <summary> The unit starts acting. </summary>
        public void OnAction()
        {
            if (actionFrame)
            {
                actionFrame.SetActive(true);
            }
        }

        /// <summary> The unit's action is over. </summary>
        public void ExitAction()
        {
            if (actionFrame)
            {
                actionFrame.SetActive(false);
            }
        }
    }
}
