/*
 * Register works out the target object once, builds a delegate of the event's own handler type at
 * run time and adds it to the event. Unregister removes that delegate from the same saved target.
 * When the event fires, the delegate boxes its arguments into an array for Raise, which fills the
 * inputs in order and then runs the action, so the action sees the event's values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json;

namespace Fenratro.Flow
{
    /// <summary>
    /// Runs its action when an event of an object fires: Register subscribes to the event named by
    /// memberInfo on the object that objectNode gives, and each call puts the event's arguments
    /// into the nodes of objectListNode before the action runs.
    /// </summary>
    public abstract class ObjectEventNode : OutputNode<bool>, IEventNode, IEnumerable<ActionNode>
    {
        [Argument("動作")]
        public ActionNode actionNode;

        [JsonIgnore]
        public EventInfo memberInfo;

        [JsonIgnore]
        public IOutput objectNode;

        [JsonIgnore]
        public List<IInput> objectListNode = new List<IInput>();

        private object target;
        private Delegate handler;

        public virtual void Register()
        {
            target = objectNode?.GetValue();
            if (memberInfo == null || target == null)
                return;
            // There is one expression parameter per argument of the handler's Invoke: for an
            // Action<int, string> event the built handler is (a, b) => Raise(new object[] { a, b
            // }), with each argument boxed to object.
            var parameters = memberInfo.EventHandlerType.GetMethod("Invoke").GetParameters()
                .Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
            var call = Expression.Call(Expression.Constant(this), typeof(ObjectEventNode).GetMethod(nameof(Raise), BindingFlags.Instance | BindingFlags.NonPublic),
                Expression.NewArrayInit(typeof(object), parameters.Select(p => Expression.Convert(p, typeof(object)))));
            handler = Expression.Lambda(memberInfo.EventHandlerType, call, parameters).Compile();
            memberInfo.AddEventHandler(target, handler);
        }

        public virtual void Unregister()
        {
            // The handler is removed from the saved target, not from whatever objectNode gives
            // now.
            if (handler != null)
                memberInfo.RemoveEventHandler(target, handler);
            handler = null;
            target = null;
        }

        private void Raise(object[] args)
        {
            // Arguments go to inputs pairwise up to the shorter count; extra arguments are dropped
            // and extra inputs keep their old values.
            for (int i = 0; i < objectListNode.Count && i < args.Length; i++)
                objectListNode[i].SetValue(args[i]);
            OnCallback();
        }

        protected virtual void OnCallback()
        {
            actionNode?.GetValue();
        }

        public void Add(ActionNode item)
        {
            // There is a single action slot, so Add replaces any action already there.
            actionNode = item;
        }

        public void Remove(ActionNode item)
        {
            if (actionNode == item)
                actionNode = null;
        }

        public IEnumerator<ActionNode> GetEnumerator()
        {
            // This yields the action, if it is set, so a walk over a graph's child nodes reaches
            // it.
            if (actionNode != null)
                yield return actionNode;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
