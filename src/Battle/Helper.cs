using System.Linq;
using Fenratro.Data;
using Fenratro.Utility;
using MoonSharp.Interpreter;
using UnityEngine;

namespace Fenratro.Battle
{
    /// <summary>
    /// Battle helpers shared with formulas and Lua scripts.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Writes the unit's values into the script's globals, each name led by prefix: every
        /// BattleProperty (its own value plus what its buffers add), and MaxHP, MaxMP, MaxAP,
        /// APRecovery, Qinggong and Level. Formulas then read e.g. "ATK" for the attacker and
        /// "TDEF" for a target written with prefix "T".
        /// </summary>
        public static void ApplyBattleUnitProperties(Script script, BattleUnit unit, string prefix)
        {
            if (script == null || unit == null)
            {
                return;
            }
            prefix = prefix ?? string.Empty;
            var globals = script.Globals;
            var members = EnumCacheFor<BattleProperty>.Members;
            for (int i = 0; i < members.Count; i++)
            {
                var value = unit[members[i].value] + unit.Buffer.GetBattleProperty(members[i].value);
                globals.Set(prefix + members[i].name, DynValue.NewNumber(value));
            }
            globals.Set(prefix + "MaxHP", DynValue.NewNumber(unit.MaxHP));
            globals.Set(prefix + "MaxMP", DynValue.NewNumber(unit.MaxMP));
            globals.Set(prefix + "MaxAP", DynValue.NewNumber(unit.MaxAP));
            globals.Set(prefix + "APRecovery", DynValue.NewNumber(unit.APRecovery));
            globals.Set(prefix + "Qinggong", DynValue.NewNumber(unit.Qinggong));
            globals.Set(prefix + "Level", DynValue.NewNumber(unit.Level));
        }

        /// <summary>
        /// How much more damage of the given type a's main weapon deals than b's (average of the
        /// weapon's range for that type); negative when b's is stronger.
        /// </summary>
        public static float GetHurtTypeGap(BattleUnit a, BattleUnit b, HurtType type)
        {
            return GetWeaponHurt(a, type) - GetWeaponHurt(b, type);
        }

        /// <summary>
        /// The average damage of the type on the unit's main weapon, 0 without one.
        /// </summary>
        public static float GetWeaponHurt(BattleUnit unit, HurtType type)
        {
            var weapon = unit?[EquipType.MajorWeapon];
            if (weapon == null || weapon.Item == null)
            {
                return 0;
            }
            var (min, max) = weapon.GetHurt(type);
            return (min + max) * 0.5f;
        }

        /// <summary>
        /// Horizontal distance between the two units' edges, never below 0.
        /// </summary>
        public static float GetDistance(BattleUnit a, BattleUnit b)
        {
            var distance = a.Position.HorizontalDistance(b.Position) - a.Radius - b.Radius;
            return Mathf.Max(0, distance);
        }

        /// <summary>
        /// Number of entries in a Lua table (all keys, not only the array part); 0 for anything else.
        /// </summary>
        public static int GetTableSize(DynValue value)
        {
            if (value == null || value.Type != DataType.Table)
            {
                return 0;
            }
            return value.Table.Pairs.Count();
        }
    }
}
