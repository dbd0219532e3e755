/*
 * Drives inventory grid views. Each controller keeps a filtered list (filterInventory) built over
 * an Inventory model, turns a clicked cell index into an action, and fills each cell's view data.
 * PlayerInventoryController routes a click by the item's type code divided by 100: weapons go to
 * an equip overlay, other types to confirmation dialogs, a count panel or events sent through
 * Game.Event. It holds the clicked item in inventoryEx until that action finishes or is declined.
 * The book subclasses rebuild the list with a null "remove book" cell at index 0, then the
 * equipped book, the CurrentNeiGong book and the rest. The store controllers price items through
 * favourite multipliers and a formula, move items to the other side of a trade and raise
 * money-change callbacks, and most rebuilds end by padding with nulls and calling UpdateView with
 * the new count.
 */
using UnityEngine;
using System.Linq;
using Fenratro.Events;
using Fenratro.Data;
using Fenratro.Utility;
using System.Collections.Generic;
using UnityEngine.UI;
using Fenratro.Battle;
using Fenratro;
using DG.Tweening;
using Artemis.Attributes;
using System;
using Fenratro.Flow;
using Fenratro.Platform;
using Fenratro.Resource;
using Artemis;

namespace Fenratro.UI
{
    /// <summary>
    /// Player-side controller. Its Action fields are hooks that the owning UI fills in, and each is
    /// invoked null-conditionally, so an unset hook is skipped.
    /// </summary>
    public class PlayerInventoryController : TypeInventoryController
    {
        public Action<RectTransform, InventoryEx, InventoryEx> ShowCompare;
        public Action HideCompare;
        public Action<EquipType[], InventoryEx[]> OpenOverlay;
        public Action AfterUseItem;
        public Action<InventoryEx, PlayerInventoryController> OpenCountPanel;
        public Action<Sprite> CreateDragImaeg;
        public Action DragImaeg;
        /// <summary>
        /// Item chosen by the last ClickCell. UseItem, the dialog callbacks and the equip callback
        /// read it, and they reset it to null when the action ends or is declined.
        /// </summary>
        protected InventoryEx inventoryEx = null;
        /// <summary>
        /// Decides how clicks are handled through its Equip, Id and SkillTree. ClickCell
        /// dereferences it for weapons and fashion, and UseItem does so for books, so it must be
        /// set before those clicks.
        /// </summary>
        public ICharacter currentCharacter;
        protected StringTableController stringTableController;

        /// <summary>
        /// Switching characters drops any pending selection, so an item picked for one character is
        /// not applied to the next.
        /// </summary>
        public void OnCharacterChange(ICharacter character)
        {
            currentCharacter = character;
            CancelItem();
        }

        public PlayerInventoryController(Inventory model, params IView<Inventory>[] view)
            : base(model)
        {
            stringTableController = new StringTableController();
        }

        public void CancelItem()
        {
            inventoryEx = null;
        }

