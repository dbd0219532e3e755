/*
 * Wraps one Lua buff script for battle: an instance with code takes a pooled environment table,
 * runs the compiled chunk with that table as its globals, and collects the functions named after
 * BattleEventType members into an event table that callers index or enumerate. All instances share
 * one static MoonSharp Script, and compiled chunks are cached by code hash so identical code is
 * loaded once. The Set* methods inject the unit, controller and managers the script reads. A
 * metatable sends the tracked counter to a side table so that setting it to zero raises Finished,
 * and Dispose hands the environment table back to the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Utility;
using MoonSharp.Interpreter;
using UnityEngine;

namespace Fenratro.Battle
{
    public class BattleBuffer : IEnumerable<KeyValuePair<BattleEventType, LuaBattleEventHandler>>, IDisposable
    {
        /// <summary>
        /// 載入Lua模組
        /// </summary>
        const CoreModules defaultModules = CoreModules.Basic |
                                           CoreModules.Bit32 |
                                           CoreModules.Math |
                                           CoreModules.String |
                                           CoreModules.Table |
                                           CoreModules.LoadMethods |
                                           CoreModules.Metatables |
                                           CoreModules.TableIterators |
                                           CoreModules.GlobalConsts;
        
        /// <summary>
        /// 預設結尾表
        /// </summary>
        private const string trackedVariableName = "count";
        
        /// <summary> Lua腳本作用環境 </summary>
        private static Script runtime;

        /// <summary> 事件表 </summary>
        private EnumArray<BattleEventType, LuaBattleEventHandler> funcTable = new EnumArray<BattleEventType, LuaBattleEventHandler>();

        /// <summary>
        /// Supplies the environment tables for every instance; built in the static constructor on
        /// the shared runtime, so each pooled table starts as a copy of its globals.
        /// </summary>
        private static BattleBufferTablePool pool;

        /// <summary>
        /// Both maps are keyed by the code string's hash: one holds the address LoadAddress
        /// returned, the other holds the text, so a later script with the same hash but different
        /// text can be detected and logged.
        /// </summary>
        private static Dictionary<int, int> codeAddressMapping = new Dictionary<int, int>();
        private static Dictionary<int, string> codeMapping = new Dictionary<int, string>();

        /// <summary>
        /// 運行當前物體
        /// <para> function 名與  <see cref="BattleEventType"/> 名一致  </para>
        /// <para> 可存放私有變數 </para>
        /// </summary>
        public static Script SharedRuntime => runtime;

        /// <summary>
        /// Types must be registered before scripts touch them as userdata, and before the pool
        /// below is built, because the pool policy's constructor publishes static userdata for
        /// several of these enums.
        /// </summary>
        static BattleBuffer()
        {
            runtime = new Script(defaultModules);

            {
                UserData.RegisterType<GameDifficulty>(InteropAccessMode.Default);

                UserData.RegisterType<BattleProperty>(InteropAccessMode.Default);
                UserData.RegisterType<DamageDirection>(InteropAccessMode.Default);
                UserData.RegisterType<HurtType>(InteropAccessMode.Default);
                UserData.RegisterType<Party>(InteropAccessMode.Default);
                UserData.RegisterType<Affected>(InteropAccessMode.Default);
                UserData.RegisterType<Area>(InteropAccessMode.Default);
                UserData.RegisterType<CreatureType>(InteropAccessMode.Default);
                UserData.RegisterType<AchievementMode>(InteropAccessMode.Default);
                UserData.RegisterType<Gender>(InteropAccessMode.Default);
                
#region Battle
                UserData.RegisterType<BattleController>(InteropAccessMode.Default);
                UserData.RegisterType<BattleUnit>(InteropAccessMode.Default);
                UserData.RegisterType<DamageInfo>(InteropAccessMode.Default);
                UserData.RegisterType<Damage>(InteropAccessMode.Default);
#endregion

#region Event
                UserData.RegisterType<SkillNodeItem>(InteropAccessMode.Default);
                UserData.RegisterType<TalentItem>(InteropAccessMode.Default);
                UserData.RegisterType<BufferItem>(InteropAccessMode.Default);
                UserData.RegisterType<NicknameItem>(InteropAccessMode.Default);
                UserData.RegisterType<AttackEventArgs>(InteropAccessMode.Default);
                UserData.RegisterType<AchievementManager>(InteropAccessMode.Default);
                UserData.RegisterType<NormalEventController>(InteropAccessMode.Default);
                UserData.RegisterType<InventoryItemEventArgs>(InteropAccessMode.Default);
                // for System.Action<T>
                UserData.RegisterType<EnumArray<BattleProperty, int>>(InteropAccessMode.Default);
                UserData.RegisterType<KeyValuePair<BattleProperty, int>>(InteropAccessMode.Default);
                UserData.RegisterType<ICharacter>(InteropAccessMode.Default);
                // Sends Lua print output to the game logger with a blue "[Lua]" tag, both for
                // scripts created with default options and, a few lines below, for the
                // already-created shared runtime.
                Script.DefaultOptions.DebugPrint = Print;
                // These converters turn a Vector3 into a Lua table with x, y and z fields and read
                // such a table back, so scripts can treat vectors as plain tables.
                Script.GlobalOptions.CustomConverters.SetClrToScriptCustomConversion<Vector3>(Vector3ToLuaTable);
                Script.GlobalOptions.CustomConverters.SetScriptToClrCustomConversion(DataType.Table, typeof(Vector3), LuaTableToVector3);
                #endregion
             }

            {
                runtime.Options.DebugPrint = Print;
                pool = new BattleBufferTablePool(runtime);
            }

        }

        private static void Print(string s)
        {
            Fenratro.Logger.Log("<color=blue>[Lua]</color> " + s, Fenratro.Logger.LogLevel.MESSAGE, "white");
        }

        /// <summary>
        /// A component that is missing or not a number stays 0, so {x = 1, y = 2} becomes (1, 2,
        /// 0); a value that is not a table is logged and yields Vector3.zero.
        /// </summary>
        private static object LuaTableToVector3(DynValue value)
        {
            Vector3 v = Vector3.zero;
            if (value.Table == null)
            {
                Fenratro.Logger.LogError("DynValue is not a table !!");
            }
            else
            {
                double? x = value.Table.Get("x").CastToNumber();
                double? y = value.Table.Get("y").CastToNumber();
                double? z = value.Table.Get("z").CastToNumber();

                if (x != null)
                {
                    v.x = (float)x.Value;
                }
                
                if (y != null)
                {
                    v.y = (float)y.Value;
                }
                
                if (z != null)
                {
                    v.z = (float)z.Value;
                }
            }
            
            return v;
        }

        /// <summary>
        /// Builds a new table in the given script each time, so Lua-side changes to it never reach
        /// the original Vector3.
        /// </summary>
        private static DynValue Vector3ToLuaTable(Script script, Vector3 vector)
        {
            Table t = new Table(script);
            t.Set("x", DynValue.NewNumber(vector.x));
            t.Set("y", DynValue.NewNumber(vector.y));
            t.Set("z", DynValue.NewNumber(vector.z));

            return DynValue.NewTable(t);
        }

        
        /// <summary>
        /// Raised with this buffer's Id when the script sets its tracked "count" to the number 0.
        /// </summary>
        public event Action<string> Finished;

        public string Id { get; private set; }
        
        public bool IsValid { get; private set; }
        
        public BufferOrder Order { get; private set; }



        /// <summary>
        /// Reads the script's property table under the given key and rounds with Mathf.RoundToInt,
        /// which sends halves to the even integer: 2.5 gives 2, 3.5 gives 4; a nil entry reads as
        /// 0.
        /// </summary>
        public int this[BattleProperty index] => Mathf.RoundToInt((float) property.Table.Get(index).Number);

        public LuaBattleEventHandler this[BattleEventType index] => funcTable[index];

        /// <summary>
        /// 如果 Buffer 是由物品附加，儲存腳本所使用的物品本身
        /// </summary>
        public ILuaScript LuaItem { get; private set; }

        /// <summary> Lua table內容 </summary>
        public Table Table => table;

        /// <summary> Lua table中 tracked內容 </summary>
        public int Count
        {
            // Reads "count" from the tracked side table, not from the environment table; -1 means
            // the script never set it.
            get
            {
                var count = tracked.Get(trackedVariableName);
                if (count != DynValue.Nil)
                {
                    return (int)count.Number;
                }

                return -1;
            }
        }

        private Table table;
        
        // 屬性表
        private DynValue property;
        
        // 表
        private Table tracked;

        /// <summary>
        /// Any exception while building the script is logged, not thrown, so a failed instance
        /// still exists with IsValid left false; callers should check IsValid before use.
        /// </summary>
        public BattleBuffer(string id, string code, List<string> args = null)
        {
            Id = id;
            Order = BufferOrder.Zero;

            try
            {
                CreateScript(code, id, args);
            }
            catch (Exception e)
            {
                Fenratro.Logger.LogError(e);
            }
        }
        
        /// <summary>
        /// Empty Lua code returns early with no table, which leaves IsValid false and turns the
        /// Set* methods into no-ops.
        /// </summary>
        public BattleBuffer(ILuaScript item)
        {
            LuaItem = item;
            Id = item.Id;
            Order = item.Order;
            
            if (item.LuaCode.IsNullOrEmpty())
            {
                Fenratro.Logger.LogError(item.Id + "Lua code null :" + item.LuaCode);
                return;
            }

            try
            {
                // After the script runs, the item is stored raw under the key "item". For a
                // BufferItem with Times above zero, the counter is seeded through SetVariable so
                // it lands in the tracked table: Times 3 starts count at 3, and the script
                // bringing it to 0 raises Finished.
                CreateScript(item.LuaCode, item.Id, item.LuaArgs);
                // 設置物品本身
                table[nameof(item)] = item;

                
                if (item is BufferItem buff && buff.Times > 0 )
                {
                    SetVariable(table, DynValue.NewString(trackedVariableName),
                        DynValue.NewNumber(buff.Times));
                }
                
            }
            catch (Exception e)
            {
                Fenratro.Logger.LogError($"Buffer {item.Id} {e}");
            }
        }

        /// <summary>
        /// The table goes back to the pool first; the pool policy strips non-default keys, and the
        /// loop then logs any event function name still present. Setting table to null makes a
        /// second Dispose and later Set* calls no-ops.
        /// </summary>
        public void Dispose()
        {
            if (table != null)
            {
                pool.Return(table);
                var ns = EnumCacheFor<BattleEventType>.Members;
                for (var i = 0; i < ns.Count; i++)
                {
                    var value = table.Get(ns[i].name);
                    if (value != null && !value.IsNil())
                    {
                        Fenratro.Logger.LogError($"Cant remove {ns[i].name}");
                    }
                }
                table = null;
            }
        }


        /// <summary>
        /// Builds the environment, runs the chunk and fills funcTable. Order matters: the helpers
        /// and metatable must be in place before the chunk runs, and functions can only be
        /// collected after it has run and defined them.
        /// </summary>
        [Sample]
        private void CreateScript(string code, string name, List<string> args = null)
        {
            if (code.IsNullOrEmpty())
            {
                return;
            }
            
            // A pooled table already holds copies of the runtime globals; the loop below only logs
            // event names left over from an earlier user.
            table = pool.Get();
            
            var tables = EnumCacheFor<BattleEventType>.Members;
            for (var i = 0; i < ((IReadOnlyCollection<EnumCacheFor<BattleEventType>.Member>)tables).Count; i++)
            {
                var v = table.Get(tables[i].name);
                if (v != null && !v.IsNil())
                {
                    Fenratro.Logger.LogError($"Table is dirty with {tables[i].value}");
                }
            }
            
            // A fresh property and tracked table per instance keeps one buffer's values out of
            // another's even though the environment table is recycled.
            property = DynValue.NewTable(runtime);
            tracked = new Table(runtime);

            table[nameof(property)] = property;
            // Delegates bound to this instance, so a script calling GetEnemyUnit() sees the unit
            // and controller stored in its own table.
            table[nameof(AddHateForAll)] = (System.Action<BattleUnit, int>)(AddHateForAll);
            table[nameof(GetAllyUnit)] = (Func<BattleUnit[]>)(GetAllyUnit);
            table[nameof(GetEnemyUnit)] = (Func<BattleUnit[]>)(GetEnemyUnit);

            // __index and __newindex fire only for keys absent from the raw table. Since "count"
            // is never stored raw, every read and write of it goes through GetVariable and
            // SetVariable.
            table.MetaTable = new Table(runtime);
            table.MetaTable["__index"] = (Func<Table, DynValue, DynValue>) GetVariable;
            table.MetaTable["__newindex"] = (Action<Table, DynValue, DynValue>) SetVariable;

            if (args.HasData())
            {
                table["args"] = args;
            }
            // Identical code text compiles once; later instances reuse the stored address and only
            // get a new closure.
            var key = code.GetHashCode();
            if (!codeAddressMapping.ContainsKey(key))
            {
                var address = runtime.LoadAddress(code, name);
                codeAddressMapping.Add(key, address);
                codeMapping.Add(key, code);
            }

            // Reached when two different code strings share a hash; both texts are logged and the
            // stored address is still used.
            if (codeMapping[key] != code)
            {
                Fenratro.Logger.LogError(codeMapping[key]);
                Fenratro.Logger.LogError(code);
            }

            // MakeClosure binds the chunk to this table as its environment, so top-level `function
            // OnX()` definitions land in the table, not in the runtime globals.
            runtime.MakeClosure(codeAddressMapping[key], table)?.Function?.Call();

            // Cross-checks the source text against the table for each event name: a function
            // declared as "function Name(" or "function Name (" that did not end up in the table
            // is logged, and so is a table entry with no such declaration.
            for (var i = 0; i < ((IReadOnlyCollection<EnumCacheFor<BattleEventType>.Member>)tables).Count; i++)
            {
                // 如何代碼中有我想要的函式名
                var b = code.Contains($"function {tables[i].name}(") ||
                        code.Contains($"function {tables[i].name} (");
                // Table 裡是否也有我要的函式
                var a = table.Get(tables[i].name).IsNotNil();

                if (b && !a)
                {
                    Fenratro.Logger.LogError($"{LuaItem?.Id ?? name} Table should have {tables[i].name}");
                    Fenratro.Logger.LogError(code);
                }
                else if(!b & a)
                {
                    Fenratro.Logger.LogError($"{LuaItem?.Id ?? name} Table should't have {tables[i].name}");
                    Fenratro.Logger.LogError(code);
                }
            }
            
            
            // Only values that are Lua functions are stored; each handler is the function's Call
            // method, so invoking it runs the script function directly.
            for (var i = 0; i < ((IReadOnlyCollection<EnumCacheFor<BattleEventType>.Member>)tables).Count; i++)
            {
                var dynValue = table.Get(tables[i].name);
                if (dynValue != null && !dynValue.IsNil() && dynValue.Function != null)
                {
                    // A second function for the same event within one instance throws; the
                    // constructor catches it and IsValid stays false.
                    if (funcTable[tables[i].value] != null)
                    {
                        throw new Exception("有重複的函式 " + tables[i].value);
                    }
                    funcTable[tables[i].value] = dynValue.Function.Call;
                }
            }
            
            // Reached only when every step above succeeded, which makes IsValid the sign that
            // funcTable is filled.
            IsValid = true;
            
        }

        /// <summary>
        /// SetCharacter and SetBattleUnit write the same "unit" key, so the later call wins; the
        /// ally and enemy helpers need a BattleUnit there.
        /// </summary>
        public void SetCharacter(ICharacter character)
        {
            if (table == null)
            {
                return;
            }
            
            table["unit"] = character;
        }
        
        public void SetBattleUnit(BattleUnit unit)
        {
            if (table == null)
            {
                return;
            }
            
            table["unit"] = unit;
        }
        
        public void SetBattleController(BattleController controller)
        {
            if (table == null)
            {
                return;
            }
            
            table["controller"] = controller;
        }

        public void SetAchievementManager(AchievementManager achievement)
        {
            if (table == null)
            {
                return;
            }
            
            table["achievement"] = achievement;
        }
        
        public void SetNormalEventContriller(NormalEventController eventController)
        {
            if (table == null)
            {
                return;
            }
            
            table["eventController"] = eventController;
        }

        /// <summary>
        /// Lua 內部表操作
        /// </summary>
        /// <param name="table"></param>
        /// <param name="index"></param>
        /// <param name="value"></param>
        private void SetVariable(Table table, DynValue index, DynValue value)
        {
            // The counter is diverted only when the key is the string "count" and the value is a
            // number; any other value for "count" is stored raw in the table.
            if (index.Type == DataType.String && value.Type == DataType.Number && index.String == trackedVariableName)
            {
                tracked.Set(index, value);
                // Zero fires Finished on every such assignment, so setting 0 twice raises it
                // twice.
                if (value.Number == 0) Finished?.Invoke(Id);
            }
            else
                table.Set(index, value);
        }

        /// <summary>
        /// Lua 內部表操作
        /// </summary>
        /// <param name="table"></param>
        /// <param name="index"></param>
        private DynValue GetVariable(Table table, DynValue index)
        {
            // Returns the tracked value for "count"; every other missing key falls back to a raw
            // lookup, so a key absent from the table reads as nil.
            if (index.Type == DataType.String && index.String == trackedVariableName)
            {
                return tracked.Get(index);
            }

            return table.Get(index);
        }

        public IEnumerator<KeyValuePair<BattleEventType, LuaBattleEventHandler>> GetEnumerator()
        {
            return funcTable.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return funcTable.GetEnumerator();
        }

        private void AddHateForAll(BattleUnit target, int value)
        {
            if (!(table.Get("controller")?.UserData?.Object is BattleController controller))
            {
                return;
            }

            // Gives each unit the enemy filter returns hate toward the target, by the given
            // amount.
            var result = GetEnemyUnit();

            foreach (var unit in result)
            {
                unit.AddHate(target, value);
            }
        }
        
        /// <summary>
        /// 執行者的所屬集團
        /// </summary>
        private BattleUnit[] GetAllyUnit()
        {
            return GetTargetUnit(( x,unit) => !x.IsEnemy(unit));
        }
        
        /// <summary>
        /// 執行者的敵方集團
        /// </summary>
        private BattleUnit[] GetEnemyUnit()
        {
            return GetTargetUnit(( x,unit) => x.IsEnemy(unit));
        }
        
        
        private BattleUnit[] GetTargetUnit(Func<BattleUnit, BattleUnit,  bool> func )
        {
            // Both the controller and a BattleUnit under "unit" must be set; otherwise the result
            // is null, not an empty array.
            if (!(table.Get("controller")?.UserData?.Object is BattleController controller) ||
                !(table.Get("unit")?.UserData?.Object is BattleUnit unit))
            {
                return null;
            }

            // The filter receives the script's own unit first and each candidate second, so the
            // ally and enemy lambdas judge candidates relative to that unit.
            return controller.Unit.Where(x => func.Invoke(unit, x)).ToArray();
        }

    }
}
