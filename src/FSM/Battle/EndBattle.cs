/*
 * Ends a battle once the battle UI has faded out, branching on fsm.result. A win totals experience
 * from defeated Enemy and Third units, destroys or schedules the respawn of NPCs that have reset
 * times, and raises teammates' Friendship. It also moves dropped items into the player inventory
 * and opens a summary screen, while a draw or loss just waits. Both paths finish by sending
 * "FINISHED" and calling fsm.OnEndBattle, and OnDisable then copies battle-unit state (plus
 * experience on a win) back to character data before deleting battle-unit entities. The teammate
 * and exp fields carry that state into OnDisable.
 */
using Artemis;
using DG.Tweening;
using EnumsNET;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.UI;
using Fenratro.UI.Battle;
using Fenratro.Utility;
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ThreeEyedGames;
using UnityEngine;
using UnityEngine.UI;
using Mathf = UnityEngine.Mathf;
using ExpTuple = System.ValueTuple<int, int>;

namespace Fenratro.FSM.Battle
{

    public class EndBattle : BattleStateMachine.BattleState
    {
        [SerializeField] private float timeout = 1;
        /// <summary>
        /// Background sprite that OnLoseGame puts on the full-screen board.
        /// </summary>
        [SerializeField] private Sprite loseBackground;

        [Inject] public IDataProvider data { private get; set; }
        [Inject] public IEntityManager entityManager { private get; set; }
        [Inject] public GameData playData { private get; set; }
        [Inject] public UIManager ui { private get; set; }
        [Inject] public ITimeSystem time { private get; set; }

        /// <summary>
        /// Player-side battle units, set on a win or draw and read back in OnDisable; a loss leaves
        /// it unset, and OnDisable then skips the write-back.
        /// </summary>
        private List<BattleUnit> teammate;
        /// <summary>
        /// Experience each teammate receives, computed in OnWinGame and added per unit in
        /// OnDisable.
        /// </summary>
        private int exp;

        /// <summary>
        /// Board created by OnLoseGame; it stays null otherwise and is destroyed in OnDisable if
        /// present.
        /// </summary>
        private Image board;

        protected override void OnEnable()
        {
            base.OnEnable();
            fsm.Controller.Print("MsgEndBattle", fsm.Config.Id);
            // The rest of the end sequence waits until the battle UI's fade-out tween completes.
            fsm.ui.PlayAnimation(false).OnComplete(OnBattleUIFaded);
        }

