// Stand-in for the engine's GameObject: components, active state, tags and layers, lookup by name/tag, messages.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true, m_Prefab, m_DontDestroy;
		internal int m_Scene;
		internal FrameLoop.Build m_Build;
		string m_Tag = "Untagged";
		/// <summary>
		/// Any int is stored here with no range check, while Unity rejects a layer outside 0 to 31
		/// with an error.
		/// </summary>
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, null) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			FrameLoop.Register(this);
			m_Transform = new Transform();
			Attach(m_Transform);
			if (components != null) foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(GameObject src, bool unused)
		{
			name = src.name; m_Tag = src.m_Tag; layer = src.layer; m_ActiveSelf = src.m_ActiveSelf;
			FrameLoop.Register(this);
		}

		void Attach(Component c) { c.m_GameObject = this; m_Components.Add(c); FrameLoop.Added(c); }

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted as a tag and null becomes "Untagged"; Unity throws for a tag that
		/// is not defined in the tag manager.
		/// </summary>
		public string tag { get { return m_Tag; } set { m_Tag = value ?? "Untagged"; } }
		/// <summary>
		/// A plain string comparison, so an undefined tag just gives false, where Unity reports an
		/// error for it.
		/// </summary>
		public bool CompareTag(string tag) { return m_Tag == tag; }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy
		{
			get { for (Transform t = m_Transform; t != null; t = t.m_Parent) if (!t.gameObject.m_ActiveSelf) return false; return true; }
		}
		public Scene scene { get { return new Scene(transform.root.gameObject.m_Scene); } }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value) return;
			bool was = activeInHierarchy;
			m_ActiveSelf = value;
			bool now = activeInHierarchy;
			if (was != now) FrameLoop.ActiveChanged(this, now);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && GetComponent(req) == null && !req.IsAbstract) AddComponent(req);
			if (type == typeof(Transform)) return m_Transform;
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type.IsInstanceOfType(m_Transform)) return m_Transform;
				Transform nt = (Transform)Activator.CreateInstance(type, true);
				m_Transform.MoveTo(nt);
				nt.m_GameObject = this;
				m_Components[m_Components.IndexOf(m_Transform)] = nt;
				m_Transform.m_Destroyed = true;
				m_Transform = nt;
				return nt;
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components) if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
			return null;
		}
		public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
		public T[] GetComponents<T>() { List<T> l = new List<T>(); GetComponents(l); return l.ToArray(); }
		public void GetComponents<T>(List<T> results) { results.Clear(); Collect(typeof(T), false, false, results); }
		public Component[] GetComponents(Type type) { List<Component> l = new List<Component>(); Collect(type, false, false, l); return l.ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public Component GetComponentInChildren(Type type) { return GetComponentInChildren(type, false); }
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> l = new List<Component>(); Collect(type, true, includeInactive, l); return l.Count > 0 ? l[0] : null;
		}
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { List<T> l = new List<T>(); Collect(typeof(T), true, includeInactive, l); return l.ToArray(); }
		public void GetComponentsInChildren<T>(List<T> results) { GetComponentsInChildren(false, results); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); Collect(typeof(T), true, includeInactive, results); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { List<Component> l = new List<Component>(); Collect(type, true, includeInactive, l); return l.ToArray(); }

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }
		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				Component c = t.gameObject.GetComponent(type);
				if (c != null) return c;
			}
			return null;
		}
		public T[] GetComponentsInParent<T>() { return GetComponentsInParent<T>(false); }
		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> l = new List<T>();
			for (Transform t = m_Transform; t != null; t = t.m_Parent)
				if (includeInactive || t.gameObject.activeInHierarchy) t.gameObject.Collect(typeof(T), false, true, l);
			return l.ToArray();
		}

		internal void Collect<T>(Type type, bool deep, bool includeInactive, List<T> into)
		{
			if (deep && !includeInactive && !activeInHierarchy) return;
			foreach (Component c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) into.Add((T)(object)c);
			if (!deep) return;
			foreach (Transform ch in m_Transform.m_Children) ch.gameObject.Collect(type, true, includeInactive, into);
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in FrameLoop.LiveObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (name.IndexOf('/') < 0) { if (go.name == name) return go; continue; }
				string p = name.TrimStart('/'); int i = p.IndexOf('/');
				string head = i < 0 ? p : p.Substring(0, i);
				if (go.name != head || (name.StartsWith("/") && go.m_Transform.m_Parent != null)) continue;
				Transform t = i < 0 ? go.m_Transform : go.m_Transform.Find(p.Substring(i + 1));
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		/// <summary>
		/// A tag that matches no live active object gives null, even a tag never defined, where
		/// Unity throws for an undefined tag.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject go in FrameLoop.LiveObjects()) if (go.m_Tag == tag && go.activeInHierarchy) return go;
			return null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> l = new List<GameObject>();
			foreach (GameObject go in FrameLoop.LiveObjects()) if (go.m_Tag == tag && go.activeInHierarchy) l.Add(go);
			return l.ToArray();
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Deliver(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object parameter) { BroadcastMessage(methodName, parameter, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			if (!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		bool Broadcast(string m, object p)
		{
			if (!activeInHierarchy) return false;
			bool any = Deliver(m, p);
			foreach (Transform ch in m_Transform.m_Children.ToArray()) any |= ch.gameObject.Broadcast(m, p);
			return any;
		}
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			bool any = false;
			for (Transform t = m_Transform; t != null; t = t.m_Parent) any |= t.gameObject.Deliver(methodName, value);
			if (!any && options == SendMessageOptions.RequireReceiver) Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		bool Deliver(string methodName, object value)
		{
			bool any = false;
			foreach (Component c in m_Components.ToArray())
			{
				if (c.m_Destroyed) continue;
				MethodInfo m = FrameLoop.FindMessage(c.GetType(), methodName);
				if (m == null) continue;
				any = true;
				FrameLoop.Call(c, m, m.GetParameters().Length == 0 ? null : new[] { value });
			}
			return any;
		}
	}
}
