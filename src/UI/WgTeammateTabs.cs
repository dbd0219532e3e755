/*
 * Builds and keeps a strip of tab buttons for the teammates that a TeammatesController reports,
 * using the tab list inherited from UITabs as the shared state. Assigning Controller subscribes
 * three handlers: one rebuilds every tab from a character list, one relabels a single tab, and one
 * confirms the first tab. Player input goes the other way: confirming a tab writes its index to
 * the controller's TeammateTagIndex, and cancelling asks the controller to remove that teammate.
 * Tabs come from tabPrefab when set, otherwise from bare objects, and each is named after the
 * character's Id.
 */
using System.Collections.Generic;
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// A tab for each teammate (named after the character's id, labelled with the name), the view
    /// of a TeammatesController: confirming a tab makes its teammate the current one, cancel on a
    /// tab asks to dismiss that teammate, and a tab carries a mark while its teammate has unspent
    /// points.
    /// </summary>
    public class WgTeammateTabs : UITabs, IView<ITeammate>
    {
        /// <summary>
        /// Template for new tabs; when it sits under the strip it is hidden in Awake, and when it
        /// is null CreateTab builds bare objects instead.
        /// </summary>
        [SerializeField]
        private WgButton tabPrefab;

        private TeammatesController controller;

        public Controller<ITeammate> Controller
        {
            get { return controller; }
            set
            {
                // Unsubscribing from the old controller first keeps it from still driving this
                // view after the swap, and it keeps one subscription per handler when the same
                // controller is assigned again.
                if (controller != null)
                {
                    controller.UpdateTeammateTagView -= UpdateTabs;
                    controller.UpdateTeammateTag -= UpdateTab;
                    controller.ConfrimTeammate -= ConfrimFirst;
                }
                // A controller that is not a TeammatesController becomes null here, which leaves
                // the view with no subscriptions.
                controller = value as TeammatesController;
                if (controller != null)
                {
                    controller.UpdateTeammateTagView += UpdateTabs;
                    controller.UpdateTeammateTag += UpdateTab;
                    controller.ConfrimTeammate += ConfrimFirst;
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Only a template placed under the strip is hidden, so it never shows as an extra tab;
            // a prefab asset outside the strip is left untouched.
            if (tabPrefab != null && tabPrefab.transform.IsChildOf(transform))
            {
                tabPrefab.gameObject.SetActive(false);
            }
        }

        /// <summary>The tabs are made from the roster, not found under the strip.</summary>
        protected override void Tabini()
        {
        }

        public void UpdateView(ITeammate model)
        {
            // The model is ignored; the controller redraws the view through its events.
            controller?.UpdateView();
        }

        public void ShowCharacterNewPointHint(int index, bool show)
        {
            // An index outside the current tabs is ignored, so a call made before a rebuild does
            // nothing.
            if (index < 0 || index >= tabs.Count)
            {
                return;
            }
            // The mark is found by its object name, and it is only created when it must be shown,
            // so hiding it on a tab that has none creates nothing.
            var mark = tabs[index].transform.Find("NewPoint");
            if (mark == null)
            {
                if (!show)
                {
                    return;
                }
                var go = new GameObject("NewPoint", typeof(RectTransform));
                go.layer = gameObject.layer;
                go.transform.SetParent(tabs[index].transform, false);
                go.AddComponent<Text>().text = "!";
                mark = go.transform;
            }
            mark.gameObject.SetActive(show);
        }

        protected override void OnConfrimDown(WgButton tab, int index)
        {
            base.OnConfrimDown(tab, index);
            if (controller != null && index < tabs.Count)
            {
                controller.TeammateTagIndex = index;
            }
        }

        protected override void OnCancelDown(WgButton tab, int index)
        {
            controller?.RemoveTeammate(index);
        }

        /// <summary>
        /// Each old tab is deactivated before Destroy because Unity destroys it only at the end of
        /// the frame, and until then it would still show.
        /// </summary>
        private void UpdateTabs(List<ICharacter> teammates)
        {
            foreach (var tab in tabs)
            {
                if (tab != null)
                {
                    tab.gameObject.SetActive(false);
                    Destroy(tab.gameObject);
                }
            }
            tabs.Clear();
            foreach (var character in teammates)
            {
                var tab = CreateTab(character);
                AddTab(tab);
            }
            // Navigation is rebuilt because the set of selectable tabs has just changed.
            InputSelectable.ResetInputNavations();
        }

        private void UpdateTab(int index, ICharacter character)
        {
            if (index < 0 || index >= tabs.Count)
            {
                return;
            }
            // The label is looked up on the tab's own object; a tab with no Text keeps its old
            // caption.
            var label = tabs[index].GetComponent<Text>();
            if (label != null)
            {
                label.text = character.Name;
            }
        }

        private void ConfrimFirst()
        {
            ConfrimDown(0);
        }

        private WgButton CreateTab(ICharacter character)
        {
            WgButton tab;
            if (tabPrefab != null)
            {
                tab = Instantiate(tabPrefab, transform, false);
            }
            else
            {
                var go = new GameObject(character.Id, typeof(RectTransform));
                go.layer = gameObject.layer;
                go.transform.SetParent(transform, false);
                tab = go.AddComponent<WgButton>();
            }
            tab.name = character.Id;
            tab.gameObject.SetActive(true);
            // The Text on the tab is reused, or one is added to the same object, so UpdateTab can
            // find it later.
            var label = tab.GetComponent<Text>() ?? tab.gameObject.AddComponent<Text>();
            label.text = character.Name;
            return tab;
        }
    }
}