        /// <summary>
        /// Empty padding cells return right after hiding the tip. Any other click stores the item
        /// as the selection before branching on its parent type.
        /// </summary>
        public override void ClickCell(int index)
        {
            HideTip?.Invoke();
            InventoryEx itemEx = filterInventory[index];
            if (itemEx == null)
            {
                return;
            }

            inventoryEx = itemEx;
            InventoryType inventoryType = inventoryEx.Item.Type;
            // Integer division drops the last two digits, so sub-types sharing their hundreds fall
            // into one parent case; for example a code of 305 gives 3.
            InventoryType itemParentType = (InventoryType)((int)inventoryType / 100);
            switch (itemParentType)
            {
                #region Weapon
                // Weapons are not equipped directly. The overlay receives both weapon slots and
                // what the character holds in each, so the player picks the slot.
                case InventoryType.Weapon:
                    OpenOverlay?.Invoke(new[] { EquipType.MajorWeapon, EquipType.MinorWeapon },
                                        new[] { currentCharacter.Equip[EquipType.MajorWeapon], currentCharacter.Equip[EquipType.MinorWeapon] });
                    break;

                #endregion Weapon
                #region Armor  
                case InventoryType.Armor:
                    EquipType equipType;
                    // The armor sub-type picks the slot. A fashion item is refused for any
                    // character whose Id is not GameConfig.PlayerTag, and that return leaves
                    // inventoryEx set.
                    if (inventoryType == InventoryType.Jewelry_Armor)
                    {
                        equipType = EquipType.Jewelry;
                    }
                    else if (inventoryType == InventoryType.Fashion_Armor)
                    {
                        equipType = EquipType.Fashion;
                        if (currentCharacter.Id != GameConfig.PlayerTag)
                        {
                            Debug.Log("非主角無法使用時裝，return");
                            return;
                        }
                    }
                    else
                    {
                        equipType = EquipType.Cloth;
                    }
                    UseItem(equipType);
                    break;

                #endregion Armor
                #region Book
                // Books ask for confirmation first. The dialog text is a string-table format with
                // the item name as argument 0, and declining clears the selection.
                case InventoryType.Book:
                    string title = string.Empty;
                    string tip = string.Format(stringTableController.GetValue("InventoryDialogText2"), inventoryEx.Item.Name);
                    Action<bool> callback = (confirm) =>
                    {
                        if (confirm)
                        {
                            UseItem(EquipType.Book);
                        }
                        else
                        {
                            inventoryEx = null;
                        }
                    };
                    Game.UI.ShowDialog(title, tip, callback);
                    break;
                #endregion     
                #region Medicine
                case InventoryType.Medicine:
                case InventoryType.Food:
                    // Normal items whose use time is Battle, or unset (0), are ignored here, so
                    // the click does nothing further.
                    if (inventoryEx.Item is NormalInventoryItem)
                    {
                        if ((inventoryEx.Item as NormalInventoryItem).UseTIme == InventoryUseTime.Battle ||
                              (inventoryEx.Item as NormalInventoryItem).UseTIme == 0)
                        {
                            return;
                        }
                    }
                    // These two medicine sub-types open the count panel instead of a dialog so a
                    // quantity can be chosen; the selection stays set for the panel.
                    if (inventoryEx.Item.Type == InventoryType.Drug_Medicine || inventoryEx.Item.Type == InventoryType.Herbs_Medicine)
                    {
                        OpenCountPanel?.Invoke(itemEx, this);
                        break;
                    }
                    string titleMsg = string.Empty;
                    string detailMsg = stringTableController.GetValue("InventoryDialogText") + inventoryEx.Item.Name;
                    // On confirm, the lambda sends the item and character as a NormalEventArgs. It
                    // reads inventoryEx when the dialog closes, not when it opened.
                    Action<bool> action = (confirm) =>
                    {
                        if (confirm)
                        {
                            NormalEventArgs e = new NormalEventArgs
                            {
                                ItemEx = inventoryEx,
                                Character = currentCharacter,
                            };
                            Game.Event.Send(e);
                        }
                        else
                        {
                            inventoryEx = null;
                        }
                    };
                    Game.UI.ShowDialog(titleMsg, detailMsg, action);
                    break;
                #endregion           
                // Any other parent type sends the use event at once, with no confirmation.
                default:
                    NormalEventArgs args = new NormalEventArgs
                    {
                        ItemEx = inventoryEx,
                        Character = currentCharacter,
                    };
                    Game.Event.Send(args);
                    break;
            }
        }

        /// <summary>
        /// A padding null keeps the blank defaults: no sprite, empty text and clear colour.
        /// Otherwise the cell gets the icon, count, name, new flag and favourite flag, and only a
        /// SkillTreeItem supplies a colour.
        /// </summary>
        public override void UpdateCell(UIScrollCellBase cell, int index)
        {
            InventoryEx itemEx = filterInventory[index];
            InventoryCell celldata = new InventoryCell
            {
                Sprite = null,
                Count = string.Empty,
                Name = string.Empty,
                IsNew = false,
                IsFavorite = false,
                YinAndYangColor = Color.clear
            };

            if (itemEx != null)
            {
                celldata.Sprite = GetItemSprite(index);
                celldata.Count = itemEx.Count.ToString();
                celldata.Name = itemEx.Item.Name;
                celldata.IsNew = itemEx.IsNew;
                celldata.IsFavorite = IsFavoriteItem(index);
                celldata.YinAndYangColor = (itemEx.Item as SkillTreeItem)?.YinYangColor ?? Color.clear;
            }

            cell.SetCellView(celldata);
        }

        /// <summary>
        /// Sends an EquipEventArgs for the slot with the current selection and returns whether it
        /// was sent. Beforehand the selection may become null, and the event then carries null.
        /// That happens for a fashion item on a non-player character and for any
        /// NormalInventoryItem.
        /// </summary>
        public bool UseItem(EquipType equipType)
        {
            HideTip?.Invoke();
            HideCompare?.Invoke();
            bool enable = true;
            if (equipType == EquipType.Book)
            {
                // A skill book with a non-empty CharacterOnlyList that lacks the current
                // character's Id blocks the equip. The notice is shown through a 0.1 second Timer
                // rather than at once, and the method returns false.
                if (inventoryEx?.Item != null && inventoryEx.Item is SkillTreeItem item &&
                    item.CharacterOnlyList.HasData() &&
                    ! item.CharacterOnlyList.Exists(id => id == currentCharacter.Id))
                {
                    string msg = Game.Data.Get<StringTableItem>("InventoryTip98").StringValue;
                    // The notice needs no answer, so its callback is empty.
                    Action<bool> onResult = confirm =>
                    {
                    };
                    (new Timer(0.1f, () =>
                    {
                        Game.UI.ShowDialog(string.Empty, msg, onResult, true);
                    })).Start();
                    enable = false;
                }
            }

            if(inventoryEx != null && inventoryEx.Item.Type == InventoryType.Fashion_Armor && currentCharacter.Id != GameConfig.PlayerTag)
            {
                Debug.Log("目前選取道具為時裝 清除選取道具");
                inventoryEx = null;
            }

            if(inventoryEx != null && inventoryEx.Item is NormalInventoryItem)
            {
                inventoryEx = null;
            }

            // Only sent when not blocked. Its CallBack closes the overlay if one is open and
            // clears the selection once the equip handler is done.
            if (enable)
            {
                EquipEventArgs eventArgs = new EquipEventArgs
                {
                    ItemEx = inventoryEx,
                    Character = currentCharacter,
                    Type = equipType,
                    CallBack = () =>
                    {
                        Game.UI.Get<UIOverlay>()?.Close();
                        inventoryEx = null;
                    },
                };
                Game.Event.Send(eventArgs);
            }
            return enable;
        }

