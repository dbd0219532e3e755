/*
 * Event nodes that hold a list of actions tied to an InteractiveComponent event. Each node looks
 * up the event by name when constructed and keeps its actions in a MultiAction. On Register it
 * binds to the InteractiveComponent of the graph's "Entity" variable before handing over to
 * ObjectEventNode.
 */
using System;
using System.Collections.Generic;
using Fenratro.Features;
using Fenratro.Utility;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro.Flow
{
    [JsonObject]
    public abstract class GameEventNode : ObjectEventNode, IEnumerable<ActionNode>, System.Collections.IEnumerable
    {
        /// <summary>
        /// These members hide the base ones with new and forward to the MultiAction. This lets
        /// collection initializers and BaseFlowGraph's flatten walk reach the actions.
        /// </summary>
        public new void Add(ActionNode item) => (actionNode as MultiAction).Add(item);

        public new void Remove(ActionNode item) => (actionNode as MultiAction).Remove(item);

        public new IEnumerator<ActionNode> GetEnumerator() => (actionNode as MultiAction).GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => (actionNode as MultiAction).GetEnumerator();

        public GameEventNode(string eventName)
        {
            actionNode = new MultiAction();
            // GetEvent returns null when InteractiveComponent has no event of that name.
            memberInfo = typeof(InteractiveComponent).GetEvent(eventName);
        }

        public override void Register()
        {
            var component = Graph.GetVariable<Artemis.Entity>()?.GetComponent<InteractiveComponent>();
            // Without an entity variable or an InteractiveComponent, the node stays unregistered
            // and nothing is logged.
            if (component != null)
            {
                objectNode = new VariableNode<InteractiveComponent>(component);
                base.Register();
            }
        }

        public override bool GetValue()
        {
            return true;
        }
    }

    [JsonObject]
    public abstract class GameEventNode<T> : GameEventNode
    {
        [JsonIgnore]
        public ValueNode<T> node;

        public GameEventNode(string eventName) : base(eventName)
        {
            node = new ValueNode<T>();
            objectListNode.Add(node);
        }
    }

    [Description("事件/點擊")]
    public class ClickNode : GameEventNode<GameObject>
    {
        public ClickNode() : base("ClickEvent")
        { }
    }

    [Description("事件/時間(暫無作用)")]
    public class DataTimeNode : GameEventNode<DateTime>
    {
        [InputField("時間(特殊填法)", true)]
        public string time;

        [JsonIgnore]
        private Fenratro.Utility.CronSyntex cron;

        public DataTimeNode() : base("TimeEvent")
        { }

        public override void Register()
        {
            // The cron expression is parsed again on each Register, before the base registration.
            cron = new Fenratro.Utility.CronSyntex(time);

            base.Register();
        }

        protected override void OnCallback()
        {
        }

        public override string ToString()
        {
            return $"時間事件{time}";
        }
    }
}
