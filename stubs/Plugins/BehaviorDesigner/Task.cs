// Stand-in for the Behavior Designer runtime's task side (BehaviorDesigner.Runtime.Tasks): the task base
// with its lifecycle hooks, Action/Conditional, TaskStatus and the task attributes. Trees tick tasks (BehaviorTree.cs).
using System;
using System.Collections;
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks
{
	public enum TaskStatus { Inactive, Failure, Success, Running }

	public abstract class Task
	{
		protected GameObject gameObject;
		protected Transform transform;
		public Behavior Owner;

		public virtual void OnAwake() { }
		public virtual void OnStart() { }
		public virtual TaskStatus OnUpdate() { return TaskStatus.Success; }
		public virtual void OnFixedUpdate() { }
		public virtual void OnEnd() { }
		public virtual void OnReset() { }
		public virtual void OnDrawGizmos() { }

		// The task's own object when the given one is unset.
		protected GameObject GetDefaultGameObject(GameObject go) { return go == null ? gameObject : go; }
		protected T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		protected Coroutine StartCoroutine(IEnumerator routine) { return Owner.StartCoroutine(routine); }
		protected void StopCoroutine(IEnumerator routine) { Owner.StopCoroutine(routine); }
		protected void StopAllCoroutines() { Owner.StopAllCoroutines(); }

		// Called by the owning tree before the task first runs.
		internal void Bind(Behavior owner)
		{
			Owner = owner;
			gameObject = owner.gameObject;
			transform = owner.transform;
		}
	}

	public abstract class Action : Task { }
	public abstract class Conditional : Task { }

	[AttributeUsage(AttributeTargets.Class)]
	public class TaskCategoryAttribute : Attribute { public TaskCategoryAttribute(string category) { } }
	[AttributeUsage(AttributeTargets.Class)]
	public class TaskDescriptionAttribute : Attribute { public TaskDescriptionAttribute(string description) { } }
	[AttributeUsage(AttributeTargets.Class)]
	public class TaskIconAttribute : Attribute { public TaskIconAttribute(string iconPath) { } }
	[AttributeUsage(AttributeTargets.Field)]
	public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
}