        #region Overlay
        /// <summary>
        /// Sorts by ItemId and then by item level, so two items sharing an ItemId come out lowest
        /// level first. Both the filtered list and the Model are rebuilt in this order; the queries
        /// drop null padding, and SupplementNull puts it back on the filtered list.
        /// </summary>
        public virtual void DoOrder()
        {
            List<InventoryEx> temp =
            (from item in filterInventory where item != null orderby item.ItemId, (int)item.Item.Level select item).ToList();

            // The sorted copy is taken before clearing because the loop re-adds from it, each item
            // with its own Count.
            filterInventory.Clear();
            foreach (var item in temp)
            {
                filterInventory.Add(item, item.Count);
                Logger.Log(item.Item.Id);
            }

            filterInventory.SupplementNull(OnePageCount(), OneLineCount());
            // The view is told the padded count so it can size its scroll content.
            UpdateView?.Invoke(filterInventory.Count);

            // The Model is reordered the same way, after the view has been updated.
            List<InventoryEx> list =
            (from itemEx in Model where itemEx != null orderby itemEx.ItemId, (int)itemEx.Item.Level select itemEx).ToList();

            Model.Clear();
            foreach (var itemEx in list)
            {
                Model.Add(itemEx, itemEx.Count);
            }
        }
        #endregion

        /// <summary>
        /// Passes the hovered item together with the current selection to the compare hook, so the
        /// UI can show both.
        /// </summary>
        public void CompareEquip(RectTransform transform, InventoryEx itemEx)
        {
            ShowCompare?.Invoke(transform, itemEx, inventoryEx);
        }
    }

    /// <summary>
    /// Adds category tabs. A currentType below 100 uses the base filter, and higher codes are
    /// compared with a category derived from the item's type code.
    /// </summary>
    public class TypePlayerInventoryController : PlayerInventoryController
    {
        public TypePlayerInventoryController(Inventory model, params IView<Inventory>[] view)
            : base(model, view) { }

        /// <summary>
        /// Maps the item's numeric type to a category code and keeps the item only when that equals
        /// currentType. For example types 101 and 102 both map to 101, so both appear when
        /// currentType is 101. A missing Item is logged and excluded.
        /// </summary>
        protected override bool Filter(InventoryEx itemEx)
        {
            int id = currentType;
            if (id < 100)
            {
                return base.Filter(itemEx);
            }
            InventoryItem item = itemEx.Item;
            if(item == null)
            {
                Logger.LogError("Inventory沒有Item : " + itemEx.ItemId + "(被砍掉了啦！)");
                return false;
            }
            int category;
            // Several type codes can share one category, and a category need not equal its type
            // code; for example 401 maps to 301.
            switch ((int)item.Type)
            {
                case 101:
                case 102:
                    category = 101;
                    break;
                case 103:
                    category = 102;
                    break;
                case 104:
                    category = 103;
                    break;
                case 105:
                case 106:
                    category = 104;
                    break;
                case 107:
                case 108:
                    category = 105;
                    break;
                case 109:
                case 110:
                case 111:
                case 112:
                case 115:
                    category = 106;
                    break;
                case 201:
                    category = 201;
                    break;
                case 202:
                    category = 202;
                    break;
                case 203:
                    category = 203;
                    break;
                case 401:
                    category = 301;
                    break;
                case 402:
                    category = 302;
                    break;
                case 601:
                case 602:
                case 603:
                case 604:
                    category = 303;
                    break;
                case 605:
                case 606:
                    category = 304;
                    break;
                case 502:
                case 503:
                    category = 401;
                    break;
                case 701:
                case 702:
                case 707:
                    category = 402;
                    break;
                case 703:
                    category = 403;
                    break;
                case 704:
                case 705:
                case 706:
                    category = 404;
                    break;
                case 301:
                    category = 501;
                    break;
                case 302:
                    category = 502;
                    break;
                case 303:
                    category = 503;
                    break;
                case 304:
                    category = 504;
                    break;
                case 305:
                    category = 505;
                    break;
                case 306:
                    category = 506;
                    break;
                case 307:
                    category = 507;
                    break;
                case 308:
                case 309:
                case 310:
                case 318:
                    category = 508;
                    break;
                case 801:
                case 808:
                    category = 601;
                    break;
                case 802:
                case 803:
                case 807:
                case 809:
                case 811:
                case 813:
                    category = 602;
                    break;

                // A type code with no case is excluded from every tab of 100 or more, with a
                // warning naming the type.
                default:
                    Debug.LogWarning("道具無分類 InventoryType:" + item.Type);
                    return false;
            }
            return category == id;
        }
    }

