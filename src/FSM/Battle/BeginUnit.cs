/*
 * Start-of-action state for the next unit: it advances the controller, lets waiting units pass,
 * reapplies properties, applies begin-of-action HP and MP loss from wounded and poisoned debuffs,
 * and removes the unit if its HP falls to zero or below. A living unit becomes the AI's current
 * unit and may be dazed by a random roll. From turn two onward a unit that is not dazed gains AP,
 * reduced by poison, seal, freeze and overweight but never below 1. Initialize loads the loss
 * formulas once from the data provider. A dazed unit leads to SKIP_UNIT; otherwise GetNextState
 * decides after a short pause.
 */
using System.Linq;

using UnityEngine;

using Ninject;
using Artemis.Attributes;

using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Utility;

using DG.Tweening;


namespace Fenratro.FSM.Battle
{
    public class BeginUnit : BattleStateMachine.BattleState, IInitializable, BattleStateMachine.INextEvent
    {
        /// <summary>
        /// Supplies the loss formulas and the localized property names used in messages.
        /// </summary>
        [Inject]   public IDataProvider data { private get; set; }

        /// <summary>
        /// In each pair the 1 formula serves Accumulate.Half and the 2 formula any other level
        /// except None; the dazed pair instead uses 2 only for Accumulate.All.
        /// </summary>
        private FormulaItem fmWoundedHpLoss1;
        private FormulaItem fmWoundedHpLoss2;
        private FormulaItem fmPoisonedMpLoss1;
        private FormulaItem fmPoisonedMpLoss2;
        private FormulaItem fmPoisonedApLoss1;
        private FormulaItem fmPoisonedApLoss2;
        private FormulaItem fmSealedApLoss1;
        private FormulaItem fmSealedAPLoss2;
        private FormulaItem fmFrozenApLoss1;
        private FormulaItem fmFrozenApLoss2;

        private FormulaItem fmDazed1;
        private FormulaItem fmDazed2;

        /// <summary>
        /// Fills the formula fields that OnEnable reads; a lookup that returns null is replaced by
        /// FormulaItem.Default.
        /// </summary>
        public void Initialize()
        {
            fmWoundedHpLoss1    = data.Get<FormulaItem>("fm_wounded_hploss_begin1")     ??  FormulaItem.Default;
            fmWoundedHpLoss2    = data.Get<FormulaItem>("fm_wounded_hploss_begin2")     ??  FormulaItem.Default;

            fmPoisonedMpLoss1   = data.Get<FormulaItem>("fm_poisoned_mploss_begin1")    ??  FormulaItem.Default;
            fmPoisonedMpLoss2   = data.Get<FormulaItem>("fm_poisoned_mploss_begin2")    ??  FormulaItem.Default;

            fmPoisonedApLoss1   = data.Get<FormulaItem>("fm_poisoned_aploss_begin1")    ??  FormulaItem.Default;
            fmPoisonedApLoss2   = data.Get<FormulaItem>("fm_poisoned_aploss_begin2")    ??  FormulaItem.Default;

            fmSealedApLoss1     = data.Get<FormulaItem>("fm_sealed_aploss_begin1")      ??  FormulaItem.Default;
            fmSealedAPLoss2     = data.Get<FormulaItem>("fm_sealed_aploss_begin2")      ??  FormulaItem.Default;

            fmFrozenApLoss1     = data.Get<FormulaItem>("fm_frozen_aploss_begin1")      ??  FormulaItem.Default;
            fmFrozenApLoss2     = data.Get<FormulaItem>("fm_frozen_aploss_begin2")      ??  FormulaItem.Default;

            fmDazed1            = data.Get<FormulaItem>("fm_dazed_begin1")              ??  FormulaItem.Default;
            fmDazed2            = data.Get<FormulaItem>("fm_dazed_begin2")              ??  FormulaItem.Default;
        }


        protected override void OnDisable()
        {
            // Clears UI input whenever this state is left, before the base class does its own
            // cleanup.
            fsm.ui.InputEmpty();

            base.OnDisable();
        }

