/*
 * Displays one battle unit's details: portrait, name, level, HP/MP/AP, equipment, counter skill,
 * talents, property values, buffs and skill list. It also plays one of the unit's portrait voices.
 * Awake reads localized labels, connects the skill scroll to a skill controller and creates one
 * property cell per BattleProperty starting at ATK, and Start hides the panel. Each SetUnit call
 * shows the panel and clears the per-unit listeners from the previous call before adding new ones
 * for the given unit, then fills every assigned widget. OnDisable closes the tip popups, and
 * OnDestroy drops the exit listener.
 */
#pragma warning disable CS0108

using System;
using System.Collections.Generic;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Data.Graph;
using Fenratro.UI.Skill;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// 戰鬥場景中 顯示單位資訊 的頁面。
    /// </summary>
    public class WgUnitInformation : UIBlock
    {
        [Header("基本資訊")]
        [SerializeField]
        private Sprite defSprite = null;

        [SerializeField]
        private Image imagePortrait = null;

        [SerializeField, DisplayName("單位等級")]
        private WgTipCell wgLevel = null;

        [SerializeField, DisplayName("單位名稱")]
        private Text textName = null;

        [SerializeField, DisplayName("單位稱號")]
        private Text textNickName = null;

        [SerializeField, DisplayName("血量")]
        private WgTipCell wgHP = null;

        /// <summary>
        /// Holds the HP cell's colour captured in Awake, so SetUnit can restore it after showing
        /// red for low HP.
        /// </summary>
        private Color hpColor = Color.white;

        [SerializeField, DisplayName("內力")]
        private WgTipCell wgMP = null;

        [SerializeField, DisplayName("AP")]
        private WgTipCell wgAP = null;

        /// <summary>
        /// Localized text shown on equipment buttons whose slot is empty; loaded in Awake.
        /// </summary>
        private string none = string.Empty;

        private string minorWeapon = string.Empty;

        [Space]
        [SerializeField, DisplayName("主手武器")]
        [Header("裝備物品")]
        private WgMainTabButtons wgEquipMajorWeapon = null;

        [SerializeField, DisplayName("副手物品")]
        private WgMainTabButtons wgEquipMinorWeapon = null;

        [SerializeField, DisplayName("貼身護具")]
        private WgMainTabButtons wgEquipCloth = null;

        [SerializeField, DisplayName("飾品")]
        private WgMainTabButtons wgEquipJewelry = null;

        [Space]
        [SerializeField, DisplayName("反擊")]
        private WgImageButton wgCAButton = null;

        [SerializeField]
        private WgSkillTreeTip wgSkillTreeTip = null;

        [Space]
        [SerializeField, DisplayName("負面父親")]
        private RectTransform panelDebuffer = null;

        [SerializeField, DisplayName("負面物件")]
        private WgDebufferSlider wgDebuffer = null;

        [Space]
        [SerializeField, DisplayName("狀態")]
        private WgBuffers wgBuffers = null;

        [SerializeField]
        private WgBufferTip wgBufferTip = null;

        [SerializeField]
        private WgButton wgExit = null;

        [SerializeField]
        private List<Sprite> debufferIcons = null;

        /// <summary>
        /// Raised when the exit button's confirm fires; if it is null the press does nothing.
        /// </summary>
        public Action ExitAction;

        [SerializeField]
        private WgInventoryTip inventoryTip = null;

        [Space]
        [SerializeField, DisplayName("感悟")]
        private WgTalentValues wgTalentValues = null;

        [SerializeField]
        private Text talentTitle = null;

        [SerializeField]
        private List<Text> talentName = null;

        [SerializeField]
        private List<GameObject> talentOn = null;

        /// <summary>
        /// Maps each TalentType to its indicator object by list position, so talentOn must be
        /// ordered to match TalentType values from 0.
        /// </summary>
        private EnumArray<TalentType, GameObject> talentOns;

        [Space]
        [SerializeField, DisplayName("屬性")]
        private WgTipCell propPrefab = null;

        [SerializeField]
        private Text propTitle = null;

        [SerializeField]
        private Transform propParent = null;

        /// <summary>
        /// Number of property cells created in Awake, covering consecutive BattleProperty values
        /// starting at ATK.
        /// </summary>
        [SerializeField]
        private int objectCount = 10;

        /// <summary>
        /// Awake appends each created cell's localized name here, so the serialized list must not
        /// be null when property cells are built.
        /// </summary>
        [SerializeField]
        private List<string> textPropNames = null;

        /// <summary>
        /// Property cells keyed by BattleProperty; SetUnit writes the unit's value for each key
        /// into the cell's second text.
        /// </summary>
        private EnumArray<BattleProperty, WgTipCell> wgProps;

        [Space]
        [SerializeField, DisplayName("技能")]
        private UILoopVerticalScrollRect scroll = null;

        [SerializeField]
        private Text title = null;

        /// <summary>
        /// Created only when scroll is assigned; SetUnit skips the skill list while it is null.
        /// </summary>
        private WgBattleSkillController skillController;

        [SerializeField]
        private GameObject InformationAudio;

        #region Unity event functions

        protected override void Awake()
        {
            base.Awake();
            var data = Game.Data;

            if (wgLevel)
                wgLevel.Text_1 = data.GetString("UITeamLevelLabel");

            if (wgAP)
                wgAP.Text_1 = data.GetString("BattleInfoApRecovery");

            if (wgHP)
                hpColor = wgHP.Color_1;

            // The null-conditional means a missing table entry leaves none as null instead of
            // throwing.
            none = data.Get<StringTableItem>("NoEquip")?.StringValue;
            minorWeapon = data.Get<StringTableItem>("MinorWeapon")?.StringValue;

            if (wgExit)
                wgExit.Confrim.UpEvent.AddListener(() => ExitAction?.Invoke());

            // Hides the inventory tip when an equipment button loses selection; called only when
            // inventoryTip exists.
            void AddDeslect(WgMainTabButtons button) {
                if (button) {
                    button.DeselectEvent.AddListener(() => inventoryTip.Hide());
                }
            }

            // The buff widget gets its data source and debuff icons here, before any SetUnit call
            // uses it.
            if (wgBuffers) {
                wgBuffers.Data = data;
                wgBuffers.spriteList = debufferIcons;
            }

            if (wgCAButton)
            {
                // The counter button starts hidden; SetUnit shows it for a unit with a counter
                // skill.
                wgCAButton.GetComponentInChildren<Text>().text = data.GetString("BattleInfoCountAttackSkill");
                wgCAButton.gameObject.SetActive(false);
            }

            talentOns = new EnumArray<TalentType, GameObject>();
            // The loop runs over talentName.Count, so talentOn needs at least as many entries;
            // index i is both the TalentType and the key suffix, e.g. i = 2 reads "TalentType2".
            if (talentName.HasData() && talentOn.HasData()) {
                for (int i = 0; i < talentName.Count; i++) {
                    var type = (TalentType)i;
                    talentName[i].text = data.GetString("TalentType" + i);
                    talentOn[i].SetActive(false);

                    talentOns.Add(type, talentOn[i]);
                }
            }

            if (scroll)
            {
                // The controller handles every scroll cell callback and reports back through
                // RefreshNavigation and UpdateView.
                skillController = new WgUnitSkillController();
                skillController.RefreshNavigation += RefreshNavigation;
                skillController.UpdateView += UpdateView;
                scroll.OnUpdateCell += skillController.UpdateCell;
                scroll.OnClickCell += skillController.ClickCell;
                scroll.OnBeginDragCell += skillController.OnBeginDragItem;
                scroll.OnDragCell += skillController.OnDragItem;
                scroll.OnEndDragCell += skillController.OnEndDragItem;
                scroll.OnSelectCell += skillController.OnSelectCell;
                scroll.OnDeselectCell += skillController.OnDeselect;

                if (title)
                    title.text = skillController.TitleName;

                if (wgSkillTreeTip)
                {
                    // Selecting a skill cell shows the skill-tree tip, and deselecting hides it.
                    skillController.OnSelectEvent += wgSkillTreeTip.ShowTip;
                    skillController.OnDeselectEvent += wgSkillTreeTip.Hide;
                }
            }

            if (inventoryTip) {
                AddDeslect(wgEquipMajorWeapon);
                AddDeslect(wgEquipMinorWeapon);
                AddDeslect(wgEquipCloth);
                AddDeslect(wgEquipJewelry);
            }

            wgProps = new EnumArray<BattleProperty, WgTipCell>();
            if (propTitle) {
                propTitle.text = data.GetString("UISkillPropertyTitle");
                if (propPrefab && propParent) {
                    // If ATK has value a, the cells cover types a to a + objectCount - 1, and each
                    // is labelled with the key "CharacterProperty" plus that value.
                    int firstIndex = (int)BattleProperty.ATK;
                    for (int i = 0; i < objectCount; i++) {
                        var clone = Instantiate(propPrefab.gameObject, propParent).GetComponent<WgTipCell>();
                        clone.gameObject.SetActive(true);

                        var index = firstIndex + i;
                        var type = (BattleProperty)index;
                        var name = data.GetString("CharacterProperty" + index);

                        // Each clone is named by its zero-based position; the value text stays
                        // blank until SetUnit fills it.
                        clone.name = i.ToString();
                        clone.Text_1 = name;
                        textPropNames.Add(name);

                        clone.Text_2 = string.Empty;

                        wgProps.Add(type, clone);
                    }
                }
            }
        }

        /// <summary>
        /// The skill controller calls this after its cells change so keyboard or pad navigation is
        /// rebuilt.
        /// </summary>
        void RefreshNavigation() {
            if (InputSelectable) {
                InputSelectable.ResetInputNavations();
            }
        }

        /// <summary>
        /// The controller reports the new skill count; the scroll resizes and refills its visible
        /// cells.
        /// </summary>
        void UpdateView(int count)
        {
            scroll.totalCount = count;
            scroll.RefillCells();
        }

        protected override void Start()
        {
            base.Start();
            // The panel starts hidden and appears only when SetUnit calls Show.
            Hide();
        }

        /// <summary>
        /// Closes all three popups so none is left on screen after the panel goes away.
        /// </summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            if (inventoryTip)
                inventoryTip.Hide();

            if (wgSkillTreeTip)
                wgSkillTreeTip.Hide();

            if (wgTalentValues)
                wgTalentValues.HideTip();
        }

        protected override void OnDestroy()
        {
            if (wgExit)
                wgExit.Confrim.UpEvent.RemoveAllListeners();

            base.OnDestroy();
        }
        #endregion

        /// <summary>
        /// Clears the tip listeners added by EquipInfo in an earlier SetUnit call, so a button
        /// never opens a tip for a previous unit.
        /// </summary>
        private void EquipRemoveEvent(WgMainTabButtons button)
        {
            if (button)
                button.SelectEvent.RemoveAllListeners();
        }

        /// <summary>
        /// 設置頁面上的資訊
        /// </summary>
        /// <param name="unit">要設置的單位</param>
        public void SetUnit(BattleUnit unit)
        {
            // Shows the panel before filling it, then resets every per-unit listener before new
            // ones are added.
            Show();
            if (wgTalentValues)
                wgTalentValues.UnitChange(unit);

            // Drops the previous unit's counter-skill tip listener; one for this unit may be added
            // further down.
            if (wgCAButton)
                wgCAButton.SelectEvent.RemoveAllListeners();

            // Equipment listeners are cleared only when inventoryTip exists, matching EquipInfo,
            // which adds them only in that case.
            if (inventoryTip) {
                EquipRemoveEvent(wgEquipMajorWeapon);
                EquipRemoveEvent(wgEquipMinorWeapon);
                EquipRemoveEvent(wgEquipCloth);
                EquipRemoveEvent(wgEquipJewelry);
            }

            // These handlers are removed before being added, so only one subscription exists.
            if (wgBufferTip && wgBuffers) {
                wgBuffers.UpdateTip -= wgBufferTip.ShowTip;
                wgBuffers.HideTip -= wgBufferTip.Hide;
                wgBuffers.UpdateTip += wgBufferTip.ShowTip;
                wgBuffers.HideTip += wgBufferTip.Hide;
            }

            // The hint is the item name, or none for an empty slot. The tip listener is added only
            // when the slot holds an item, and the lambda reads unit[equipType] when clicked.
            void EquipInfo(EquipType equipType, WgMainTabButtons button)
            {
                if (button) {
                    button.SetHint(unit[equipType] != null ? unit[equipType].Item?.Name : none);
                    if (inventoryTip && unit[equipType] != null && unit[equipType].Item != null) {
                        button.SelectEvent.AddListener(() =>
                            inventoryTip.ShowTip(button.GetComponent<RectTransform>(), unit[equipType]));
                    }
                }
            }

            // A unit with no portrait falls back to defSprite.
            if (imagePortrait)
                imagePortrait.overrideSprite = unit.Portrait ?? defSprite;

            if (textName)
                textName.text = unit.Name;

            if (textNickName)
                textNickName.text = unit.Character.Nickname != null ? unit.Character.Nickname.Name : string.Empty;

            if (wgLevel)
                wgLevel.Text_2 = unit.Level.ToString();

            // The HP cell's two texts show current and maximum HP.
            if (wgHP) {
                wgHP.Text_1 = unit.HP.ToString();
                wgHP.Text_2 = unit.MaxHP.ToString();

                // HP below 10% of max turns red; with MaxHP 500 that is HP under 50. Otherwise the
                // original colour is restored.
                wgHP.Color_1 = unit.HP < unit.MaxHP * .1f ? Color.red : hpColor;
            }

            // The MP cell shows current and maximum MP in the same way.
            if (wgMP) {
                wgMP.Text_1 = unit.MP.ToString();
                wgMP.Text_2 = unit.MaxMP.ToString();
            }

            // The AP cell shows only the recovery value; its label was set in Awake.
            if (wgAP)
                wgAP.Text_2 = unit.APRecovery.ToString();

            EquipInfo(EquipType.MajorWeapon, wgEquipMajorWeapon);
            EquipInfo(EquipType.MinorWeapon, wgEquipMinorWeapon);
            EquipInfo(EquipType.Cloth, wgEquipCloth);
            EquipInfo(EquipType.Jewelry, wgEquipJewelry);

            if (wgCAButton) {
                // The counter button is shown only when the unit has a counter skill, and its tip
                // opens on select.
                wgCAButton.gameObject.SetActive(unit.CounterAttackSkill != null);
                if (unit.CounterAttackSkill != null) {

                    wgCAButton.SetImage(unit.CounterAttackSkill.Icon);

                    if (wgSkillTreeTip)
                        wgCAButton.SelectEvent.AddListener(()
                            => wgSkillTreeTip.ShowTip(wgCAButton.GetComponent<RectTransform>(), unit.CounterAttackSkill, eSkillNodeType.Clicked));
                } else {
                    wgCAButton.SetImage(null);
                }
            }

            // The Count check passes only if Awake filled talentOns; the loop indexes every type
            // from Fast to AllAround, so each must have been added. A talent is lit when the unit
            // has at least one node of that type.
            if (talentOns.Count > 0) {
                for (var type = TalentType.Fast; type <= TalentType.AllAround; ++type)
                    talentOns[type].gameObject.SetActive(unit.Character.TalentData.GetNodeCount(type) > 0);
            }

            // Hands the unit to the skill controller, which rebuilds the skill list through
            // UpdateView.
            if (skillController != null) {
                skillController.ChangeModel(unit);
            }

            // Each property cell gets the unit's value for its key through the unit's indexer.
            if (wgProps.Count > 0) {
                foreach (var item in wgProps) {
                    if (wgProps[item.Key] != null) {
                        wgProps[item.Key].Text_2 = unit[item.Key].ToString();
                    }
                }
            }

            if (wgBuffers) {
                wgBuffers.SetUnit(unit);
            }

            // The AudioSource is added on first use and reused afterwards; Stop cuts the previous
            // unit's voice before a new one may start.
            var audio = InformationAudio.AddComponentIfNotExist<AudioSource>();
            audio.Stop();
            if (audio && unit.Voices.Portrait.HasData()) {
                // Picks one portrait voice at random; an empty name or a clip that fails to load
                // leaves the panel silent.
                var voice = unit.Voices.Portrait.Random();
                if (!voice.IsNullOrEmpty()) {
                    var path = string.Format(GameConfig.TalkAudioPath, voice);
                    var clip = Game.Resource.Load<AudioClip>(path);
                    if (clip) {
                        audio.PlayOneShot(clip);
                    }
                }
            }
        }
    }
}
