/*
 * Runs a turn-based tactical battle: it keeps the live roster (Unit), the queue of units still to
 * act this turn (UnprocessUnit), the displayed turn order (SortUnit), removed units (DeadUnit) and
 * a per-party list dictionary, and reports changes through events. NextTurn refills the queue in
 * descending Qinggong order, and NextUnit then pops units from its front into Current. Actions are
 * not resolved when requested: the Create*Event methods enqueue event args, and Process drains
 * that queue in FIFO order, awaiting one strategy object per event kind. Add and Remove keep the
 * lists in step and hook or unhook each unit's PrintMessage to Print, which formats string-table
 * messages for the log, the message panel and floating unit text. The first part of the class
 * holds script-facing wrappers over these: area triggers, blackboard and achievement flags, buffs,
 * talk, camera and debug printing.
 */
using Fenratro.Data;
using Fenratro.Resource;
using Fenratro.Utility;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace Fenratro.Battle
{
    [MoonSharp.Interpreter.MoonSharpUserData]
    public partial class BattleController : ILuaBattleController, IDisposable
    {
        /// <summary>
        /// A single array shared by every controller instance, sized to MaxUnitCount (40).
        /// </summary>
        public static readonly BattleUnit[] Overlaps = new BattleUnit[40];

        /// <summary>
        /// Case-insensitive linear search over Unit only, so a removed unit is not found; List.Find
        /// yields null when nothing matches.
        /// </summary>
        public BattleUnit this[String id]
        {
            get
            {
                return Unit.Find(unit => unit.Id.Equals(id, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Casts the number to Party and uses the party indexer, so the number must be a Party
        /// value that dict holds.
        /// </summary>
        public List<BattleUnit> this[int party] { get => this[(Party)party]; }

        /// <summary>
        /// 改變所屬陣營
        /// </summary>
        /// <param name="unit"></param>
        /// <param name="party"></param>
        public void ChangeParty(BattleUnit unit, Party party)
        {
            // The unit leaves its old list before UnitParty changes, because dict is keyed by that
            // value; reversing the two steps would remove it from the wrong list.
            dict[unit.UnitParty].Remove(unit);
            unit.UnitParty = party;
            dict[party].Add(unit);
        }

        /// <summary>
        /// Unknown point names are ignored, and an existing trigger is kept with its radius
        /// unchanged. After adding, every live unit is re-tested, so units already inside get
        /// EnterArea before CreateArea is raised.
        /// </summary>
        public void CreateAreaTrigger(String pointName, float radius)
        {
            if (!Config.PredefinedPosition.ContainsKey(pointName))
            {
                return;
            }

            if (!areaTrigger.ContainsKey(pointName))
            {
                var position = Config.PredefinedPosition[pointName];
                areaTrigger.Add(pointName, (position, radius, new List<BattleUnit>()));
                CheckUnitArea(pointName);
                CreateArea?.Invoke(pointName, position, radius);
            }
        }

        /// <summary>
        /// The trigger's own list of units is dropped along with it, and CheckUnitArea then runs
        /// only over the triggers that remain.
        /// </summary>
        public void RemoveAreaTrigger(String pointName)
        {
            if (areaTrigger.ContainsKey(pointName))
            {
                areaTrigger.Remove(pointName);
                CheckUnitArea(pointName);
                RemoveArea?.Invoke(pointName);
            }
        }

        /// <summary>
        /// Scripts pass plain ints, which are cast to the SetFlagAction.Method enum; building the
        /// action and calling GetValue applies the change.
        /// </summary>
        public void SetBlackboard(string flagNmae, int method, int value)
        {
#pragma warning disable CS0618 // 類型或成員已經淘汰
            var flag = new Fenratro.Flow.SetBlackboardAction
            {
                flagName = flagNmae,
                value = value,
                method = (Fenratro.Flow.SetFlagAction.Method)method
            };
            flag.GetValue();
#pragma warning restore CS0618 // 類型或成員已經淘汰
        }

        /// <summary>
        /// op is cast to Operator, and GetValue's result is unboxed to bool, which throws
        /// InvalidCastException if the action returns anything other than a bool.
        /// </summary>
        public bool CheckBlackboard(string flagNmae, int op, int value)
        {
#pragma warning disable CS0618 // 類型或成員已經淘汰
            var flag = new Fenratro.Flow.CheckFlagAction
            {
                flagName = flagNmae,
                value = value,
                op = (Fenratro.Flow.Operator)op
            };
            return (bool)flag.GetValue();
#pragma warning restore CS0618 // 類型或成員已經淘汰
        }

        /// <summary>
        /// Unlike FinishBattle, this invokes OnResult without a null check, so at least one handler
        /// must be subscribed.
        /// </summary>
        public void Win(bool win = true)
        {
            OnResult.Invoke(win ? BattleResult.Win : BattleResult.Lose);
        }

        /// <summary>
        /// The Lua value is wrapped in an Action for whoever handles OpenTalk; if func is null or
        /// holds no function, the callback does nothing.
        /// </summary>
        public void Talk(String id, MoonSharp.Interpreter.DynValue func = null)
        {
            OpenTalk?.Invoke(id, () =>
            {
                func?.Function?.Call();
            });
        }

        /// <summary>
        /// mode and method arrive as ints and are cast to AchievementMode and SetFlagAction.Method
        /// before the action is applied.
        /// </summary>
        public void SetAchievementFlag(int mode, String flagName, int value, int method)
        {
#pragma warning disable CS0618 // 類型或成員已經淘汰
            var flag = new Fenratro.Flow.SetAchievementAction
            {
                mode = (AchievementMode)mode,
                flagName = flagName,
                value = value,
                method = (Fenratro.Flow.SetFlagAction.Method)method
            };
            flag.GetValue();
#pragma warning restore CS0618 // 類型或成員已經淘汰
        }

        /// <summary>
        /// Acts on every entry of the party list, which Remove does not prune, so removed units of
        /// that party are included.
        /// </summary>
        public void PartAddBuff(int part, string id)
        {
            this[(Party)part].ForEach(unit => unit.AddBuff(id));
        }

        public void PartRemoveBuff(int part, string id)
        {
            this[(Party)part].ForEach(unit => unit.RemoveBuff(id));
        }

        /// <summary>
        /// Scripts pass the position as three floats and the party as an int; they are rebuilt into
        /// a Vector3 and a Party.
        /// </summary>
        public void CreateInfo(string id, int part, float x, float y, float z)
        {
            OnCreaterInfo?.Invoke(id, (Party)part, new Vector3(x, y, z));
        }

        /// <summary>
        /// An unknown id is ignored. After Remove, the unit's GameObject is only deactivated, not
        /// destroyed.
        /// </summary>
        public void RemoveById(string id)
        {
            var target = this[id];

            if (target == null)
            {
                return;
            }

            Remove(target);

            if (target.Object.activeSelf)
            {
                target.Object.SetActive(false);
            }
        }
        /// <summary>
        /// A public delegate field rather than an event, so any caller can replace it by
        /// assignment.
        /// </summary>
        public Action<Vector3> CameraPos;
        public void SetCameraPosition(Vector3 vector3)
        {
            Logger.LogError("camera " + vector3);
            CameraPos?.Invoke(vector3);
        }

        /// <summary>
        /// Does nothing when no live unit has that id; otherwise it moves to the unit's current
        /// position.
        /// </summary>
        public void SetCameraPosition(string id)
        {
            var target = this[id];

            if (target != null)
            {
                SetCameraPosition(target.Position);
            }
        }

        /// <summary>
        /// Fills a fresh 40-slot array with the units of Unit that a CircleSelector of the given
        /// radius collects around the unit. Collect's returned count is not passed on, so callers
        /// must skip the slots it left null.
        /// </summary>
        public BattleUnit[] GetAroundUnit(BattleUnit unit, float distance)
        {
            var Spare = new BattleUnit[40];
            var skill = new CircleSelector();
            skill.MaxRadius = distance;

            skill.Collect(unit.Position, Vector3.zero, Unit, Spare, unit.SkillRangeAdd);

            return Spare;
        }

        /// <summary>
        /// LINQ Except is a set difference using default equality: items also in now are dropped,
        /// and duplicates in orgin collapse to their first occurrence.
        /// </summary>
        public List<BattleUnit> ExceptUnits(List<BattleUnit> orgin, List<BattleUnit> now)
        {
            return orgin.Except(now).ToList();
        }

        public void CreateAttackEvent(BattleUnit attacker, BattleUnit target, ISkillNode skill, bool needCountAttack)
        {
            // Aims at the target's position at this moment, so the queued attack hits that point
            // even if the target later moves.
            CreateAttackEvent(attacker, target.Position, skill, needCountAttack);
        }

        public void ChangeUnitAI(BattleUnit unit, string id)
        {
            // The script is loaded from BattleAIScriptPath + id + ".txt"; if the text is missing
            // or empty, the unit keeps its current AI.
            var code = resource.LoadString(GameConfig.BattleAIScriptPath + id + ".txt");
            if (code.IsNullOrEmpty())
            {
                Logger.Log("找不到 AI 編號 " + id + " !!");
                return;
            }
            unit.AI = new LuaAI(unit, this, code);
        }

        public void PrintLaunch(BattleUnit unit, string message)
        {
            // A numeric message is sent as Normal with four copies, so Print's floating text has
            // an args[3]. For "25", args[2] is the string "25", not an int, so args[3] ("25") is
            // shown.
            if (Int32.TryParse(message, out _))
            {
                Debug.Log("Tryparse success");
                Print(unit, MessageType.Normal, "MsgLaunch", message, message, message, message);
                return;
            }
            // Message type is not in Print's switch, so the floating text is the whole formatted
            // message.
            Print(unit, "MsgLaunch", message);
        }

        public void PrintLaunchWithStringTable(BattleUnit unit, string stringTableId)
        {
            var str = data.GetString(stringTableId);
            Print(unit, "MsgLaunch", str);
        }

        public void PrintLaunchWithStringTable(string unitId, string stringTableId)
        {
            // Unlike the string indexer, this match is exact and case-sensitive.
            var unitBattle = Unit.Find(u => u.Id == unitId);
            if(unitBattle == null)
            {
                Logger.LogError("場上找不到ID = " + unitId + "的戰鬥單位");
                return;
            }
            var str = data.GetString(stringTableId);
            Print(unitBattle, "MsgLaunch", str);
        }

        public void PrintPropDic(BattleUnit unit, string itemName, Dictionary<BattleProperty, int> dic)
        {
            // Prints one message per entry, in the dictionary's enumeration order.
            foreach (var item in dic)
            {
                PrintProp(unit, itemName, item.Key, item.Value);
            }
        }

        public void PrintProp(BattleUnit unit, string itemName, BattleProperty type, int value)
        {
            // The label key is "CharacterProperty" followed by the enum's numeric value, so enum
            // values and string-table keys must stay aligned.
            var prop = data.GetString("CharacterProperty" + (int)type);
            // A value of 0 takes the reduce message, but isNegative is false, so a zero HP change
            // is printed as Heal.
            var msg = value > 0 ? "MsgAddDueTo" : "MsgReduceDueTo";
            var isNegative = value < 0;
            // Only the magnitude is printed. For example, HP -30 becomes MsgReduceDueTo, Debuff,
            // 30; Print then takes args[3] = 30 as the unit text, because args[2] is the property
            // label.
            value = value > 0 ? value : -value;

            if (type == BattleProperty.HP)
            {
                if (!isNegative)
                {
                    Print(unit, MessageType.Heal, msg, unit, itemName, prop, value);
                    return;
                }

                Print(unit, MessageType.Debuff, msg, unit, itemName, prop, value);
                return;
            }

            if (type == BattleProperty.MP)
            {
                // MP gains and losses both use Mana.
                Print(unit, MessageType.Mana, msg, unit, itemName, prop, value);
                return;
            }

            // Other properties go through the unit-less overload, so they reach the log and
            // PrintMessage but produce no floating unit text.
            Print(msg, unit, itemName, prop, value);
        }

        public void PrintBuffer()
        {
            // Dumps the buffs of Current, which NextUnit sets to null once the queue is empty.
            PrintBuffer(Current);
        }

        public void PrintBuffer(BattleUnit unit)
        {
            var result = new StringBuilder(unit.ToString() + " Buffer");
            foreach (var item in unit.Buffer)
            {
                // Each line holds the buffer key, the Lua id and the count; the whole text is
                // passed to Print as its message id.
                result.AppendLine("Id = " + item.Key + ", Lua = " + item.Value.Id + ", " + item.Value.Count);
            }
            Print(result.ToString());
        }

        public void PlayBGM(string bgmName)
        {
            // A null or empty name is ignored; otherwise the name is appended to BGMPath and
            // played on the Bgm channel.
            if (bgmName.IsNullOrEmpty())
            {
                return;
            }
            string path = GameConfig.BGMPath + bgmName;
            Game.Audio.Play(Audio.GameAudioType.Bgm, path);
        }
    }

    /// <summary>
    /// 戰術戰鬥流程主程式
    /// </summary>
    public partial class BattleController
    {
        /// <summary>
        /// PrintMessage receives every formatted message. PrintUnitMessage fires only when a unit
        /// is given, with the shortened text Print computes.
        /// </summary>
        public event Action<MessageType, string> PrintMessage;
        public event Action<BattleUnit, MessageType, string> PrintUnitMessage;

        /// <summary>
        /// NextUnit raises UnitChange with null once no unit is left to act this turn.
        /// </summary>
        public event Action<BattleUnit> UnitChange;
        /// <summary>
        /// NextTurn raises TurnChange after Turn is incremented and both queues are rebuilt, so
        /// handlers see the new number and order.
        /// </summary>
        public event Action<int> TurnChange;
        public event Action<BattleUnit, ISkillNode> PrepareUseSkill;
        public event Action<BattleUnit> UnitRemove;
        public event Action<BattleUnit> UnitAdd;
        public event Action<Action> BeginBattle;
        public event Action EndBattle;


        public event Action<BattleUnit> BeginUnit;
        public event Action<BattleUnit> EndUnit;
        public event Action<int, Action> BeginTurn;
        public event Action<int, Action> EndTurn;
        public event Action<BattleUnit> BeginAttack;
        public event Action<BattleUnit> EndAttack;
        public event Action<BattleUnit> BeginMove;
        public event Action<BattleUnit> EndMove;

        /// <summary>
        /// ChangeQueue passes the relative step, while Waiting passes the absolute index of the new
        /// last slot, so the int means different things depending on the caller.
        /// </summary>
        public event Action<BattleUnit, int> ChangeQueueIndex;
        public event Action<string, Action> OpenTalk;
        public event Action<BattleResult> OnResult;
        public event Action<string, Party, Vector3> OnCreaterInfo;

        public event Action<string, Vector3, float> CreateArea;
        public event Action<string> RemoveArea;

        /// <summary>
        /// Single-bit values (1 and 2), so they can be combined with |.
        /// </summary>
        public const int AreaMask = (1 << 0);
        public const int WaterMask = (1 << 1);
        internal LayerMask GroundMask { get; set; }
        /// <summary>
        /// The layers CanSeen's linecast tests; any hit on them counts as blocking sight.
        /// </summary>
        internal LayerMask VisibilityMask { get; set; }

        /// <summary>
        /// Turns on both CheckLose's side-count check and, in Remove, the immediate loss when a
        /// Player unit is removed on Master difficulty.
        /// </summary>
        public bool UseDefaulLose;

        /// <summary>
        /// Matches the length of Overlaps and of GetAroundUnit's result buffer.
        /// </summary>
        public const int MaxUnitCount = 40;

        public BattleConfig Config { get; private set; }

        public int Turn { get; private set; }
        public List<GameObject> EffectTargets { get; }
        internal bool isLockHP;
        internal bool isLockAP;
        internal bool isLockMP;
        internal bool isPlayByAI;
        internal bool isUseOldAI;

        internal bool isForceCounterAttack;
        internal bool isForceDodge;
        internal bool isForceTrick;
        internal bool isForceCritical;
        internal bool isForceCombo;
        internal bool isForcePushing;
        internal bool isForceRelease;

        internal bool isShowDebugNavMesh = false;

        /// <summary>
        /// Process dequeues before awaiting a handler, so this is already false while the last
        /// event is being handled.
        /// </summary>
        public bool HasUnprocessAttack { get => battleEventQueue.Count > 0; }

        private Fenratro.Data.GameDifficulty gameDifficulty;
        public Fenratro.Data.GameDifficulty GameDifficulty
        {
            get { return gameDifficulty; }
            set
            {
                // result moves the two factors in opposite directions, and the enemy factor is
                // floored at 1. Easy gives player 0.5 and enemy 1.5; Hard gives 1.5 and 1 (max(1,
                // 0.5)); Master gives 3 and 1; Normal and unknown values give 1 and 1.
                var result = 0F;

                switch (value)
                {
                    case GameDifficulty.Easy:
                        result = 0.5F;
                        break;
                    case GameDifficulty.Normal:
                        result = 0;
                        break;
                    case GameDifficulty.Hard:
                        result = -0.5F;
                        break;
                    case GameDifficulty.Master:
                        result = -2F;
                        break;
                    default:
                        result = 0;
                        break;
                }

                playerDifficultyFactor = 1 - result;
                enemyDifficultyFactor = Mathf.Max(1, 1 + result);

                // Remove reads this backing field directly.
                gameDifficulty = value;
            }
        }

        internal float playerDifficultyFactor;
        internal float enemyDifficultyFactor;

        /// <summary>
        /// Set only by NextUnit; null after the turn queue runs out.
        /// </summary>
        public BattleUnit Current { get; private set; }

        /// <summary>
        /// Front entry acts next. NextUnit pops from index 0, and Waiting appends a second entry
        /// for a unit that waits.
        /// </summary>
        public List<BattleUnit> UnprocessUnit { get; private set; }

        /// <summary>
        /// Equals UnprocessUnit after NextTurn. NextUnit removes only from UnprocessUnit, so units
        /// that have already acted stay at the front here, which is the offset ChangeQueue relies
        /// on.
        /// </summary>
        public List<BattleUnit> SortUnit { get; private set; }

        /// <summary>
        /// Add keeps this list sorted by Qinggong, highest first.
        /// </summary>
        public List<BattleUnit> Unit { get; private set; }

        /// <summary>
        /// Remove appends to this list without checking for an existing entry.
        /// </summary>
        public List<BattleUnit> DeadUnit { get; private set; }

        /// <summary>
        /// 陣營清單
        /// </summary>
        private EnumDictionary<Party, List<BattleUnit>> dict;
        /// <summary>
        /// Returns the stored list itself, so changes made through it alter the roster. Remove
        /// leaves units in here, which is why CheckLose filters by HP.
        /// </summary>
        public List<BattleUnit> this[Party party]
        {
            get
            {
                return dict[party];
            }
        }

        private IDataProvider data;
        private IResourceProvider resource;

        private Inventory inventory;
        /// <summary>
        /// One strategy per event kind; Process picks among them by event type and skill selector.
        /// </summary>
        private IBattleProcessStrategy attackProcess;
        private IBattleProcessStrategy healProcess;
        private IBattleProcessStrategy moveProcess;

        private IBattleProcessStrategy chargeProcess;
        private IBattleProcessStrategy simpleAttackProcess;

        private IBattleProcessStrategy inentoryProcess;

        /// <summary>
        /// Maps an area name to its center, radius and the units currently recorded inside;
        /// CheckInArea compares against that list to detect entering and leaving.
        /// </summary>
        private Dictionary<string, (Vector3 position, float radius, List<BattleUnit> units)> areaTrigger;
        private Dictionary<string, List<BattleUnit>> areaUnits;

        /// <summary>
        /// Filled by the Create*Event methods and drained in FIFO order by Process.
        /// </summary>
        private Queue<BattleEventArgs> battleEventQueue;

        private LuaBattleEvent luaEvent;

        private Dictionary<int, bool> skillIndexList;

        public Action<int, bool> UpdateCanUseSkill;

        public void Dispose()
        {
            // A unit usually sits in Unit, UnprocessUnit and SortUnit at once, so its
            // Buffer.Dispose can be called several times and must tolerate that.
            Unit.ForEach(unit => unit.Buffer.Dispose());
            UnprocessUnit.ForEach(unit => unit.Buffer.Dispose());
            SortUnit.ForEach(unit => unit.Buffer.Dispose());
            DeadUnit.ForEach(unit => unit.Buffer.Dispose());

            Unit.Clear();
            UnprocessUnit.Clear();
            SortUnit.Clear();
            DeadUnit.Clear();
            // Events, area triggers and the event queue are not cleared here.
            dict.Clear();
        }

        [Sample]
        public void OnEvent(BattleEventType type, params object[] args)
        {
            // Forwards the event type and raw arguments to the Lua event dispatcher unchanged.
            luaEvent.OnEvent(type, args);
        }

        /// <summary>
        /// 回傳 false 表示有地形遮蔽
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public bool CanSeen(IBattleComponent a, IBattleComponent b)
        {
            // Both endpoints are lifted by NpcCapsuleHeight, so the line runs at that height above
            // each position rather than along the ground.
            var oftstY = Vector3.up * GameConfig.NpcCapsuleHeight;
            return CanSeen(a.Position + oftstY, b.Position + oftstY);
        }

        public bool CanSeen(IBattleComponent a, Vector3 point)
        {
            // Only the unit's end is lifted; the point is used as given.
            return CanSeen(a.Position + (Vector3.up * GameConfig.NpcCapsuleHeight), point);
        }

        public bool CanSeen(Vector3 a, Vector3 b)
        {
            // Trigger colliders are ignored, so only solid colliders on the visibility layers
            // block the line.
            return !Physics.Linecast(a, b, (int)VisibilityMask, QueryTriggerInteraction.Ignore);
        }

        public bool CheckArea(BattleUnit unit, string areaName)
        {
            if (!areaTrigger.ContainsKey(areaName))
            {
                return false;
            }

            var position = areaTrigger[areaName].position;
            var radius = areaTrigger[areaName].radius;
            // Compares squared distances to avoid a square root, using only the unit's center. The
            // test is strict: with radius 3, a unit exactly 3 away gives 9 < 9, so it counts as
            // outside.
            return (unit.Position - position).sqrMagnitude < radius * radius;
        }

        private void CheckUnitArea(string areaName)
        {
            // Re-tests every live unit against every trigger, not only the named one.
            foreach (var unit in Unit)
            {
                CheckInArea(unit);
            }
        }

        public void CheckInArea(BattleUnit unit)
        {
            foreach (var item in areaTrigger)
            {
                var key = item.Key;
                // This local, the trigger tuple, hides the data provider field inside the loop.
                var data = item.Value;

                var units = data.units;

                var index = units.FindIndex(u => u.Equals(unit));
                // Events fire only on transitions. A unit that is inside and not yet listed is
                // added and raises EnterArea; a listed unit now outside is removed and raises
                // LeaveArea; no change raises nothing.
                if (CheckArea(unit, key))
                {
                    if (index == -1)
                    {
                        units.Add(unit);
                        OnEvent(BattleEventType.EnterArea, unit, key);
                    }
                }
                else if (index > -1)
                {
                    units.RemoveAt(index);
                    OnEvent(BattleEventType.LeaveArea, unit, key);
                }
            }
        }

        public bool CheckLose()
        {
            if (UseDefaulLose)
            {
                // Only HP > 0 is counted, because party lists still hold removed units. Enemy and
                // Enemy_punitive form one side; Player, Companion, Third and PlayerAssistance form
                // the other.
                int aliveEnemy = this[Party.Enemy].Count(item => item.HP > 0) + this[Party.Enemy_punitive].Count(item => item.HP > 0);
                int aliveAlly = this[Party.Player].Count(item => item.HP > 0) + this[Party.Companion].Count(item => item.HP > 0)
                    + this[Party.Third].Count(item => item.HP > 0) + this[Party.PlayerAssistance].Count(item => item.HP > 0);
                Logger.Log("測試查詢結束   aliveEnemy  " + aliveEnemy + "aliveAlly " + aliveAlly);
                if (aliveEnemy == 0 || aliveAlly == 0)
                {
                    // If both sides reach zero together, aliveAlly is 0 and the result is Lose.
                    var result = aliveAlly > 0 ? BattleResult.Win : BattleResult.Lose;

                    FinishBattle(result);
                    return true;
                }
            }

            return false;
        }

        private int Sorter(BattleUnit a, BattleUnit b)
        {
            // Compares b to a, so the order is descending; List.Sort is unstable, so units with
            // equal Qinggong may swap places.
            return b.Qinggong.CompareTo(a.Qinggong);
        }

        public void Start()
        {
        }

        /// <summary>
        /// 結束戰鬥
        /// </summary>
        /// <param name="result"></param>
        public void FinishBattle(BattleResult result)
        {
            OnResult?.Invoke(result);
        }

        public void NextUnit()
        {

            while (UnprocessUnit.Count > 0)
            {
                // The unit is taken off the queue before its HP is checked, so a dead unit is
                // skipped silently, with no UnitChange.
                Current = UnprocessUnit[0];
                UnprocessUnit.RemoveAt(0);

                if (Current.HP <= 0)
                {
                    continue;
                }

                UnitChange?.Invoke(Current);
                return;
            }
            Current = null;
            UnitChange?.Invoke(Current);
        }

        /// <summary>
        /// 切換回合，除了初始化回合資料外擷取回合參數
        /// </summary>
        /// <returns></returns>
        public void NextTurn()
        {
            // Unit is already sorted, but the copy is re-sorted so Qinggong changes made during
            // the turn take effect.
            Turn++;
            UnprocessUnit.Clear();
            UnprocessUnit.AddRange(Unit);
            UnprocessUnit.Sort(Sorter);
            SortUnit.Clear();
            SortUnit.AddRange(UnprocessUnit);

            TurnChange?.Invoke(Turn);
        }

        public void Remove(BattleUnit unit)
        {
            // Removal happens before any event is raised, so UnitRemove handlers see the unit
            // already gone from the lists; dict is left as is.
            UnprocessUnit.Remove(unit);
            Unit.Remove(unit);
            DeadUnit.Add(unit);
            SortUnit.Remove(unit);

            // Unhooked first, so messages the unit prints during the removal events no longer
            // reach Print.
            unit.PrintMessage -= Print;

            UnitRemove?.Invoke(unit);

            // HP is zeroed after UnitRemove, so handlers of that event still see the unit's HP
            // from before removal.
            unit.HP = 0;

            // Unity's bool conversion is false for both a null and a destroyed object.
            if (unit.WgUnitHP)
            {
                unit.WgUnitHP.gameObject.Destroy();
            }

            OnEvent(BattleEventType.UnitRemove, unit);

            if (UseDefaulLose)
            {
                // With UseDefaulLose on Master difficulty, losing any Player unit ends the battle
                // at once as a loss.
                if (gameDifficulty == Data.GameDifficulty.Master && unit.UnitParty == Party.Player)
                {
                    FinishBattle(BattleResult.Lose);
                }
            }
        }

        /// <summary>
        /// 加一個人進來
        /// </summary>
        /// <param name="unit"></param>
        public void Add(BattleUnit unit)
        {
            Unit.Add(unit);
            // Unit is re-sorted, but the two queues get the unit at the end, so a unit added
            // mid-turn acts last this turn and takes its speed place from the next NextTurn.
            Unit.Sort(Sorter);
            UnprocessUnit.Add(unit);
            SortUnit.Add(unit);
            dict[unit.UnitParty].Add(unit);

            foreach (var buffer in unit.Buffer)
            {
                buffer.Value.SetBattleController(this);
            }

            // Buffs added later are bound to this controller and have their BeginBattle handler
            // run at once with no arguments. Remove does not detach this handler, and adding a
            // unit twice subscribes it twice.
            unit.Buffer.ItemAdded += (id, buffer) =>
            {
                buffer.SetBattleController(this);
                if (buffer[BattleEventType.BeginBattle] != null)
                {
                    buffer[BattleEventType.BeginBattle].Invoke(Array.Empty<object>());
                }
            };

            unit.PrintMessage += Print;
            UnitAdd?.Invoke(unit);
        }

        /// <summary>
        /// 技能重設引用的 ATK 計算式
        /// </summary>
        /// <param name="skill"></param>
        /// <param name="formulaId"></param>
        public void ReplaceSkillFormula(ISkillNode skill, string formulaId)
        {
            // An unknown formula id leaves the skill's current formula in place. The change is
            // made on the skill object itself.
            var formula = data.Get<FormulaItem>(formulaId);

            if (formula != null)
            {
                skill.AttackFormula = formula;
            }
        }

        public void ChangeQueue(BattleUnit unit, int step)
        {
            // IndexOf finds the first entry for a waiting unit that appears twice; for a unit not
            // in the queue it returns -1, which the overload ignores.
            var index = UnprocessUnit.IndexOf(unit);
            ChangeQueue(index, step);
        }

        public void ChangeQueue(int index, int step)
        {
            if (index < 0 || index >= UnprocessUnit.Count)
            {
                return;
            }

            var tmp = UnprocessUnit[index];
            // SortUnit ends with the same entries as UnprocessUnit, so a queue position maps to
            // SortUnit past this offset.
            var offset = SortUnit.Count - UnprocessUnit.Count;
            // Both lists shrink by one here, so the offset computed above still lines up for the
            // insert.
            SortUnit.RemoveAt(offset + index);
            UnprocessUnit.Remove(tmp);

            index += step;
            // The upper bound is the count after removal, so an index equal to it appends.
            // Example: queue [A,B,C,D], ChangeQueue(1, 2) gives index 3, clamped within 0..3, and
            // the result is [A,C,D,B]; a large negative step clamps to 0.
            index = Mathf.Clamp(index, 0, UnprocessUnit.Count);

            UnprocessUnit.Insert(index, tmp);
            // The unit is moved within SortUnit to the matching place in its unprocessed part.
            SortUnit.Insert(offset + index, tmp);
            ChangeQueueIndex?.Invoke(tmp, step);
        }

        public bool Waiting()
        {
            return Waiting(Current);
        }

        /// <summary>
        /// 等待，如果已經等待或檢查失敗則不會成功
        /// </summary>
        /// <returns></returns>
        public bool Waiting(BattleUnit unit)
        {
            // Only exactly 0 AP is rejected here.
            if (unit.AP == 0)
            {
                return false;
            }

            // Refuses when the unit's last entry is already the final slot. While acting, Current
            // is not in the queue, so FindLastIndex returns -1; with an empty queue that equals
            // Count - 1 and waiting is refused, while any other queue lets it proceed.
            if (UnprocessUnit.FindLastIndex(b => unit.Equals(b)) == UnprocessUnit.Count - 1)
            {
                return false;
            }

            unit.IsWaiting = true;
            // The WaitingAP cost is paid when waiting, and the unit is queued again at the end of
            // both lists to act once more after everyone else.
            unit.AP -= unit.WaitingAP;
            UnprocessUnit.Add(unit);
            SortUnit.Add(unit);

            Current.OnEvent(BattleEventType.Waiting);
            OnEvent(BattleEventType.Waiting);
            ChangeQueueIndex?.Invoke(unit, UnprocessUnit.Count - 1);
            return true;
        }

        /// <summary>
        /// 對指定位置施放技能
        /// </summary>
        /// <param name="position"></param>
        /// <param name="skill"></param>
        public void CreateAttackEvent(Vector3 position, ISkillNode skill, bool needCountAttack)
        {
            // Uses Current as the attacker, so it needs a unit to be acting.
            CreateAttackEvent(Current, position, skill, needCountAttack);
        }

        public void CreateAttackEvent(BattleUnit attacker, Vector3 position, ISkillNode skill, bool needCounterAttack)
        {
            // A null skill is ignored. Otherwise the attack is only queued and has no effect until
            // Process runs.
            if (skill == null)
            {
                return;
            }

            var args = new AttackEventArgs(attacker, position, skill, needCounterAttack);
            battleEventQueue.Enqueue(args);
        }

        public void CreateInventoryEvent(BattleUnit unit, Vector3 position, InventoryEx item)
        {
            if (item == null)
            {
                return;
            }

            var args = new InventoryEventArgs(unit, position, item);
            // The AP cost is read from the unit when the event is queued, not when it is
            // processed.
            args.ApCost = unit.UseItemAP;
            battleEventQueue.Enqueue(args);
        }



        public void CreateSimpleAttackEvent(BattleUnit attacker, BattleUnit[] target, int value)
        {
            // Nothing is checked here; the target array is stored as given.
            var args = new SimpleAttackEventArgs(attacker, target, value);
            battleEventQueue.Enqueue(args);
        }

        public async Task Process()
        {
            // Count is re-read on each pass, so events that handlers enqueue while running are
            // processed within the same call.
            while (battleEventQueue.Count > 0)
            {
                var args = battleEventQueue.Dequeue();

                // Type patterns are tried top to bottom, so any args type that derives from
                // AttackEventArgs must keep its case above the AttackEventArgs case.
                switch (args)
                {
                    case SimpleAttackEventArgs simpleArgs:
                        await simpleAttackProcess.Process(simpleArgs);
                        break;
                    case InventoryEventArgs invenArgs:
                        await inentoryProcess.Process(invenArgs);
                        break;
                    case AttackEventArgs atkArgs:
                        switch (atkArgs.Skill.Selector)
                        {
                            //撞擊和連技
                            case MoveSelector s:
                                await moveProcess.Process(atkArgs);
                                // continue moves on to the next queued event, so Move and Charge
                                // skills skip the affected-type check below.
                                continue;
                            case ChargeSelector s1:
                                await chargeProcess.Process(atkArgs);
                                continue;
                        }

                        // Only Enemy-affecting skills use the attack process; every other affected
                        // type goes to the heal process.
                        if (atkArgs.Skill.AffectedType == Fenratro.Data.Affected.Enemy)
                        {
                            await attackProcess.Process(atkArgs);
                        }
                        else
                        {
                            await healProcess.Process(atkArgs);
                        }

                        break;
                    default:
                        // An unknown event is logged and dropped, and the loop continues with the
                        // next one.
                        Logger.LogError("未處理的戰鬥事件 " + args.GetType().Name + " !!");
                        break;
                }
            }
        }

        public void PointUnitDistance(Vector3 vector3, int costAp)
        {
            for (var i = 0; i < Unit.Count; i++)
            {
                var unit = Unit[i];
                // Horizontal distance from the point to the unit's edge rather than its center.
                // For example, 5 to the center minus radius 0.5 gives "4.5".
                var distance = vector3.HorizontalDistance(unit.Position) - unit.Radius;
                // Mathf.Clamp raises a negative distance to 0 (the point is inside the unit), and
                // the upper bound leaves other values unchanged.
                distance = Mathf.Clamp(distance, 0, distance);

                // When a move cost is given, the distance is followed by the names of skills
                // usable on that unit after the move; the text is written into the unit's HP
                // widget.
                var skillText = (costAp > 0) ? distance.ToString("0.0") + GetActiveSkill(vector3, unit, costAp) : distance.ToString("0.0");

                unit.WgUnitHP.Distance = skillText;
            }
        }

        private string GetActiveSkill(Vector3 pos, BattleUnit unit, int moveAp)
        {
            var battleUnit = Current;
            var shortcut = battleUnit.Shortcut;
            var result = string.Empty;
            // AP left after the move. For example, 10 AP with a move cost of 4 leaves 6, so a
            // skill costing 7 is not listed.
            var actionPoint = battleUnit.AP - moveAp;

            for (var i = 0; i < shortcut.Count; i++)
            {
                // -1 marks an empty shortcut slot.
                if (shortcut[i] == -1)
                {
                    continue;
                }

                try
                {
                    var skill = battleUnit.Skills[shortcut[i]];

                    if (skill.ActionPointCost > actionPoint)
                    {
                        continue;
                    }

                    var enemey = battleUnit.IsEnemy(unit);

                    if (!battleUnit.WeaponCheck(skill.HurtType))
                    {
                        continue;
                    }

                    // Skills affecting Myself are never listed. Enemy skills need an enemy target,
                    // and every other type needs a non-enemy.
                    if (skill.AffectedType != Affected.Myself)
                    {
                        if (skill.AffectedType == Affected.Enemy)
                        {
                            if (!enemey)
                            {
                                continue;
                            }
                        }
                        else
                        {
                            if (enemey)
                            {
                                continue;
                            }
                        }

                        // Casts from the move point at this one unit only; a count of at least 1
                        // means the skill would reach it from there.
                        var count = skill.Selector.Collect(
                            pos,
                            unit.Position,
                            new List<BattleUnit> { unit },
                            new BattleUnit[10],
                            battleUnit.SkillRangeAdd);

                        if (count < 1)
                        {
                            continue;
                        }

                        result += "\n" + skill.Name;
                    }
                }
                catch { }
            }

            return result;
        }

        [Sample]
        public void FacedToNearestEnemy(BattleUnit battleUnit)
        {
            // Candidates are live enemies ordered by full 3D distance.
            var list = Unit.Where(item => battleUnit.IsEnemy(item) && item != battleUnit)
                .OrderBy(item => Vector3.Distance(item.Position, battleUnit.Position));

            if (list.Count() > 0)
            {
                var unit = list.First();
                var dir = unit.Position - battleUnit.Object.transform.position;
                // Flattening the direction makes the unit turn only around the vertical axis.
                dir.y = 0;
                battleUnit.Object.transform.forward = dir;
                Logger.Log(battleUnit.Id + " faced to " + unit.Id);
            }
            else
            {
                // When there are no enemies, the unit keeps its current facing.
                Logger.Log(battleUnit.Id + "看不到敵人所以不轉向");
            }
        }

        public void Print(BattleUnit unit, string messageId, params object[] args)
        {
            // These overloads default to Message type and no unit; Message type shows the full
            // formatted text as floating text.
            Print(unit, MessageType.Message, messageId, args);
        }

        public void Print(MessageType type, string messageId, params object[] args)
        {
            Print(null, type, messageId, args);
        }

        public void Print(string messageId, params object[] args)
        {
            Print(null, MessageType.Message, messageId, args);
        }

        public void Print(BattleUnit unit, MessageType type, string messageId, params object[] args)
        {
            var msg = data.GetString(messageId);

            try
            {
                // If formatting fails, the error is logged and the unformatted template is used.
                msg = string.Format(msg, args);
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }

            Logger.Log(msg);

            PrintMessage?.Invoke(type, msg);

            if (unit != null)
            {
                switch (type)
                {
                    case MessageType.Normal:
                    case MessageType.Heal:
                    case MessageType.Mana:
                    case MessageType.Critical:
                    case MessageType.Debuff:
                        // Number-type messages show only the value: args[2] if it is an int,
                        // otherwise args[3]. Callers must pass at least three arguments, and four
                        // when the third is not an int, since an index error here is not caught.
                        msg = (args[2] is int ? args[2] : args[3]).ToString();
                        break;
                    case MessageType.Release:
                    case MessageType.Combo:
                    case MessageType.Trick:
                    case MessageType.Dodge:
                        // These types show their effect through the message type alone, so no text
                        // is sent.
                        msg = string.Empty;
                        break;
                }

                PrintUnitMessage?.Invoke(unit, type, msg);
            }
        }
    }
}
