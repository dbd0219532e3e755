using System;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// The tabs of the settings form, one for each SettingGroup in the enum's order (made here,
    /// named after the group, when the strip has none); StringTable gives their labels
    /// ("SettingGroup{index}").
    /// </summary>
    public class WgSettingTab : UITabs
    {
        private Func<string, string> stringTable;

        public Func<string, string> StringTable
        {
            get { return stringTable; }
            set
            {
                stringTable = value;
                UpdateLabels();
            }
        }

        protected override void Tabini()
        {
            if (GetComponentsInChildren<WgButton>(true).Length == 0)
            {
                foreach (SettingGroup group in Enum.GetValues(typeof(SettingGroup)))
                {
                    var go = new GameObject(group.ToString(), typeof(RectTransform));
                    go.layer = gameObject.layer;
                    go.transform.SetParent(transform, false);
                    go.AddComponent<WgButton>();
                    go.AddComponent<Text>();
                }
            }
            base.Tabini();
        }

        private void UpdateLabels()
        {
            if (stringTable == null)
            {
                return;
            }
            for (int i = 0; i < tabs.Count; i++)
            {
                var label = tabs[i].GetComponentInChildren<Text>();
                if (label != null)
                {
                    label.text = stringTable($"SettingGroup{i}");
                }
            }
        }
    }
}
