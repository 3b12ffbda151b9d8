// Stand-in for the engine's Animator, Animation, AnimationClip and AnimationState: no animation runs. The Animator
// holds its parameters and the name of the last state played (normalizedTime counts seconds since then, taking
// each state as one second long); Animation plays nothing and reports its clip as playing for the clip's length.
using System;
using System.Collections.Generic;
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
	}

	public partial struct AnimatorStateInfo
	{
		internal int m_Name, m_Full, m_Tag;
		internal float m_Time, m_Speed;
		public int shortNameHash { get { return m_Name; } }
		public int nameHash { get { return m_Full; } }
		public int fullPathHash { get { return m_Full; } }
		public int tagHash { get { return m_Tag; } }
		public float normalizedTime { get { return m_Time; } }
		public float length { get { return 1f; } }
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
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo { m_Name = m_State, m_Full = m_StateFull, m_Time = (Time.time - m_StateStart) * speed, m_Speed = speed };
		}
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
		public bool IsInTransition(int layerIndex) { return false; }
		public float GetLayerWeight(int layerIndex) { return 1f; }
		public void SetLayerWeight(int layerIndex, float weight) { }
		public void Rebind() { m_Floats.Clear(); m_Ints.Clear(); m_Bools.Clear(); m_State = m_StateFull = 0; }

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