        protected override async void OnEnable()
        {
            base.OnEnable();

            // A lost battle stops here without queuing any event.
            if (fsm.Controller.CheckLose()) return;

            fsm.Controller.NextUnit();
            var unit = fsm.CurrentUnit;

            // A waiting unit gets no debuff loss, AP or events on this pass; GetNextState still
            // chooses where to go.
            if (unit.IsWaiting)
            {
                DelaySendEvent(GetNextState());
                return;
            }

            Helper.ApplyBattleUnitProperties(Formula.SharedScript, unit, "");

            // The skill range bonus is read from the unit's buffs after its properties have been
            // reapplied.
            unit.SkillRangeAdd = unit.Buffer.GetBattleProperty(BattleProperty.SkillRangeAdd);

            // Wounded drains HP and poison drains MP, each only when its debuff value is positive
            // and its accumulation is not None.
            ReduceHPDueToDebuff(
                unit, 
                fmWoundedHpLoss1, 
                fmWoundedHpLoss2, 
                unit.Wounded,
                BattleProperty.Wounded,
                BattleProperty.HP);

            ReduceHPDueToDebuff(
                unit,
                fmPoisonedMpLoss1,
                fmPoisonedMpLoss2,
                unit.Poisoned,
                BattleProperty.Poisoned,
                BattleProperty.MP);

            //死亡
            if (unit.HP <= 0)
            {
                // The death is awaited before the unit is removed; only HP is checked here, so MP
                // drained to zero does not enter this branch.
                await unit.Die();
                fsm.Controller.Remove(unit);
                fsm.Controller.Print("MsgUnitDead", unit);

                DelaySendEvent(GetNextState());
                return;
            }

            // Only a unit that survived the debuff losses becomes the AI's current unit.
            fsm.AI.Current = unit;

            fsm.Controller.Print("MsgBeginUnit", unit);

            unit.IsUsingItem = false;
            //檢查動彈不得
            var isDazed = false;
            if (unit.Dazed > 0)
            {
                // The formula gives a daze chance in percent, compared against a roll from 0 to
                // 100: a result of 30 dazes the unit when the roll falls below 30. A null result
                // from the ?. call compares false, so the unit is not dazed.
                var fm = (unit.GetDebufferAccumulate(BattleProperty.Dazed) == Accumulate.All) ? fmDazed2 : fmDazed1;
                var value = UnityEngine.Random.value * 100;
                if (value < fm?.Evaluate(("Dazed", unit.Dazed)))
                    isDazed = true;
            }

            //非本回合可以行動
            if (fsm.Controller.Turn > 1 && !isDazed)
            {
                // AP gain starts from APRecovery and is lowered by each debuff and by overweight;
                // on turn one, or when dazed, the unit gains nothing and only its starting stats
                // are logged.
                var ap = unit.APRecovery;

                if (unit.Poisoned > 0)
                {
                    // Accumulation is looked up from the debuff value; any level other than Half
                    // or None picks the 2 formula.
                    var accumulate = unit.GetDebufferAccumulate(unit.Poisoned);
                    if (accumulate != Accumulate.None)
                    {
                        var fm = accumulate == Accumulate.Half ? fmPoisonedApLoss1 : fmPoisonedApLoss2;

                        var loss = fm.EvaluateToInt();
                        ap -= loss;
                        fsm.Controller.Print("MsgReduceDueTo",
                            unit,
                            data.GetString($"CharacterProperty{(int)BattleProperty.Poisoned}"),
                            (int)unit.PoisonedFactor,
                            data.GetString("APRecovery"));
                    }
                }

                if (unit.Sealed > 0)
                {
                    var accumulate = unit.GetDebufferAccumulate(unit.Sealed);
                    if (accumulate != Accumulate.None)
                    {
                        var fm = accumulate == Accumulate.Half ? fmSealedApLoss1 : fmSealedAPLoss2;
                        var loss = fm.EvaluateToInt();

                        fsm.Controller.Print("MsgReduceDueTo",
                            unit,
                            data.GetString($"CharacterProperty{(int)BattleProperty.Sealed}"),
                            loss,
                            data.GetString("APRecovery"));

                        ap -= loss;
                    }
                }

                if (unit.Frozen > 0)
                {
                    var accumulate = unit.GetDebufferAccumulate(unit.Frozen);
                    if (accumulate != Accumulate.None)
                    {
                        var fm = accumulate == Accumulate.Half ? fmFrozenApLoss1 : fmFrozenApLoss2;
                        var loss = fm.EvaluateToInt();

                        fsm.Controller.Print("MsgReduceDueTo",
                            unit,
                            data.GetString($"CharacterProperty{(int)BattleProperty.Frozen}"),
                            loss,
                            data.GetString("APRecovery"));
                        ap -= loss;
                    }
                }

                // Ratio of equipped weight to the character's maximum; the float casts avoid
                // integer division.
                var weight = ((float)unit.Character.Equip.Weight / (float)unit.Character.MaxWeight);

                if (weight > 1f)
                {
                    // Penalty is floor(2 × ratio − 1): ratio 1.2 gives floor(1.4) = 1, and ratio
                    // 1.6 gives floor(2.2) = 2.
                    var loss = System.Convert.ToInt16(System.Math.Floor(weight * 2f - 1));
                    Logger.Log(unit + "負重太重扣除AP " + loss);
                    ap -= loss;
                }

                // At least 1 AP is gained however large the losses: APRecovery 3 with losses of 2
                // and 4 gives ap −3, so change is 1.
                var change = Mathf.Max(ap, 1);
                unit.AP += change;
                fsm.Controller.Print("MsgAddProp",
                    unit,
                    data.GetString($"CharacterProperty{(int)BattleProperty.AP}"),
                    change);
            }
            else
            {
                Logger.Log(
                    $"{unit} + 初始資料\r\n" +
                    $"MaxHP = {unit.MaxHP}\r\n" +
                    $"HP = {unit.HP}\r\n" +
                    $"MaxAP = {unit.MaxAP}\r\n" +
                    $"AP = {unit.AP}\r\n" +
                    $"MaxMP = {unit.MaxMP}\r\n" +
                    $"MP = {unit.MP}\r\n" +
                    $"APRecovery = {unit.APRecovery}");
            }

            // Unit events fire before the controller's, and they fire for dazed units too, before
            // the skip.
            unit.OnEvent(BattleEventType.BeginUnit);
            fsm.Controller.OnEvent(BattleEventType.BeginUnit);

            //暈眩要跳過回合
            if (isDazed)
            {
                fsm.Controller.Print(
                    unit,
                    "MsgLaunch",
                    data.GetString($"CharacterProperty{(int)BattleProperty.Dazed}"));
                // A dazed unit skips at once, without the 0.4-second pause.
                DelaySendEvent("SKIP_UNIT");
                return;
            }

            await UniRx.Async.UniTask.Delay(System.TimeSpan.FromSeconds(0.4));

            DelaySendEvent(GetNextState());
        }

