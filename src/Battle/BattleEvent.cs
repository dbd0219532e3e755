/*
 * Keeps Lua battle event handlers grouped by event type and calls them when an event fires, and
 * defines the argument objects those events carry. Handlers are added through the indexer, which
 * creates each type's list on first use. OnEvent then runs a type's handlers in list order. A
 * script runtime error is logged with its Lua call stack and the loop moves on to the next
 * handler. The attack argument classes share one base that works out the action point cost from
 * the skill.
 */
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MoonSharp.Interpreter;

using Logger = Fenratro.Logger;

namespace Fenratro.Battle
{
    public class LuaBattleEvent
    {
        /// <summary>
        /// Slots start out null and get a list only when the indexer first touches that event type.
        /// </summary>
        readonly EnumArray<BattleEventType, List<LuaBattleEventHandler>> eventTable = new EnumArray<BattleEventType, List<LuaBattleEventHandler>>();

        /// <summary>
        /// Creates the list on first access, so callers can Add to the result directly, even for an
        /// event type that has never been used.
        /// </summary>
        public List<LuaBattleEventHandler> this[BattleEventType index]
        {
            get
            {
                if (eventTable[index] == null)
                {
                    eventTable[index] = new List<LuaBattleEventHandler>();
                }
                return eventTable[index];
            }
        }

        public void OnEvent(BattleEventType eventType, params object[] args)
        {
            // Reads the raw table instead of the indexer, so firing an event that has no handlers
            // allocates nothing.
            if (eventTable[eventType] == null)
                return;

            var handlers = new ReadOnlyCollection<LuaBattleEventHandler>(eventTable[eventType]);
            for (int i = 0; i < handlers.Count; i++)
            {
                try
                {
                    handlers[i].Invoke(args);
                }
                catch (MoonSharp.Interpreter.ScriptRuntimeException ex)
                {
                    // Only ScriptRuntimeException is caught here; any other exception escapes and
                    // skips the handlers that remain.
                    var result = string.Empty;
                    // Joins the Lua call stack frames one per line, with CRLF endings, into a
                    // second log entry.
                    for (int j = 0; j < ex.CallStack.Count; j++)
                    {
                        result += ex.CallStack[j] + "\r\n";
                    }
                    Logger.LogError(ex.DecoratedMessage);
                    Logger.LogError(result);
                }
            }
        }

        static System.Object[] luaArgs = new System.Object[4];
    }

    public class BattleEventArgs : EventArgs
    {
    }

    [MoonSharpUserData]
    public class AttackEventArgs : BattleEventArgs
    {
        public BattleUnit Attacker { get; set; }

        public Vector3 Point { get; set; }

        public ISkillNode Skill { get; set; }

        public int ApCost { get; set; }

        public bool NeedCounterAttack { get; set; }

        public AttackEventArgs(BattleUnit attacker, Vector3 position, ISkillNode skill, bool needCounterAttack = false)
        {
            Attacker = attacker;
            Point = position;
            Skill = skill;
            // A cost of -1 spends all of the attacker's current AP; with AP 5 that gives ApCost 5.
            // A null skill leaves ApCost at 0.
            if (skill != null) ApCost = skill.ActionPointCost == -1 ? attacker.AP : skill.ActionPointCost;
            NeedCounterAttack = needCounterAttack;
        }
    }

    [MoonSharpUserData]
    public class InventoryEventArgs : AttackEventArgs
    {
        public InventoryEx ItemEx { get; set; }

        /// <summary>
        /// The base gets a null skill so ApCost stays 0, and a zero point, which the body then
        /// replaces with position.
        /// </summary>
        public InventoryEventArgs(BattleUnit user, Vector3 position, InventoryEx item) : base (user, Vector3.zero, null, false)
        {
            Attacker = user;
            Point = position;
            ItemEx = item;
        }
    }

    public class SimpleAttackEventArgs : AttackEventArgs
    {
        public BattleUnit[] Target { get; set; }

        public int Value { get; set; }

        /// <summary>
        /// No skill and no point: ApCost stays 0 and Point is Vector3.zero, so only Target and
        /// Value carry data.
        /// </summary>
        public SimpleAttackEventArgs(BattleUnit attacker, BattleUnit[] target, int value) : base(attacker, Vector3.zero, null, false)
        {
            Value = value;
            Target = target;
        }
    }
}
