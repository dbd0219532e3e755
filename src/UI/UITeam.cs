/*
 * Runs the team screen, where the player picks a teammate and manages that teammate's inventory
 * and equipment. Awake builds an inventory controller over the player inventory and a teammates
 * controller, and wires their events to the tab, inventory, overview and tip widgets; a teammate
 * change feeds both the inventory controller and the overview. Show adds the widget listeners,
 * registers the views, maps each State to a widget's input selectable and enters the teammates
 * state; Close undoes this and then calls the exit callback. Controller events open overlays for
 * choosing an equipment slot or a count, and drive a drag image that follows the mouse.
 */
using DG.Tweening;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Flow;
using Fenratro.GameInput;
using Fenratro.Resource;
using Fenratro.Utility;
using Fenratro.Utility.Pool;
using Logger = Fenratro.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
namespace Fenratro.UI
{
    public class UITeam : UIForm, ITeammateView, INewHintView
    {
        [SerializeField]
        private WgTeammateTabs teammareTabs;
        [SerializeField]
        private WgInventoryTabs inventoryTabs;
        [SerializeField]
        private WgInventorySubtabs inventorySubtabs;
        [SerializeField]
        private WgInventory inventory;
        [SerializeField]
        private WgCharacterOverview overview;
        [SerializeField]
        private WgInventoryTip tip;
        /// <summary>
        /// Created in Awake; Show, Close and the public methods use it, so they rely on Awake
        /// having run.
        /// </summary>
        private TypePlayerInventoryController inventoryController;
        private TeammatesController teammateTabController;
        /// <summary>
        /// Image shown while dragging; created by CreateDragImaeg and destroyed when an equip
        /// overlay closes.
        /// </summary>
        private GameObject dragImage;
        /// <summary>
        /// Set by OnViewExit and invoked on each Close.
        /// </summary>
        private Action onClose = null;
        /// <summary>
        /// Teammate tab confirmed in Start, so only SetTeammateIndex calls made before Start have
        /// an effect.
        /// </summary>
        private int idx = 0;
        /// <summary>
        /// The int values are the keys passed to SetInput and EnterState, so None is 0 and
        /// Teammmates is 1; each widget block registers under one of them.
        /// </summary>
        private enum State
        {
            None,
            Teammmates,
            InventoryTypes,
            InventorySubTypes,
            Inventory,
            CharacterOverview
        }

        protected override void Awake()
        {
            base.Awake();
            InitializationController();
        }

        protected override void Start()
        {
            base.Start();
            // Selects the stored teammate tab, then marks teammates that have new points.
            teammareTabs.ConfrimDown( idx);  
            ShowHintOnCharacter();
        }

        private void InitializationController()
        {
            inventoryController = new TypePlayerInventoryController(Game.PlayData.PlayerInventory);
            inventoryController.OpenOverlay += OpenOverlay;
            inventoryController.SetNewIconState += inventoryTabs.SetNewIconState;
            inventoryController.SetTabName += inventoryTabs.SetTypeName;
            inventoryController.ShowTip += tip.ShowTip;
            inventoryController.HideTip += tip.Hide;
            inventoryController.CreateDragImaeg += CreateDragImaeg;
            inventoryController.DragImaeg += DragImaeg;
            inventoryController.OpenCountPanel += OpenCountPanel;

            // These controller subscriptions are made once here and removed in RemoveListeners
            // during Close.
            teammateTabController = new TeammatesController(Game.Teammates);
            // Both subscribers run on a teammate change, so the inventory and the overview follow
            // the same selected character.
            teammateTabController.OnCharacterChange += inventoryController.OnCharacterChange;
            teammateTabController.OnCharacterChange += overview.SetData;
        }

        private void AddListeners()
        {
            // Each block's EnterBlock switches the screen's input state to that block's State
            // value.
            teammareTabs.EnterBlock += () => EnterState((int)State.Teammmates);
            inventoryTabs.EnterBlock += () => EnterState((int)State.InventoryTypes);
            inventorySubtabs.EnterBlock += () => EnterState((int)State.InventorySubTypes);
            inventory.EnterBlock += () => EnterState((int)State.Inventory);
            overview.EnterBlock += () => EnterState((int)State.CharacterOverview);

            overview.OnEquipmentSelect += tip.ShowTip;
            overview.OnEquipmentDeselect += tip.Hide;
            // Cancelling an equipment slot in the overview is routed to the controller's UseItem.
            overview.OnEquipmentCancel += inventoryController.UseItem;

            // A type tab confirm both filters the inventory and rebuilds the subtabs for that
            // index; a subtab confirm goes to the same OnTabChanged handler.
            inventoryTabs.ConfrimDownEvent += new Action<int>(inventoryController.OnTabChanged);
            inventoryTabs.ConfrimDownEvent += new Action<int>(inventorySubtabs.SetTabs);
            inventorySubtabs.ConfrimDownEvent += new Action<int>(inventoryController.OnTabChanged);
        }