        /// <summary>
        /// Pending creation and talk come first; after that the controller's current unit finishes
        /// normally if its HP is above zero and goes to SKIP_UNIT otherwise.
        /// </summary>
        public string GetNextState()
        {
            if (fsm.HasCreateInfo) return "CREATE";
            if (fsm.HasTalk) return "TALK";

            if (fsm.Controller.Current.HP > 0)
                return "FINISHED";

            return "SKIP_UNIT";
        }

        /// <summary>
        /// 計算Debuffer扣除HP
        /// </summary>
        private void ReduceHPDueToDebuff(
            BattleUnit unit, 
            FormulaItem halfThresholdFormula, FormulaItem fullThresholdFormula, int debuffValue, 
            BattleProperty property, BattleProperty p)
        {
            // A debuff value of zero or less costs nothing, and so does an accumulation of None.
            if (debuffValue <= 0)
                return;

            var accumulate = unit.GetDebufferAccumulate(debuffValue);
            if (accumulate == Accumulate.None)
                return;

            var fm = (accumulate == Accumulate.Half) ? halfThresholdFormula : fullThresholdFormula;
            var loss = fm.EvaluateToInt();
            // The debug panel's HP lock keeps the player's side from bleeding, as from blows.
            if (p == BattleProperty.HP && fsm.Controller.isLockHP && BattleUnit.IsPlayerSide(unit.UnitParty))
                loss = 0;

            var debufferName = data.GetString($"CharacterProperty{(int)property}");
            // The negated loss is printed before the property changes, so a loss zeroed by the HP
            // lock is still printed, as 0.
            fsm.Controller.PrintProp(unit, debufferName, p, -loss);

            // Subtracts through the unit's indexer with no clamping here; OnEnable checks HP for
            // death after both calls.
            unit[p] -= loss;
        }
    }
}