        private void OnBattleUIFaded()
        {
            fsm.CloseUI();
            if (fsm.result == BattleResult.Win)
            {
                OnWinGame();
            }
            else if (fsm.result == BattleResult.Draw)
            {
                // A draw keeps the player units so OnDisable can save their HP, MP and status
                // without adding experience.
                teammate = fsm.Controller[Party.Player];
                Wait(0.1f);
            }
            else
            {
                // A loss waits longer and sets no teammates, so nothing is written back to
                // character data.
                Wait(2f);
            }
        }
        void OnWinGame()
        {
            FormulaItem formula_exp = data.Get<FormulaItem>("fm_battle_exp");
            int totalExp = 0;
            // Deferred LINQ query, evaluated again by each foreach over it: once for experience
            // and once for drops.
            var deadUnit = fsm.Controller.DeadUnit.Where(unit => unit.UnitParty == Party.Enemy || unit.UnitParty == Party.Third);
            int npcCount = 0;
            // Battles with this config id skip experience and NPC handling, leaving totalExp and
            // npcCount at 0, so no experience or friendship is gained; item drops below still run.
            if (!fsm.Config.Id.Equals("AmbushEventHandler"))
            {
                foreach (var item in deadUnit)
                {
                    Entity entity = entityManager.GetEntity(item.Id);
                    CharacterData characterData = entity.GetComponent<CharacterData>();
                    // A nonzero first reset value removes the NPC object: positive values schedule
                    // a respawn, and negative ones register a permanent removal.
                    if (characterData.ResetTime.Item1 != 0)
                    {
                        entity.GetComponent<NpcObjectComponent>().ObjectDestroy();
                        Logger.Log("砍掉 NPC " + characterData.Id);
                        if (characterData.ResetTime.Item1 > 0)
                        {
                            // Unity's integer Random.Range excludes the upper bound, so a reset
                            // range of (2, 5) gives 2, 3 or 4 hours.
                            int times = UnityEngine.Random.Range(characterData.ResetTime.Item1, characterData.ResetTime.Item2);

                            // 時間系統
                            NPCTimeAction action = new NPCTimeAction()
                            {
                                npcId = item.Id,
                                hours = times
                            };
                            action.GetValue();
                            Logger.Log($"NPC {characterData.Id} {times} 後重生 !!");
                        }
                        else
                        {
                            new CreateRemoveNpcAction() { id = item.Id, state = CreateRemoveAction.ObjectState.Remove }.GetValue();
                        }
                    }
                    // Each counted unit adds the experience formula evaluated with its Level.
                    totalExp += formula_exp.EvaluateToInt(("Level", characterData.Level));
                    npcCount++;
                }
            }

            teammate = fsm.Controller[Party.Player];
            FormulaItem formula_exp_sharing = data.Get<FormulaItem>("fm_exp_sharing");
            // The sharing formula turns the total and the team size into one amount, which every
            // teammate later receives in full.
            exp = formula_exp_sharing.EvaluateToInt(("TeammateCount", teammate.Count), ("Exp", totalExp));

            foreach (var item in teammate)
            {
                // Friendship grows by one per counted enemy, for every player unit.
                item.Character.Data[CharacterProperty.Friendship].Base += npcCount;
            }

            // Every item granted in either branch is recorded with its count for the summary
            // screen.
            List<ValueTuple<InventoryEx, int>> addItems = new List<ValueTuple<InventoryEx, int>>();
            if (fsm.Config.IsDropItemManually)
            {
                if (fsm.Config.DropItemSetting.HasData())
                {
                    for (int i = 0; i < fsm.Config.DropItemSetting.Count; i++)
                    {
                        DropItemSetting drop = fsm.Config.DropItemSetting[i];
                        if (!(drop is null))
                        {
                            // A probability of 0 means a guaranteed drop. Otherwise it is a
                            // percent chance against a roll of 0 to 99, so 30 passes on 30 of 100
                            // rolls and 100 or more always passes.
                            if (drop.probability == 0 || UnityEngine.Random.Range(0, 100) < drop.probability)
                            {
                                InventoryEx item = new InventoryEx() { ItemId = drop.itemId, IsNew = true };
                                // Counts of zero or less still grant one item.
                                addItems.Add((item, Mathf.Max(1, drop.count)));
                                playData.PlayerInventory.Add(item, Mathf.Max(1, drop.count));
                            }
                        }
                    }
                }
            }
            else
            {
                //掉落機率與等級
                Dictionary<InventoryLevel, FormulaItem> formula_ItemLevel = new Dictionary<InventoryLevel, FormulaItem>()
                {
                    { InventoryLevel.White,data.Get<FormulaItem>("fm_ItemLevel_0")},
                    { InventoryLevel.Green,data.Get<FormulaItem>("fm_ItemLevel_1")},
                    { InventoryLevel.Blue,data.Get<FormulaItem>("fm_ItemLevel_2")},
                    { InventoryLevel.Purple,data.Get<FormulaItem>("fm_ItemLevel_3")},
                    { InventoryLevel.Special,data.Get<FormulaItem>("fm_ItemLevel_5")},
                };

                // Without manual settings, each defeated unit's carried items and equipment are
                // rolled against per-quality-level formulas.
                foreach (var item in deadUnit)
                {
                    Character character = item.Character;
                    List<ValueTuple<InventoryEx, int>> _removeItem = new List<ValueTuple<InventoryEx, int>>();
                    foreach (var iex in character.Inventory)
                    {
                        // Each item's Level must be one of the five keys above. A missing formula
                        // yields -1, which no roll of 0 to 99 can reach, while a result of 100 or
                        // more always drops.
                        int full = formula_ItemLevel[iex.Level] != null ? formula_ItemLevel[iex.Level].EvaluateToInt(("ItemLevel", (int)iex.Level)) : -1;//最大是100%掉
                        int rate = UnityEngine.Random.Range(0, 100);//機率
                        // With full at 30, rolls 0 through 30 pass, 31 values in all.
                        if (rate <= full)
                        {
                            iex.IsNew = true;
                            // A roll divisible by 10 drops two copies, capped by the stack size,
                            // so a roll of 20 on a single item still gives one.
                            int v = Mathf.Min(rate % 10 == 0 ? 2 : 1, iex.Count);
                            // The player receives a clone; the original is kept for the summary
                            // and for removal from the character.
                            playData.PlayerInventory.Add(iex.Clone(), v);//加入玩家背包
                            addItems.Add((iex, v));
                            _removeItem.Add((iex, v));//清空角色背包
                        }
                    }

                    // Removal runs in a separate loop so character.Inventory isn't changed while
                    // the loop above enumerates it.
                    foreach (var remove in _removeItem)
                    {
                        InventoryEx res = remove.Item1;
                        int count = remove.Item2;
                        // A restock is registered for each dropped item before it leaves the
                        // character's inventory.
                        Itemreplenish(item, res);
                        character.Inventory.Remove(res, count);
                    }
                    _removeItem.Clear();

                    //配裝道具掉落
                    foreach (EquipType type in Enums.GetValues<EquipType>())
                    {
                        if (!character.Equip.ContainsKey(type) || character.Equip[type] is null)
                        {
                            continue;
                        }

                        InventoryEx item1 = character.Equip[type];
                        int full = formula_ItemLevel[item1.Level] != null ? formula_ItemLevel[item1.Level].EvaluateToInt(("ItemLevel", (int)item1.Level)) : -1;//最大是100%掉
                        int dropRateFactor = 50;
                        // Equipment uses half the item's drop chance: with full at 60, only rolls
                        // of 30 or less drop it. The equipped item stays on the character.
                        if (UnityEngine.Random.Range(0, 100) > (full) * (dropRateFactor * 0.01f))
                        {
                            continue;
                        }
                        InventoryEx item2 = item1.Clone(true);
                        item2.IsNew = true;
                        playData.PlayerInventory.Add(item2, 1);
                        // The summary lists the equipped item, while the player inventory gets the
                        // clone.
                        addItems.Add((item1, 1));
                    }
                }
            }

            UIBattleSummary ui = this.ui.Open<UIBattleSummary>();
            ui.SetSummary(teammate, exp, addItems);
            // The summary's Finished event ends this state, so the handler is attached before the
            // tween starts.
            ui.Finished += OnSummaryFinished;
            ui.PlayTween();

            // 送出獲得經驗的事件
            NpcExpEventArgs ev = new NpcExpEventArgs() { Exp = exp };
            // Other systems receive the same per-teammate experience amount.
            Game.Event.Send(ev);

            // The friendship hint is only sent when enemies were counted and the player side has
            // more than one unit.
            if (npcCount > 0 && teammate.Count > 1)
            {
                Game.Event.Send(new HintEventArgs() { Type = HintType.TeammateFriendly });
            }
        }

