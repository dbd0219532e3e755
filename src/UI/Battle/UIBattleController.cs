using System;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// Feeds the profile of the acting unit: tells which unit acts, and each frame (Update) tells
    /// what changed of its HP, MP, AP, fighting values and equipment durability. Previews of a cost
    /// show the AP that would be left and make the MP bar pulse.
    /// </summary>
    public class UIBattleController
    {
        private const int TalentCount = WgTalentValues.ValueCount;

        private static readonly EquipType[] durabilitySlots =
        {
            EquipType.MajorWeapon,
            EquipType.MinorWeapon,
            EquipType.Cloth,
            EquipType.Jewelry,
        };

        private readonly BattleController battle;

        private BattleUnit unit;

        private int hp = -1;
        private int mp = -1;
        private int ap = -1;
        private int previewCost;
        private readonly float[] talents = new float[TalentCount];
        private readonly float[] durability = new float[durabilitySlots.Length];

        public event Action<BattleUnit> UpdateUnit;
        public event Action<int, int> UpdateAp;
        public event Action<float, float> UpdateHp;
        public event Action<float, float> UpdateMp;
        public event Action<BattleProperty, float> UpdateTalent;
        public event Action<BattleProperty, bool> BarAnimation;
        public event Action<EquipType, float, bool> UpdateEquipDurability;

        public BattleUnit Unit => unit;

        public UIBattleController(BattleController battle)
        {
            this.battle = battle;
            battle.UnitChange += OnUnitChange;
            OnUnitChange(battle.Current);
        }

        public void Dispose()
        {
            battle.UnitChange -= OnUnitChange;
        }

        private void OnUnitChange(BattleUnit current)
        {
            if (current == null)
            {
                return;
            }
            unit = current;
            previewCost = 0;
            Raise(() => UpdateUnit?.Invoke(unit));
            Refresh(true);
        }

        /// <summary>
        /// Shows the AP left after spending cost; MP bar pulses when mana is at stake.
        /// </summary>
        public void Preview(int cost, int mana = 0)
        {
            if (unit == null)
            {
                return;
            }
            previewCost = Math.Max(0, cost);
            Raise(() => UpdateAp?.Invoke(Math.Max(0, unit.AP - previewCost), unit.MaxAP));
            Raise(() => BarAnimation?.Invoke(BattleProperty.MP, mana > 0));
        }

        public void CancelPreview()
        {
            previewCost = 0;
            Raise(() => BarAnimation?.Invoke(BattleProperty.MP, false));
            if (unit != null)
            {
                Raise(() => UpdateAp?.Invoke(unit.AP, unit.MaxAP));
            }
        }

        /// <summary>
        /// Reports what changed since the last call.
        /// </summary>
        public void Update()
        {
            Refresh(false);
        }

        /// <summary>
        /// A view that fails to show a value (e.g. a widget missing from the screen) is logged and
        /// does not stop the others.
        /// </summary>
        private static void Raise(Action action)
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

        private void Refresh(bool force)
        {
            if (unit == null)
            {
                return;
            }

            if (force || unit.HP != hp)
            {
                hp = unit.HP;
                Raise(() => UpdateHp?.Invoke(hp, unit.MaxHP));
                // The HP bar pulses while the unit is in danger.
                Raise(() => BarAnimation?.Invoke(BattleProperty.HP, hp > 0 && hp < unit.MaxHP * 0.25f));
            }
            if (force || unit.MP != mp)
            {
                mp = unit.MP;
                Raise(() => UpdateMp?.Invoke(mp, unit.MaxMP));
            }
            if (force || unit.AP != ap)
            {
                ap = unit.AP;
                Raise(() => UpdateAp?.Invoke(Math.Max(0, ap - previewCost), unit.MaxAP));
            }

            for (int i = 0; i < TalentCount; i++)
            {
                var property = (BattleProperty)((int)BattleProperty.ATK + i);
                var value = unit[property] + unit.Buffer.GetBattleProperty(property);
                if (force || talents[i] != value)
                {
                    talents[i] = value;
                    Raise(() => UpdateTalent?.Invoke(property, value));
                }
            }

            for (int i = 0; i < durabilitySlots.Length; i++)
            {
                var item = unit[durabilitySlots[i]];
                var active = item != null && item.Item != null && item.MaxDurability > 0;
                var value = active ? (float)item.Durability / item.MaxDurability : 0;
                if (force || durability[i] != value)
                {
                    durability[i] = value;
                    var slot = durabilitySlots[i];
                    Raise(() => UpdateEquipDurability?.Invoke(slot, value, active));
                }
            }
        }
    }
}
