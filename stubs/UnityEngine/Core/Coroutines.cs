// Stand-in for the engine's coroutine scheduler, yield instructions, AsyncOperation and MonoBehaviour.Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public partial class YieldInstruction { }

	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed partial class WaitForEndOfFrame : YieldInstruction { }
	public sealed partial class WaitForFixedUpdate : YieldInstruction { }

	public abstract partial class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}
	public partial class WaitForSecondsRealtime : CustomYieldInstruction
	{
		float m_Until = -1f;
		public float waitTime { get; set; }
		public WaitForSecondsRealtime(float time) { waitTime = time; }
		public override bool keepWaiting
		{
			get
			{
				if (m_Until < 0f) m_Until = Time.realtimeSinceStartup + waitTime;
				if (Time.realtimeSinceStartup < m_Until) return true;
				m_Until = -1f; return false;
			}
		}
	}
	public sealed partial class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return !m_Predicate(); } }
	}
	public sealed partial class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_Predicate;
		public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
		public override bool keepWaiting { get { return m_Predicate(); } }
	}

	public partial class AsyncOperation : YieldInstruction
	{
		bool m_Done;
		Action<AsyncOperation> m_Completed;
		public bool isDone
		{
			get { return m_Done; }
			protected internal set
			{
				if (m_Done == value) return;
				m_Done = value;
				if (!value) return;
				progress = 1f;
				try { m_Completed?.Invoke(this); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
		public float progress { get; protected internal set; }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
		public event Action<AsyncOperation> completed
		{
			add { if (m_Done) value(this); else m_Completed += value; }
			remove { m_Completed -= value; }
		}
	}

	public sealed partial class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Root;
		internal string m_Method;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal int m_Frame;
		internal float m_Until;
		internal bool m_Done, m_Marked;

		internal void Stop()
		{
			if (m_Done) return;
			m_Done = true;
			m_Owner?.m_Coroutines.Remove(this);
		}

		// Runs the routine until its next yield, then records what it waits on.
		internal void Advance()
		{
			while (!m_Done)
			{
				IEnumerator top = m_Stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e, m_Owner); Stop(); return; }
				if (m_Done) return;
				if (!more)
				{
					m_Stack.Pop();
					if (m_Stack.Count == 0) { Stop(); return; }
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator ie && !(y is CustomYieldInstruction)) { m_Stack.Push(ie); continue; }
				m_Wait = y; m_Frame = Time.frameCount; m_Marked = false;
				if (y is WaitForSeconds w) m_Until = Time.time + w.m_Seconds;
				return;
			}
		}

		internal bool Ready(Coroutines.Phase phase)
		{
			object w = m_Wait;
			if (w is WaitForEndOfFrame) return phase == Coroutines.Phase.EndOfFrame && m_Marked;
			if (w is WaitForFixedUpdate) return phase == Coroutines.Phase.Fixed && m_Marked;
			if (phase != Coroutines.Phase.Update) return false;
			if (w is Coroutine c) return c.m_Done;
			if (w is AsyncOperation op) return op.isDone;
			if (m_Frame >= Time.frameCount) return false;
			if (w is WaitForSeconds) return Time.time >= m_Until;
			if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
			return true;
		}
	}

	static class Coroutines
	{
		internal enum Phase { Fixed, Update, EndOfFrame }
		static List<Coroutine> s_All = new List<Coroutine>();

		internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) return null;
			if (!FrameLoop.IsLive(owner.m_GameObject) || !owner.m_GameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { m_Owner = owner, m_Root = routine, m_Method = method };
			c.m_Stack.Push(routine);
			owner.m_Coroutines.Add(c);
			s_All.Add(c);
			c.Advance();
			return c;
		}

		internal static void Run(Phase phase)
		{
			Coroutine[] all = s_All.ToArray();
			if (phase != Phase.Update)
			{
				Type t = phase == Phase.Fixed ? typeof(WaitForFixedUpdate) : typeof(WaitForEndOfFrame);
				foreach (Coroutine c in all) if (!c.m_Done && t.IsInstanceOfType(c.m_Wait)) c.m_Marked = true;
			}
			foreach (Coroutine c in all) if (!c.m_Done && c.Ready(phase)) c.Advance();
			s_All.RemoveAll(c => c.m_Done);
		}
		internal static void Clear() { s_All.Clear(); }
	}

	static class Invokes
	{
		sealed class Entry { public MonoBehaviour Target; public string Method; public float At, Rate; public bool Dead; }
		static List<Entry> s_All = new List<Entry>();

		internal static void Add(MonoBehaviour mb, string method, float time, float rate)
		{
			s_All.Add(new Entry { Target = mb, Method = method, At = Time.time + time, Rate = rate });
		}
		internal static void Cancel(MonoBehaviour mb, string method)
		{
			foreach (Entry e in s_All) if (e.Target == (object)mb && (method == null || e.Method == method)) e.Dead = true;
			s_All.RemoveAll(e => e.Dead);
		}
		internal static bool Has(MonoBehaviour mb, string method)
		{
			return s_All.Exists(e => !e.Dead && e.Target == (object)mb && (method == null || e.Method == method));
		}
		internal static void Run()
		{
			foreach (Entry e in s_All.ToArray())
			{
				if (e.Dead || e.At > Time.time) continue;
				if (e.Target.m_Destroyed) { e.Dead = true; continue; }
				if (e.Rate > 0f) e.At += e.Rate; else e.Dead = true;
				MethodInfo m = FrameLoop.FindMessage(e.Target.GetType(), e.Method, 0);
				if (m == null) { Debug.LogError("Trying to Invoke method: " + e.Target.GetType().Name + "." + e.Method + " couldn't be called."); continue; }
				FrameLoop.Call(e.Target, m, null);
			}
			s_All.RemoveAll(e => e.Dead);
		}
		internal static void Clear() { s_All.Clear(); }
	}
}