    /// <summary>
    /// Skill book list for one character. The tab chooses which book sub-types are shown, and
    /// FilterOrder rebuilds the list from a snapshot taken on its first call.
    /// </summary>
    public class SkillBookInventoryController : PlayerInventoryController
    {
        /// <summary>
        /// Copy of filterInventory made the first time FilterOrder runs. Later filters start from
        /// it rather than from the list already narrowed.
        /// </summary>
        private FilterInventory originalFilterInventory;
        /// <summary>
        /// Per-type on/off flags that OnTabChange sets and FilterOrder reads.
        /// </summary>
        private EnumArray<InventoryType, bool> filterType;

        public Action<SkillTreeItem> UpdateSkillTree;

        public SkillBookInventoryController(Inventory model, Character character, params IView<Inventory>[] view)
            : base(model, view)
        {
            InventoryTypeArray = new InventoryType[]
            {
                InventoryType.Book
            };
            filterType = new EnumArray<InventoryType, bool>();
            currentCharacter = character;
            currentType = 0;
        }

        /// <summary>
        /// Assigns an item to new-item group 0 when its type code divided by 100 equals Book, and
        /// to -1 otherwise.
        /// </summary>
        protected override int MatchNewType(InventoryItem item) { return (int)item.Type / 100 == (int)InventoryType.Book ? 0 : -1; }

        /// <summary>
        /// Clears every flag, enables the tab's type or range, then refilters. The All tab enables
        /// only Fight_Book, not every book type.
        /// </summary>
        public void OnTabChange(int type)
        {
            currentType = type;
            if (filterType != null)
            {
                foreach (var key in filterType)
                {
                    filterType[key.Key] = false;
                }
            }

            switch (currentType)
            {
                case (int)BookFilter.All:
                    filterType[InventoryType.Fight_Book] = true;
                    break;

                case (int)BookFilter.Sword:
                    filterType[InventoryType.Sword_Book] = true;
                    break;

                case (int)BookFilter.Blade:
                    filterType[InventoryType.Blade_Book] = true;
                    break;

                case (int)BookFilter.Spear:
                    filterType[InventoryType.Spear_Book] = true;
                    break;

                case (int)BookFilter.Arrow:
                    filterType[InventoryType.Arrow_Book] = true;
                    break;

                case (int)BookFilter.Short:
                    filterType[InventoryType.Short_Book] = true;
                    break;

                case (int)BookFilter.Neigong:
                    filterType[InventoryType.Neigong_Book] = true;
                    break;

                case (int)BookFilter.Other:
                    // Enables every enum value from Qinggong_Book to Narrative_Words_Book
                    // inclusive, which relies on their declaration order.
                    for (var i = InventoryType.Qinggong_Book; i <= InventoryType.Narrative_Words_Book; i++)
                    {
                        filterType[i] = true;
                    }
                    break;
            }

            FilterOrder();
        }

        /// <summary>
        /// Index 0 is the null remove-book cell that FilterOrder inserts. Clicking it sends a Book
        /// equip with no item and clears the skill tree view. Other cells update the tree only when
        /// UseItem did not refuse the book.
        /// </summary>
        public override void ClickCell(int index)
        {
            InventoryEx itemEx = filterInventory[index];
            if (index == 0)
            {
                inventoryEx = null;
                UseItem(EquipType.Book);
                UpdateSkillTree?.Invoke(null);
                return;
            }

            if (itemEx == null) { return; }

            inventoryEx = itemEx;

            if (UseItem(EquipType.Book))
            {
                SkillTreeItem item = Game.Data.Get<SkillTreeItem>(itemEx.ItemId);
                UpdateSkillTree?.Invoke(item);
            }
        }

