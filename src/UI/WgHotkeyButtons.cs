/*
 * Forwards each button's confirm to a callback set from outside, and labels the buttons through a
 * lookup that is supplied later. Setting StringTable relabels all three buttons at once, using the
 * keys "Default", "Save" and "Cancel".
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// The buttons under the settings panels: Default resets the current group, Save applies it,
    /// Cancel leaves the form. StringTable gives their labels.
    /// </summary>
    public class WgHotkeyButtons : UIBlock
    {
        public WgButton Default;

        public WgButton Save;

        public WgButton Cancel;

        private Func<string, string> stringTable;

        public Action onDefaultClick;

        public Action onSaveClick;

        public Action onCancelClick;

        public Func<string, string> StringTable
        {
            get { return stringTable; }
            // Labels are written only when the table is set, not in Awake, so setting the table
            // again relabels the buttons.
            set
            {
                stringTable = value;
                SetLabel(Default, "Default");
                SetLabel(Save, "Save");
                SetLabel(Cancel, "Cancel");
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // The listeners read the fields at press time, so callbacks assigned after Awake still
            // take effect.
            Default?.Confrim.DownEvent.AddListener(() => onDefaultClick?.Invoke());
            Save?.Confrim.DownEvent.AddListener(() => onSaveClick?.Invoke());
            Cancel?.Confrim.DownEvent.AddListener(() => onCancelClick?.Invoke());
        }

        private void SetLabel(WgButton button, string key)
        {
            if (button == null || stringTable == null)
            {
                return;
            }
            // The first Text under the button is used; a button that has none gets a new Text
            // added to itself.
            var label = button.GetComponentInChildren<Text>();
            if (label == null)
            {
                label = button.gameObject.AddComponent<Text>();
            }
            label.text = stringTable(key);
        }
    }
}
