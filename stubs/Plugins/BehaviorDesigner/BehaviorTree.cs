// Stand-in for the Behavior Designer runtime's tree component (BehaviorDesigner.Runtime.Behavior/BehaviorTree).
// The editor-made trees are not rebuilt: a tree holds a list of root tasks that code or tests add, and ticks each
// one every frame (OnStart, OnUpdate until it returns Success/Failure, OnEnd, then again from OnStart).
using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	public abstract class Behavior : MonoBehaviour
	{
		public bool startWhenEnabled = true;
		public readonly List<Task> RootTasks = new List<Task>();

		readonly Dictionary<string, SharedVariable> variables = new Dictionary<string, SharedVariable>();
		readonly HashSet<Task> awake = new HashSet<Task>();
		readonly HashSet<Task> running = new HashSet<Task>();
		bool active;

		public SharedVariable GetVariable(string name)
		{
			SharedVariable v;
			return name != null && variables.TryGetValue(name, out v) ? v : null;
		}

		public void SetVariable(string name, SharedVariable item)
		{
			item.Name = name;
			variables[name] = item;
		}

		public void SetVariableValue(string name, object value)
		{
			var v = GetVariable(name);
			if (v != null) v.SetValue(value);
		}

		public void EnableBehavior() { active = true; }

		public void DisableBehavior(bool pause = false)
		{
			active = false;
			if (pause) return;
			foreach (var t in RootTasks) if (running.Remove(t)) t.OnEnd();
		}

		void Start() { if (startWhenEnabled) EnableBehavior(); }

		void Update()
		{
			if (!active) return;
			foreach (var t in RootTasks.ToArray())
			{
				if (awake.Add(t)) { t.Bind(this); BindVariables(t); t.OnAwake(); }
				if (running.Add(t)) t.OnStart();
				if (!active) return;
				var status = t.OnUpdate();
				if (status != TaskStatus.Running && running.Remove(t)) t.OnEnd();
			}
		}

		void FixedUpdate()
		{
			if (!active) return;
			foreach (var t in RootTasks.ToArray()) if (running.Contains(t)) t.OnFixedUpdate();
		}

		// As the plug-in's loader does: every shared-variable field gets an instance, and a named one is the
		// tree's (or the global) variable of that name.
		void BindVariables(Task t)
		{
			for (var type = t.GetType(); type != null && type != typeof(Task); type = type.BaseType)
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!typeof(SharedVariable).IsAssignableFrom(f.FieldType) || f.FieldType.IsAbstract) continue;
					var v = (SharedVariable)f.GetValue(t);
					if (v == null) { f.SetValue(t, System.Activator.CreateInstance(f.FieldType)); continue; }
					if (string.IsNullOrEmpty(v.Name)) continue;
					var shared = GetVariable(v.Name) ?? GlobalVariables.Instance.GetVariable(v.Name);
					if (shared == null) SetVariable(v.Name, v);
					else if (f.FieldType.IsInstanceOfType(shared)) f.SetValue(t, shared);
				}
		}
	}

	public class BehaviorTree : Behavior { }
}
