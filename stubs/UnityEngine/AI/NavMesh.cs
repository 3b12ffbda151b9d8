// Stand-in for the engine's navigation mesh queries. There is no baked mesh: the whole ground counts as walkable,
// with no edges, so SamplePosition answers with the sampled point itself and NavMesh.Raycast/FindClosestEdge find nothing.
namespace UnityEngine.AI
{
	public static partial class NavMesh
	{
		public const int AllAreas = -1;

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, distance = 0f, mask = 1, hit = true };
			return maxDistance >= 0f;
		}

		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
		{
			hit = new NavMeshHit { position = targetPosition, normal = Vector3.zero, distance = Vector3.Distance(sourcePosition, targetPosition), mask = 1 };
			return false;
		}

		public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask)
		{
			hit = new NavMeshHit { position = sourcePosition, normal = Vector3.zero, distance = float.PositiveInfinity };
			return false;
		}

		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
		{
			// Any two points and any areaMask give a straight two-corner path marked complete.
			// Unity's NavMesh.CalculatePath instead routes over the baked mesh, and it can give a
			// partial or invalid path or return false.
			path.corners = new[] { sourcePosition, targetPosition };
			path.status = NavMeshPathStatus.PathComplete;
			return true;
		}
	}

	public partial struct NavMeshHit
	{
		public Vector3 position { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public int mask { get; set; }
		public bool hit { get; set; }
	}

	public enum NavMeshPathStatus { PathComplete = 0, PathPartial = 1, PathInvalid = 2 }

	public partial class NavMeshPath
	{
		internal Vector3[] corners_ = new Vector3[0];
		public Vector3[] corners { get { return corners_; } internal set { corners_ = value; } }
		public NavMeshPathStatus status { get; internal set; }
		public void ClearCorners() { corners_ = new Vector3[0]; }
	}

	public enum ObstacleAvoidanceType { NoObstacleAvoidance = 0, LowQualityObstacleAvoidance = 1, MedQualityObstacleAvoidance = 2, GoodQualityObstacleAvoidance = 3, HighQualityObstacleAvoidance = 4 }
	public enum NavMeshObstacleShape { Capsule = 0, Box = 1 }

	/// <summary>Stand-in for the engine's NavMeshObstacle: held values; agents do not steer around it.</summary>
	public partial class NavMeshObstacle : Behaviour
	{
		public NavMeshObstacleShape shape { get; set; } = NavMeshObstacleShape.Box;
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 1f;
		public bool carving { get; set; }
		public bool carveOnlyStationary { get; set; } = true;
		public Vector3 velocity { get; set; }
	}
}