        [Button]
        public void OnLoseGame()
        {
            board = Game.Resource.Load<Image>("UI/Fieldboard.prefab");
            board = board.Instantiate();
            board.gameObject.SetActive(true);
            board.transform.SetParent(Game.UI.Canvas.transform);
            // Zero offsets make the rect fill its anchors inside the canvas.
            board.rectTransform.offsetMin = Vector2.zero;
            board.rectTransform.offsetMax = Vector2.zero;
            board.color = new Color(1, 1, 1, 0);
            board.sprite = loseBackground;

            DOTween
                .Sequence()
                .Append(board.DOFade(1, 3))
                .Append(board.DOFade(1, 3))
                .OnComplete(() => Game.UI.Open<UISystem>())
                .Play();
        }

        /// <summary>
        /// Runs when the summary screen finishes, ending the state the same way Wait does after a
        /// draw or loss.
        /// </summary>
        private void OnSummaryFinished()
        {
            SendEvent("FINISHED");
            fsm.OnEndBattle();
        }

        async void Wait(float time)
        {
            // The delay is given in milliseconds, so 0.1 seconds becomes 100.
            await UniRx.Async.UniTask.Delay((int)(1000 * time));
            SendEvent("FINISHED");
            fsm.OnEndBattle();
        }

        /// <summary>
        /// Registers a restock for an item taken from an NPC, keyed by character id and item id,
        /// unless a time token with that key already exists.
        /// </summary>
        void Itemreplenish(BattleUnit unit, InventoryEx itemEx)
        {
            Character character = unit.Character;
            string timeid = $"{character.Id}_{itemEx.ItemId}";

            if (time.GetTimeToken(timeid).Name != null) return;

            // A null character gives an interval of 0.
            int ReplenushInterval = character?.ReplenushInterval ?? 0;
            int Second = itemEx.GetReplenish(ReplenushInterval);

            // Zero or negative values register nothing.
            if (Second <= 0) return;
            // Second is split into 24-hour days and leftover hours: 50 gives 2 days and 2 hours.
            int times_d = Second / 24;
            int times_h = Second % 24;

            // 時間系統
            ReplenishAction action = new ReplenishAction(character.Id, itemEx.ItemId, timeid, new ExpTuple(times_d, times_h), time.CurrentTime.ToString("yyyy/MM/dd HH:mm:ss"));
            Logger.Log($"{character.Id}註冊了補貨{itemEx.ItemId}！{times_d}天{times_h}小時之後補給({time.CurrentTime.AddHours(Second)})");
        }

