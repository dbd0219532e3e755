/*
 * Shows a row of icon cells for one battle unit: one cell for each property in a numeric range
 * whose debuff accumulation is above zero, plus one for each visible BufferItem buffer. SetUnit
 * destroys every existing cell and rebuilds the row. Property cells are created at once. Buffer
 * cells are created only after waiting for the Initialization player-loop timing, and a version
 * counter drops that work if SetUnit has run again in the meantime. Selecting a cell fills both
 * the owned tip and the external UpdateTip callback with a title, a value pair and a message built
 * from Data. Cells are found again by their GameObject name, which is either the property name or
 * the buffer id.
 */
using UniRx.Async;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    public class WgBuffers : UIWidget
    {
        /// <summary>
        /// External tip callback, invoked on selection with the same arguments given to the owned
        /// tip; it is set to null on disable and on destroy.
        /// </summary>
        public Action<RectTransform, string, (string message, int value), string, string> UpdateTip;

        public Action HideTip;
        [SerializeField]
        private WgBufferCell cell;

        /// <summary>
        /// Every live cell; their names serve as keys for RemoveListItemById and for the duplicate
        /// check in CreateWgBuffer.
        /// </summary>
        private List<WgBufferCell> bufferList;

        /// <summary>
        /// Incremented by each SetUnit; CreateWgBuffer captures it before awaiting and gives up if
        /// it has changed.
        /// </summary>
        private int unitVersion;

        /// <summary>
        /// Indexed by property value minus 400, so it needs an entry for each property in the
        /// SetUnit range that can reach a positive accumulation.
        /// </summary>
        public List<Sprite> spriteList;

        [SerializeField]
        private WgBufferTip tip;

        /// <summary>
        /// The getter is private; this must be set before any cell is selected, because the select
        /// handlers and GetYichangMessage read strings and formulas through it.
        /// </summary>
        public IDataProvider Data
        {
            private get;
            set;
        }

        protected override void Awake()
        {
            base.Awake();
            bufferList = new List<WgBufferCell>();
        }

        /// <summary>
        /// Hides any external tip and drops both callbacks, so nothing is invoked through them
        /// afterwards.
        /// </summary>
        protected override void OnDestroy()
        {
            HideTip?.Invoke();
            UpdateTip = null;
            HideTip = null;
        }

        /// <summary>
        /// After re-enabling, both callbacks stay null until a caller assigns them again.
        /// </summary>
        protected override void OnDisable()
        {
            HideTip?.Invoke();
            UpdateTip = null;
            HideTip = null;
        }

        public async void SetUnit(BattleUnit unit)
        {
            // Bumped first so that CreateWgBuffer calls still pending for the previous unit abort
            // after their await.
            unitVersion++;
            foreach (WgBufferCell item in bufferList)
            {
                // Listeners are removed before each destroy, and the list is cleared afterwards so
                // that no destroyed cell remains in it.
                item.DeselectEvent.RemoveAllListeners();
                item.SelectEvent.RemoveAllListeners();
                item.gameObject.DestoryImmediate();
            }
            bufferList.Clear();

            // Steps the enum from Injured up to the value 410 inclusive; each value goes through
            // UnitYichangValue, which replaces or drops that property's cell.
            BattleProperty _v = BattleProperty.Injured;
            while ((int)_v <= 410)
            {
                UnitYichangValue(unit, _v);
                _v++;
            }
            // CreateWgBuffer awaits before creating its cell, so buffer cells are added after the
            // layout call below has already run.
            foreach (BattleBuffer b in unit.Buffer.Values)
            {
                if (b.LuaItem is BufferItem)
                    CreateWgBuffer(b.Id, b);
            }
            
            
            GetComponent<HorizontalLayoutGroup>().SetLayoutHorizontal();
        }

        /// <summary>
        /// Removes any existing cell named after the property, then creates a new one only if the
        /// accumulation derived from unit[property] is positive; a call made after the level drops
        /// therefore just removes the icon.
        /// </summary>
        public void UnitYichangValue(BattleUnit unit, BattleProperty property)
        {
            RemoveListItemById(property.ToString());
        
            int v = unit[property]; 
            Accumulate accumulate = unit.GetDebufferAccumulate(v);
            if(accumulate>0)
            {
                // For example, a property whose value is 403 uses spriteList[3].
                Sprite sprite = spriteList[((int)property - 400)];
                WgBufferCell cell = Create(property.ToString(), sprite, 0);
                cell.name = property.ToString();

                // v and accumulate are captured when the cell is created, so the tip shows the
                // values from that moment rather than the values at selection time.
                cell.SelectEvent.AddListener(() =>
                {
                    string value = Data.GetString("value");
                    string _title = Data.GetString("CharacterProperty" + (int)property);

                    UpdateTip?.Invoke(cell.GetComponent<RectTransform>(),_title, (_title+value, v), GetYichangMessage(unit, property, accumulate), string.Empty);
                    tip.ShowTip(cell.GetComponent<RectTransform>(), _title, (_title+value, v), GetYichangMessage(unit,property,accumulate), string.Empty);
                });

                // Hides the owned tip; the HideTip listener that Create added also runs on
                // deselect.
                cell.DeselectEvent.AddListener(() =>
                {
                    tip.Hide();
                });
            }
        }

        /// <summary>
        /// Builds a multi-line text for one property. Most branches look up a formula whose key is
        /// a fixed name followed by the accumulation number, so Poisoned at level 2 reads
        /// "fm_poisoned_mploss_begin2". With ?. a missing formula yields null, which string.Format
        /// prints as empty text. A property with no branch gets an empty string.
        /// </summary>
        private string GetYichangMessage(BattleUnit unit,BattleProperty p,Accumulate accumulate)
        {
            // Returns text only when the accumulation is All: two extra lines naming the banned
            // property, formatted with TipBan and TipZero.
            string BanString(Accumulate ac,BattleProperty bantype)
            {
                if(ac != Accumulate.All)
                {
                    return string.Empty;
                }

                string TipBan = Data.GetString("TipBan");
                string pname = Data.GetString("CharacterProperty" + (int)bantype);
                string tipZero = Data.GetString("TipZero");

                return "\n" + string.Format(TipBan, pname) + "\n" + string.Format(tipZero, pname);
            }

            string message = string.Empty;

            //0:common 1:Mad 2:All
            int accValue = (int)accumulate;
            int? TipLossMaxMp=0;
            int? TipLossMaxHp=0;
            float? TipZero = 0;
            

            // These hold, in order, the strings for TipTurnLossHp, TipTurnLossAp, TipAttackFall
            // and TipIncreasedDamage, whatever their variable names suggest.
            string TipLossMaxMp1 = Data.GetString("TipTurnLossHp");
            string TipLossMaxMp2 = Data.GetString("TipTurnLossAp");
            string TipLossMaxMp3 = Data.GetString("TipAttackFall");
            string TipLossMaxMp4 = Data.GetString("TipIncreasedDamage");

            //中毒     
            if (p == BattleProperty.Poisoned)
            {
                string TipTurnLossMp = Data.GetString("TipTurnLossMp");
                TipLossMaxMp = Data.Get<FormulaItem>("fm_poisoned_mploss_begin" + accValue)?.EvaluateToInt(("Poisoned", unit.Poisoned),("MaxMP", unit.MaxMP));                                                                                                         
                // The formula result times 100; for example, 0.15 becomes 15. The same value fills
                // both the attack-fall line and the increased-damage line.
                TipZero  = Data.Get<FormulaItem>("fm_poisoned_damagedown" + accValue)?.Evaluate(("Poisoned", unit.Poisoned)) * 100;
                // The fm_poisoned_aploss_begin result is stored in TipLossMaxHp and printed with
                // the TipTurnLossAp string.
                TipLossMaxHp = Data.Get<FormulaItem>("fm_poisoned_aploss_begin" + accValue)?.EvaluateToInt(("Poisoned", unit.Poisoned),("MaxHP", unit.MaxHP));

                string TipM = string.Format(TipTurnLossMp, TipLossMaxMp);
                string THP = string.Format(TipLossMaxMp2, TipLossMaxHp);
                string TZero = string.Format(TipLossMaxMp3, TipZero);
                string TAttack = string.Format(TipLossMaxMp4, TipZero);
                message = TipM + "\n" + THP + "\n" + TZero + "\n" + TAttack;
                return message;
            }
            //瀕死
            else if (p == BattleProperty.Injured)
            {
                string TipLossMaxMp21 = Data.GetString("TipAttackLossHp");            
                int? injuredLoss = Data.Get<FormulaItem>("fm_injured" + accValue)?.EvaluateToInt(("Injured", unit.Injured), ("MaxHP", unit.MaxHP));
                message = string.Format(TipLossMaxMp21, injuredLoss);
                return message;
            }

            //負伤
            else if (p == BattleProperty.Wounded)
            {
                TipLossMaxHp = Data.Get<FormulaItem>("fm_wounded_hploss_begin" + accValue)?.EvaluateToInt(("Wounded", unit.Wounded), ("MaxHP", unit.MaxHP));
                message = string.Format(TipLossMaxMp1, TipLossMaxHp);
                return message;
            }
            //封印
            else if (p == BattleProperty.Sealed)
            {
                // The sealed line, formatted with unit.MaxAP, comes first, followed by the AP-loss
                // line.
                int? TipLossMaxMp5 = Data.Get<FormulaItem>("fm_sealed_aploss_begin" + accValue)?.EvaluateToInt(("Sealed", unit.Sealed));
                string sp= string.Format(TipLossMaxMp2, TipLossMaxMp5);
                string TipSp1 = string.Format(Data.GetString("TipSealed"), unit.MaxAP);
                message = TipSp1 + "\n" + sp;
                return message;
            }
            //捻挫
            else if (p == BattleProperty.Sprained)
            {
                float? TipLossMaxMp5 = Data.Get<FormulaItem>("fm_sprained_damage" + accValue)?.Evaluate(("Sprained", unit.Sprained))* 100;                              
                string TipSp = string.Format(TipLossMaxMp3, TipLossMaxMp5);
                // At the All level, Sprained adds a ban line for Critical; Confused bans Release,
                // Cramped bans Combo and Dazed bans CounterAttack.
                string TT = BanString(accumulate, BattleProperty.Critical);
                return TipSp + TT;
            }
            //混乱
            else if (p == BattleProperty.Confused)
            {
                // This formula receives its input under the name "TConfused", not "Confused".
                float? TipLossMaxMp5 = Data.Get<FormulaItem>("fm_confused_damage" + accValue)?.Evaluate(("TConfused", unit.Confused))*100;
                string TipSp = string.Format(TipLossMaxMp4, TipLossMaxMp5);
                string TT = BanString(accumulate, BattleProperty.Release);
                return TipSp + TT;
            }
            //脐伤
            else if (p == BattleProperty.Cramped)
            {
                string K = Data.GetString("TipCramped");
                // Cramped uses the single key "fm_cramped" at every accumulation level.
                float mp5 = Data.Get<FormulaItem>("fm_cramped").Evaluate(("Cramped", unit.Cramped)) * 100;
                K = string.Format(K, mp5);
                string gg = BanString(accumulate, BattleProperty.Combo);
                return K + gg;
            }
            //缓速
            else if (p == BattleProperty.Frozen)
            {
                int? TipLossMaxMp5 = Data.Get<FormulaItem>("fm_frozen_aploss_begin" + accValue)?.EvaluateToInt(("Frozen", unit.Frozen));
                string sp = string.Format(TipLossMaxMp2, TipLossMaxMp5);
                string TipSp1= Data.GetString("TipFrozen");
                string ff1 = Data.GetString("CharacterProperty" + 309);
                // The TipFrozen string is formatted twice with unit.Frozen, once with the name of
                // property 309 and once with the name of property 310.
                string tt1 = string.Format(TipSp1, ff1, unit.Frozen);

                string ff2 = Data.GetString("CharacterProperty" + 310);
                string tt2 = string.Format(TipSp1, ff2, unit.Frozen);
                message = sp + "\n" + tt1 + "\n" + tt2;
                return message;
            }
            //晕眩
            else if (p == BattleProperty.Dazed)
            {
                // Asks the unit again for the Dazed accumulation instead of using the accumulate
                // argument: All selects fm_dazed_begin2, and any other level selects
                // fm_dazed_begin1.
                int? TipLossMaxMp5 = (unit.GetDebufferAccumulate(BattleProperty.Dazed)==Accumulate.All?
                Data.Get<FormulaItem>("fm_dazed_begin2") : Data.Get<FormulaItem>("fm_dazed_begin1"))?.EvaluateToInt(("Dazed", unit.Dazed));              
                string Tip15 = Data.GetString("TipDazed");
                string tp=BanString(accumulate, BattleProperty.CounterAttack);
                message =string.Format( Tip15, TipLossMaxMp5)+tp;
                return message;
            }
         

            return message;
        }

        /// <summary>
        /// Clones the template, activates it, parents it under this widget and registers it in
        /// bufferList. Scale is reset because SetParent keeps world scale by default. Callers add
        /// their own select listeners.
        /// </summary>
        private WgBufferCell Create(string id, Sprite icon, int value)
        {
            // instantiate
            WgBufferCell cell = Instantiate(this.cell);
            cell.name = id;
            cell.gameObject.SetActive(true);
            cell.TextValue = value;
            cell.SetImage(icon);
            cell.transform.SetParent(transform);
            cell.transform.localScale = Vector3.one;
            cell.DeselectEvent.AddListener(() =>
            {
                HideTip?.Invoke();
            });
            
            bufferList.Add(cell);
            return cell;
        }

        /// <summary>
        /// Removes only the first cell with that name; it does nothing if no cell has it.
        /// </summary>
        public void RemoveListItemById(string id)
        {            
            int removeIndex = bufferList.FindIndex(obj => obj.name.Equals(id));
            if (removeIndex != -1)
            {
                WgBufferCell cell = bufferList[removeIndex];
                cell.DeselectEvent.RemoveAllListeners();
                cell.SelectEvent.RemoveAllListeners();
                cell.gameObject.DestoryImmediate();
                bufferList.RemoveAt(removeIndex);
            }           
        }

        /// <summary>
        /// Skips null or invisible buffers, then waits one Initialization timing. After the wait it
        /// aborts if SetUnit has run since the call, or if a cell with the same id already exists,
        /// so an id passed twice yields a single cell.
        /// </summary>
        public async void CreateWgBuffer(string id, BattleBuffer b)
        {
            BufferItem buffer = b.LuaItem as BufferItem;
            if (buffer == null || !buffer.Visible)
            {
                return;
            }
            WgBufferCell cell = null;
            int version = unitVersion;
            await PlayerLoopTiming.Initialization; 

            if(version != unitVersion || bufferList.FindIndex(wg => wg.name.Equals(id)) > -1)
            {
                return;
            }

            cell = Create(id, buffer.Icon,b.Count);
            cell.name = id;

            cell.SelectEvent.AddListener(() =>
            {
                // b is captured, so Count is read at selection time; the count text is empty when
                // Count is zero or less, and the value pair is (empty, -1).
                UpdateTip?.Invoke(cell.GetComponent<RectTransform>(), buffer.Name, (string.Empty, -1), buffer.Desc, b.Count > 0 ? b.Count.ToString() : string.Empty);
               tip.ShowTip(cell.GetComponent<RectTransform>(), buffer.Name, (string.Empty,-1),buffer.Desc,b.Count>0?b.Count.ToString():string.Empty);
                });


            cell.DeselectEvent.AddListener(() => {
                tip.Hide();
                
            });
           


        }
    }
}
