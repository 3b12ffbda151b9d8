// Stand-in for the engine's Object: identity, names, the destroyed-equals-null test, Instantiate (deep copy), Destroy, Find.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[Flags] public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	public partial class Object
	{
		internal static int s_NextId;
		[NonSerialized] internal int m_Id = ++s_NextId;
		[NonSerialized] internal bool m_Destroyed;
		[NonSerialized] string m_Name = "";
		[NonSerialized] public HideFlags hideFlags;

		public string name { get { return GetName(); } set { SetName(value); } }
		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName(string value) { m_Name = value; }
		public int GetInstanceID() { return m_Id; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override int GetHashCode() { return m_Id; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && !Alive(this); }

		internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.m_Destroyed; }
		public static implicit operator bool(Object o) { return Alive(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = !Alive(a), bn = !Alive(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (Alive(obj)) FrameLoop.QueueDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { FrameLoop.DestroyNow(obj); }
		/// <summary>
		/// allowDestroyingAssets is ignored in this stub, unlike Unity, which refuses to destroy an
		/// asset unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { FrameLoop.DestroyNow(obj); }
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (!Alive(go)) return;
			GameObject root = go.transform.root.gameObject;
			root.m_DontDestroy = true;
			if (!root.m_Prefab) root.m_Scene = SceneManagement.SceneManager.DontDestroyHandle();
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type) { foreach (Object o in FrameLoop.FindAll(type)) return o; return null; }
		public static T[] FindObjectsOfType<T>() where T : Object { List<T> l = new List<T>(); foreach (Object o in FrameLoop.FindAll(typeof(T))) l.Add((T)o); return l.ToArray(); }
		public static Object[] FindObjectsOfType(Type type) { return new List<Object>(FrameLoop.FindAll(type)).ToArray(); }

		public static Object Instantiate(Object original) { return Cloner.Clone(original, null, false, null, null); }
		public static Object Instantiate(Object original, Transform parent) { return Cloner.Clone(original, parent, false, null, null); }
		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) { return Cloner.Clone(original, parent, instantiateInWorldSpace, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, false, position, rotation); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return Cloner.Clone(original, parent, false, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Instantiate((Object)original, parent, worldPositionStays); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Instantiate((Object)original, position, rotation); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Instantiate((Object)original, position, rotation, parent); }
	}

	// Deep copy used by Instantiate: copies the hierarchy, the components' fields, and remaps references inside the copy.
	static class Cloner
	{
		internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
		{
			if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				Dictionary<object, object> m = new Dictionary<object, object>();
				Object copy = (Object)CopyPlain(original, m, 0, true);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>();
			List<Component> made = new List<Component>(), from = new List<Component>();
			GameObject root = CopyTree(srcGo.transform, map, made, from);
			root.name = srcGo.name + "(Clone)";
			for (int i = 0; i < made.Count; i++) CopyFields(from[i], made[i], map);
			Transform t = root.transform, st = srcGo.transform;
			if (st.m_Parent != null && (parent == null || worldStays)) { t.m_LocalPosition = st.position; t.m_LocalRotation = st.rotation; t.m_LocalScale = st.lossyScale; }
			if (parent != null) t.SetParent(parent, worldStays);
			if (pos.HasValue) t.position = pos.Value;
			if (rot.HasValue) t.rotation = rot.Value;
			FrameLoop.Adopt(root, made);
			return original is GameObject ? root : (Object)map[original];
		}

		static GameObject CopyTree(Transform src, Dictionary<object, object> map, List<Component> made, List<Component> from)
		{
			GameObject go = new GameObject(src.gameObject, false);
			map[src.gameObject] = go;
			foreach (Component sc in src.gameObject.m_Components)
			{
				Component c = (Component)Activator.CreateInstance(sc.GetType(), true);
				c.m_GameObject = go;
				go.m_Components.Add(c);
				if (sc is Transform) go.m_Transform = (Transform)c;
				map[sc] = c; made.Add(c); from.Add(sc);
			}
			foreach (Transform ch in src.m_Children)
			{
				GameObject cg = CopyTree(ch, map, made, from);
				cg.m_Transform.m_Parent = go.m_Transform;
				go.m_Transform.m_Children.Add(cg.m_Transform);
			}
			return go;
		}

		static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
		{
			bool engine = false;
			for (Type t = src.GetType(); t != null && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				engine = Inspector.IsEngineType(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsNotSerialized || f.IsInitOnly) continue;
					if (!engine && (!Inspector.IsSerialized(f) || !Inspector.IsSerializableType(f.FieldType))) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
				}
			}
			if (src is Behaviour b) ((Behaviour)dst).m_Enabled = b.m_Enabled;
		}

		internal static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out object r) ? r : o;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate || v is Type || v is MemberInfo) return v;
			if (t.IsValueType) return v;
			if (depth > 6) return v;
			if (map.TryGetValue(v, out object done)) return done;
			if (v is Array a)
			{
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = na;
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList nl = (IList)Activator.CreateInstance(t);
				map[v] = nl;
				foreach (object e in (IList)v) nl.Add(CopyValue(e, map, depth + 1));
				return nl;
			}
			if (v is IDictionary d && t.GetConstructor(Type.EmptyTypes) != null)
			{
				IDictionary nd = (IDictionary)Activator.CreateInstance(t);
				map[v] = nd;
				foreach (DictionaryEntry e in d) nd[e.Key] = CopyValue(e.Value, map, depth + 1);
				return nd;
			}
			return CopyPlain(v, map, depth, false);
		}

		static readonly MethodInfo s_Clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static object CopyPlain(object v, Dictionary<object, object> map, int depth, bool isObject)
		{
			object n = s_Clone.Invoke(v, null);
			map[v] = n;
			if (isObject) { ((Object)n).m_Id = ++Object.s_NextId; ((Object)n).m_Destroyed = false; }
			for (Type t = v.GetType(); t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum && !(f.FieldType.IsValueType && !f.FieldType.IsGenericType))
						f.SetValue(n, CopyValue(f.GetValue(v), map, depth + 1));
			return n;
		}
	}
}
