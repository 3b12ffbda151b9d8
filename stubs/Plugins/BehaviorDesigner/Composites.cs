// Stand-in for the Behavior Designer runtime's stock composites and the Wait action (BehaviorDesigner.Runtime.Tasks):
// Sequence and Selector re-evaluate their conditional and composite children from the top each tick (a finished
// action's result stands until the composite ends), and end the running child they leave.
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	public abstract class ParentTask : Task
	{
		public readonly List<Task> Children = new List<Task>();
	}

	public abstract class Composite : ParentTask
	{
		int current = -1;

		/// <summary>Ticks the children in order while they return `next`; the first other result is the composite's.</summary>
		protected TaskStatus Run(TaskStatus next)
		{
			for (int i = 0; i < Children.Count; i++)
			{
				var child = Children[i];
				if (i < current && !(child is Conditional) && !(child is ParentTask)) continue;
				var status = Owner.Tick(child);
				if (!Owner.IsRunning(this)) return TaskStatus.Running;   // the tree was started again meanwhile
				if (status == next) continue;
				if (current > i) Owner.End(Children[current]);
				current = status == TaskStatus.Running ? i : -1;
				return status;
			}
			current = -1;
			return next;
		}

		public override void OnEnd() { current = -1; }
	}

	public class Sequence : Composite
	{
		public override TaskStatus OnUpdate() { return Run(TaskStatus.Success); }
	}

	public class Selector : Composite
	{
		public override TaskStatus OnUpdate() { return Run(TaskStatus.Failure); }
	}

	public class Wait : Action
	{
		public SharedFloat waitTime = 1f;
		float end;

		public override void OnStart() { end = Time.time + waitTime.Value; }
		public override TaskStatus OnUpdate() { return Time.time >= end ? TaskStatus.Success : TaskStatus.Running; }
	}
}
