/*
 * Highlights one tab from a serialized list by turning every tab off and then turning on the tab
 * at the given index.
 */
using System.Collections.Generic;
using UnityEngine;


namespace Fenratro.UI.Skill
{
    public class WgSkillListTabs : MonoBehaviour
    {
        [SerializeField]
        List<WgSkillListTab> TabList;

        public void HighlightTab(int tabIndex)
        {
            // With three tabs only 0 to 2 pass; 3 or -1 logs an error and leaves the highlights
            // unchanged.
            if (tabIndex >= TabList.Count || tabIndex < 0)
            {
                Debug.LogError("Index error");
                return;
            }
            foreach (var tab in TabList)
            {
                tab.HighlightMe(false);
            }
            TabList[tabIndex].HighlightMe(true);
        }
    }

}