        public override void Show()
        {
            // Listeners are added on every Show, before the base form shows.
            AddListeners();
            base.Show();
            // Views are added and the input map is built before the teammates block is entered, so
            // input starts on the teammate tabs.
            teammateTabController.AddView(teammareTabs);
            inventoryController.AddView(inventory);
            SetInput((int)State.Teammmates, teammareTabs.InputSelectable);
            SetInput((int)State.InventoryTypes, inventoryTabs.InputSelectable);
            SetInput((int)State.InventorySubTypes, inventorySubtabs.InputSelectable);
            SetInput((int)State.Inventory, inventory.InputSelectable);
            SetInput((int)State.CharacterOverview, overview.InputSelectable);
            EnterState((int)State.Teammmates);
        }

        private void RemoveListeners()
        {
            if (inventoryController != null)
            {
                inventoryController.OpenOverlay-= OpenOverlay;
                inventoryController.SetNewIconState-= inventoryTabs.SetNewIconState;
                inventoryController.SetTabName-= inventoryTabs.SetTypeName;
                inventoryController.ShowTip-= tip.ShowTip;
                inventoryController.HideTip-= tip.Hide;
                inventoryController.CreateDragImaeg-= CreateDragImaeg;
                inventoryController.DragImaeg-= DragImaeg;
                inventoryController.OpenCountPanel-= OpenCountPanel;
                inventoryController.RemoveView(inventory);
            }

            if (teammateTabController != null)
            {
                // Detached before teammateTabController.OnClose and RemoveView run.
                teammateTabController.OnCharacterChange -= inventoryController.OnCharacterChange;
                teammateTabController.OnCharacterChange -= overview.SetData;
                teammateTabController.OnClose();
                teammateTabController.RemoveView(teammareTabs);
            }

            teammareTabs.EnterBlock -= () => EnterState((int)State.Teammmates);
            inventoryTabs.EnterBlock -= () => EnterState((int)State.InventoryTypes);
            inventorySubtabs.EnterBlock -= () => EnterState((int)State.InventorySubTypes);
            inventory.EnterBlock -= () => EnterState((int)State.Inventory);
            overview.EnterBlock -= () => EnterState((int)State.CharacterOverview);

            overview.OnEquipmentSelect -= tip.ShowTip;
            overview.OnEquipmentDeselect -= tip.Hide;
            overview.OnEquipmentCancel -= inventoryController.UseItem;

            // A new delegate for the same method and target compares equal, so these removals
            // detach the handlers added in AddListeners.
            inventoryTabs.ConfrimDownEvent -= new Action<int>(inventoryController.OnTabChanged);
            inventoryTabs.ConfrimDownEvent -= new Action<int>(inventorySubtabs.SetTabs);
            inventorySubtabs.ConfrimDownEvent -= new Action<int>(inventoryController.OnTabChanged);
        }

