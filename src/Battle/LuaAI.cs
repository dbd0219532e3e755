/*
 * Wraps a Lua script as a battle AI. Each instance runs the script once inside its own environment
 * table, then picks up script functions named after battle event types and after the five scoring
 * hooks. One static MoonSharp runtime is shared by all instances, with compiled code cached by a
 * hash of the source, and environment tables come from a shared pool. Each scoring override calls
 * the Lua function if the script defines it and otherwise falls back to the MotivationalAI
 * version. Dispose hands the table back to the pool.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using EnumsNET;
using Fenratro.Data;
using MoonSharp.Interpreter;
using Microsoft.Extensions.ObjectPool;

namespace Fenratro.Battle
{
    public class LuaAI : MotivationalAI
    {
        /// <summary>
        /// 用於載入code
        /// </summary>
        private static Script runtime = new Script();

        /// <summary>
        /// Buffer table
        /// </summary>
        private static DefaultObjectPool<Table> pool;

        /// <summary>
        /// Maps a hash of the Lua source to the address LoadAddress returned on the shared runtime,
        /// so the same source is loaded once and reused by later instances.
        /// </summary>
        private static Dictionary<int, int> codeAddressMapping = new Dictionary<int, int>();

        /// <summary>
        /// This instance's environment table, taken from the pool. The script's globals and
        /// functions land here, and the table stays checked out until Dispose.
        /// </summary>
        private Table table;

        /// <summary>
        /// The constructor sets each delegate to either a Lua-backed lambda or the matching base
        /// method, so the overrides never need to check which one applies.
        /// </summary>
        private Func<IEnumerable<IBattleComponent>, IEnumerable<IBattleComponent>, AIStatus> funcGetStatus;
        private Func<IBattleComponent, float> funcGetAttackScore;
        private Func<IBattleComponent, float> funcGetHealScore;
        private Func<ISkillNode, float> funcGetAttackSkillScore;
        private Func<ISkillNode, float> funcGetHealSkillScore;

        /// <summary>
        /// Holds only the event handlers the script defines; OnEvent ignores event types that are
        /// not in this table.
        /// </summary>
        private Dictionary<BattleEventType, LuaBattleEventHandler> funcTable;

        /// <summary>
        /// The script's global function names must match these member names exactly, because lookup
        /// uses the enum names.
        /// </summary>
        private enum FunctionName
        {
            GetStatus,
            GetAttackScore,
            GetHealScore,
            GetAttackSkillScore,
            GetHealSkillScore,
        }

        static LuaAI()
        {
            // Registering AIStatus lets MoonSharp convert the value returned by the script's
            // GetStatus back into an AIStatus.
            UserData.RegisterType<AIStatus>(InteropAccessMode.Default);
            // The pool keeps at most 64 idle tables for reuse.
            pool = new DefaultObjectPool<Table>(new BattleBufferTablePoolPolicy(runtime), 64);
        }

        public LuaAI(IBattleComponent unit, BattleController controller, string luaCode)
            : base(unit, controller)
        {
            funcTable = new Dictionary<BattleEventType, LuaBattleEventHandler>();

            do
            {
                // unit and controller are set before the script runs, so its top-level code and
                // its functions can read them as globals.
                table = pool.Get();
                table["unit"] = unit;
                table["controller"] = controller;
                
                int codeHash = luaCode.GetHashCode();
                if (!codeAddressMapping.ContainsKey(codeHash))
                {
                    int address = runtime.LoadAddress(luaCode);
                    codeAddressMapping.Add(codeHash, address);
                }

                // The closure binds the cached code to this instance's table, so each AI gets its
                // own globals while sharing the compiled code. Calling it runs the script's top
                // level, which defines the functions read below.
                var closure = runtime.MakeClosure(codeAddressMapping[codeHash], table);
                closure?.Function?.Call();

                foreach (var n in Enums.GetMembers<BattleEventType>())
                {
                    var dynValue = table.Get(n.Name);
                    // Globals that share a name but are not functions are skipped, because their
                    // Function is null.
                    if (dynValue != null && dynValue.Function != null)
                    {
                        if (funcTable.ContainsKey(n.Value))
                            throw new Exception($"有重複的函式 {n}");
                        funcTable.Add(n.Value, new LuaBattleEventHandler(dynValue.Function.Call));
                    }
                }

                // The lambdas below capture this local dictionary, so it lives as long as those
                // delegates do.
                var evaluateFuncTable = new Dictionary<FunctionName, LuaBattleEventHandler>();
                foreach (var n in Enums.GetMembers<FunctionName>())
                {
                    var dynValue = table.Get(n.Name);
                    if (dynValue != null && dynValue.Function != null)
                    {
                        if (evaluateFuncTable.ContainsKey(n.Value))
                            throw new Exception($"有重複的函式 {n}");
                        evaluateFuncTable.Add(n.Value, new LuaBattleEventHandler(dynValue.Function.Call));
                    }
                }

                if (evaluateFuncTable.ContainsKey(FunctionName.GetStatus))
                    funcGetStatus = (enemys, allys) =>
                    {
                        // The skill lists are built with this class's own scoring overrides, so
                        // the script's skill-score functions decide which arrays reach its
                        // GetStatus.
                        var enumSkill = GetSkills(GetAttackSkillScore);
                        ISkillNode[] attackSkills = enumSkill.ToArray();

                        enumSkill = GetSkills(GetHealSkillScore);
                        ISkillNode[] healSkills = enumSkill.ToArray();

                        // The Lua function receives four arguments in this order: enemies, allies,
                        // attack skills, heal skills.
                        return evaluateFuncTable[FunctionName.GetStatus].Invoke(
                            enemys,
                            allys,
                            attackSkills,
                            healSkills).ToObject<AIStatus>();
                    };
                else
                    funcGetStatus = base.GetStatus;

                if (evaluateFuncTable.ContainsKey(FunctionName.GetAttackScore))
                    funcGetAttackScore = target =>
                    {
                        // The Lua return value is read as a number and narrowed from double to
                        // float.
                        return (float)evaluateFuncTable[FunctionName.GetAttackScore].Invoke(target).Number;
                    };
                else
                    funcGetAttackScore = base.GetAttackScore;

                if (evaluateFuncTable.ContainsKey(FunctionName.GetHealScore))
                    funcGetHealScore = target =>
                    {
                        return (float)evaluateFuncTable[FunctionName.GetHealScore].Invoke(target).Number;
                    };
                else
                    funcGetHealScore = base.GetHealScore;

                if (evaluateFuncTable.ContainsKey(FunctionName.GetAttackSkillScore))
                    funcGetAttackSkillScore = skill =>
                    {
                        return (float)evaluateFuncTable[FunctionName.GetAttackSkillScore].Invoke(skill).Number;
                    };
                else
                    funcGetAttackSkillScore = base.GetAttackSkillScore;

                if (evaluateFuncTable.ContainsKey(FunctionName.GetHealSkillScore))
                    funcGetHealSkillScore = skill =>
                    {
                        return (float)evaluateFuncTable[FunctionName.GetHealSkillScore].Invoke(skill).Number;
                    };
                else
                    funcGetHealSkillScore = base.GetHealSkillScore;
            }
            while (false);
        }

        public override AIStatus GetStatus(IEnumerable<IBattleComponent> enemys, IEnumerable<IBattleComponent> allys)
        {
            try
            {
                // Script errors, including a result that will not convert to AIStatus, are logged
                // and replaced by Rest.
                return funcGetStatus.Invoke(enemys, allys);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "GetStatus");
                return AIStatus.Rest;
            }
        }

        protected override float GetAttackScore(IBattleComponent enemy)
        {
            try
            {
                return funcGetAttackScore.Invoke(enemy);
            }
            catch (Exception e)
            {
                // A failing score function yields 0; the other scoring overrides below fall back
                // the same way.
                Logger.LogError(e, "GetAttackScore");
                return 0;
            }
        }

        protected override float GetHealScore(IBattleComponent target)
        {
            try
            {
                return funcGetHealScore.Invoke(target);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "GetHealScore");
                return 0;
            }
        }

        public override float GetAttackSkillScore(ISkillNode skill)
        {
            try
            {
                return funcGetAttackSkillScore.Invoke(skill);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "GetAttackSkillScore");
                return 0;
            }
        }

        public override float GetHealSkillScore(ISkillNode skill)
        {
            try
            {
                return funcGetHealSkillScore.Invoke(skill);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "GetHealSkillScore");
                return 0;
            }
        }

        public override void OnEvent(BattleEventType eventType, params object[] args)
        {
            if (funcTable.ContainsKey(eventType))
            {
                // The args array goes to the Lua function unchanged, and exceptions are not caught
                // here, unlike in the scoring methods.
                funcTable[eventType].Invoke(args);
            }
        }

        public override void Dispose()
        {
            if (table != null)
            {
                pool.Return(table);
                // Clearing the field means a second Dispose call does not return the same table to
                // the pool twice.
                table = null;
            }
        }
    }
}
