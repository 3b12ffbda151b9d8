// Stand-in for the engine's Animator, Animation, AnimationClip and AnimationState. An Animator whose controller declares
// states (AnimatorState: the editor's controller data, which the start describes) plays them: it enters the first on
// enable, runs a state for its length (normalizedTime 0..1), sends the clip's events by method name to the components
// of its object at their times, enters the state's next state at its end, and enters a state when its trigger is set
// or it is played. Other states are only held: the name of the last state played (normalizedTime counts seconds since
// then, taking each state as one second long). Animation plays nothing and reports its clip as playing for its length.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }
	public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
	public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public partial class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
		/// <summary>The controller's states, the first one the default state (none: the animator only holds its values).</summary>
		public List<AnimatorState> states { get; } = new List<AnimatorState>();
	}

	/// <summary>A state of a controller with its clip: the clip's length and events (seconds, method name), the trigger
	/// that enters it from any state (null: none), and the state its exit-time transition enters (null: it holds).</summary>
	public class AnimatorState
	{
		public string name;
		public float length = 1f;
		public string trigger, next;
		public (float time, string function)[] events = new (float, string)[0];
	}

	public partial struct AnimatorStateInfo
	{
		internal int m_Name, m_Full, m_Tag;
		internal float m_Time, m_Speed, m_Length;
		public int shortNameHash { get { return m_Name; } }
		public int nameHash { get { return m_Full; } }
		public int fullPathHash { get { return m_Full; } }
		public int tagHash { get { return m_Tag; } }
		public float normalizedTime { get { return m_Time; } }
		public float length { get { return m_Length > 0f ? m_Length : 1f; } }
		public float speed { get { return m_Speed; } }
		public float speedMultiplier { get { return 1f; } }
		public bool loop { get { return false; } }
		public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_Name || h == m_Full; }
		public bool IsTag(string tag) { return Animator.StringToHash(tag) == m_Tag; }
	}

	public partial class Animator : Behaviour
	{
		readonly Dictionary<int, float> m_Floats = new Dictionary<int, float>();
		readonly Dictionary<int, int> m_Ints = new Dictionary<int, int>();
		readonly Dictionary<int, bool> m_Bools = new Dictionary<int, bool>();
		int m_State, m_StateFull;
		float m_StateStart;
		[NonSerialized] AnimatorState m_Playing;   // the current state when the controller declares it (a copy starts afresh)
		[NonSerialized] float m_Time;              // seconds into it
		[NonSerialized] bool m_Ended;

		RuntimeAnimatorController m_Controller;
		/// <summary>Never null: an empty controller (no clips) when none is set.</summary>
		public RuntimeAnimatorController runtimeAnimatorController { get { return m_Controller ?? (m_Controller = new RuntimeAnimatorController()); } set { m_Controller = value; } }
		public float speed { get; set; } = 1f;
		public bool applyRootMotion { get; set; }
		public AnimatorCullingMode cullingMode { get; set; }
		public AnimatorUpdateMode updateMode { get; set; }
		public bool keepAnimatorControllerStateOnDisable { get; set; }
		public bool isInitialized { get { return isActiveAndEnabled; } }
		public int layerCount { get { return 1; } }

		/// <summary>The engine's hash of a name (CRC-32 of its UTF-8 bytes).</summary>
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFF;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
			}
			return (int)~crc;
		}

		public void SetFloat(string name, float v) { m_Floats[StringToHash(name)] = v; }
		public void SetFloat(int id, float v) { m_Floats[id] = v; }
		public void SetFloat(string name, float v, float dampTime, float deltaTime) { SetFloat(name, v); }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { float v; return m_Floats.TryGetValue(id, out v) ? v : 0f; }
		public void SetInteger(string name, int v) { m_Ints[StringToHash(name)] = v; }
		public void SetInteger(int id, int v) { m_Ints[id] = v; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { int v; return m_Ints.TryGetValue(id, out v) ? v : 0; }
		public void SetBool(string name, bool v) { m_Bools[StringToHash(name)] = v; }
		public void SetBool(int id, bool v) { m_Bools[id] = v; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public bool GetBool(int id) { bool v; return m_Bools.TryGetValue(id, out v) && v; }
		public void SetTrigger(string name) { SetBool(name, true); }
		public void SetTrigger(int id) { SetBool(id, true); }
		public void ResetTrigger(string name) { SetBool(name, false); }
		public void ResetTrigger(int id) { SetBool(id, false); }

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Enter(StringToHash(stateName), StringToHash("Base Layer." + stateName), normalizedTime); }
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity) { Enter(stateNameHash, stateNameHash, normalizedTime); }
		public void CrossFade(string stateName, float duration, int layer = -1, float normalizedTime = 0f) { Play(stateName, layer, normalizedTime); }
		public void CrossFade(int stateHash, float duration, int layer = -1, float normalizedTime = 0f) { Play(stateHash, layer, normalizedTime); }
		void Enter(int shortHash, int fullHash, float normalizedTime)
		{
			if (float.IsNegativeInfinity(normalizedTime) && shortHash == m_State) return;
			m_State = shortHash; m_StateFull = fullHash;
			m_StateStart = Time.time - (float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime);
			m_Playing = runtimeAnimatorController.states.Find(s => StringToHash(s.name) == shortHash || StringToHash("Base Layer." + s.name) == shortHash);
			m_Time = m_Playing == null || float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * m_Playing.length;
			m_Ended = false;
		}
		void Enter(AnimatorState s) { Play(s.name, -1, 0f); }

		void OnEnable()
		{
			List<AnimatorState> states = runtimeAnimatorController.states;
			if (states.Count > 0 && !(keepAnimatorControllerStateOnDisable && m_Playing != null)) Enter(states[0]);
		}

		// The engine's animator update: a set trigger enters its state, then the state's time runs on, its events due by
		// now are sent, and at its end the next state is entered.
		void Update()
		{
			foreach (AnimatorState s in runtimeAnimatorController.states)
				if (s.trigger != null && GetBool(s.trigger)) { ResetTrigger(s.trigger); Enter(s); break; }
			AnimatorState state = m_Playing;
			if (state == null || m_Ended) return;
			float from = m_Time;
			m_Time += (updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime) * speed;
			bool end = m_Time >= state.length;
			foreach (var e in state.events)
				if (e.time >= from && (e.time < m_Time || end && e.time <= state.length))
				{
					Send(e.function, state.name);
					if (m_Playing != state) return;
				}
			if (!end) return;
			m_Ended = true;
			AnimatorState next = state.next == null ? null : runtimeAnimatorController.states.Find(s => s.name == state.next);
			if (next != null) Enter(next);
		}

		// An animation event: the method of that name on every script of the object, as the engine calls it.
		void Send(string function, string clip)
		{
			bool received = false;
			foreach (MonoBehaviour c in GetComponents<MonoBehaviour>())
			{
				MethodInfo m = FrameLoop.FindMessage(c.GetType(), function);
				if (m == null) continue;
				received = true;
				FrameLoop.Call(c, m, null);
			}
			if (!received) Debug.LogError("AnimationEvent '" + function + "' on animation '" + clip + "' has no receiver! Are you missing a component?");
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (m_Playing != null)
				return new AnimatorStateInfo { m_Name = m_State, m_Full = m_StateFull, m_Time = m_Time / m_Playing.length, m_Length = m_Playing.length, m_Speed = speed };
			return new AnimatorStateInfo { m_Name = m_State, m_Full = m_StateFull, m_Time = (Time.time - m_StateStart) * speed, m_Speed = speed };
		}
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
		public bool IsInTransition(int layerIndex) { return false; }
		public float GetLayerWeight(int layerIndex) { return 1f; }
		public void SetLayerWeight(int layerIndex, float weight) { }
		public void Rebind() { m_Floats.Clear(); m_Ints.Clear(); m_Bools.Clear(); m_State = m_StateFull = 0; m_Playing = null; }

		public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { }
		public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
		public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
		public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
		public void SetLookAtPosition(Vector3 lookAtPosition) { }
		public void SetLookAtWeight(float weight, float bodyWeight = 0f, float headWeight = 1f, float eyesWeight = 0f, float clampWeight = 0.5f) { }
	}

	public partial class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
		public float frameRate { get; set; } = 60f;
		public WrapMode wrapMode { get; set; }
		public bool legacy { get; set; }
	}

	public partial class AnimationState
	{
		internal float m_Start = float.NegativeInfinity;
		public AnimationClip clip { get; internal set; }
		public string name { get; set; }
		public bool enabled { get; set; }
		public float weight { get; set; } = 1f;
		public float speed { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }
		public float length { get { return clip != null ? clip.length : 0f; } }
		public float time { get { return float.IsNegativeInfinity(m_Start) ? 0f : (Time.time - m_Start) * speed; } set { m_Start = Time.time - value; } }
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
		internal bool Playing
		{
			get { return enabled && (wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong || wrapMode == WrapMode.ClampForever || time < length); }
		}
	}

	public partial class Animation : Behaviour
	{
		readonly List<AnimationState> m_States = new List<AnimationState>();
		AnimationClip m_Clip;
		public AnimationClip clip { get { return m_Clip; } set { m_Clip = value; if (value != null && this[value.name] == null) AddClip(value, value.name); } }
		public bool playAutomatically { get; set; } = true;
		public WrapMode wrapMode { get; set; }
		public AnimationState this[string name] { get { return m_States.Find(s => s.name == name); } }
		public void AddClip(AnimationClip c, string newName) { var s = this[newName]; if (s == null) m_States.Add(s = new AnimationState { name = newName }); s.clip = c; s.wrapMode = wrapMode != WrapMode.Default ? wrapMode : c != null ? c.wrapMode : WrapMode.Default; }
		public bool isPlaying { get { return m_States.Exists(s => s.Playing); } }
		public bool IsPlaying(string name) { var s = this[name]; return s != null && s.Playing; }
		public bool Play() { return m_Clip != null && Play(m_Clip.name); }
		public bool Play(string name)
		{
			var s = this[name];
			if (s == null) return false;
			foreach (var o in m_States) o.enabled = false;
			s.enabled = true; s.time = 0f;
			return true;
		}
		public void CrossFade(string name, float fadeLength = 0.3f) { Play(name); }
		public void Stop() { foreach (var s in m_States) { s.enabled = false; s.m_Start = float.NegativeInfinity; } }
		public void Stop(string name) { var s = this[name]; if (s != null) { s.enabled = false; s.m_Start = float.NegativeInfinity; } }
	}
}