        public override void Close()
        {
            // The inventory controller closes before its listeners are removed, then the exit
            // callback runs, then the form itself closes.
            inventoryController.OnClose();
            RemoveListeners();
            onClose?.Invoke();
            base.Close();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            // Y triggers the controller's DoOrder and is consumed; every other key goes to the
            // base form.
            if (e.Key == Key.Y)
            {
                inventoryController.DoOrder();
                return;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Opens an overlay holding the equip slots prefab and a compare widget; types and items
        /// are parallel arrays, items[i] belonging to types[i].
        /// </summary>
        public void OpenOverlay(EquipType[] types, InventoryEx[] items)
        {
            var overlay = Game.UI.Open<UIOverlay>();
            UIBlock prefab = Game.Resource.Load<UIBlock>("UI/Widget/Team/WgEquips.prefab");
            var uiBlock = overlay.CreateWidget<UIBlock>(prefab);
            List<WgEquip> wgEquip = uiBlock.GetComponentsInChildren<WgEquip>().ToList();
            WgCompare widget = Game.Resource.Load<WgCompare>("UI/Widget/Team/WgCompare.prefab");
            WgCompare compare = overlay.CreateWidget<WgCompare>(widget);

            // Compare events stay attached only while this overlay is open; its close handler
            // detaches them and cancels the pending item.
            inventoryController.HideCompare += compare.Hide;
            inventoryController.ShowCompare += compare.ShowCompare;
            overlay.OnClose += () =>
            {
                inventoryController.HideCompare -= compare.Hide;
                inventoryController.ShowCompare -= compare.ShowCompare;
                inventoryController.CancelItem();
            };

            // Every slot is hidden, then shown again if its equipType appears in types; for
            // example with types = [A, B], the slot whose equipType is B is shown with items[1].
            for (int o = 0; o < wgEquip.Count; o++)
            {
                wgEquip[o].gameObject.SetActive(false);
                for (int i = 0; i < types.Length; i++)
                {
                    EquipType type = types[i];
                    if (wgEquip[o].equipType == type)
                    {
                        wgEquip[o].gameObject.SetActive(true);
                        var equip = wgEquip[o];
                        RectTransform rect = equip.transform as RectTransform;
                        InventoryEx itemEx = items[i];
                        // A null entry leaves the slot shown but empty; its listeners are still
                        // attached.
                        if (itemEx != null)
                        {
                            equip.SetEquip(itemEx);
                        }

                        // type, itemEx and rect are declared inside the loop, so each listener
                        // captures its own slot's values.
                        equip.SelectEvent.AddListener(() =>
                        {
                            inventoryController.CompareEquip(rect, itemEx);
                        });
                        equip.Confrim.DownEvent.AddListener(() =>
                        {
                            inventoryController.UseItem(type);
                        });
                        equip.DeselectEvent.AddListener(() =>
                        {
                            compare.Hide();
                        });
                        // Each shown slot adds its own close handler, which also destroys any drag
                        // image and strips the listeners added here.
                        overlay.OnClose += () =>
                        {
                            if (dragImage != null)
                            {
                                Destroy(dragImage);
                                dragImage = null;
                            }
                            equip.SelectEvent.RemoveAllListeners();
                            equip.Confrim.DownEvent.RemoveAllListeners();
                            equip.DeselectEvent.RemoveAllListeners();
                        };
                    }
                }
            }
            // The slots block is the overlay's only input target.
            overlay.Init(new List<UIInputSelectable> { uiBlock.InputSelectable});
        }

        public void OpenCountPanel(InventoryEx itemEx, PlayerInventoryController controller)
        {
            var overlay = Game.UI.Open<UIOverlay>();
            WgCountPanel prefab = Game.Resource.Load<WgCountPanel>("UI/Widget/Team/WgInventoryCountPanel.prefab");
            WgCountPanel panel = overlay.CreateWidget<WgCountPanel>(prefab);
            // The item name goes to the Text two children down the panel, so this depends on the
            // prefab's hierarchy.
            panel.transform.GetChild(0).GetChild(0).GetComponent<Text>().text = itemEx.Item.Name;
            // The count starts at 1; the panel is given the stack count itemEx.Count.
            panel.SetCurrent(1);
            panel.ShowCountPanel(itemEx.Count);
            panel.OkClicked += count =>
            {

                NormalEventArgs normalEventArgs = new NormalEventArgs();
                normalEventArgs.ItemEx = itemEx;
                normalEventArgs.Character = controller.currentCharacter;
                // The same event object is sent once per chosen unit, so a count of 3 sends three
                // events for this item and for the character that is current when OK is pressed.
                for (int i = 0; i < count; i++)
                {
                    Game.Event.Send(normalEventArgs);
                }
                overlay.Close();
            };
            panel.CancelClicked += () =>
            {
                overlay.Close();
            };
            overlay.Init(new List<UIInputSelectable>() { panel.InputSelectable });
        }

        private void EndDrag(List<WgEquip> wgEquip)
        {
            for (int o = 0; o < wgEquip.Count; o++)
            {
                if (EventSystem.current.currentSelectedGameObject == wgEquip[o].gameObject)
                {
                    wgEquip[o].OnKeyDown(new KeyEventData(EventSystem.current)
                    {
                        Key = Key.Confrim
                    });
                }
            }
        }

        private void CreateDragImaeg(Sprite sprite)
        {
            // A new object is made for each drag and replaces the stored reference.
            dragImage = new GameObject();
            var image = dragImage.AddComponentIfNotExist<Image>();
            image.sprite = sprite;
            // Not a raycast target, so it does not block pointer hits on the UI under the cursor.
            image.raycastTarget = false;
            // Parented to the UI canvas keeping its local values; the Image component brings the
            // RectTransform sized on the next line.
            dragImage.transform.SetParent(Game.UI.Canvas.transform, false);
            dragImage.GetComponent<RectTransform>().sizeDelta = new Vector2(116, 116);
            // Places it at the mouse right away.
            DragImaeg();
        }

        private void DragImaeg()
        {
            // No-op when no drag image exists.
            if (dragImage == null)
            {
                return;
            }
            dragImage.transform.position = Input.mousePosition;
        }

        public void SetTeammateIndex(int idx)
        {
            this.idx = idx;
        }
        public int GetTeammateIndex()
        {
            // Reads the controller's current tab, not idx, so it reflects tab changes made after
            // Start.
            return teammateTabController.TeammateTagIndex;
        }
        public void OnSkillPointChanged(Action<int> action)
        {
            // Assigns rather than adds, so a later call replaces the earlier callback.
            teammateTabController.OnSkillPointChanged = action;
        }

        public void OnTalentPointChanged(Action<int> action)
        {
            teammateTabController.OnTalentPointChanged = action;
        }
        public void ShowHintOnCharacter()
        {
            // Each entry pairs a teammate key with its new-point value, and every entry is passed
            // to the tabs.
            foreach (var item in teammateTabController.GetNewPointOfTeammates())
            {
                teammareTabs.ShowCharacterNewPointHint(item.Key, item.Value);
            }
        }
        public void OnViewExit(Action callback)
        {
            onClose = callback;
        }
    }
}
