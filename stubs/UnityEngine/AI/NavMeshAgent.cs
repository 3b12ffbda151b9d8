// Stand-in for the engine's NavMeshAgent: walks a straight line to its destination at its speed, turning the
// transform toward its heading at angularSpeed. Agents are ticked from FrameLoop.BeforeFrame with Time.deltaTime.
// An enabled agent on an active object is always on the (flat, unbounded) navigation mesh.
using System;

namespace UnityEngine.AI
{
	public partial class NavMeshAgent : Behaviour
	{
		static bool s_Hooked;
		public NavMeshAgent()
		{
			if (s_Hooked) return;
			s_Hooked = true;
			FrameLoop.BeforeFrame += TickAll;
		}

		Vector3 m_Destination;
		bool m_HasPath, m_HasNext;
		Vector3 m_Next;
		readonly NavMeshPath m_Path = new NavMeshPath();

		public float speed { get; set; } = 3.5f;
		public float angularSpeed { get; set; } = 120f;
		public float acceleration { get; set; } = 8f;
		public float stoppingDistance { get; set; }
		public bool autoBraking { get; set; } = true;
		public bool autoRepath { get; set; } = true;
		public bool isStopped { get; set; }
		public bool updatePosition { get; set; } = true;
		public bool updateRotation { get; set; } = true;
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public float baseOffset { get; set; }
		public int avoidancePriority { get; set; } = 50;
		public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
		public int areaMask { get; set; } = NavMesh.AllAreas;
		public Vector3 velocity { get; set; }
		/// <summary>
		/// This is always false here because the path exists as soon as SetDestination returns. In
		/// Unity the path is computed over later frames, so pathPending can be true right after
		/// SetDestination.
		/// </summary>
		public bool pathPending { get { return false; } }
		public bool hasPath { get { return m_HasPath; } }
		public bool isOnNavMesh { get { return isActiveAndEnabled; } }
		public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathComplete; } }

		public Vector3 nextPosition
		{
			get { return m_HasNext && !updatePosition ? m_Next : transform.position; }
			set { m_Next = value; m_HasNext = true; if (updatePosition) transform.position = value; }
		}
		Vector3 Position { get { return m_HasNext && !updatePosition ? m_Next : transform.position; } }

		public Vector3 destination
		{
			get { return m_HasPath ? m_Destination : Position; }
			set { SetDestination(value); }
		}
		public bool SetDestination(Vector3 target)
		{
			if (!isOnNavMesh) { Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh."); return false; }
			m_Destination = target;
			m_HasPath = true;
			return true;
		}
		public float remainingDistance { get { return m_HasPath ? Vector3.Distance(Position, m_Destination) : 0f; } }
		public Vector3 desiredVelocity
		{
			get
			{
				if (!m_HasPath || isStopped) return Vector3.zero;
				Vector3 d = m_Destination - Position;
				return d.sqrMagnitude > stoppingDistance * stoppingDistance && d.sqrMagnitude > 1e-8f ? d.normalized * speed : Vector3.zero;
			}
		}
		public NavMeshPath path
		{
			get { m_Path.corners = m_HasPath ? new[] { Position, m_Destination } : new Vector3[0]; return m_Path; }
			set { if (value != null && value.corners.Length > 0) SetDestination(value.corners[value.corners.Length - 1]); }
		}
		public bool SetPath(NavMeshPath p) { path = p; return m_HasPath; }
		public bool CalculatePath(Vector3 target, NavMeshPath p) { return NavMesh.CalculatePath(Position, target, areaMask, p); }

		public void Stop() { isStopped = true; velocity = Vector3.zero; }
		public void Resume() { isStopped = false; }
		public void ResetPath() { m_HasPath = false; velocity = Vector3.zero; }
		public bool Warp(Vector3 p) { m_Next = p; m_HasNext = false; transform.position = p; velocity = Vector3.zero; return true; }
		public void Move(Vector3 offset) { nextPosition = Position + offset; }

		static void TickAll()
		{
			float dt = Time.deltaTime;
			if (dt <= 0f) return;
			foreach (var a in Object.FindObjectsOfType<NavMeshAgent>())
				if (a != null && a.isActiveAndEnabled) a.Tick(dt);
		}

		void Tick(float dt)
		{
			Vector3 p = Position;
			if (!m_HasPath || isStopped) { velocity = Vector3.zero; return; }
			Vector3 d = m_Destination - p;
			float dist = d.magnitude;
			if (dist <= Math.Max(stoppingDistance, 1e-4f)) { velocity = Vector3.zero; return; }
			// The agent moves at full speed from its first tick and stops dead; acceleration,
			// autoBraking and avoidance settings are ignored. Unity's agent speeds up and slows
			// down by its acceleration.
			float step = Math.Min(speed * dt, dist - stoppingDistance);
			velocity = d / dist * speed;
			Vector3 np = p + d / dist * step;
			m_Next = np; m_HasNext = true;
			if (updatePosition) transform.position = np;
			var flat = new Vector3(d.x, 0f, d.z);
			if (updateRotation && flat.sqrMagnitude > 1e-8f)
				transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
		}
	}
}
