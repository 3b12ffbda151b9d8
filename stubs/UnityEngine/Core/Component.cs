// Stand-in for the engine's Component, Behaviour and MonoBehaviour: lookup helpers, enabled state, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Component : Object
	{
		[NonSerialized] internal GameObject m_GameObject;
		[NonSerialized] internal bool m_Awoken, m_Started, m_OnEnabled;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject?.m_Transform; } }
		internal override string GetName() { return m_GameObject != null ? m_GameObject.name : base.GetName(); }
		internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }
		public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
		public bool CompareTag(string tag) { return m_GameObject.CompareTag(tag); }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		public Component GetComponent(string type) { return m_GameObject.GetComponent(type); }
		public bool TryGetComponent<T>(out T component) { return m_GameObject.TryGetComponent(out component); }
		public T[] GetComponents<T>() { return m_GameObject.GetComponents<T>(); }
		public void GetComponents<T>(List<T> results) { m_GameObject.GetComponents(results); }
		public Component[] GetComponents(Type type) { return m_GameObject.GetComponents(type); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
		public Component GetComponentInChildren(Type type, bool includeInactive = false) { return m_GameObject.GetComponentInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_GameObject.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public void GetComponentsInChildren<T>(List<T> results) { m_GameObject.GetComponentsInChildren(false, results); }
		public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { m_GameObject.GetComponentsInChildren(includeInactive, results); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive = false) { return m_GameObject.GetComponentsInChildren(type, includeInactive); }
		public T GetComponentInParent<T>() { return m_GameObject.GetComponentInParent<T>(); }
		public Component GetComponentInParent(Type type) { return m_GameObject.GetComponentInParent(type); }
		public T[] GetComponentsInParent<T>() { return m_GameObject.GetComponentsInParent<T>(false); }
		public T[] GetComponentsInParent<T>(bool includeInactive) { return m_GameObject.GetComponentsInParent<T>(includeInactive); }

		public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_GameObject.SendMessage(methodName, value); }
		public void SendMessage(string methodName, SendMessageOptions options) { m_GameObject.SendMessage(methodName, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName) { m_GameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, object parameter) { m_GameObject.BroadcastMessage(methodName, parameter); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_GameObject.BroadcastMessage(methodName, parameter, options); }
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { m_GameObject.SendMessageUpwards(methodName, value, options); }

		internal virtual bool IsEnabledSelf { get { return true; } }
	}

	public partial class Behaviour : Component
	{
		[SerializeField] internal bool m_Enabled = true;
		internal override bool IsEnabledSelf { get { return m_Enabled; } }
		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				FrameLoop.EnabledChanged(this);
			}
		}
		public bool isActiveAndEnabled { get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; } }
	}

	public partial class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();
		public bool useGUILayout { get; set; } = true;

		public static void print(object message) { Debug.Log(message); }

		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			System.Reflection.MethodInfo m = FrameLoop.FindMessage(GetType(), methodName);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			IEnumerator e = m.Invoke(this, m.GetParameters().Length == 0 ? null : new[] { value }) as IEnumerator;
			return e == null ? null : Coroutines.Start(this, e, methodName);
		}
		public void StopCoroutine(IEnumerator routine) { foreach (Coroutine c in m_Coroutines.ToArray()) if (c.m_Root == routine) c.Stop(); }
		public void StopCoroutine(Coroutine routine) { if (routine != null && routine.m_Owner == this) routine.Stop(); }
		public void StopCoroutine(string methodName) { foreach (Coroutine c in m_Coroutines.ToArray()) if (c.m_Method == methodName) c.Stop(); }
		public void StopAllCoroutines() { foreach (Coroutine c in m_Coroutines.ToArray()) c.Stop(); }

		public void Invoke(string methodName, float time) { Invokes.Add(this, methodName, time, -1f); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Invokes.Add(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Invokes.Cancel(this, null); }
		public void CancelInvoke(string methodName) { Invokes.Cancel(this, methodName); }
		public bool IsInvoking() { return Invokes.Has(this, null); }
		public bool IsInvoking(string methodName) { return Invokes.Has(this, methodName); }
	}
}
