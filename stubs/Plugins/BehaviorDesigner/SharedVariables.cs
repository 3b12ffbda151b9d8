// Stand-in for the Behavior Designer runtime's shared variables (BehaviorDesigner.Runtime): a named value box
// that tasks, their tree and the global variables share, and the stock typed variables the game uses.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviorDesigner.Runtime
{
	public abstract class SharedVariable
	{
		public string Name { get; set; }
		public abstract object GetValue();
		public abstract void SetValue(object value);
	}

	public abstract class SharedVariable<T> : SharedVariable
	{
		protected T mValue;
		public T Value { get { return mValue; } set { mValue = value; } }
		public override object GetValue() { return mValue; }
		public override void SetValue(object value) { mValue = (T)value; }
		public override string ToString() { return mValue == null ? "(null)" : mValue.ToString(); }
	}

	[Serializable] public class SharedFloat : SharedVariable<float> { public static implicit operator SharedFloat(float v) { return new SharedFloat { mValue = v }; } }
	[Serializable] public class SharedBool : SharedVariable<bool> { public static implicit operator SharedBool(bool v) { return new SharedBool { mValue = v }; } }
	[Serializable] public class SharedInt : SharedVariable<int> { public static implicit operator SharedInt(int v) { return new SharedInt { mValue = v }; } }
	[Serializable] public class SharedVector3 : SharedVariable<Vector3> { public static implicit operator SharedVector3(Vector3 v) { return new SharedVector3 { mValue = v }; } }
	[Serializable] public class SharedGameObject : SharedVariable<GameObject> { public static implicit operator SharedGameObject(GameObject v) { return new SharedGameObject { mValue = v }; } }
	[Serializable] public class SharedGameObjectList : SharedVariable<List<GameObject>> { public static implicit operator SharedGameObjectList(List<GameObject> v) { return new SharedGameObjectList { mValue = v }; } }

	// The project-wide variables (editor data in the plug-in): empty until code or a test sets them.
	public class GlobalVariables
	{
		static GlobalVariables instance;
		public static GlobalVariables Instance { get { return instance ?? (instance = new GlobalVariables()); } }

		readonly Dictionary<string, SharedVariable> variables = new Dictionary<string, SharedVariable>();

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
	}
}
