/*
 * Drives the compact battle HUD for the current unit: name, HP and MP bars with text, action
 * points, talent values, portrait and equipment durability icons. All updates arrive as
 * UIBattleController events. Assigning Controller moves the subscriptions from the old controller
 * to the new one. UpdateUnit snaps every widget to the unit's state, while UpdateHp and UpdateMp
 * tween the bars. BarAnimation starts or stops a looping fade on a bar, tracked per bar in
 * tweenDictionary.
 */
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// 戰鬥中的單位資訊頁面
    /// </summary>
    public class WgUnitProfile : UIBlock
    {
        internal UIBattleController Controller
        {
            get { return controller; }
            // The previous controller is unsubscribed first, so each handler is attached only
            // once; assigning null unsubscribes but leaves the field unchanged.
            set
            {
                RemoveEvent();
                if (value == null)
                    return;

                controller = value;

                controller.UpdateUnit += UpdateUnit;
                controller.UpdateAp += UpdateAp;
                controller.UpdateHp += UpdateHp;
                controller.UpdateMp += UpdateMp;
                controller.UpdateTalent += UpdateTalentValue;
                controller.BarAnimation += Controller_BarAnimation;
                controller.UpdateEquipDurability += UpdateEquipDurability;
            }
        }

        [SerializeField]
        private float doAnimationValue = 0.25f;

        /// <summary>
        /// Target alpha of the looping bar fade in BarAnimation.
        /// </summary>
        [SerializeField]
        private float animationValue = 0.25f;

        /// <summary>
        /// Duration of each half of that yoyo fade, in seconds.
        /// </summary>
        [SerializeField]
        private float animationTime = 0.3f;

        #region Controls

        [Header("Controls")]

        [SerializeField]
        private Text textUnitName = null;

        [SerializeField]
        private WgProgressBar barHealth = null;

        [SerializeField]
        private Text textHealth = null;

        [SerializeField]
        private WgProgressBar barMana = null;

        [SerializeField]
        private Text textMana = null;

        [SerializeField]
        private WgActionPointBar wgActionPoint = null;

        [SerializeField]
        private List<WgImageButton> wgTalentValues = null;
        private EnumArray<BattleProperty, WgImageButton> wgTalentValue;

        [SerializeField]
        private Image imagePortrait = null;

        [SerializeField]
        private WgTalentValueTip wgTalentValueTip = null;

        [SerializeField]
        private RectTransform panelEquip = null;

        /// <summary>
        /// Maps a durability value to the green channel of the equipment icon tint.
        /// </summary>
        [SerializeField]
        private AnimationCurve curve = null;

        [SerializeField]
        private List<Image> wgTalentImages = null;

        private EnumArray<BattleProperty, Image> wgTalentImage;

        private UIBattleController controller;

        private Dictionary<EquipType, WgImageButton> wgEquip;

        private BattleUnit unit;

        [SerializeField]
        private WgTalentValues wgTalentValues2 = null;

        /// <summary>
        /// One entry per bar, null while no fade loop is running on it.
        /// </summary>
        private Dictionary<WgProgressBar, Tween> tweenDictionary;

        /// <summary>
        /// The most recent bar tween; UpdateUnit completes it before snapping values.
        /// </summary>
        private Tweener valueBar;
        #endregion

        private void RemoveEvent()
        {
            if (controller != null) {
                controller.UpdateUnit -= UpdateUnit;
                controller.UpdateAp -= UpdateAp;
                controller.UpdateHp -= UpdateHp;
                controller.UpdateMp -= UpdateMp;
                controller.UpdateTalent -= UpdateTalentValue;
                controller.BarAnimation -= Controller_BarAnimation;
                controller.UpdateEquipDurability -= UpdateEquipDurability;
            }
        }

        protected override void OnDisable()
        {
            if (wgTalentValues2)
                wgTalentValues2.HideTip();
            
            base.OnDisable();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            RemoveEvent();
        }

        protected override void Awake()
        {
            base.Awake();

            wgEquip = new Dictionary<EquipType, WgImageButton>();
            tweenDictionary = new Dictionary<WgProgressBar, Tween>
            {
                { barMana, null },
                { barHealth, null },
            };
            if (panelEquip) {

                WgImageButton[] buttons = panelEquip.GetComponentsInChildren<WgImageButton>();
                for (int i = 0; i < buttons.Length; i++) {
                    // Buttons are keyed by child order starting at EquipType value 1: the first
                    // button found becomes (EquipType)1, the second (EquipType)2.
                    EquipType equip = (EquipType)(i + 1);
                    wgEquip.Add(equip, buttons[i]);
                }
            }
        }

        private void UpdateEquipDurability(EquipType type, float value, bool active)
        {
            // The curve output is rounded to three decimals; a result of 0 or less hides the icon.
            // Otherwise the tint is (1, c, 0), so c = 1 gives yellow and lower values move toward
            // red.
            var colorValue = (float)Math.Round(curve.Evaluate(value), 3);
            wgEquip[type].gameObject.SetActive(active && colorValue > 0);
            wgEquip[type].GetImage().color = Color.white * new Color(1, colorValue, 0);
        }

        /// <summary>
        /// Only HP and MP have bars; events for other properties are ignored.
        /// </summary>
        private void Controller_BarAnimation(BattleProperty arg1, bool arg2)
        {
            switch (arg1) {
                case BattleProperty.HP:
                    BarAnimation(barHealth, arg2);
                    break;
                case BattleProperty.MP:
                    BarAnimation(barMana, arg2);
                    break;
            }
        }

        private void UpdateBar(
            WgProgressBar bar,
            Action<float, float, float> valueChange,
            float value,
            float maxValue)
        {

            // The tween runs from the bar's current fill to value / maxValue over 0.2 s, e.g. hp
            // 30 of 120 ends at 0.25. Each step passes the final numbers, so the text shows the
            // target at once.
            valueBar = DOTween.To((DOGetter<float>)(() => bar.value),
                (DOSetter<float>)((float f) => {
                    valueChange?.Invoke(f, value, maxValue);
                }),
                value / maxValue, 0.2f);
        }

        private void UpdateHp(float hp, float maxHp)
        {
            UpdateBar(barHealth, OnHealthChange, hp, maxHp);
        }

        private void UpdateMp(float mp, float maxMp)
        {
            UpdateBar(barMana, OnManaChange, mp, maxMp);
        }

        private void UpdateAp(int ap, int maxAp)
        {
            wgActionPoint.SetPoint(ap, maxAp);
        }

        private void SetText(string s)
        {
            textHealth.text = s;
        }

        /// <summary>
        /// The unit is stored even when the HUD is inactive. Kill(true) completes the running tween
        /// so its end value lands before the snap.
        /// </summary>
        private void UpdateUnit(BattleUnit _unit)
        {
            unit = _unit;

            if (valueBar != null && valueBar.IsPlaying())
                valueBar.Kill(true);

            // While inactive, the widgets are not refreshed.
            if (!gameObject.activeSelf)
                return;

            textUnitName.text = unit.Name;
            // The float cast avoids integer division: HP 45 of 60 gives 0.75.
            barHealth.value = (float)unit.HP / unit.MaxHP;
            SetText(unit.HP + "/" + unit.MaxHP);
            barMana.value = (float)unit.MP / unit.MaxMP;
            textMana.text = unit.MP + "/" + unit.MaxMP;
            wgTalentValues2.UnitChange(unit);

            wgActionPoint.SetPoint(unit.AP, unit.MaxAP);

            imagePortrait.overrideSprite = unit.Portrait;
        }

        private void UpdateTalentValue(BattleProperty talent, float value)
        {
            wgTalentValues2.UpdateTalentValue(talent, value);
        }

        private void BarAnimation(WgProgressBar bar, bool isOpen)
        {
            // Opening starts a looping yoyo fade on the bar's fill unless one already runs, so
            // repeated calls don't stack. Closing kills it and clears the entry.
            if (isOpen) {
                if (tweenDictionary[bar] != null)
                    return;

                tweenDictionary[bar] = bar.ImageFill.DOFade(animationValue, animationTime).SetLoops(-1, LoopType.Yoyo);
            } else {
                if (tweenDictionary[bar] == null)
                    return;

                tweenDictionary[bar].Kill();
                tweenDictionary[bar] = null;
            }
        }

        /// <summary>
        /// Receives each interpolated fill step and writes the target numbers as text.
        /// </summary>
        private void OnHealthChange(float value, float hp, float maxHp)
        {
            barHealth.value = value;
            SetText(hp + "/" + maxHp);
        }

        private void OnManaChange(float value, float mp, float maxMp)
        {
            barMana.value = value;
            textMana.text = mp + "/" + maxMp;
        }
    }
}
