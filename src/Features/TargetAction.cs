using System;
using Fenratro.Data;

namespace Fenratro.Features
{
    /// <summary>
    /// A target action that runs a function, for example an NPC's talk graph.
    /// </summary>
    public class TargetAction : ITargetAction
    {
        private readonly Func<object> action;

        public TargetAction(MouseClickType type, Func<object> action)
        {
            Type = type;
            this.action = action;
        }

        public MouseClickType Type { get; }

        public object Invoke()
        {
            return action?.Invoke();
        }
    }
}