        public override void UpdateCell(UIScrollCellBase cell, int index)
        {
            InventoryEx itemEx = filterInventory[index];
            Sprite icon = null;
            string itemName = string.Empty;
            bool isNew = false;
            bool isUse = false;
            bool isEquip = false;
            bool isStudied = false;
            Color colour = Color.clear;
            if (itemEx != null)
            {
                icon = GetItemSprite(index);
                itemName = itemEx.Item.Name;
                isNew = itemEx.IsNew;
                // Falls back to the player when the current character is not a Character.
                Character player = currentCharacter as Character ?? Game.PlayData.Player;
                isEquip = player.Equip[EquipType.Book]?.ItemId == itemEx.ItemId;
                isUse = player.CurrentNeiGongID == itemEx.ItemId;


                SkillTreeItem skillTreeItem = itemEx.Item as SkillTreeItem;
                // A book counts as studied when its clicked-node count equals its node count, and
                // an unlearned book counts 0 clicks. So 3 nodes with 3 clicks is studied, and so
                // is a book with 0 nodes.
                int totalCount = skillTreeItem.GetNodes().Count();
                int currentCount = 0;
                if (currentCharacter.SkillTree.LearnedSkill.ContainsKey(skillTreeItem.Id))
                {
                    currentCount = player.SkillTree[skillTreeItem.Id].ClickedNodes.Count();
                }
                isStudied = totalCount == currentCount;

                colour = skillTreeItem.YinYangColor;
            }
            else if (index == 0)
            {
                icon = Game.Resource.Load<Sprite>("UI/Sprite/SkillTree/Img_UnEquipBook.png");
                itemName = Game.Data.Get<StringTableItem>("UISkillRemovebook")?.StringValue;
            }
            // SetCellView receives these seven values by position, in this order.
            object[] objs = new object[] { icon, itemName, isNew, isEquip, isUse, isStudied, colour };
            cell.SetCellView(objs);
        }


        /// <summary>
        /// Rebuilds the visible list from the snapshot, keeping books of enabled types that are not
        /// fully studied. The equipped book goes first, then the CurrentNeiGong book, then the rest
        /// in snapshot order. A null is then inserted at index 0 and the list padded.
        /// </summary>
        public void FilterOrder()
        {
            if (originalFilterInventory == null)
            {
                originalFilterInventory = new FilterInventory();
                originalFilterInventory.AddRange(filterInventory);
            }
            // With an empty snapshot the list is left as it is and the view is not updated.
            if (!originalFilterInventory.HasData()) { return; }
            List<InventoryEx> list = new List<InventoryEx>();
            InventoryEx usedUp = null;
            InventoryEx useNeiGong = null;
            foreach (InventoryEx itemEx in originalFilterInventory)
            {
                if (itemEx == null) { continue; }
                if (itemEx.Item == null) { continue; }
                if (filterType.ContainsKey(itemEx.Item.Type) && filterType[itemEx.Item.Type])
                {
                    SkillTreeItem skillTreeItem = itemEx.Item as SkillTreeItem;
                    int totalCount = skillTreeItem.GetNodes().Count();
                    int currentCount = 0;
                    if (currentCharacter.SkillTree.LearnedSkill.ContainsKey(skillTreeItem.Id))
                    {
                        currentCount = currentCharacter.SkillTree[skillTreeItem.Id].ClickedNodes.Count();
                    }

                    // Fully studied books are dropped here, even when equipped.
                    if (totalCount == currentCount)
                    {
                        continue;
                    }


                    // One equipped and one CurrentNeiGong book are kept; if several entries match,
                    // the last one seen wins.
                    if (currentCharacter.Equip[EquipType.Book] != null && itemEx.ItemId == currentCharacter.Equip[EquipType.Book].ItemId)
                    {
                        usedUp = itemEx;
                    }
                    else if (itemEx.ItemId == currentCharacter.CurrentNeiGong?.Id)
                    {
                        useNeiGong = itemEx;
                    }
                    else
                    {
                        list.Add(itemEx);
                    }
                }
            }
            filterInventory.Clear();
            // These two are re-added with count 1.
            if (usedUp != null) { filterInventory.Add(usedUp, 1); }
            if (useNeiGong != null) { filterInventory.Add(useNeiGong, 1); }

            if (list.HasData()) { filterInventory.AddRange(list); }

            // ClickCell and UpdateCell treat the null at index 0 as the remove-book entry, so it
            // is inserted after sorting.
            filterInventory.Insert(0, null);

            filterInventory.SupplementNull(OnePageCount(), OneLineCount());
            UpdateView?.Invoke(filterInventory.Count);
        }
    }

    /// <summary>
    /// Book list that reads the character's equipped book itself and adds that book to the Model
    /// when it changes.
    /// </summary>
    public class BookInventoryController : PlayerInventoryController
    {
        /// <summary>
        /// Book last read from the character's Book slot by GetEquipBook.
        /// </summary>
        private InventoryEx equipSkillBook = null;
        /// <summary>
        /// Book last added to the Model, so the same equipped book is not added again on the next
        /// read.
        /// </summary>
        private InventoryEx addedEquipBook = null;
        private FilterInventory originalFilterInventory;
        public Action<SkillTreeItem> UpdateSkillTree;
        public InventoryEx EquipSkillBook => equipSkillBook;

