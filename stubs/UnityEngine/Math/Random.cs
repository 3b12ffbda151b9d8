// Stand-in for the engine's Random: seeded pseudo-random numbers with the engine's range rules
// (int Range excludes max, float Range includes both ends).
namespace UnityEngine
{
	public static partial class Random
	{
		static int s_Seed = System.Environment.TickCount;
		static System.Random s_Rng = new System.Random(s_Seed);

		/// <summary>
		/// The same seed gives a different sequence here than in Unity, because the numbers come
		/// from System.Random instead of Unity's own generator.
		/// </summary>
		public static void InitState(int seed) { s_Seed = seed; s_Rng = new System.Random(seed); }
		[System.Obsolete("Use InitState")]
		public static int seed { get { return s_Seed; } set { InitState(value); } }

		/// <summary>In [0, 1], both ends included.</summary>
		public static float value { get { return s_Rng.Next(0, 0x1000001) / (float)0x1000000; } }

		public static float Range(float min, float max) { return min + (max - min) * value; }
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			return min < max ? min + s_Rng.Next(max - min) : min - s_Rng.Next(min - max);
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				double a = s_Rng.NextDouble() * 2 * System.Math.PI, r = System.Math.Sqrt(s_Rng.NextDouble());
				return new Vector2((float)(r * System.Math.Cos(a)), (float)(r * System.Math.Sin(a)));
			}
		}
		public static Vector3 onUnitSphere
		{
			get
			{
				double z = s_Rng.NextDouble() * 2 - 1, a = s_Rng.NextDouble() * 2 * System.Math.PI, r = System.Math.Sqrt(1 - z * z);
				return new Vector3((float)(r * System.Math.Cos(a)), (float)(r * System.Math.Sin(a)), (float)z);
			}
		}
		public static Vector3 insideUnitSphere { get { return onUnitSphere * (float)System.Math.Pow(s_Rng.NextDouble(), 1.0 / 3.0); } }
	}
}
