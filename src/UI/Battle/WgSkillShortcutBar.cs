/*
 * Holds a serialized list of shortcut buttons and exposes a count, an indexer and enumeration over
 * it. A toggle button shows or hides a second panel and switches its own sprite between plus and
 * minus.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    public class WgSkillShortcutBar : UIBlock, IEnumerable<WgSkillShortcut>
    {
        [SerializeField]
        private Transform panel2;

        [SerializeField]
        private Button btnShowPanel2;

        [SerializeField]
        private Sprite spritePlus;

        [SerializeField]
        private Sprite spriteMinus;

        // controls
        [Header("Controls")]
        [SerializeField]
        private List<WgSkillShortcut> wgSkillShortcut;

        public int Count { get { return wgSkillShortcut.Count; } }

        /// <summary>
        /// Returns null for a missing or empty list or an index past the end; a negative index
        /// reaches the list indexer, which throws ArgumentOutOfRangeException.
        /// </summary>
        public WgSkillShortcut this[int idx]
        {
            get
            {
                if (wgSkillShortcut == null || wgSkillShortcut.Count == 0
                    || idx >= wgSkillShortcut.Count)
                {
                    return null;
                }
                return wgSkillShortcut[idx];
            }
        }

        protected override void Awake()
        {
            base.Awake();

            // Added here and removed in OnDestroy, so the listener lives as long as the bar.
            btnShowPanel2.onClick.AddListener(OnShowPanelButtonClick);
        }

        protected override void OnDestroy()
        {
            btnShowPanel2.onClick.RemoveListener(OnShowPanelButtonClick);

            if (wgSkillShortcut == null || wgSkillShortcut.Count == 0)
            {
                return;
            }
            // Clears the select and deselect listeners that other code attached to each shortcut.
            wgSkillShortcut.ForEach(item =>
            {
                item.SelectEvent.RemoveAllListeners();
                item.DeselectEvent.RemoveAllListeners();
            });

        }

        public IEnumerator<WgSkillShortcut> GetEnumerator()
        {
            return wgSkillShortcut.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return wgSkillShortcut.GetEnumerator();
        }

        private void OnShowPanelButtonClick()
        {
            // The sprite is chosen after the toggle: minus while the panel is visible, plus while
            // it is hidden.
            panel2.gameObject.SetActive(!panel2.gameObject.activeSelf);
            btnShowPanel2.GetComponent<Image>().sprite = panel2.gameObject.activeSelf ?
                spriteMinus : spritePlus;
        }
    }
}