        public BookInventoryController(Inventory model, params IView<Inventory>[] view)
            : base(model)
        {
            currentType = 0;
            InventoryTypeArray = new InventoryType[]
            {
                InventoryType.Book
            };
        }

        /// <summary>
        /// Same click handling as the skill-book list: index 0 removes the book, and other cells
        /// update the tree only if UseItem allowed them.
        /// </summary>
        public override void ClickCell(int index)
        {
            InventoryEx itemEx = filterInventory[index];
            if (index == 0)
            {
                inventoryEx = null;
                UseItem(EquipType.Book);
                UpdateSkillTree?.Invoke(null);
                return;
            }

            if (itemEx == null) { return; }

            inventoryEx = itemEx;

            if (UseItem(EquipType.Book))
            {
                SkillTreeItem item = Game.Data.Get<SkillTreeItem>(itemEx.ItemId);
                UpdateSkillTree?.Invoke(item);
            }
        }

        /// <summary>
        /// Same ordering as the skill-book filter, but the caller supplies the type flags. Studied
        /// books are not skipped, and the equipped book is matched against equipSkillBook rather
        /// than the character's slot.
        /// </summary>
        public void FilterOrder(EnumArray<InventoryType, bool> filterList)
        {
            if (originalFilterInventory == null)
            {
                originalFilterInventory = new FilterInventory();
                originalFilterInventory.AddRange(filterInventory);
            }
            if (!originalFilterInventory.HasData()) { return; }
            List<InventoryEx> list = new List<InventoryEx>();
            InventoryEx usedUp = null;
            InventoryEx useNeiGong = null;
            foreach (InventoryEx itemEx in originalFilterInventory)
            {
                if (itemEx == null || itemEx.Item == null) { continue; }
                if (filterList.ContainsKey(itemEx.Item.Type) && filterList[itemEx.Item.Type])
                {
                    if (equipSkillBook != null && itemEx.ItemId == equipSkillBook.ItemId)
                    {
                        usedUp = itemEx;
                    }
                    else if (itemEx.ItemId == currentCharacter.CurrentNeiGong?.Id)
                    {
                        useNeiGong = itemEx;
                    }
                    else
                    {
                        list.Add(itemEx);
                    }
                }
            }
            filterInventory.Clear();
            if (usedUp != null) { filterInventory.Add(usedUp, 1); }
            if (useNeiGong != null) { filterInventory.Add(useNeiGong, 1); }

            if (list.HasData()) { filterInventory.AddRange(list); }
            filterInventory.Insert(0, null);

            filterInventory.SupplementNull(OnePageCount(), OneLineCount());
            UpdateView?.Invoke(filterInventory.Count);
        }

        protected override int MatchNewType(InventoryItem item) { return (int)item.Type / 100 == (int)InventoryType.Book ? 0 : -1; }

        /// <summary>
        /// Five values per cell here, without the studied flag or colour.
        /// </summary>
        public override void UpdateCell(UIScrollCellBase cell, int index)
        {
            InventoryEx itemEx = filterInventory[index];
            Sprite icon = null;
            string itemName = string.Empty;
            bool isNew = false;
            bool isUse = false;
            bool isEquip = false;
            if (itemEx != null)
            {
                icon = GetItemSprite(index);
                itemName = itemEx.Item.Name;
                isNew = itemEx.IsNew;
                Character player = currentCharacter as Character ?? Game.PlayData.Player;
                isEquip = player.Equip[EquipType.Book]?.ItemId == itemEx.ItemId;
                isUse = player.CurrentNeiGongID == itemEx.ItemId;
            }
            else if (index == 0)
            {
                icon = Game.Resource.Load<Sprite>("UI/Sprite/SkillTree/Img_UnEquipBook.png");
                itemName = Game.Data.Get<StringTableItem>("UISkillRemovebook")?.StringValue;
            }
            object[] objs = new object[] { icon, itemName, isNew, isEquip, isUse };
            cell.SetCellView(objs);
        }

        #region Overlay
        /// <summary>
        /// Re-reads the equipped book, then orders it first, the CurrentNeiGong book second and the
        /// remaining items after, with the remove-book null at index 0 and padding.
        /// </summary>
        public override void DoOrder()
        {
            currentCharacter = currentCharacter ?? Game.PlayData.Player;
            GetEquipBook();

            List<InventoryEx> noUseList = new List<InventoryEx>();
            InventoryEx useNeiGong = null;

            foreach (var itemEx in filterInventory)
            {
                // The loop stops at the first null, treating it as the start of padding.
                if (itemEx == null) { break; }

                //已裝備
                if (equipSkillBook != null && itemEx.ItemId == equipSkillBook.ItemId) { continue; }

                //使用至內功
                if (currentCharacter.CurrentNeiGong != null && itemEx.ItemId == currentCharacter.CurrentNeiGong.Id)
                {
                    useNeiGong = itemEx;
                    continue;
                }

                noUseList.Add(itemEx);
            }

            filterInventory.Clear();
            // The equipped book comes from equipSkillBook, not from the loop, so it appears even
            // if it was not in filterInventory.
            if (equipSkillBook != null) { filterInventory.Add(equipSkillBook, 1); }
            if (useNeiGong != null) { filterInventory.Add(useNeiGong, 1); }
            if (noUseList.Count > 0)
            {
                foreach (var noUse in noUseList)
                {
                    filterInventory.Add(noUse, noUse.Count);
                }
            }

            filterInventory.Insert(0, null);
            filterInventory.SupplementNull(OnePageCount(), OneLineCount());
            UpdateView?.Invoke(filterInventory.Count);
        }
        #endregion