        protected override void OnDisable()
        {
            // Copies each teammate's battle state back to its persistent character data, adding
            // experience first when addExp is true.
            void EndEvent(bool addExp)
            {
                foreach (var item in teammate)
                {
                    CharacterData characterData = entityManager.GetEntity(item.Id).GetComponent<CharacterData>();
                    int lv = characterData.Level;
                    if (addExp)
                    {
                        characterData.AddExp(exp);
                    }
                    // HP and MP are written back only if AddExp did not change the level; after a
                    // level-up, the values AddExp left stay. HP is clamped to at least 1, so a
                    // unit at 0 HP returns with 1.
                    if (characterData.Level == lv)
                    {
                        characterData.Data[CharacterProperty.HP].Base = Mathf.Clamp(item.HP, 1, characterData.Data[CharacterProperty.MaxHP].Base);
                        characterData.Data[CharacterProperty.MP].Base = Mathf.Clamp(item.MP, 0, characterData.Data[CharacterProperty.MaxMP].Base);
                    }
                    // Status values are copied back whether or not the level changed.
                    characterData.Data[CharacterProperty.Injured].Base = item.Injured;
                    characterData.Data[CharacterProperty.Poisoned].Base = item.Poisoned;
                    characterData.Data[CharacterProperty.Sealed].Base = item.Sealed;
                    characterData.Data[CharacterProperty.Wounded].Base = item.Wounded;
                }
            }

            // A loss calls neither branch, so nothing is written back.
            if (fsm.result == BattleResult.Win)
            {
                EndEvent(true);
            }
            else if (fsm.result == BattleResult.Draw)
            {
                EndEvent(false);
            }

            // Battle-unit entities are deleted only after the write-back above has read the units.
            entityManager.DeleteEntities(EntityType.BATTLEUNIT);

            // The board exists only if OnLoseGame ran.
            if (board)
            {
                Destroy(board);
            }

            // Clears decal exclusions on the battle camera when it has that renderer.
            var exclusion = fsm.cameraController.GetComponent<DecaliciousRenderer>();
            if (exclusion)
            {
                exclusion.ClearExcludeObject();
            }

            base.OnDisable();
        }
    }
}
