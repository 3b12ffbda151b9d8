// Stand-in for the engine's ParticleSystem: no particles are simulated. Its modules are small structs that read and
// write the system's held values (as the engine's modules write through), and Play/Stop/Pause keep the play state.
namespace UnityEngine
{
	public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
	public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Circle = 10, Edge = 12 }
	public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
	public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

	public partial class ParticleSystem : Component
	{
		public partial struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode { get; set; }
			/// <summary>
			/// Here constant is stored apart from constantMax, so setting one leaves the other
			/// unchanged. In the engine both read and write the same stored value.
			/// </summary>
			public float constant { get; set; }
			public float constantMin { get; set; }
			public float constantMax { get; set; }
			public float curveMultiplier { get; set; }
			public MinMaxCurve(float constant) : this() { this.constant = constant; constantMin = constantMax = constant; }
			public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; constant = max; }
			/// <summary>
			/// Returns constant whatever the time and mode. The engine samples the curves in the
			/// curve modes.
			/// </summary>
			public float Evaluate(float time) { return constant; }
			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		public partial struct MinMaxGradient
		{
			public Color color { get; set; }
			public Color colorMin { get; set; }
			public Color colorMax { get; set; }
			public MinMaxGradient(Color color) : this() { this.color = color; colorMin = colorMax = color; }
			public MinMaxGradient(Color min, Color max) : this() { colorMin = min; colorMax = max; color = max; }
			public Color Evaluate(float time) { return color; }
			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}

		public partial struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float remainingLifetime { get; set; }
			public float startLifetime { get; set; }
			public float startSize { get; set; }
			public Color32 startColor { get; set; }
			public float rotation { get; set; }
		}

		public partial struct MainModule
		{
			readonly ParticleSystem s;
			internal MainModule(ParticleSystem s) { this.s = s; }
			public float duration { get { return s.m_Duration; } set { s.m_Duration = value; } }
			public bool loop { get { return s.m_Loop; } set { s.m_Loop = value; } }
			public bool playOnAwake { get { return s.m_PlayOnAwake; } set { s.m_PlayOnAwake = value; } }
			public int maxParticles { get { return s.m_MaxParticles; } set { s.m_MaxParticles = value; } }
			public MinMaxCurve startDelay { get { return s.m_StartDelay; } set { s.m_StartDelay = value; } }
			public MinMaxCurve startLifetime { get { return s.m_StartLifetime; } set { s.m_StartLifetime = value; } }
			public MinMaxCurve startSpeed { get { return s.m_StartSpeed; } set { s.m_StartSpeed = value; } }
			public MinMaxCurve startSize { get { return s.m_StartSize; } set { s.m_StartSize = value; } }
			public MinMaxCurve startRotation { get { return s.m_StartRotation; } set { s.m_StartRotation = value; } }
			public MinMaxGradient startColor { get { return s.m_StartColor; } set { s.m_StartColor = value; } }
			public MinMaxCurve gravityModifier { get { return s.m_Gravity; } set { s.m_Gravity = value; } }
			public float simulationSpeed { get { return s.m_SimSpeed; } set { s.m_SimSpeed = value; } }
			public ParticleSystemSimulationSpace simulationSpace { get { return s.m_Space; } set { s.m_Space = value; } }
		}

		public partial struct EmissionModule
		{
			readonly ParticleSystem s;
			internal EmissionModule(ParticleSystem s) { this.s = s; }
			public bool enabled { get { return s.m_EmissionOn; } set { s.m_EmissionOn = value; } }
			public MinMaxCurve rateOverTime { get { return s.m_Rate; } set { s.m_Rate = value; } }
			public MinMaxCurve rateOverDistance { get { return s.m_RateDist; } set { s.m_RateDist = value; } }
		}

		public partial struct ShapeModule
		{
			readonly ParticleSystem s;
			internal ShapeModule(ParticleSystem s) { this.s = s; }
			public bool enabled { get { return s.m_ShapeOn; } set { s.m_ShapeOn = value; } }
			public ParticleSystemShapeType shapeType { get { return s.m_Shape; } set { s.m_Shape = value; } }
			public float angle { get { return s.m_Angle; } set { s.m_Angle = value; } }
			public float radius { get { return s.m_Radius; } set { s.m_Radius = value; } }
			public float arc { get { return s.m_Arc; } set { s.m_Arc = value; } }
			public Vector3 scale { get { return s.m_Scale; } set { s.m_Scale = value; } }
		}

		float m_Duration = 5f, m_SimSpeed = 1f, m_Angle = 25f, m_Radius = 1f, m_Arc = 360f;
		bool m_Loop = true, m_PlayOnAwake = true, m_EmissionOn = true, m_ShapeOn = true;
		int m_MaxParticles = 1000;
		MinMaxCurve m_StartDelay, m_StartLifetime = 5f, m_StartSpeed = 5f, m_StartSize = 1f, m_StartRotation, m_Gravity, m_Rate = 10f, m_RateDist;
		MinMaxGradient m_StartColor = Color.white;
		ParticleSystemSimulationSpace m_Space;
		ParticleSystemShapeType m_Shape = ParticleSystemShapeType.Cone;
		Vector3 m_Scale = Vector3.one;
		bool? m_Playing;
		bool m_Paused;

		public MainModule main { get { return new MainModule(this); } }
		public EmissionModule emission { get { return new EmissionModule(this); } }
		public ShapeModule shape { get { return new ShapeModule(this); } }

		public float duration { get { return m_Duration; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool playOnAwake { get { return m_PlayOnAwake; } set { m_PlayOnAwake = value; } }
		public int maxParticles { get { return m_MaxParticles; } set { m_MaxParticles = value; } }
		public float emissionRate { get { return m_Rate.constant; } set { m_Rate = value; } }
		public Color startColor { get { return m_StartColor.color; } set { m_StartColor = value; } }
		public float startSize { get { return m_StartSize.constant; } set { m_StartSize = value; } }
		public float startSpeed { get { return m_StartSpeed.constant; } set { m_StartSpeed = value; } }
		public float startLifetime { get { return m_StartLifetime.constant; } set { m_StartLifetime = value; } }
		/// <summary>
		/// A plain stored value that nothing advances, since playback and Simulate do nothing here.
		/// In the engine it moves forward while the system plays.
		/// </summary>
		public float time { get; set; }
		public int particleCount { get { return 0; } }

		/// <summary>Playing from the start when playOnAwake, until Stop.</summary>
		public bool isPlaying { get { return (m_Playing ?? m_PlayOnAwake) && !m_Paused; } }
		public bool isPaused { get { return m_Paused; } }
		public bool isStopped { get { return !(m_Playing ?? m_PlayOnAwake); } }
		public bool isEmitting { get { return isPlaying; } }
		/// <summary>
		/// Follows isPlaying and ignores withChildren, so it turns false as soon as Stop is called.
		/// The engine keeps it true while any particle of the system (or of its children, when
		/// asked) is still alive.
		/// </summary>
		public bool IsAlive(bool withChildren = true) { return isPlaying; }

		void Each(bool withChildren, System.Action<ParticleSystem> a)
		{
			a(this);
			if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) if (p != this) a(p);
		}
		public void Play(bool withChildren = true) { Each(withChildren, p => { p.m_Playing = true; p.m_Paused = false; }); }
		public void Stop(bool withChildren = true) { Each(withChildren, p => { p.m_Playing = false; p.m_Paused = false; }); }
		/// <summary>
		/// stopBehavior is ignored and the call only stops. In the engine StopEmittingAndClear also
		/// removes live particles, and no particles exist here.
		/// </summary>
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior) { Stop(withChildren); }
		public void Pause(bool withChildren = true) { Each(withChildren, p => p.m_Paused = true); }
		public void Clear(bool withChildren = true) { }
		/// <summary>
		/// Does nothing, so time and the play state stay as they were. The engine advances the
		/// system by t seconds.
		/// </summary>
		public void Simulate(float t, bool withChildren = true, bool restart = true) { }
		public void Emit(int count) { }
		public int GetParticles(Particle[] particles) { return 0; }
		public void SetParticles(Particle[] particles, int size) { }
	}

}
