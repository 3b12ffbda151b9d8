// Stand-in for the Behavior Designer runtime's tree component (BehaviorDesigner.Runtime.Behavior/BehaviorTree).
// A tree's editor data is its Source (Start/ describes each tree): every tree builds its own tasks from it when it
// loads, binds their shared variables, and while enabled ticks its root once a frame (composites: Composites.cs),
// starting it again from the root once it ends.
using System;
using System.Collections.Generic;
using System.Reflection;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	public abstract class Behavior : MonoBehaviour
	{
		public bool startWhenEnabled = true;
		/// <summary>The tree's editor data: builds its root task (each tree its own tasks).</summary>
		public Func<Task> Source;

		readonly Dictionary<string, SharedVariable> variables = new Dictionary<string, SharedVariable>();
		readonly HashSet<Task> running = new HashSet<Task>();
		[NonSerialized] Task root;
		[NonSerialized] bool active, loaded;

		public SharedVariable GetVariable(string name)
		{
			Load();
			SharedVariable v;
			return name != null && variables.TryGetValue(name, out v) ? v : null;
		}

		public void SetVariable(string name, SharedVariable item)
		{
			Load();
			item.Name = name;
			variables[name] = item;
		}

		public void SetVariableValue(string name, object value)
		{
			var v = GetVariable(name);
			if (v != null) v.SetValue(value);
		}

		public void EnableBehavior() { Load(); active = true; }

		/// <summary>Stops the tree; unless paused, its running tasks end and it starts again from the root.</summary>
		public void DisableBehavior(bool pause = false)
		{
			active = false;
			if (!pause && root != null) End(root);
		}

		void Start() { if (startWhenEnabled) EnableBehavior(); }

		void Update()
		{
			if (active && root != null) Tick(root);
		}

		internal bool IsRunning(Task t) { return running.Contains(t); }

		/// <summary>Runs a task for this frame: OnStart when it begins, OnUpdate, and OnEnd once it has a result.</summary>
		internal TaskStatus Tick(Task t)
		{
			if (running.Add(t)) t.OnStart();
			var status = t.OnUpdate();
			if (status != TaskStatus.Running) End(t);
			return status;
		}

		/// <summary>Ends a running task and its running children.</summary>
		internal void End(Task t)
		{
			if (!running.Remove(t)) return;
			if (t is ParentTask p) foreach (var c in p.Children) End(c);
			t.OnEnd();
		}

		void Load()
		{
			if (loaded || Source == null) return;
			loaded = true;
			root = Source();
			Bind(root);
		}

		void Bind(Task t)
		{
			t.Bind(this);
			BindVariables(t);
			if (t is ParentTask p) foreach (var c in p.Children) Bind(c);
			t.OnAwake();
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
					SharedVariable shared;
					if (!variables.TryGetValue(v.Name, out shared)) shared = GlobalVariables.Instance.GetVariable(v.Name);
					if (shared == null) variables[v.Name] = v;
					else if (f.FieldType.IsInstanceOfType(shared)) f.SetValue(t, shared);
				}
		}
	}

	public class BehaviorTree : Behavior { }
}