        /// <summary>
        /// Reads the Book slot only when the character has a current skill tree id; otherwise
        /// equipSkillBook keeps its earlier value. A book that differs by reference from the last
        /// one added goes into the Model once, with count 1.
        /// </summary>
        private void GetEquipBook()
        {
            Character chr = currentCharacter as Character;
            if (string.IsNullOrEmpty(chr.SkillTree.CurrentSkillTreeId))
            {
                //當前人物無武學可裝備
                return;
            }
            equipSkillBook = chr.Equip[EquipType.Book];
            if (equipSkillBook == null || equipSkillBook == addedEquipBook)
            {
                return;
            }
            addedEquipBook = equipSkillBook;
            Model.Add(equipSkillBook, 1);
        }
    }

    /// <summary>
    /// Base for one side of a store trade. Clicking a favoured item either opens the quantity
    /// overlay or moves one unit, priced through Price, and money changes are reported through
    /// OnMoneyChange.
    /// </summary>
    public abstract class StoreInventoryController : TypeInventoryController
    {
        public Action<int> OnMoneyChange;
        public Action<InventoryEx> OpenOverlay;
        public Action<InventoryEx,int> AddItemToOpposite;
        public Action<UIStore.TransactionType> ShowNpcWarning;


        private RectTransform lastTransform;
        private int clickIndex;

        protected bool isMoneyTransaction = false;

        /// <summary>
        /// Setting Money raises OnMoneyChange with the new value.
        /// </summary>
        private int money = 0;//緩存記錄
        public int Money
        {
            get { return money; }
            set
            {
                money = value;
                OnMoneyChange?.Invoke(money);
            }
        }

        /// <summary>
        /// Price multipliers per type. ComputePrice and the character store's favourite checks read
        /// them, either on a parent type (code divided by 100) or on a full type code.
        /// </summary>
        public EnumArray<InventoryType, int> favorites = new EnumArray<InventoryType, int>();

        public StoreInventoryController(Inventory model, params IView<Inventory>[] view)
           : base(model, view)
        {
        }

        /// <summary>
        /// Refreshes the money display after the base view update.
        /// </summary>
        public override void UpdateInventoryView(string id = "", int lastValue = 0, int value = 0)
        {
            base.UpdateInventoryView();
            OnMoneyChange?.Invoke(Money);
        }

        /// <summary>
        /// Moves count units to the other side: charges Price times count through ChangSelectMoney,
        /// removes them from the Model and hands them to AddItemToOpposite. A count of 0 does
        /// nothing.
        /// </summary>
        public virtual void RemoveCell(InventoryEx itemEx, int count = 1)
        {
            if (count == 0) return;

            int price = Price(itemEx) * count;
            ChangSelectMoney(price);

            Model.Remove(itemEx, count);
            AddItemToOpposite?.Invoke(itemEx, count);

            // clickIndex and lastTransform come from ClickCell and SelectCell. The tip shows
            // whatever now sits in the clicked cell, or hides if it is empty.
            InventoryEx item = filterInventory[clickIndex];
            if (item == null)
            {
                HideTip?.Invoke();
            }
            else
            {
                ShowTip?.Invoke(lastTransform, item);
            }
        }

        /// <summary>
        /// The base price is 0; derived stores supply the real value.
        /// </summary>
        public virtual int Price(InventoryEx itemEx) => 0;


        /// <summary>
        /// Non-favoured items raise the store-NPC warning and are not moved. Stacks above 1 open
        /// the quantity overlay, and single items move at once.
        /// </summary>
        public override void ClickCell(int index)
        {
            InventoryEx itemEx = filterInventory[index];
            if (itemEx == null) return;

            clickIndex = index;
            if (!IsFavoriteItem(index))
            {
                ShowNpcWarning?.Invoke(UIStore.TransactionType.StoreNpcDontWant);
                return;
            }

            if (itemEx.Count > 1)
            {
                OpenOverlay?.Invoke(itemEx);
            }
            else
            {
                RemoveCell(itemEx, 1);
            }
        }

