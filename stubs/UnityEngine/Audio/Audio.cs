// Stand-in for the engine's audio (AudioSource, AudioClip, AudioListener, UnityEngine.Audio mixer types): nothing
// is heard. A source counts as playing from Play/PlayOneShot for the clip's length in real time (looping: until
// Stop), so code that waits for a sound to end, or recycles finished sources, sees it end.
using System;

namespace UnityEngine
{
	public enum AudioRolloffMode { Logarithmic = 0, Linear = 1, Custom = 2 }
	public enum AudioDataLoadState { Unloaded = 0, Loading = 1, Loaded = 2, Failed = 3 }
	public enum AudioClipLoadType { DecompressOnLoad = 0, CompressedInMemory = 1, Streaming = 2 }

	public partial class AudioClip : Object
	{
		public float length { get; set; } = 1f;
		public int frequency { get; set; } = 44100;
		public int channels { get; set; } = 2;
		public int samples { get { return (int)(length * frequency); } }
		public AudioDataLoadState loadState { get { return AudioDataLoadState.Loaded; } }
		public AudioClipLoadType loadType { get { return AudioClipLoadType.DecompressOnLoad; } }
		public bool preloadAudioData { get { return true; } }
		public bool LoadAudioData() { return true; }
		public bool UnloadAudioData() { return true; }
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip { name = name, channels = channels, frequency = frequency, length = frequency > 0 ? (float)lengthSamples / frequency : 0f };
		}
	}

	public partial class AudioSource : Behaviour
	{
		double m_Start = double.NegativeInfinity, m_End = double.NegativeInfinity, m_PausedAt;
		bool m_Looping, m_Paused;
		static double Now { get { return Time.realtimeSinceStartup; } }

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float spatialBlend { get; set; }
		public float dopplerLevel { get; set; } = 1f;
		public float spread { get; set; }
		public float minDistance { get; set; } = 1f;
		public float maxDistance { get; set; } = 500f;
		public int priority { get; set; } = 128;
		public bool ignoreListenerPause { get; set; }
		public bool ignoreListenerVolume { get; set; }
		public bool bypassEffects { get; set; }
		public AudioRolloffMode rolloffMode { get; set; }
		public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }

		public bool isPlaying { get { return !m_Paused && (m_Looping || Now < m_End); } }
		public float time
		{
			get { double t = (m_Paused ? m_PausedAt : Now) - m_Start; float len = clip != null ? clip.length : 0f; return t < 0 || len <= 0f ? 0f : (float)(m_Looping ? t % len : Math.Min(t, len)); }
			set { m_Start = Now - value; if (!m_Looping) m_End = m_Start + ClipSeconds; }
		}
		double ClipSeconds { get { return clip != null ? clip.length / Math.Max(Math.Abs(pitch), 0.01f) : 0.0; } }

		public void Play() { Play(0UL); }
		public void Play(ulong delay)
		{
			// The delay argument is ignored and play starts now. Unity's Play(ulong) first waits
			// that many samples.
			m_Paused = false; m_Start = Now; m_Looping = loop && clip != null; m_End = m_Start + ClipSeconds;
		}
		public void PlayDelayed(float delay) { Play(); m_Start += delay; m_End += delay; }
		public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1f); }
		public void PlayOneShot(AudioClip c, float volumeScale)
		{
			if (c == null) return;
			m_Paused = false;
			m_End = Math.Max(m_End, Now + c.length / Math.Max(Math.Abs(pitch), 0.01f));
		}
		public void Stop() { m_Looping = false; m_Paused = false; m_End = double.NegativeInfinity; m_Start = double.NegativeInfinity; }
		public void Pause() { if (isPlaying) { m_Paused = true; m_PausedAt = Now; } }
		public void UnPause()
		{
			if (!m_Paused) return;
			double d = Now - m_PausedAt; m_Start += d; m_End += d; m_Paused = false;
		}
		/// <summary>
		/// This does nothing. Unity's PlayClipAtPoint creates a temporary object whose AudioSource
		/// plays the clip at that point, and the object is destroyed when the clip ends.
		/// </summary>
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { }
	}

	public partial class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
		public static bool pause { get; set; }
	}
}

namespace UnityEngine.Audio
{
	public partial class AudioMixer : Object
	{
		readonly System.Collections.Generic.Dictionary<string, float> m_Params = new System.Collections.Generic.Dictionary<string, float>();
		/// <summary>
		/// Any name is stored and true is returned. Unity returns false for a name that is not an
		/// exposed parameter of the mixer.
		/// </summary>
		public bool SetFloat(string name, float value) { m_Params[name] = value; return true; }
		public bool GetFloat(string name, out float value) { return m_Params.TryGetValue(name, out value); }
	}

	public partial class AudioMixerGroup : Object
	{
		public AudioMixer audioMixer { get; set; }
	}
}
