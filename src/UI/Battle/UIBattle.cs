/*
 * Setting Controller ties the screen to one battle: it subscribes the battle-event handlers,
 * creates a UIBattleController that the profile widget shares and Update ticks each frame, and
 * lays out the turn queue; setting another controller or destroying the form undoes this. The
 * battle states then call in: Enter and InputEmpty keep at most one state of theirs on the
 * InputManager stack, OptionInteractable opens or locks the commands, SetPanels rebuilds the item
 * and skill panels from hidden templates, and the shortcut select listeners drive AP previews.
 * Widget updates that may throw run inside Safe, so a broken widget is logged and the rest still
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using Fenratro.Battle;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.FSM.Battle;
using Fenratro.Utility;
using Ninject;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// The battle screen: the turn order, the acting unit's profile and skill shortcuts, the
    /// command buttons (rest, wait, items, skills, escape), the item and skill panels, the unit
    /// information panel, the bars over the units and the message log. Its events carry the
    /// player's commands to the battle state machine; it follows the battle through the
    /// controller's events.
    /// </summary>
    public class UIBattle : UIForm
    {
        /// <summary>
        /// OnPrintMessage keeps at most this many lines; a ninth message pushes out the oldest.
        /// </summary>
        private const int MaxLogLines = 8;

        /// <summary>
        /// Injected; every use goes through ?., so without it the screen still works but routes no
        /// keys.
        /// </summary>
        [Inject]
        public InputManager InputManager { private get; set; }

        #region Controls
        [Header("Widgets")]
        [SerializeField]
        private WgUnitQueue wgUnitQueue = null;

        [SerializeField]
        private WgUnitProfile wgUnitProfile = null;

        [SerializeField]
        private WgUnitInformation wgUnitInformation = null;

        [SerializeField]
        private WgSkillShortcutBar wgSkillShortcutBar = null;

        [SerializeField]
        private WgSkillShortcutTip wgSkillShortcutTip = null;

        /// <summary>
        /// Hidden in Awake; CreateWgUnitHP clones it and shows each clone only while wgUnitHpOpen
        /// is true.
        /// </summary>
        [SerializeField]
        private WgUnitHP prefabUnitHP = null;

        /// <summary>
        /// Parent for the clones; when unassigned, they go under this form's own transform.
        /// </summary>
        [SerializeField]
        private RectTransform panelUnitHP = null;

        [Header("Commands")]
        [SerializeField]
        private WgButton buttonRest = null;

        [SerializeField]
        private WgButton buttonWaiting = null;

        [SerializeField]
        private WgButton buttonItem = null;

        [SerializeField]
        private WgButton buttonSkill = null;

        [SerializeField]
        private WgButton buttonMove = null;

        [SerializeField]
        private WgButton buttonEscape = null;

        /// <summary>
        /// Left out of OptionInteractable's list, so that method never disables it.
        /// </summary>
        [SerializeField]
        private WgButton buttonOverlay = null;

        [Header("Panels")]
        [SerializeField]
        private RectTransform panelInventory = null;

        /// <summary>
        /// Hidden in Awake and never shown itself; AddPanelButton clones it under the same parent.
        /// </summary>
        [SerializeField]
        private WgButton itemTemplate = null;

        [SerializeField]
        private RectTransform panelSkill = null;

        [SerializeField]
        private WgButton skillTemplate = null;

        /// <summary>
        /// SetPanels shows it only while either panel is open.
        /// </summary>
        [SerializeField]
        private WgButton buttonClosePanel = null;

        [Header("Texts")]
        [SerializeField]
        private Text textTurn = null;

        [SerializeField]
        private Text textLog = null;

        /// <summary>
        /// Awake adds one when this is unassigned, since PlayAnimation fades it without a check.
        /// </summary>
        [SerializeField]
        private CanvasGroup canvasGroup = null;

        [SerializeField]
        private float fadeDuration = 0.5f;
        #endregion

        /// <summary> Whether the bars over the units are shown. </summary>
        [SerializeField]
        internal bool wgUnitHpOpen = true;

        public event Action Rest;
        public event Action Waiting;
        /// <summary>
        /// When nothing handles this, IsAI counts the turn as the AI's and player commands are
        /// ignored.
        /// </summary>
        public event Func<bool> UseAI;
        public event Action ItemSelection;
        public event Action<InventoryEx> UseItem;
        public event Action ForceFinish;
        public event Action PrepareMove;
        public event Action SkillShortcut;
        public event Action<ISkillNode> PrepareSkillUse;
        public event Action InvSkill_Close;
        public event Action Overlay;
        /// <summary>
        /// Raised with the Position of a unit clicked in the queue, while its information panel
        /// opens.
        /// </summary>
        public event Action<Vector3> UpadteBattlePosition;

        /// <summary>
        /// Set only through Controller, which keeps the event subscriptions matched to it.
        /// </summary>
        private BattleController controller;

        /// <summary>
        /// Made anew for each controller and disposed by Unsubscribe; the profile widget shares it
        /// and Update ticks it.
        /// </summary>
        private UIBattleController profileController;

        /// <summary>
        /// The one state this screen has pushed on the input stack, or null; Enter, InputEmpty and
        /// OnDestroy pop it.
        /// </summary>
        private IControllable enteredState;

        /// <summary>
        /// Clones made for the panels; SetPanels destroys them all before filling the panels again.
        /// </summary>
        private readonly List<WgButton> panelButtons = new List<WgButton>();

        private readonly Queue<string> log = new Queue<string>();

        /// <summary>
        /// Stops AddSkillDeslectEvent from adding a second set of listeners while the first is
        /// still in place.
        /// </summary>
        private bool skillDeselectEventAdded;

        public BattleStateMachine BattleFSM { get; set; }

        public BattleController Controller
        {
            get => controller;
            set
            {
                // Setting the same controller again returns early, so its handlers are not
                // subscribed twice.
                if (controller == value)
                {
                    return;
                }
                // Drops the old controller's handlers and its profile controller before the field
                // is replaced.
                Unsubscribe();
                controller = value;
                if (controller == null)
                {
                    return;
                }

                controller.UnitChange += OnUnitChange;
                controller.TurnChange += OnTurnChange;
                controller.UnitAdd += OnUnitAdd;
                controller.UnitRemove += OnUnitRemove;
                controller.ChangeQueueIndex += OnChangeQueueIndex;
                controller.PrintMessage += OnPrintMessage;
                controller.PrintUnitMessage += OnPrintUnitMessage;

                profileController = new UIBattleController(controller);
                if (wgUnitProfile)
                {
                    wgUnitProfile.Controller = profileController;
                }
                if (buttonEscape)
                {
                    // Escape is shown only when the battle's config allows leaving it.
                    buttonEscape.gameObject.SetActive(controller.Config.CanEscape);
                }
                // Current is read from the new controller, so the queue starts from its acting
                // unit.
                Safe(() => RefreshQueue(Current));
            }
        }

        /// <summary>
        /// True when no handler is attached, so commands stay off until the state machine answers
        /// false.
        /// </summary>
        private bool IsAI => UseAI?.Invoke() ?? true;

        private BattleUnit Current => controller?.Current;

        protected override void Awake()
        {
            base.Awake();
            if (!canvasGroup)
            {
                canvasGroup = gameObject.AddComponentIfNotExist<CanvasGroup>();
            }
            if (itemTemplate)
            {
                itemTemplate.gameObject.SetActive(false);
            }
            if (skillTemplate)
            {
                skillTemplate.gameObject.SetActive(false);
            }
            if (prefabUnitHP)
            {
                prefabUnitHP.gameObject.SetActive(false);
            }
            if (wgUnitQueue)
            {
                BuildQueueTemplate();
            }
            // Closes both panels and the close button; with no controller yet, no buttons are
            // built.
            SetPanels(false, false);
        }

        /// <summary>
        /// The queue clones its template, a container holding one WgUnit. Where the prefab is
        /// missing the template is a blank object named after the queue's field: it gets its
        /// widget, and it stays hidden itself.
        /// </summary>
        private void BuildQueueTemplate()
        {
            // Only a child with this exact name is used as the template; without one, nothing
            // changes.
            var template = wgUnitQueue.transform.Find("prefabUnit");
            if (!template)
            {
                return;
            }
            if (!template.GetComponentInChildren<WgUnit>(true))
            {
                var widget = new GameObject(nameof(WgUnit));
                widget.transform.SetParent(template, false);
                widget.AddComponent<WgUnit>();
            }
            template.gameObject.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();

            AddClick(buttonRest, () => Rest?.Invoke());
            AddClick(buttonWaiting, () => Waiting?.Invoke());
            AddClick(buttonItem, OnItemUse);
            AddClick(buttonSkill, OnSkillClick);
            AddClick(buttonMove, () => PrepareMove?.Invoke());
            AddClick(buttonOverlay, () => Overlay?.Invoke());
            AddClick(buttonClosePanel, () => InvSkill_Close?.Invoke());
            AddClick(buttonEscape, () =>
            {
                // Leaving the fight decides nothing: the battle ends as a draw.
                if (BattleFSM)
                {
                    BattleFSM.result = BattleResult.Draw;
                }
                ForceFinish?.Invoke();
            });

            if (wgSkillShortcutBar)
            {
                for (int i = 0; i < wgSkillShortcutBar.Count; i++)
                {
                    // Each listener captures its own copy; capturing i would hand every listener
                    // the loop's final value.
                    var slot = i;
                    wgSkillShortcutBar[i].Confrim.DownEvent.AddListener(() => OnShortcutClick(slot));
                }
            }

            if (wgUnitQueue)
            {
                // A queue click moves the battle view to the unit and opens its information;
                // cancelling closes it.
                wgUnitQueue.OnClickEvent = unit =>
                {
                    UpadteBattlePosition?.Invoke(unit.Position);
                    SetUnitInfo(unit);
                };
                wgUnitQueue.OnCancelEvent = HideUnitInfo;
            }

            if (wgUnitInformation)
            {
                wgUnitInformation.ExitAction = HideUnitInfo;
            }
        }

        private void Update()
        {
            // Lets the profile controller advance every frame while a controller is set.
            profileController?.Update();
        }

        protected override void OnDestroy()
        {
            // Unsubscribes first so that no battle event reaches a destroyed screen, then takes
            // this screen's state off the input stack.
            Unsubscribe();
            if (enteredState != null)
            {
                InputManager?.Pop(enteredState);
                enteredState = null;
            }
            base.OnDestroy();
        }

        private void Unsubscribe()
        {
            if (controller == null)
            {
                return;
            }
            controller.UnitChange -= OnUnitChange;
            controller.TurnChange -= OnTurnChange;
            controller.UnitAdd -= OnUnitAdd;
            controller.UnitRemove -= OnUnitRemove;
            controller.ChangeQueueIndex -= OnChangeQueueIndex;
            controller.PrintMessage -= OnPrintMessage;
            controller.PrintUnitMessage -= OnPrintUnitMessage;
            profileController?.Dispose();
            profileController = null;
        }

        private static void AddClick(WgButton button, Action action)
        {
            if (button)
            {
                // Each button keeps its listener for the life of the form; only Start calls
                // AddClick.
                button.Confrim.DownEvent.AddListener(() => action());
            }
        }

        #region Battle events
        private void OnUnitChange(BattleUnit unit)
        {
            if (unit == null)
            {
                return;
            }
            // Queue and shortcuts run in separate Safe calls, so a failing queue still lets the
            // shortcuts refresh.
            Safe(() => RefreshQueue(unit));
            Safe(() => UpdateShortcuts(unit));
        }

        /// <summary>
        /// A widget that fails (e.g. one missing parts of its prefab) is logged; the battle goes on.
        /// </summary>
        private static void Safe(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }
        }

        private void OnTurnChange(int turn)
        {
            if (textTurn)
            {
                textTurn.text = turn.ToString();
            }
            // Nobody acts yet: Current is still the last turn's unit.
            Safe(() => RefreshQueue(null));
        }

        private void OnUnitAdd(BattleUnit unit)
        {
            Safe(() => RefreshQueue(Current));
        }

        private void OnUnitRemove(BattleUnit unit)
        {
            Safe(() =>
            {
                if (wgUnitQueue)
                {
                    // Removes just that unit's entry; the rest of the queue keeps its layout until
                    // the next refresh.
                    wgUnitQueue.Remove(unit);
                }
            });
        }

        private void OnChangeQueueIndex(BattleUnit unit, int step)
        {
            // The step is not read; the whole queue is laid out again from the controller.
            Safe(() => RefreshQueue(Current));
        }

        /// <summary>
        /// Lays the queue out again from the turn order, the acting unit first and marked.
        /// </summary>
        private void RefreshQueue(BattleUnit acting)
        {
            if (!wgUnitQueue || controller == null)
            {
                return;
            }
            // Example: acting A with HP 10, and waiting B with 5 and C with 0, give A, B; C is
            // left out as dead.
            var order = new List<BattleUnit>();
            if (acting != null && acting.HP > 0)
            {
                order.Add(acting);
            }
            foreach (var unit in controller.UnprocessUnit)
            {
                if (unit.HP > 0)
                {
                    order.Add(unit);
                }
            }
            // Before the first turn nobody is queued yet: show everyone in their order.
            if (order.Count == 0)
            {
                // This fallback takes every unit in controller.Unit, with no HP filter.
                order.AddRange(controller.Unit);
            }
            wgUnitQueue.Units = order;
            // With no acting unit, e.g. at a turn change, no entry is marked.
            if (acting != null)
            {
                wgUnitQueue.SetCurrentUnit(acting);
            }
        }

        private void OnPrintMessage(MessageType type, string message)
        {
            // Empty messages are dropped; the message type plays no part in the log.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }
            log.Enqueue(message);
            while (log.Count > MaxLogLines)
            {
                log.Dequeue();
            }
            if (textLog)
            {
                // The text is rebuilt from the whole queue, oldest line first, each line ending in
                // a line break.
                var builder = new StringBuilder();
                foreach (var line in log)
                {
                    builder.AppendLine(line);
                }
                textLog.text = builder.ToString();
            }
        }

        private void OnPrintUnitMessage(BattleUnit unit, MessageType type, string message)
        {
            // Messages go to the unit's own bar; a unit without one shows nothing.
            if (unit?.WgUnitHP)
            {
                unit.WgUnitHP.ShowMessage(type, message);
            }
        }
        #endregion

        #region Shortcuts
        private ISkillNode GetShortcutSkill(BattleUnit unit, int slot)
        {
            // Shortcut holds indices into Skills; a missing slot, or an index outside Skills,
            // reads as an empty slot.
            if (unit == null || slot < 0 || slot >= unit.Shortcut.Count)
            {
                return null;
            }
            var index = unit.Shortcut[slot];
            return index >= 0 && index < unit.Skills.Count ? unit.Skills[index] : null;
        }

        private static bool CanUse(BattleUnit unit, ISkillNode skill)
        {
            // A cost of -1 needs only 1 AP here; e.g. with AP 3 and MP 5, cost -1 and mana 2 pass
            // on to the weapon check.
            var cost = skill.ActionPointCost == -1 ? 1 : skill.ActionPointCost;
            return cost <= unit.AP && skill.ManaCost <= unit.MP && unit.WeaponCheck(skill.HurtType);
        }

        /// <summary>
        /// Shows the acting unit's shortcut skills, masked where it cannot use them now.
        /// </summary>
        private void UpdateShortcuts(BattleUnit unit)
        {
            if (!wgSkillShortcutBar)
            {
                return;
            }
            // Only a player-party unit fills the bar; for any other unit, or none, every slot is
            // blanked.
            var show = unit != null && unit.UnitParty == Party.Player;
            for (int i = 0; i < wgSkillShortcutBar.Count; i++)
            {
                var shortcut = wgSkillShortcutBar[i];
                // A skill that is not a SkillNodeItem shows as an empty slot.
                var skill = show ? GetShortcutSkill(unit, i) as SkillNodeItem : null;
                shortcut.TextName = skill?.Name ?? string.Empty;
                shortcut.SkillIcon = skill?.Icon;
                // The mask covers a shown skill that the unit cannot afford or wield now; empty
                // slots are never masked.
                shortcut.SetMaskActive(skill != null && !CanUse(unit, skill));
            }
        }

        /// <summary>
        /// Uses the skill of the bar's slot (clicked, or its number key pressed) for the acting
        /// player unit.
        /// </summary>
        public void OnShortcutClick(int slot)
        {
            var unit = Current;
            // Ignored while nobody acts, or while IsAI says the AI has the turn.
            if (unit == null || IsAI)
            {
                return;
            }
            var skill = GetShortcutSkill(unit, slot);
            if (skill == null)
            {
                return;
            }
            if (!CanUse(unit, skill))
            {
                // Prints through the controller with this message key instead of raising
                // PrepareSkillUse.
                controller.Print(unit, "MsgAPNotEnough");
                return;
            }
            PrepareSkillUse?.Invoke(skill);
        }

        /// <summary>
        /// While choosing, a selected shortcut shows its tip and the AP it would leave; leaving it
        /// takes both away.
        /// </summary>
        public void AddSkillDeslectEvent()
        {
            if (!wgSkillShortcutBar || skillDeselectEventAdded)
            {
                return;
            }
            skillDeselectEventAdded = true;
            for (int i = 0; i < wgSkillShortcutBar.Count; i++)
            {
                var slot = i;
                var shortcut = wgSkillShortcutBar[i];
                // Copies the index for the lambda, as the shortcut click listeners in Start do.
                shortcut.SelectEvent.AddListener(() => OnShortcutSelect(slot));
                shortcut.DeselectEvent.AddListener(OnShortcutDeselect);
            }
            // Refreshes the bar so the masks match the acting unit's AP and MP when choosing
            // starts.
            UpdateShortcuts(Current);
        }

        public void RemoveSkillDeslectEvent()
        {
            if (!wgSkillShortcutBar || !skillDeselectEventAdded)
            {
                return;
            }
            skillDeselectEventAdded = false;
            foreach (var shortcut in wgSkillShortcutBar)
            {
                // Clears the select and deselect listeners; the click listeners from Start are on
                // a different event and stay.
                shortcut.SelectEvent.RemoveAllListeners();
                shortcut.DeselectEvent.RemoveAllListeners();
            }
            // A shortcut may still be selected, so its tip and preview are taken away here.
            OnShortcutDeselect();
        }

        private void OnShortcutSelect(int slot)
        {
            var skill = GetShortcutSkill(Current, slot);
            if (skill == null)
            {
                return;
            }
            if (wgSkillShortcutTip)
            {
                wgSkillShortcutTip.ShowTip(wgSkillShortcutBar[slot].GetComponent<RectTransform>(), skill as SkillNodeItem);
            }
            // For the preview, a cost of -1 uses up all of the unit's AP: with AP 4 it shows 4.
            // Current is not null here, since GetShortcutSkill returned a skill.
            var cost = skill.ActionPointCost == -1 ? Current.AP : skill.ActionPointCost;
            profileController?.Preview(cost, skill.ManaCost);
        }

        private void OnShortcutDeselect()
        {
            if (wgSkillShortcutTip)
            {
                wgSkillShortcutTip.Hide();
            }
            profileController?.CancelPreview();
        }
        #endregion

        #region Commands from the states
        /// <summary>
        /// Gives the keys to the state (it is pushed on the input stack in place of the previous
        /// one).
        /// </summary>
        public void Enter(IControllable state)
        {
            // Entering the same state again keeps the stack as it is instead of pushing it twice.
            if (enteredState == state)
            {
                return;
            }
            if (enteredState != null)
            {
                InputManager?.Pop(enteredState);
            }
            enteredState = state;
            // Entering null only pops the previous state.
            if (state != null)
            {
                InputManager?.Push(state);
            }
        }

        /// <summary>
        /// Takes the keys away from the state that had them; closing also shuts the open panels.
        /// </summary>
        public void InputEmpty(bool closePanels = false)
        {
            if (enteredState != null)
            {
                InputManager?.Pop(enteredState);
                enteredState = null;
            }
            if (closePanels)
            {
                SetPanels(false, false);
                HideUnitInfo();
            }
            // Any AP preview is cancelled whether or not a state was popped.
            profileController?.CancelPreview();
        }

        /// <summary>
        /// Enables the command buttons for a player's turn, or disables them.
        /// </summary>
        public void OptionInteractable(bool interactable)
        {
            // On an AI turn the buttons are disabled whatever the caller asks.
            interactable = interactable && !IsAI;
            foreach (var button in new[] { buttonRest, buttonWaiting, buttonItem, buttonSkill, buttonMove, buttonEscape })
            {
                if (button)
                {
                    button.Interactable = interactable;
                }
            }
            // A disabled turn blanks the shortcut bar too, as UpdateShortcuts treats null as
            // nobody.
            UpdateShortcuts(interactable ? Current : null);
        }

        /// <summary> Toggles the item panel. </summary>
        public void OnItemUse()
        {
            if (!IsAI)
            {
                ItemSelection?.Invoke();
            }
        }

        /// <summary> Toggles the skill panel. </summary>
        public void OnSkillClick()
        {
            if (!IsAI)
            {
                SkillShortcut?.Invoke();
            }
        }

        /// <summary>
        /// Shows the acting unit's fighting values in the information panel.
        /// </summary>
        public void EnterTalent()
        {
            if (Current != null)
            {
                SetUnitInfo(Current);
            }
        }

        public void SetUnitInfo(BattleUnit unit)
        {
            if (wgUnitInformation && unit != null)
            {
                // A unit the panel cannot show is logged instead of breaking the click or state
                // that asked.
                Safe(() => wgUnitInformation.SetUnit(unit));
            }
        }

        private void HideUnitInfo()
        {
            if (wgUnitInformation)
            {
                wgUnitInformation.Hide();
            }
        }

        /// <summary> Shows the AP that walking would leave. </summary>
        public void OnPreviewUsePoint(int cost)
        {
            profileController?.Preview(cost);
        }

        public void OnCancelPreview()
        {
            profileController?.CancelPreview();
        }

        /// <summary>
        /// Opens or closes the item panel (first flag) and the skill panel (second flag), filled
        /// with the acting unit's usable items and its skills.
        /// </summary>
        public void DoAnimaion(bool isSkillMode, bool isIntoScene)
        {
            SetPanels(isSkillMode, isIntoScene);
        }

        private void SetPanels(bool inventory, bool skill)
        {
            // Old buttons go first, so every call, even one that closes, leaves the panels empty
            // until they are refilled.
            ClearPanelButtons();
            if (panelInventory)
            {
                panelInventory.gameObject.SetActive(inventory);
            }
            if (panelSkill)
            {
                panelSkill.gameObject.SetActive(skill);
            }
            if (buttonClosePanel)
            {
                buttonClosePanel.gameObject.SetActive(inventory || skill);
            }

            var unit = Current;
            if (unit == null)
            {
                return;
            }
            if (inventory && itemTemplate && unit.Inventory != null)
            {
                foreach (InventoryEx itemEx in unit.Inventory)
                {
                    if (!(itemEx?.Item is NormalInventoryItem normal))
                    {
                        continue;
                    }
                    // Only items usable in battle, or with the enum's zero value, get a button;
                    // other use times are skipped.
                    if (normal.UseTIme != InventoryUseTime.Battle && normal.UseTIme != default(InventoryUseTime))
                    {
                        continue;
                    }
                    var item = itemEx;
                    // The label is the item's name, " x" and the count; e.g. a stack of 3 reads
                    // "Name x3".
                    AddPanelButton(itemTemplate, normal.Name + " x" + itemEx.Count, () => UseItem?.Invoke(item));
                }
            }
            if (skill && skillTemplate)
            {
                foreach (var node in unit.Skills)
                {
                    var chosen = node;
                    var button = AddPanelButton(skillTemplate, node.Name, () =>
                    {
                        // Usability is checked again on click, not only when the panel was filled.
                        if (CanUse(unit, chosen))
                        {
                            PrepareSkillUse?.Invoke(chosen);
                        }
                        else
                        {
                            controller.Print(unit, "MsgAPNotEnough");
                        }
                    });
                    // A skill the unit cannot use yet still gets a button, shown but not
                    // interactable.
                    button.Interactable = CanUse(unit, node);
                }
            }
        }

        private WgButton AddPanelButton(WgButton template, string text, Action action)
        {
            // Cloned under the template's parent, so it joins the same layout as the hidden
            // template.
            var button = Instantiate(template, template.transform.parent);
            button.gameObject.SetActive(true);
            var label = button.GetComponentInChildren<Text>();
            if (label)
            {
                label.text = text;
            }
            button.Confrim.DownEvent.AddListener(() => action());
            panelButtons.Add(button);
            return button;
        }

        private void ClearPanelButtons()
        {
            foreach (var button in panelButtons)
            {
                if (button)
                {
                    Destroy(button.gameObject);
                }
            }
            panelButtons.Clear();
        }

        /// <summary>
        /// Fades the battle screen in (true) or out (false).
        /// </summary>
        public Sequence PlayAnimation(bool show)
        {
            if (show)
            {
                Show();
            }
            // Fading out leaves the form shown at alpha 0; the returned Sequence lets the caller
            // wait for the fade.
            return DOTween.Sequence().Join(canvasGroup.DOFade(show ? 1 : 0, fadeDuration));
        }

        /// <summary>
        /// A new bar for over a unit's head, shown as the bars are set to be.
        /// </summary>
        public WgUnitHP CreateWgUnitHP()
        {
            if (!prefabUnitHP)
            {
                return null;
            }
            // The bars go under panelUnitHP when it is set, or else under this form.
            var parent = panelUnitHP ? (Transform)panelUnitHP : transform;
            var bar = Instantiate(prefabUnitHP, parent);
            bar.gameObject.SetActive(wgUnitHpOpen);
            return bar;
        }
        #endregion
    }
}