        public override void SelectCell(UIScrollCellBase cell, int index)
        {
            base.SelectCell(cell, index);
            lastTransform = cell.GetComponent<RectTransform>();
        }

        /// <summary>
        /// Returns the price unchanged when neither the parent type nor the full type has a
        /// multiplier. Otherwise evaluates fm_store with price, multiple and durability, then
        /// applies PriceOff and floors the result. Durability is the item's own for weapons and
        /// armor and 1 for other types.
        /// </summary>
        protected int ComputePrice(InventoryEx itemEx, int price)
        {
            int typeIndex = (int)itemEx.Item.Type / 100;
            int multiple = favorites[(InventoryType)typeIndex];

            // The full type's multiplier is used when the parent's is zero or negative, and a
            // negative full-type value still goes to the formula.
            if (multiple <= 0)
            {
                multiple = favorites[itemEx.Item.Type];
            }

            if (multiple == 0)
            {
                return price;
            }

            FormulaItem formula = Game.Data.Get<FormulaItem>("fm_store");

            int durability = 1;
            float result = 0;

            if (itemEx.Item.ParentType == InventoryType.Weapon || itemEx.Item.ParentType == InventoryType.Armor)
            {
                durability = itemEx.Durability;
            }

            // Without the fm_store formula the result stays 0 before PriceOff.
            if (formula != null)
            {
                result = formula.Evaluate(("price", price), ("multiple", multiple), ("durability", durability));
            }
            result = PriceOff(result);

            // For example a result of 12.8 becomes 12.
            return (int)Mathf.Floor((float)result);
        }

        /// <summary>
        /// Discount hook; the base returns the value unchanged.
        /// </summary>
        protected virtual float PriceOff(float value)
        {
            return value;
        }

        protected virtual void ChangSelectMoney(int value) { }
    }

    /// <summary>
    /// Store side owned by a character. Selected prices are reported to the opposite side,
    /// Transaction moves money between sides, and each view update puts favoured items first.
    /// </summary>
    public abstract class CharacterStoreInventoryContorller : StoreInventoryController
    {
        public Action<int> OnOppositeMoneyChange;
        public Action<int> ChangeOtherSideMoney;

        public CharacterStoreInventoryContorller(Inventory model, params IView<Inventory>[] view)
           : base(model, view)
        {
        }

        protected override void ChangSelectMoney(int value)
        {
            OnOppositeMoneyChange?.Invoke(value);
        }

        /// <summary>
        /// Subtracts value from Money, which raises OnMoneyChange, then tells the other side to
        /// take the same value.
        /// </summary>
        public virtual void Transaction(int value)
        {
            Money -= value;
            ChangeOtherSideMoney?.Invoke(value);
        }

        /// <summary>
        /// Reorders after the base refresh, so favoured items stay at the front after every change.
        /// </summary>
        public override void UpdateInventoryView(string id = "", int lastValue = 0, int value = 0)
        {
            base.UpdateInventoryView(id, lastValue, value);
            DoOrder();
        }

        #region Overlay

        /// <summary>
        /// With no multipliers set, the base rule decides; otherwise the item at idx is checked by
        /// type.
        /// </summary>
        protected override bool IsFavoriteItem(int idx)
        {
            if (favorites.Count == 0) return base.IsFavoriteItem(idx);
            InventoryEx itemEx = filterInventory[idx];
            return IsFavoriteItem(itemEx);
        }

        /// <summary>
        /// An item is favoured when its full type or its parent type has a positive multiplier. An
        /// empty favorites table favours every item, and a null item is never favoured.
        /// </summary>
        protected override bool IsFavoriteItem(InventoryEx itemEx)
        {
            if (itemEx == null) return false;
            if (favorites.Count == 0) return true;
            if (favorites[itemEx.Item.Type] > 0) return true;

            int itemTypeIndex = (int)itemEx.Item.Type / 100;
            if (favorites[(InventoryType)itemTypeIndex] > 0) return true;

            return false;
        }

        /// <summary>
        /// Stable split into favoured and then other items, each keeping its relative order and
        /// count, followed by padding. The first null is taken as the start of padding.
        /// </summary>
        private void DoOrder()
        {
            List<InventoryEx> favorite = new List<InventoryEx>();
            List<InventoryEx> notFavorite = new List<InventoryEx>();

            foreach (var itemEx in filterInventory)
            {
                if (itemEx == null) { break; }
                if (IsFavoriteItem(itemEx))
                {
                    favorite.Add(itemEx);
                }
                else
                {
                    notFavorite.Add(itemEx);
                }
            }

            filterInventory.Clear();
            favorite.ForEach(fitem => filterInventory.Add(fitem, fitem.Count));
            notFavorite.ForEach(nfitem => filterInventory.Add(nfitem, nfitem.Count));


            filterInventory.SupplementNull(OnePageCount(), OneLineCount());
            UpdateView?.Invoke(filterInventory.Count);
        }
        #endregion
    }
}
