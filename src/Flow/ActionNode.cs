/*
 * Action nodes are flow nodes whose bool output triggers side effects: evaluating GetValue runs
 * the action, and the base result is false. FinishNode calls OnFinish on a linked timed action,
 * and MultiAction evaluates its child actions in list order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Fenratro.Flow
{
	public abstract class ActionNode : OutputNode<bool>
	{
		/// <summary>
		/// Subclasses end with base.GetValue(), so this false is their result too.
		/// </summary>
		public override bool GetValue()
		{
			return false;
		}
	}

	public abstract class TimedActionNode : ActionNode
	{
		public event Action Finish;
		public virtual void OnFinish()
		{

		}
	}

	[Description("執行動作/結束動作")]
	public class FinishNode : ActionNode
	{
		[Argument("結束動作")]
		public TimedActionNode timedActionNode;

		public override bool GetValue()
		{
			// An unconnected argument leaves the field null, and the node then does nothing.
			if (timedActionNode != null)
				timedActionNode.OnFinish();
			return base.GetValue();
		}
	}

	[Description("執行動作/除錯訊息")]
	public class DebugAction : GameAction
	{
		[InputField]
		public string debugMessage;

		public override bool GetValue()
		{
			return base.GetValue();
		}

		public override string ToString()
		{
			return debugMessage;
		}
	}

	[JsonObject]
	[Description("執行動作/複數動作")]
	public class MultiAction : ActionNode, IEnumerable<ActionNode>
	{
		[Argument("動作")]
		public List<ActionNode> actionListNode = new List<ActionNode>();

		public void Add(ActionNode item)
		{
			actionListNode.Add(item);
		}

		public void Remove(ActionNode item)
		{
			actionListNode.Remove(item);
		}

		public override bool GetValue()
		{
			// Children run in list order, null entries are skipped, and their results are
			// discarded.
			foreach (var item in actionListNode)
			{
				if (item != null)
					item.GetValue();
			}
			return base.GetValue();
		}

		public IEnumerator<ActionNode> GetEnumerator()
		{
			return actionListNode?.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return actionListNode?.GetEnumerator();
		}

		public override string ToString()
		{
			// Each action's text is followed by a newline, so two DebugActions holding "a" and "b"
			// give "a\nb\n"; a null entry adds only "\n".
			if (actionListNode == null)
				return null;
			string debug = string.Empty;
			for (int i = 0; i < actionListNode.Count; i++)
			{
				debug += actionListNode[i] + "\n";
			}
			return debug;
		}
	}
}
