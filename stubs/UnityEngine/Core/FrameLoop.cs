// Harness for the engine's player loop: object registry, engine messages by name, the frame order, scene/prefab builds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static partial class FrameLoop
	{
		// scene name -> builds that scene's objects; insertion order = build index
		public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
		// Resources.Load path -> builds the asset; GameObjects built inside are prefabs (no messages)
		public static readonly Dictionary<string, Func<Object>> Assets = new Dictionary<string, Func<Object>>();
		public static event Action BeforeFrame;

		internal sealed class Build { public bool Prefab; public int Scene; public List<GameObject> Objects = new List<GameObject>(); public List<Component> Components = new List<Component>(); }

		static List<GameObject> s_Objects = new List<GameObject>();
		static List<Component> s_Components = new List<Component>();
		static readonly List<Build> s_Builds = new List<Build>();
		static List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();
		static float s_FixedAccum;
		internal static bool s_Quit;

		internal static void Register(GameObject go)
		{
			s_Objects.Add(go);
			if (s_Builds.Count > 0)
			{
				Build b = s_Builds[s_Builds.Count - 1];
				go.m_Build = b; go.m_Prefab = b.Prefab; go.m_Scene = b.Scene; b.Objects.Add(go);
			}
			else go.m_Scene = SceneManager.CurrentHandle();
		}
		internal static bool IsLive(GameObject go) { return go != null && !go.m_Destroyed && !go.m_Prefab && go.m_Build == null; }

		internal static void Added(Component c)
		{
			s_Components.Add(c);
			GameObject go = c.m_GameObject;
			if (go.m_Build != null) go.m_Build.Components.Add(c);
			else if (!go.m_Prefab && go.activeInHierarchy) Wake(c);
		}

		internal static void Adopt(GameObject root, List<Component> made)
		{
			s_Components.AddRange(made);
			if (root.m_Build != null) { root.m_Build.Components.AddRange(made); return; }
			if (root.m_Prefab) return;
			foreach (Component c in made) if (!c.m_Destroyed && c.m_GameObject.activeInHierarchy) Wake(c);
		}

		// Runs a scene or prefab builder: objects made inside are collected, inspector fields filled, then (scenes) woken.
		internal static List<GameObject> RunBuild(Action builder, bool prefab, int scene)
		{
			Build b = new Build { Prefab = prefab, Scene = scene };
			s_Builds.Add(b);
			try
			{
				try { builder(); }
				catch (Exception e) { Debug.LogException(e); }
				for (int i = 0; i < b.Components.Count; i++) Inspector.Fill(b.Components[i], b);
			}
			finally { s_Builds.Remove(b); }
			foreach (GameObject go in b.Objects) go.m_Build = null;
			if (!prefab) foreach (Component c in b.Components.ToArray()) if (!c.m_Destroyed && c.m_GameObject.activeInHierarchy) Wake(c);
			return b.Objects;
		}

		static void Wake(Component c)
		{
			if (c.m_Destroyed) return;
			if (!c.m_Awoken) { c.m_Awoken = true; Send(c, "Awake"); }
			if (c.IsEnabledSelf && !c.m_OnEnabled && !c.m_Destroyed && c.m_GameObject.activeInHierarchy) { c.m_OnEnabled = true; Send(c, "OnEnable"); }
		}
		static void Sleep(Component c)
		{
			if (c.m_OnEnabled) { c.m_OnEnabled = false; Send(c, "OnDisable"); }
		}

		internal static void ActiveChanged(GameObject go, bool now)
		{
			if (!IsLive(go)) return;
			if (now) Activate(go); else Deactivate(go);
		}
		static void Activate(GameObject go)
		{
			if (!go.activeInHierarchy) return;
			foreach (Component c in go.m_Components.ToArray()) if (go.activeInHierarchy) Wake(c);
			foreach (Transform ch in go.m_Transform.m_Children.ToArray()) if (ch.gameObject.m_ActiveSelf) Activate(ch.gameObject);
		}
		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray()) { Sleep(c); if (c is MonoBehaviour mb) mb.StopAllCoroutines(); }
			foreach (Transform ch in go.m_Transform.m_Children.ToArray()) if (ch.gameObject.m_ActiveSelf) Deactivate(ch.gameObject);
		}
		internal static void EnabledChanged(Behaviour b)
		{
			if (!IsLive(b.m_GameObject) || !b.m_GameObject.activeInHierarchy) return;
			if (b.m_Enabled) Wake(b); else Sleep(b);
		}

		internal static void QueueDestroy(Object o, float t) { s_DestroyQueue.Add(new KeyValuePair<Object, float>(o, Time.time + t)); }
		internal static void DestroyNow(Object o)
		{
			if (!Object.Alive(o)) return;
			if (o is GameObject go)
			{
				if (IsLive(go) && go.activeInHierarchy) Deactivate(go);
				DestroyTree(go, IsLive(go));
				if (go.m_Transform.m_Parent != null) { go.m_Transform.m_Parent.m_Children.Remove(go.m_Transform); go.m_Transform.m_Parent = null; }
			}
			else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (o is Component c)
			{
				if (IsLive(c.m_GameObject)) { Sleep(c); if (c.m_Awoken) Send(c, "OnDestroy"); }
				Kill(c);
				c.m_GameObject.m_Components.Remove(c);
			}
			else o.m_Destroyed = true;
		}
		static void DestroyTree(GameObject go, bool live)
		{
			foreach (Component c in go.m_Components.ToArray()) { if (live && c.m_Awoken && !c.m_Destroyed) Send(c, "OnDestroy"); Kill(c); }
			foreach (Transform ch in go.m_Transform.m_Children.ToArray()) DestroyTree(ch.gameObject, live);
			go.m_Destroyed = true;
		}
		static void Kill(Component c)
		{
			if (c is MonoBehaviour mb) { mb.StopAllCoroutines(); Invokes.Cancel(mb, null); }
			c.m_Destroyed = true;
		}

		internal static IEnumerable<GameObject> LiveObjects()
		{
			foreach (GameObject go in s_Objects.ToArray()) if (IsLive(go)) yield return go;
		}
		internal static IEnumerable<Object> FindAll(Type type)
		{
			if (type.IsAssignableFrom(typeof(GameObject)))
				foreach (GameObject go in LiveObjects()) if (go.activeInHierarchy) yield return go;
			foreach (Component c in s_Components.ToArray())
				if (!c.m_Destroyed && type.IsInstanceOfType(c) && IsLive(c.m_GameObject) && c.m_GameObject.activeInHierarchy) yield return c;
		}
		internal static List<GameObject> AllObjects { get { return s_Objects; } }

		// Engine messages: instance methods of that name, any visibility, declared on the type or a base, 0 or 1 parameter.
		internal static MethodInfo FindMessage(Type type, string name, int maxParams = 1)
		{
			if (!s_Messages.TryGetValue(type, out Dictionary<string, MethodInfo> d)) s_Messages[type] = d = new Dictionary<string, MethodInfo>();
			string key = maxParams + name;
			if (d.TryGetValue(key, out MethodInfo m)) return m;
			for (Type t = type; t != null && m == null && t != typeof(Object); t = t.BaseType)
				foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (mi.Name == name && mi.GetParameters().Length <= maxParams && !mi.IsGenericMethodDefinition && (m == null || mi.GetParameters().Length < m.GetParameters().Length)) m = mi;
			return d[key] = m;
		}
		// Engine messages: no parameter, except those sent with an argument (OnApplicationPause/Focus).
		internal static void Send(Component c, string name, object arg = null)
		{
			MethodInfo m = FindMessage(c.GetType(), name, arg == null ? 0 : 1);
			if (m != null) Call(c, m, arg == null ? null : new[] { arg });
		}
		internal static object Call(Object target, MethodInfo m, object[] args)
		{
			ParameterInfo[] ps = m.GetParameters();
			if (ps.Length == 1 && (args == null || args.Length == 0)) args = new[] { ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null };
			if (ps.Length == 0) args = null;
			try
			{
				object r = m.Invoke(target, args);
				if (r is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
				return r;
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, target); }
			catch (ArgumentException e) { Debug.LogException(e, target); }
			return null;
		}

		static void Pass(string message, bool starting = false)
		{
			foreach (Component c in s_Components.ToArray())
			{
				if (c.m_Destroyed || !c.m_Awoken || !c.IsEnabledSelf || !c.m_OnEnabled || !c.m_GameObject.activeInHierarchy) continue;
				if (starting) { if (c.m_Started) continue; c.m_Started = true; }
				else if (!c.m_Started) continue;
				Send(c, message);
			}
		}

		public static void Step(float deltaTime = 1f / 30f)
		{
			Time.BeginFrame(deltaTime);
			try { BeforeFrame?.Invoke(); }
			catch (Exception e) { Debug.LogException(e); }
			SceneManager.ProcessPending();
			Pass("Start", true);
			s_FixedAccum += Time.deltaTime;
			// At most eight fixed steps run per frame, and any remainder stays in s_FixedAccum for
			// later frames; Unity has no such count and bounds catch-up only through the
			// Time.maximumDeltaTime clamp.
			for (int n = 0; s_FixedAccum >= Time.fixedDeltaTime && n < 8; n++)
			{
				s_FixedAccum -= Time.fixedDeltaTime;
				Time.s_InFixed = true;
				Pass("FixedUpdate");
				Time.s_InFixed = false;
				Coroutines.Run(Coroutines.Phase.Fixed);
			}
			Pass("Update");
			Invokes.Run();
			Coroutines.Run(Coroutines.Phase.Update);
			Pass("LateUpdate");
			Coroutines.Run(Coroutines.Phase.EndOfFrame);
			List<KeyValuePair<Object, float>> due = s_DestroyQueue.FindAll(p => p.Value <= Time.time);
			s_DestroyQueue.RemoveAll(p => p.Value <= Time.time);
			foreach (KeyValuePair<Object, float> p in due) DestroyNow(p.Key);
			s_Objects.RemoveAll(o => o.m_Destroyed);
			s_Components.RemoveAll(o => o.m_Destroyed);
		}

		public static void Run(Func<bool> stop = null)
		{
			s_Quit = false;
			Stopwatch sw = Stopwatch.StartNew();
			double last = 0;
			while (!s_Quit && (stop == null || !stop()))
			{
				double now = sw.Elapsed.TotalSeconds;
				float dt = (float)Math.Min(Math.Max(now - last, 0.001), Time.maximumDeltaTime);
				last = now;
				Step(dt);
				// With targetFrameRate at 0 or below, this loop paces itself at 30 frames a
				// second; in Unity the default of -1 means the platform's default rate, not a
				// fixed 30.
				double frame = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30);
				double left = frame - (sw.Elapsed.TotalSeconds - now);
				if (left > 0) Thread.Sleep(TimeSpan.FromSeconds(left));
			}
			if (s_Quit) SendToAll("OnApplicationQuit");
		}

		// Sends OnApplicationFocus(!paused) and OnApplicationPause(paused) to every live component (tests, the start).
		public static void Pause(bool paused)
		{
			SendToAll("OnApplicationFocus", !paused);
			SendToAll("OnApplicationPause", paused);
		}
		static void SendToAll(string message, object arg = null)
		{
			foreach (Component c in s_Components.ToArray()) if (!c.m_Destroyed && c.m_Awoken && IsLive(c.m_GameObject)) Send(c, message, arg);
		}

		public static void Reset()
		{
			foreach (GameObject go in s_Objects) { go.m_Destroyed = true; foreach (Component c in go.m_Components) c.m_Destroyed = true; }
			foreach (Component c in s_Components) c.m_Destroyed = true;
			s_Objects.Clear(); s_Components.Clear(); s_Builds.Clear(); s_DestroyQueue.Clear();
			s_FixedAccum = 0; s_Quit = false;
			Coroutines.Clear(); Invokes.Clear(); Time.Reset(); SceneManager.Reset(); Resources.Reset(); Input.Reset();
		}
	}
}
