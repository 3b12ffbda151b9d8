// Stand-in for the engine's AnimationCurve and Keyframe: cubic Hermite curves evaluated like the engine
// (clamped outside the first and last key).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = 0f; outTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[Serializable]
	public partial class AnimationCurve
	{
		readonly List<Keyframe> m_Keys = new List<Keyframe>();
		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public Keyframe[] keys
		{
			get { return m_Keys.ToArray(); }
			set { m_Keys.Clear(); if (value != null) m_Keys.AddRange(value); m_Keys.Sort((a, b) => a.time.CompareTo(b.time)); }
		}
		public int length { get { return m_Keys.Count; } }
		public Keyframe this[int i] { get { return m_Keys[i]; } }

		public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }
		public int AddKey(Keyframe k)
		{
			int i = 0;
			while (i < m_Keys.Count && m_Keys[i].time < k.time) i++;
			if (i < m_Keys.Count && m_Keys[i].time == k.time) return -1;
			m_Keys.Insert(i, k);
			return i;
		}

		public float Evaluate(float t)
		{
			int n = m_Keys.Count;
			if (n == 0) return 0f;
			// Times outside the keys always hold the end key's value; this stub has no pre- and
			// post-wrap modes, which in the engine can also loop or ping-pong the curve.
			if (t <= m_Keys[0].time) return m_Keys[0].value;
			if (t >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
			int i = 1;
			while (m_Keys[i].time < t) i++;
			Keyframe a = m_Keys[i - 1], b = m_Keys[i];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float s = (t - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2 * s3 - 3 * s2 + 1) * a.value + (s3 - 2 * s2 + s) * dt * a.outTangent
				+ (-2 * s3 + 3 * s2) * b.value + (s3 - s2) * dt * b.inTangent;
		}

		public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
		{
			if (t0 == t1) return new AnimationCurve(new Keyframe(t0, v0));
			float k = (v1 - v0) / (t1 - t0);
			return new AnimationCurve(new Keyframe(t0, v0, 0f, k), new Keyframe(t1, v1, k, 0f));
		}
	}
}
