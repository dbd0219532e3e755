/*
 * Runs the skill screen, where teammate tabs, a learned-skill tree, a book-change panel and a
 * skill tree all show the same character. Awake builds the teammate, learned-tree and skill-tree
 * controllers and wires widget events between them. Start relies on those controllers: it attaches
 * views, selects the starting teammate, pairs each widget's input with a state and enters the
 * teammate state. When the teammate controller reports a new character, OnCharacterChange pushes
 * it into every widget. Book and skill-slot actions either refresh the trees or open overlays for
 * picking a learned skill or a book, and Close detaches several of these links before the base
 * close.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Fenratro.Utility;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.GameInput;

namespace Fenratro.UI.Skill
{
    public class UISkill : UIForm, ITeammateView
    {
        [SerializeField]
        private WgTeammateTabs teammareTabs;
        [SerializeField]
        private WgCharacterProperty wgProperty;
        [SerializeField]
        private WgLearnedTree wgLearnTree;
        [SerializeField]
        private WgChangeBook wgChangeBook;
        [SerializeField]
        private UISkillTree wgSkillTree;
        [SerializeField]
        private WgLearnedType wgLearnedType;
        [SerializeField]
        private WgInventoryTabs wgBookInventoryTab;
        [SerializeField]
        private WgInventory wgBookInventory;
        [SerializeField]
        private WgSkillTreeTip skillTip;
        [SerializeField]
        private GameObject nCurrentGameObject;

        [SerializeField]
        private GameObject mCurrentGameObject;

        [SerializeField]
        private UILoopScrollRect scroll;

        [SerializeField]
        private GameObject scrollBar;

        [SerializeField] private WgButton trainingButton;
        [SerializeField] private WgButton completeButton;

        private int mateCount;
        private int mateIndex;

        private TeammatesController teammateTabController;
        private Character currentCharacter;
        private WgLearnedTreeController learnedSkillController;
        private WgSkillTreeController skillTreeController;
        /// <summary>
        /// This is read only in Start, so SetTeammateIndex has to run before Start for its value to
        /// pick the first teammate.
        /// </summary>
        private int idx;
        private StringTableController StringTable;
        /// <summary>
        /// EnterState and SetInput take ints, so each state is cast: Teammmates is 1, Learn 2, Book
        /// 3 and Tree 4.
        /// </summary>
        enum State
        {
            None = 0,
            Teammmates,
            Learn,
            Book,
            Tree,
            LearnType,
            BookInv

        }

        protected override void Awake()
        {
            base.Awake();
            // The controllers are built here so they already exist when Start adds views and hooks
            // their callbacks.
            IniController();
        }

        protected override void Start()
        {
            base.Start();

            // Whichever of the four widgets raises EnterBlock switches the form to its matching
            // state.
            teammareTabs.EnterBlock += () =>
            {
                EnterState((int)State.Teammmates);
            };
            wgLearnTree.EnterBlock += () =>
            {
                EnterState((int)State.Learn);
            };
            wgChangeBook.EnterBlock += () =>
            {
                EnterState((int)State.Book);
            };
            wgSkillTree.EnterBlock += () =>
            {
                EnterState((int)State.Tree);
            };

            teammateTabController.AddView(teammareTabs);
            learnedSkillController.AddView(wgLearnTree);
            // Uses the index stored by SetTeammateIndex, or 0 if it was never called; the
            // new-point hints are shown right after.
            teammareTabs.ConfrimDown(idx);
            ShowHintOnCharacter();

            // Each state is paired with its widget's selectable before the first EnterState call.
            SetInput((int)State.Teammmates, teammareTabs.InputSelectable);
            SetInput((int)State.Learn, wgLearnTree.InputSelectable);
            SetInput((int)State.Book, wgChangeBook.InputSelectable);
            SetInput((int)State.Tree, wgSkillTree.InputSelectable);

            EnterState((int)State.Teammmates);

            // The scroll view, scroll bar, the two current-node widgets and both buttons all feed
            // the learned-tree controller; training selects list 0 and complete selects list 1.
            learnedSkillController.scroll = scroll;

            learnedSkillController.scrollBar = scrollBar;

            nCurrentGameObject.GetComponent<WgLearnNode>().Confrim.DownEvent.AddListener(learnedSkillController.ClickNCurrent);

            mCurrentGameObject.GetComponent<WgLearnNode>().Confrim.DownEvent.AddListener(learnedSkillController.ClickMCurrent);

            trainingButton.Confrim.DownEvent.AddListener(() => { learnedSkillController.SelectList(0); });

            completeButton.Confrim.DownEvent.AddListener(() => { learnedSkillController.SelectList(1); });


        }

        public override void Close()
        {
            // Undoes part of the wiring from IniController and Start (tree callback, model, tip
            // handlers and teammate view) before the base close runs.
            learnedSkillController.UpdataTreeAction = null;
            learnedSkillController.ChangeModel(null);
            skillTreeController.ShowSkillTip -= skillTip.ShowTip;
            skillTreeController.HideTip -= skillTip.Hide;
            teammateTabController.OnClose();
            teammateTabController.RemoveView(teammareTabs);
            base.Close();
        }

        /// <summary>
        /// In the Book state, Up nudges the focused slider right and Down nudges it left; every
        /// other key, or no focused slider, falls through to the base handling.
        /// </summary>
        public override void OnKeyDown(InputEventArgs e)
        {
            if (NowState == (int)State.Book)
            {
                if (e.Key == Key.Up || e.Key == Key.Down)
                {
                    var item = wgChangeBook.CurrentSlider;
                    if (item != null)
                    {
                        Key key = e.Key == Key.Up ? Key.Right : Key.Left;
                        StartCoroutine(Slidering(item, key));
                    }
                    else
                        base.OnKeyDown(e);
                }
                else
                    base.OnKeyDown(e);
            }
            else
                base.OnKeyDown(e);
        }

        private void IniController()
        {
            StringTable = new StringTableController();

            teammateTabController = new TeammatesController(Game.Teammates);
            teammateTabController.OnCharacterChange += OnCharacterChange;

            // The learned-tree controller starts without a model, and its tree callback goes
            // through Updatetree so the skill tree and the learned tree refresh together.
            learnedSkillController = new WgLearnedTreeController(null);
            learnedSkillController.UpdataTreeAction = (tree) => Updatetree(tree);

            skillTreeController = new WgSkillTreeController();
            // The tip handlers are detached again in Close; UpdateTree and ShowBookExpertText stay
            // attached.
            skillTreeController.ShowSkillTip += skillTip.ShowTip;
            skillTreeController.HideTip += skillTip.Hide;
            skillTreeController.UpdateTree += learnedSkillController.UpdateModelView;
            skillTreeController.ShowBookExpertText += wgChangeBook.SetExpertText;
            skillTreeController.AddView(wgSkillTree);

            // Changing the book points the skill tree at the new tree, and clicking the book opens
            // the inventory overlay.
            wgChangeBook.OnBookChangeed += (tree) => Updatetree(tree);
            wgChangeBook.OnBookClicked += OpenBookInventory;

            // Neigong slots use CellType.NeiGong and counter-skill slots use CellType.Martial,
            // both for choosing and for cancelling.
            wgChangeBook.OnChangeNeigong += () => OpenLearned(WgLearnedSkillController.CellType.NeiGong);
            wgChangeBook.OnChangeCounterSkill +=
                () => OpenLearned(WgLearnedSkillController.CellType.Martial);
            wgChangeBook.OnCancelNeigong += () => CancelSkill(WgLearnedSkillController.CellType.NeiGong);

            wgChangeBook.OnCancelCounterSkill += () => CancelSkill(WgLearnedSkillController.CellType.Martial);

            // 設定TreeNode被選取時會換的技能數
            wgLearnTree.OnTreeNodeClicked += (tree) => wgSkillTree.ChangeTree(tree);

        }

        private void OnCharacterChange(ICharacter character)
        {
            // A null character, or the one already shown, is ignored, so repeated notifications do
            // not reset the widgets or the scroll.
            if (character == null)
                return;
            if (character == currentCharacter)
                return;

            currentCharacter = character as Character;
            wgChangeBook.Model = currentCharacter;
            wgProperty.CharacterID = currentCharacter.Id;
            wgProperty.Model = currentCharacter.Data;
            wgLearnTree.ChangeModel(currentCharacter);
            // The skill tree gets the equipped book as a SkillTreeItem, or null when the book slot
            // is empty or holds some other item type.
            wgSkillTree.SetData(currentCharacter,
                currentCharacter.Equip[EquipType.Book]?.Item as SkillTreeItem);
            wgLearnTree.ResetScroll();

        }
        private void OpenLearned(WgLearnedSkillController.CellType type)
        {
            UIOverlay ui = Game.UI.Open<UIOverlay>();
            WgLearnedType learned = ui.CreateWidget(wgLearnedType);
            learned.Show();
            // Any type other than NeiGong gets the counter-skill title.
            string title = type == WgLearnedSkillController.CellType.NeiGong
                ? StringTable["UISkillNeigongSkill"]
                : StringTable["UISkillCounterSkill"];
            learned.SetTitle(title);

            var controller = new WglearnedTypeController(currentCharacter, type);
            // Picking a cell fills the matching slot on the book panel, schedules a learned-tree
            // refresh 0.1 s later and closes the overlay, which runs the OnClose handlers below.
            controller.OnCellCkick += (icon, text, color) =>
            {
                if (type == WgLearnedSkillController.CellType.NeiGong)
                {
                    wgChangeBook.SetNeigong(icon, text, color);
                }
                else if (type == WgLearnedSkillController.CellType.Martial)
                {
                    wgChangeBook.SetCounterSkill(icon, text, color);
                }

                new Timer(0.1f, () => wgLearnTree.UpdateView(currentCharacter)).Start();
                ui.Close();
            };
            controller.OnCellSelect += learned.ShowSkillTip;
            controller.OnCellDeselect += learned.HideSkillTip;
            controller.RefreshNavigation += learned.RefreshNavigation;

            // The overlay's navigation is built from the learned widget on the first cell-count
            // change only, because the handler clears itself.
            learned.OnCellCountChange += () =>
            {
                ui.Init(new List<UIInputSelectable>
                {
                    learned.InputSelectable,
                });
                learned.OnCellCountChange = null;
            };
            // The learned tree is hidden while the overlay is open and shown again when it closes,
            // and the overlay's controller lets go of the character.
            wgLearnTree.Hide();
            ui.OnClose += wgLearnTree.Show;
            ui.OnClose += () => controller.ChangeModel(null);

            // The handlers are attached before AddView and ChangeCharacter run, so anything those
            // calls raise already reaches the overlay; the skill tip starts hidden.
            controller.AddView(learned);
            learned.ChangeCharacter(currentCharacter, type);
            learned.HideSkillTip();
        }
        /// <summary>
        /// Shows the given tree for the current character and refreshes the learned tree; both the
        /// book-change event and the learned-tree controller's callback use it.
        /// </summary>
        private void Updatetree(SkillTreeItem tree)
        {
            wgSkillTree.SetData(currentCharacter, tree);
            wgLearnTree.UpdateView(currentCharacter);
        }
        private void CancelSkill(WgLearnedSkillController.CellType type)
        {
            // A short-lived controller applies an empty string to the chosen slot. For a type
            // other than NeiGong or Martial nothing is applied, but both panels are still
            // refreshed.
            var controller = new WglearnedTypeController(currentCharacter, type);

            if (type == WgLearnedSkillController.CellType.NeiGong)
            {
                controller?.ApplyNeigong(string.Empty);
            }
            else if (type == WgLearnedSkillController.CellType.Martial)
            {
                controller?.ApplyCounterSkill(string.Empty);
            }

            wgChangeBook.UpdateView();
            wgLearnTree.UpdateView(currentCharacter);
        }

        private void OpenBookInventory()
        {
            // The book list is built from the player's inventory for the current character, and
            // choosing a book points the skill tree at that book's tree.
            SkillBookInventoryController bookController =
                new SkillBookInventoryController(Game.PlayData.PlayerInventory, character: currentCharacter);
            
            bookController.UpdateSkillTree = (tree) => wgSkillTree.ChangeTree(tree);

            UIOverlay overlay = Game.UI.Open<UIOverlay>();

             WgInventoryTabs tabs = overlay.CreateWidget(wgBookInventoryTab);
            tabs.ConfrimDownEvent = bookController.OnTabChange;
            tabs.Show();
            WgInventory inventory = overlay.CreateWidget(wgBookInventory);
            inventory.Controller = bookController;
            inventory.Show();
            // Navigation covers the tabs first and then the inventory list.
            overlay.Init(new List<UIInputSelectable>
            {
                tabs.InputSelectable,
                inventory.InputSelectable,
            });
            // On close the learned tree is refreshed and the inventory view and controller are
            // released; the captured local is cleared so the closure no longer holds the
            // controller.
            overlay.OnClose += () =>
            {
                learnedSkillController.UpdateModelView();
                bookController.RemoveView(inventory);
                bookController.OnClose();
                bookController = null;
            };

            
            // The view is added last, after the close handler is in place.
            bookController.AddView(inventory);
        }

        /// <summary>
        /// ChangeValue runs on the coroutine's first step, so the value changes at once and the 0.1
        /// s wait comes after it.
        /// </summary>
        private IEnumerator Slidering(WgInputSlider slider, Key key)
        {
            slider.ChangeValue(key);
            yield return new WaitForSeconds(0.1f);
        }
        public void SetTeammateIndex(int idx)
        {
            this.idx = idx;
        }

        public int GetTeammateIndex()
        {
            // Reads the controller's index, not the value stored by SetTeammateIndex.
            return teammateTabController.TeammateTagIndex;
        }

        public void OnSkillPointChanged(System.Action<int> action)
        {
            // The skill tree's events are cleared before the callback is added to it, and the same
            // callback also goes to the teammate controller and the book panel.
            wgSkillTree.RemoveEvent();
            teammateTabController.OnSkillPointChanged = action;
            wgChangeBook.OnBookChanged += action; 
            wgSkillTree.AddEvent(action);
        }

        public void OnTalentPointChanged(System.Action<int> action)
        {
            teammateTabController.OnTalentPointChanged = action;
        }

        public void ShowHintOnCharacter()
        {
            // Each entry pairs a teammate key with the value passed to that teammate's new-point
            // hint.
            foreach (var character in teammateTabController.GetNewPointOfTeammates())
            {
                teammareTabs.ShowCharacterNewPointHint(character.Key, character.Value);
            }
        }

        public void UpdateModelView()
        {
            learnedSkillController.UpdateModelView();
        }


        // 使scroll回到上方
        [Button]
        public void ScrollReset() =>
            scroll.CurrentIndex = 0;

    }
}
