/*
 * Pool policies for MoonSharp objects: one resets pooled Script instances back to their starting
 * globals, one builds and cleans the environment tables BattleBuffer uses, and one handles plain
 * tables. BattleBufferTablePool wraps the Microsoft ObjectPool default pool, retaining up to 2048
 * tables and logging a running count on each Get and Return. The table policy first publishes enum
 * statics and helper functions into the shared runtime's globals and records the resulting key
 * names. Each new table is then a copy of those globals, and Return removes every key not among
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using Fenratro.Utility;
using Microsoft.Extensions.ObjectPool;
using MoonSharp.Interpreter;
using Table = MoonSharp.Interpreter.Table;

namespace Fenratro.Battle
{
    // MoonSharp 要建立新的 script 時,因為時間效率問題,最好做池化
    public class BattleBufferPoolPolicy : PooledObjectPolicy<Script>
    {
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
        /// Baselines taken from a fresh Script with the same modules; the value arrays are scratch
        /// space reused on every Return.
        /// </summary>
        private static DynValue[] defaultKeys;
        private static DynValue[] defaultLoadedModuleKeys;
        private static object[] defaultValues;
        private static object[] defaultLoadedModules;

        static BattleBufferPoolPolicy()
        {
            var script = new Script(defaultModules);
            defaultKeys = script.Globals.Keys.ToArray();
            defaultValues = new object[defaultKeys.Length];
            defaultLoadedModuleKeys = script.Globals.Get("package").Table.Get("loaded").Table.Keys.ToArray();
            defaultLoadedModules = new object[defaultLoadedModuleKeys.Length];
        }

        public override Script Create()
        {
            var script = new Script(defaultModules);
            Fenratro.Logger.Log($"Create Script {count++}");
            return script;
        }

        private static int count;
        
        
        /// <summary>
        /// Keeps only the baseline global keys and the baseline package.loaded entries, each with
        /// the value the returned script currently holds, and drops everything else. Clearing a
        /// table and refilling it is how the extra keys get removed.
        /// </summary>
        public override bool Return(Script script)
        {
            for (var i = 0; i < defaultKeys.Length; i++)
            {
                defaultValues[i] = script.Globals[defaultKeys[i]];
            }

            script.Globals.Clear();
            for (var i = 0; i < defaultKeys.Length; i++)
            {
                script.Globals[defaultKeys[i]] = defaultValues[i];
            }

            var t = script.Globals.Get("package").Table.Get("loaded").Table;
            for (int i = 0; i < defaultLoadedModuleKeys.Length; i++)
            {
                defaultLoadedModules[i] = t[defaultLoadedModuleKeys[i]];
            }

            t.Clear();
            for (int i = 0; i < defaultLoadedModuleKeys.Length; i++)
            {
                t[defaultLoadedModuleKeys[i]] = defaultLoadedModules[i];
            }

            return true;
        }
    }

    public class BattleBufferTablePool : DefaultObjectPool<Table>
    {
        /// <summary>
        /// The pool retains at most 2048 returned tables; once it is full, further returned tables
        /// are not retained.
        /// </summary>
        public BattleBufferTablePool(Script runtime) : base(new BattleBufferTablePoolPolicy(runtime), 2048)
        {
        }

        private int count;
        
        /// <summary>
        /// The counter rises on Get and falls on Return, so it shows how many tables are out at the
        /// moment.
        /// </summary>
        public override Table Get()
        {
            Fenratro.Logger.Log($"Script add {count++}" );
            return base.Get();
        }

        public override void Return(Table obj)
        {
            Fenratro.Logger.Log($"Script return {--count}" );
            base.Return(obj);
        }


    }
    // MoonSharp 要建立新的 table 時,因為時間效率問題,最好做池化
    public class BattleBufferTablePoolPolicy : PooledObjectPolicy<Table>
    {
        private int count;
        private Script runtime;
        
        private string[] defaultKeys;
        private (DynValue key, DynValue value)[] defaultValues;
        private (DynValue key, DynValue value)[] defaultModules;
        private DynValue config;

        /// <summary>
        /// Enum statics and helpers are added before the snapshots, so they count among the
        /// defaults and survive Return.
        /// </summary>
        public BattleBufferTablePoolPolicy(Script runtime)
        {
            this.runtime = runtime;
            
#region Creature
            // Each enum type is exposed as static userdata under a short global name, so scripts
            // can write, for example, Prop.<member>.
            runtime.Globals["Prop"] = UserData.CreateStatic<BattleProperty>();
            runtime.Globals["Direction"] = UserData.CreateStatic<DamageDirection>();
            runtime.Globals["HurtType"] = UserData.CreateStatic<HurtType>();
            runtime.Globals["Party"] = UserData.CreateStatic<Party>();
            runtime.Globals["Affected"] = UserData.CreateStatic<Affected>();
            runtime.Globals["Area"] = UserData.CreateStatic<Area>();
            runtime.Globals["Gender"] = UserData.CreateStatic<Gender>();
            runtime.Globals["CreatureType"] = UserData.CreateStatic<CreatureType>();
            runtime.Globals["AchievementMode"] = UserData.CreateStatic<AchievementMode>();
            runtime.Globals["GameDifficulty"] = UserData.CreateStatic<GameDifficulty>();
            #endregion
            
            runtime.Globals["GetHurtTypeGap"] = (Func<BattleUnit, BattleUnit, HurtType, float>)(Helper.GetHurtTypeGap);
            runtime.Globals["GetDistance"] = (Func<BattleUnit, BattleUnit, float>)(Helper.GetDistance);
            runtime.Globals["GetTableSize"] = (Func<DynValue, int>)(Helper.GetTableSize);
            

#region AI
            runtime.Globals["AIStatus"] = UserData.CreateStatic<AIStatus>();
#endregion

            var package = runtime.Globals.Get("package").Table;
            var loadedTable = package.Get("loaded").Table;

            defaultModules = loadedTable.Keys.Select(x => (x, loadedTable.Get(x))).ToArray();
            defaultValues = runtime.Globals.Keys.Select(x => (x,runtime.Globals.Get(x))).ToArray();
            config = package.Get("config");
            
            // Only the string keys of the runtime globals are recorded; Return compares keys
            // against these names.
            defaultKeys = runtime.Globals.Keys.Select(x=>x.String).ToArray();
        }


        [Sample]
        public override Table Create()
        {
            // The table shares the runtime's owner script; FillDefaultValue copies the globals
            // present at creation time.
            var table = new Table(runtime);
            

            FillDefaultValue(table);

            return table;
        }

        public override bool Return(Table table)
        {
            // Keys are copied to an array first because entries are removed during the loop. Keys
            // whose names are kept retain whatever value the last user left in them.
            var keys = table.Keys.ToArray();
            for (var i = 0; i < keys.Length; i++)
            {
                // Keys are compared as strings; a non-string key is not among the defaults and is
                // removed by its own key.
                if (keys[i].Type != DataType.String || Array.IndexOf(defaultKeys, keys[i].String) <= -1)
                {
                    table.Remove(keys[i]);
                }
            }
            
            // A safety pass that removes and logs any event function name still present; it
            // matters only when an event name is also a default global key.
            var ns = EnumCacheFor<BattleEventType>.Members;
            for (var i = 0; i < ((IReadOnlyCollection<EnumCacheFor<BattleEventType>.Member>)ns).Count; i++)
            {
                var value = table.Get(ns[i].name);
                if (value != null && !value.IsNil())
                {
                    table.Remove(ns[i].name);
                    Fenratro.Logger.LogError($"{ns[i].name} 沒清乾淨 !!");
                }
            }

            return true;
        }



        [Sample]
        private void FillDefaultValue(Table table)
        {
            // Each global is copied by its own key into the table, so a script's global lookups
            // resolve in its own table without reaching runtime.Globals.
            foreach (var key in runtime.Globals.Keys)
            {
                var value = runtime.Globals.Get(key);
                table.Set(key, value);
            }
        }
    }

    public class LuaTablePoolPolicy : PooledObjectPolicy<Table>
    {
        private Script runtime;

        public LuaTablePoolPolicy(Script runtime)
        {
            this.runtime = runtime;
        }

        public override Table Create()
        {
            return new Table(runtime);
        }

        /// <summary>
        /// Clear drops every entry, and CollectDeadKeys then tidies the emptied table before it is
        /// reused.
        /// </summary>
        public override bool Return(Table table)
        {
            table.Clear();
            table.CollectDeadKeys();
            return true;
        }

    }

}
