using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// A strip of tab buttons (the WgButtons under it). Confirming a tab holds it down, moves the
    /// shared press and highlight images onto it and raises ConfrimDownEvent with its index;
    /// selecting a tab moves the highlight onto it.
    /// </summary>
    public class UITabs : UIBlock
    {
        [SerializeField]
        protected Image press;

        [SerializeField]
        protected Image highlighted;

        /// <summary>The time the shared images take to move to a tab.</summary>
        [SerializeField]
        protected float duration = 0.2f;

        protected List<WgButton> tabs = new List<WgButton>();

        public Action<int> ConfrimDownEvent;

        public List<WgButton> Tabs
        {
            get { return tabs; }
        }

        protected override void Awake()
        {
            base.Awake();
            Tabini();
        }

        /// <summary>Collects the tabs and listens to their keys and selection.</summary>
        protected virtual void Tabini()
        {
            foreach (var tab in GetComponentsInChildren<WgButton>(true).ToList())
            {
                AddTab(tab);
            }
        }

        /// <summary>Adds a tab at the end of the strip.</summary>
        protected void AddTab(WgButton tab)
        {
            int index = tabs.Count;
            tab.Confrim.DownEvent.AddListener(() => OnConfrimDown(tab, index));
            tab.SelectEvent.AddListener(() => OnSelect(tab, index));
            tab.DeselectEvent.AddListener(() => OnDeselect(tab, index));
            tab.Cancel.DownEvent.AddListener(() => OnCancelDown(tab, index));
            tabs.Add(tab);
        }

        /// <summary>Confirms the tab of that index, as its confirm key would; an index out of range does nothing.</summary>
        public void ConfrimDown(int index)
        {
            if (index < 0 || index >= tabs.Count)
            {
                return;
            }
            OnConfrimDown(tabs[index], index);
        }

        protected virtual void OnConfrimDown(WgButton tab, int index)
        {
            foreach (var t in tabs)
            {
                t.HoldDown = t == tab;
            }
            tab.DoSharedImagePosition(press, duration);
            tab.DoSharedImagePosition(highlighted, duration);
            ConfrimDownEvent?.Invoke(index);
        }

        protected virtual void OnSelect(WgButton tab, int index)
        {
            tab.DoSharedImagePosition(highlighted, duration);
        }

        /// <summary>The highlight goes back to the tab held down.</summary>
        protected virtual void OnDeselect(WgButton tab, int index)
        {
            var held = tabs.FirstOrDefault(t => t.HoldDown);
            if (held != null && held != tab)
            {
                held.DoSharedImagePosition(highlighted, duration);
            }
        }

        protected virtual void OnCancelDown(WgButton tab, int index)
        {
        }
    }
}
