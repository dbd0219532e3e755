/*
 * Tab button that colors its label white when highlighted and grey otherwise. On press it asks the
 * parent WgSkillListTabs to highlight the tab at this tab's index.
 */
using UnityEngine;
using UnityEngine.UI;
namespace Fenratro.UI.Skill
{
    public class WgSkillListTab : WgButton
    {
        private Text TabText;
        [SerializeField]
        private int index;

        [SerializeField]
        private bool IsHighlight;

        [SerializeField]
        UILoopScrollRect scroll;

        /// <summary>
        /// The label is found here, so HighlightMe and UpdateHighlight need Start to have run
        /// first.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            TabText = GetComponentInChildren<Text>();
            UpdateHighlight();
            WgSkillListTabs tabs = GetComponentInParent<WgSkillListTabs>();
            this.Confrim.DownEvent.AddListener(() =>
            {
                tabs.HighlightTab(index);
            });
        }

        public void HighlightMe(bool flag)
        {
            IsHighlight = flag;
            UpdateHighlight();
        }

        public void UpdateHighlight()
        {
            if (IsHighlight)
            {
                TabText.color = Color.white;
            }
            else
            {
                TabText.color = new Color32(168, 168, 168, 255);
            }
        }
    }
}
