// Stand-in for scene serialization: fills the unassigned inspector fields of the game's components after a scene/prefab build.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	static class Inspector
	{
		static readonly Assembly s_Engine = typeof(Object).Assembly;

		internal static bool IsEngineType(Type t) { return t.Assembly == s_Engine || t.Assembly.GetName().Name == "Plugins"; }

		internal static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
			return f.IsPublic || f.IsDefined(typeof(SerializeField), true);
		}

		internal static void Fill(Component c, FrameLoop.Build build)
		{
			if (c.m_Destroyed || IsEngineType(c.GetType())) return;
			FillObject(c, c, build, 0);
		}

		static void FillObject(object target, Component owner, FrameLoop.Build build, int depth)
		{
			for (Type t = target.GetType(); t != null && !IsEngineType(t) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialized(f) || !IsSerializableType(f.FieldType) || f.GetValue(target) != null) continue;
					object v = Make(f.FieldType, f.Name, owner, build, depth);
					if (v != null) f.SetValue(target, v);
				}
		}

		static object Make(Type ft, string fieldName, Component owner, FrameLoop.Build build, int depth)
		{
			if (ft == typeof(string)) return "";
			if (ft.IsValueType || typeof(Delegate).IsAssignableFrom(ft)) return null;
			if (ft.IsArray) return ft.GetArrayRank() == 1 ? Array.CreateInstance(ft.GetElementType(), 0) : null;
			if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
			if (typeof(Object).IsAssignableFrom(ft)) return MakeObject(ft, fieldName, owner, build);
			if (ft.IsAbstract || ft.IsInterface || ft.GetConstructor(Type.EmptyTypes) == null) return null;
			// Engine value classes are left null (Loader gives unassigned curves its defaults); events are made.
			if (IsEngineType(ft)) return typeof(Events.UnityEventBase).IsAssignableFrom(ft) ? Activator.CreateInstance(ft) : null;
			// Nested serializable classes are made only three levels deep here, while Unity's
			// serializer goes down to ten levels.
			if (!ft.IsDefined(typeof(SerializableAttribute), false) || depth >= 3) return null;
			object o = Activator.CreateInstance(ft);
			FillObject(o, owner, build, depth + 1);
			return o;
		}

		static object MakeObject(Type ft, string fieldName, Component owner, FrameLoop.Build build)
		{
			bool engine = IsEngineType(ft);
			// An unassigned GameObject or Object reference gets a new child object named after the
			// field, where Unity would leave the reference null.
			if (ft == typeof(GameObject) || ft == typeof(Object)) return Placeholder(fieldName, owner, null).gameObject;
			if (typeof(Component).IsAssignableFrom(ft))
			{
				if (engine)
				{
					// A prefab's copies are placed in a scroll view of the scene: a prefab can't reference that scene object.
					if (build.Prefab && typeof(UI.ScrollRect).IsAssignableFrom(ft)) return null;
					Type concrete = Concrete(ft);
					return concrete == null ? null : Placeholder(fieldName, owner, concrete);
				}
				// A field of a game component type takes a matching component found on the owner,
				// its hierarchy, or the scene or prefab, while Unity keeps only what was saved,
				// null if nothing.
				return Existing(ft, owner, build);
			}
			return engine ? Blank(Concrete(ft), fieldName) : null;
		}

		// A blank asset (sprite, material, clip...): the constructor with the fewest parameters that accepts defaults.
		static Object Blank(Type t, string name)
		{
			if (t == null) return null;
			List<ConstructorInfo> ctors = new List<ConstructorInfo>(t.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
			ctors.Sort((a, b) => a.GetParameters().Length.CompareTo(b.GetParameters().Length));
			foreach (ConstructorInfo ci in ctors)
			{
				ParameterInfo[] ps = ci.GetParameters();
				object[] args = new object[ps.Length];
				for (int i = 0; i < ps.Length; i++) args[i] = ps[i].ParameterType.IsValueType ? Activator.CreateInstance(ps[i].ParameterType) : null;
				try { Object o = (Object)ci.Invoke(args); o.name = name; return o; }
				catch (Exception) { }
			}
			return null;
		}

		// Whether the engine's serializer would store a field of this type.
		internal static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType) return false;
			return IsEngineType(t) || t.IsDefined(typeof(SerializableAttribute), false);
		}

		static Component Placeholder(string fieldName, Component owner, Type type)
		{
			GameObject go = owner.transform is RectTransform ? new GameObject(fieldName, typeof(RectTransform)) : new GameObject(fieldName);
			go.transform.SetParent(owner.transform, false);
			if (type == null || type == typeof(Transform)) return go.transform;
			return go.AddComponent(type);
		}

		static Type Concrete(Type t)
		{
			if (!t.IsAbstract) return t;
			if (t == typeof(Component) || t == typeof(Behaviour)) return typeof(MonoBehaviour);
			foreach (Type c in t.Assembly.GetTypes()) if (!c.IsAbstract && t.IsAssignableFrom(c) && (c.GetConstructor(Type.EmptyTypes) != null || !typeof(Component).IsAssignableFrom(c))) return c;
			return null;
		}

		// The scene's object of that type: on the owner's object first, then its hierarchy, then anywhere in the scene (prefabs: within the prefab).
		static Component Existing(Type ft, Component owner, FrameLoop.Build build)
		{
			List<Component> l = new List<Component>();
			owner.m_GameObject.Collect(ft, false, true, l);
			owner.transform.root.gameObject.Collect(ft, true, true, l);
			foreach (GameObject go in build.Prefab ? build.Objects : FrameLoop.AllObjects)
				if (!go.m_Destroyed && go.m_Prefab == build.Prefab) go.Collect(ft, false, true, l);
			foreach (Component c in l) if (c != owner) return c;
			return null;
		}
	}
}
