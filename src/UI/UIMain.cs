using Fenratro.Controller;
using Fenratro.UI.Skill;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// The main menu over the world: a tab for each of Team, Skill, Talent, Map, Alchemy and
    /// Achievement, showing that tab's form. It takes the input and hands it to the form shown,
    /// Cancel included (its buttons unequip, dismiss and clear with it); LB and RB switch tabs,
    /// System closes the menu (Escape is bound to both). The teammate shown is kept when switching
    /// between teammate forms, and the tabs show the new skill and talent points and the hints of
    /// their forms.
    /// </summary>
    public class UIMain : UIForm
    {
        public WgButton Team;

        public WgButton Skill;

        public WgButton Talent;

        public WgButton Map;

        public WgButton Alchemy;

        public WgButton Achievement;

        private WgButton[] tabs;

        private UIForm currentForm;

        private int currentIndex = -1;

        protected override void Awake()
        {
            base.Awake();
            tabs = new[] { Team, Skill, Talent, Map, Alchemy, Achievement };
            for (int i = 0; i < tabs.Length; i++)
            {
                int index = i;
                tabs[i].Confrim.DownEvent.AddListener(() => OpenUIForm(index));
            }
        }

        public override void Show()
        {
            base.Show();
            TakeInput(true);
        }

        /// <summary>Shows the form of the tab.</summary>
        public void OpenUIForm(int index)
        {
            if (index < 0 || index >= tabs.Length || index == currentIndex && currentForm != null)
            {
                return;
            }

            int teammate = (currentForm as ITeammateView)?.GetTeammateIndex() ?? 0;
            var previous = currentForm;
            currentForm = null;
            if (previous != null)
            {
                previous.Close();
            }

            currentIndex = index;
            for (int i = 0; i < tabs.Length; i++)
            {
                tabs[i].HoldDown = i == index;
            }
            currentForm = OpenForm(index);
            if (currentForm is ITeammateView teammateView)
            {
                teammateView.SetTeammateIndex(teammate);
                teammateView.OnSkillPointChanged(count => SetHint(Skill, count > 0));
                teammateView.OnTalentPointChanged(count => SetHint(Talent, count > 0));
            }
            if (currentForm is INewHintView hintView)
            {
                var tab = tabs[index];
                hintView.OnViewExit(() => SetHint(tab, false));
            }
        }

        public override void Close()
        {
            if (IsClosed)
            {
                return;
            }
            var form = currentForm;
            currentForm = null;
            if (form != null)
            {
                form.Close();
            }
            base.Close();
        }

        private void Update()
        {
            // A form that closed itself (the map after a teleport) takes the menu with it.
            if (currentForm != null && currentForm.IsClosed)
            {
                currentForm = null;
                Close();
            }
        }

        #region Input
        public override void OnKeyDown(InputEventArgs e)
        {
            switch (e.Key)
            {
                case Key.System:
                    Close();
                    return;
                case Key.LB:
                    OpenUIForm(NextTab(-1));
                    return;
                case Key.RB:
                    OpenUIForm(NextTab(1));
                    return;
            }
            currentForm?.OnKeyDown(e);
        }

        public override void OnKeyHeld(InputEventArgs e)
        {
            currentForm?.OnKeyHeld(e);
        }

        public override void OnKeyUp(InputEventArgs e)
        {
            currentForm?.OnKeyUp(e);
        }

        public override void OnMove(Vector2 direction)
        {
            currentForm?.OnMove(direction);
        }

        public override void OnRightStickMove(Vector2 direction)
        {
            currentForm?.OnRightStickMove(direction);
        }

        public override void OnMouseControl(bool isControl)
        {
            currentForm?.OnMouseControl(isControl);
        }
        #endregion

        /// <summary>The next tab in that direction, wrapping round.</summary>
        private int NextTab(int step)
        {
            int index = currentIndex < 0 ? 0 : currentIndex;
            return (index + step + tabs.Length) % tabs.Length;
        }

        private static UIForm OpenForm(int index)
        {
            switch (index)
            {
                case 0:
                    return Game.UI.Open<UITeam>();
                case 1:
                    return Game.UI.Open<UISkill>();
                case 2:
                    return Game.UI.Open<UITalent>();
                case 3:
                    return Game.UI.Open<UIQuestMap>();
                case 4:
                    return Game.UI.Open<UIAlchemy>();
                case 5:
                    return Game.UI.Open<UIAchievement>();
                default:
                    return null;
            }
        }

        /// <summary>Shows or hides the "new" mark on a tab.</summary>
        private static void SetHint(WgButton tab, bool show)
        {
            if (tab == null)
            {
                return;
            }
            var mark = tab.transform.Find("New");
            if (mark == null)
            {
                if (!show)
                {
                    return;
                }
                var go = new GameObject("New", typeof(RectTransform));
                go.layer = tab.gameObject.layer;
                go.transform.SetParent(tab.transform, false);
                go.AddComponent<Text>().text = "New";
                mark = go.transform;
            }
            mark.gameObject.SetActive(show);
        }
    }
}
