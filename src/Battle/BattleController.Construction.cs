using System.Collections.Generic;
using Fenratro.Data;
using Fenratro.Resource;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Battle
{
    /// <summary>
    /// Construction of the battle controller: its data, the six action processes, the battle
    /// script named by the config's LuaId, and the empty lists of units, areas and actions.
    /// </summary>
    public partial class BattleController
    {
        /// <summary>
        /// The battle script (Config/BattleConfig/{LuaId}.txt); its functions named after
        /// BattleEventType members handle the controller's events, and it sees the controller as
        /// "controller".
        /// </summary>
        private BattleBuffer battleScript;

        /// <summary>
        /// Counter-attacks waiting in the queue; they cost their unit no AP or MP.
        /// </summary>
        private readonly HashSet<AttackEventArgs> counterAttacks = new HashSet<AttackEventArgs>();

        public BattleController(BattleConfig config, IDataProvider data, IResourceProvider resource)
        {
            Config = config ?? new BattleConfig();
            this.data = data;
            this.resource = resource;

            Unit = new List<BattleUnit>(MaxUnitCount);
            UnprocessUnit = new List<BattleUnit>(MaxUnitCount);
            SortUnit = new List<BattleUnit>(MaxUnitCount);
            DeadUnit = new List<BattleUnit>(MaxUnitCount);
            EffectTargets = new List<GameObject>();

            dict = new EnumDictionary<Party, List<BattleUnit>>();
            foreach (var member in EnumCacheFor<Party>.Members)
            {
                dict[member.value] = new List<BattleUnit>();
            }

            areaTrigger = new Dictionary<string, (Vector3 position, float radius, List<BattleUnit> units)>();
            areaUnits = new Dictionary<string, List<BattleUnit>>();
            battleEventQueue = new Queue<BattleEventArgs>();
            skillIndexList = new Dictionary<int, bool>();

            attackProcess = new AttackProcessStrategy(this, data);
            healProcess = new HealProcessStrategy(this, data);
            moveProcess = new MoveProcessStrategy(this, data);
            chargeProcess = new ChargeProcessStrategy(this, data);
            simpleAttackProcess = new SimpleAttackProcessStrategy(this, data);
            inentoryProcess = new InventoryProcessStrategy(this, data);

            UseDefaulLose = true;
            GameDifficulty = Fenratro.Data.GameDifficulty.Normal;

            luaEvent = new LuaBattleEvent();
            LoadBattleScript();
        }

        private void LoadBattleScript()
        {
            if (Config.LuaId.IsNullOrEmpty())
            {
                return;
            }

            var code = resource?.LoadString(GameConfig.BattleConfigPath + Config.LuaId + ".txt");
            if (code.IsNullOrEmpty())
            {
                Logger.LogError("找不到戰鬥事件 " + Config.LuaId + " !!");
                return;
            }

            battleScript = new BattleBuffer(Config.LuaId, code);
            battleScript.SetBattleController(this);
            foreach (var handler in battleScript)
            {
                if (handler.Value != null)
                {
                    luaEvent[handler.Key].Add(handler.Value);
                }
            }
        }

        /// <summary>
        /// Queues the counter-attack of target against attacker; it is free of AP and MP and cannot
        /// be countered in turn.
        /// </summary>
        internal void CreateCounterAttackEvent(BattleUnit attacker, BattleUnit target, ISkillNode skill)
        {
            if (skill == null)
            {
                return;
            }
            var args = new AttackEventArgs(attacker, target.Position, skill, false)
            {
                ApCost = 0,
            };
            counterAttacks.Add(args);
            battleEventQueue.Enqueue(args);
        }

        /// <summary>
        /// Whether the action is a counter-attack; asking forgets it.
        /// </summary>
        internal bool TakeCounterAttack(AttackEventArgs args)
        {
            return counterAttacks.Remove(args);
        }
    }
}
