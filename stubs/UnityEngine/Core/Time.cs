// Stand-in for the engine's Time: frame clock advanced by FrameLoop.Step (scaled and unscaled).
namespace UnityEngine
{
	public static partial class Time
	{
		static float s_Time, s_DeltaTime, s_Unscaled, s_UnscaledDelta, s_Smooth = 1f / 30f, s_LevelLoad;
		internal static bool s_InFixed;

		public static float time { get { return s_Time; } }
		public static float deltaTime { get { return s_InFixed ? fixedDeltaTime : s_DeltaTime; } }
		public static float unscaledTime { get { return s_Unscaled; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDelta; } }
		public static float smoothDeltaTime { get { return s_Smooth; } }
		/// <summary>
		/// This is the sum of the unscaled frame deltas, so it does not move within a frame, while
		/// Unity reads the real clock.
		/// </summary>
		public static float realtimeSinceStartup { get { return s_Unscaled; } }
		public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoad; } }
		public static float fixedTime { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 1f / 3f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }
		public static int renderedFrameCount { get { return frameCount; } }

		internal static void BeginFrame(float dt)
		{
			frameCount++;
			s_UnscaledDelta = dt;
			s_Unscaled += dt;
			s_DeltaTime = dt * timeScale;
			s_Time += s_DeltaTime;
			s_Smooth += (s_DeltaTime - s_Smooth) * 0.2f;
			fixedTime = s_Time;
		}
		internal static void LevelLoaded() { s_LevelLoad = s_Time; }
		internal static void Reset()
		{
			s_Time = s_DeltaTime = s_Unscaled = s_UnscaledDelta = s_LevelLoad = 0f; s_Smooth = 1f / 30f;
			frameCount = 0; timeScale = 1f; s_InFixed = false;
		}
	}
}
