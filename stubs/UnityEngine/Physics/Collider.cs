// Stand-in for the engine's colliders (Collider, BoxCollider, SphereCollider, CapsuleCollider): shapes in world space
// that Physics queries, trigger tests and rigidbody sweeps use. Shapes follow the transform (position, rotation, scale).
using System;

namespace UnityEngine
{
	public partial class Collider : Component
	{
		internal static int s_Created;
		internal readonly int m_Serial;
		public Collider() { m_Serial = ++s_Created; PhysicsWorld.Hook(); }

		public bool enabled { get; set; } = true;
		public bool isTrigger;
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		internal bool Live { get { return this != null && enabled && gameObject.activeInHierarchy; } }
		/// <summary>Nearest point of the shape to p (p itself when inside).</summary>
		public virtual Vector3 ClosestPoint(Vector3 p) { return transform.position; }
		/// <summary>Ray against the shape: distance along the unit direction and the surface normal.</summary>
		internal virtual bool Intersect(Vector3 o, Vector3 d, out float t, out Vector3 n) { t = 0; n = Vector3.up; return false; }
		internal virtual bool Inside(Vector3 p) { return false; }

		public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
		{
			hit = default(RaycastHit);
			float t; Vector3 n;
			if (!Live || Inside(ray.origin) || !Intersect(ray.origin, ray.direction, out t, out n) || t > maxDistance) return false;
			hit = new RaycastHit { point = ray.GetPoint(t), normal = n, distance = t, collider = this };
			return true;
		}

		// Core of a round shape (sphere: a point; capsule: a segment) with its radius; boxes have none.
		internal virtual bool Round(out Vector3 a, out Vector3 b, out float r) { a = b = Vector3.zero; r = 0; return false; }

		internal static float MaxAbs(float x, float y) { return Math.Max(Math.Abs(x), Math.Abs(y)); }
	}

	public partial class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds
		{
			get
			{
				var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
				Vector3 e = size * 0.5f;
				for (int i = 0; i < 8; i++)
					b.Encapsulate(transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				return b;
			}
		}
		Bounds Local { get { return new Bounds(center, size); } }
		public override Vector3 ClosestPoint(Vector3 p) { return transform.TransformPoint(Local.ClosestPoint(transform.InverseTransformPoint(p))); }
		internal override bool Inside(Vector3 p)
		{
			Vector3 l = transform.InverseTransformPoint(p) - center, e = size * 0.5f;
			return Math.Abs(l.x) < e.x - 1e-4f && Math.Abs(l.y) < e.y - 1e-4f && Math.Abs(l.z) < e.z - 1e-4f;
		}
		internal override bool Intersect(Vector3 o, Vector3 d, out float t, out Vector3 n)
		{
			n = Vector3.up;
			// An affine map keeps the ray parameter, so t found in local space is the world distance.
			Vector3 lo = transform.InverseTransformPoint(o), ld = transform.InverseTransformPoint(o + d) - lo;
			if (!Local.IntersectRay(new Ray(lo, ld), out t)) return false;
			t /= ld.magnitude;
			Vector3 q = lo + ld * t - center, e = size * 0.5f;
			int axis = 0; float best = float.MaxValue;
			for (int i = 0; i < 3; i++) { float g = Math.Abs(Math.Abs(q[i]) - e[i]); if (g < best) { best = g; axis = i; } }
			Vector3 ln = Vector3.zero; ln[axis] = q[axis] >= 0 ? 1f : -1f;
			n = transform.TransformDirection(ln).normalized;
			return true;
		}
	}

	public partial class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;

		internal float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Math.Max(MaxAbs(s.x, s.y), Math.Abs(s.z)); } }
		public override Bounds bounds { get { float r = WorldRadius; return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2f); } }
		internal override bool Round(out Vector3 a, out Vector3 b, out float r) { a = b = transform.TransformPoint(center); r = WorldRadius; return true; }
		public override Vector3 ClosestPoint(Vector3 p) { return PhysicsWorld.ClosestOnRound(this, p); }
		internal override bool Inside(Vector3 p) { return PhysicsWorld.InsideRound(this, p); }
		internal override bool Intersect(Vector3 o, Vector3 d, out float t, out Vector3 n) { return PhysicsWorld.RayRound(this, o, d, out t, out n); }
	}

	public partial class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		/// <summary>Axis of the capsule: 0 = X, 1 = Y, 2 = Z.</summary>
		public int direction = 1;

		internal override bool Round(out Vector3 a, out Vector3 b, out float r)
		{
			Vector3 s = transform.lossyScale, axis = Vector3.zero;
			axis[direction] = 1f;
			float along = Math.Abs(s[direction]);
			r = radius * (direction == 0 ? MaxAbs(s.y, s.z) : direction == 1 ? MaxAbs(s.x, s.z) : MaxAbs(s.x, s.y));
			float half = Math.Max(height * along * 0.5f - r, 0f);
			Vector3 c = transform.TransformPoint(center), w = transform.TransformDirection(axis).normalized * half;
			a = c - w; b = c + w;
			return true;
		}
		public override Bounds bounds
		{
			get
			{
				Vector3 a, b; float r; Round(out a, out b, out r);
				var bb = new Bounds(a, Vector3.one * r * 2f); bb.Encapsulate(new Bounds(b, Vector3.one * r * 2f));
				return bb;
			}
		}
		public override Vector3 ClosestPoint(Vector3 p) { return PhysicsWorld.ClosestOnRound(this, p); }
		internal override bool Inside(Vector3 p) { return PhysicsWorld.InsideRound(this, p); }
		internal override bool Intersect(Vector3 o, Vector3 d, out float t, out Vector3 n) { return PhysicsWorld.RayRound(this, o, d, out t, out n); }
	}

	/// <summary>Ray hit data, as the engine's.</summary>
	public partial struct RaycastHit
	{
		public Vector3 point;
		public Vector3 normal;
		public float distance;
		public Collider collider { get; set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
	[Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

	public partial struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
		public Collider thisCollider { get; internal set; }
		public Collider otherCollider { get; internal set; }
		/// <summary>
		/// Always 0 in this stub. The engine reports the distance between the shapes at the
		/// contact.
		/// </summary>
		public float separation { get { return 0f; } }
	}

	/// <summary>What OnCollisionEnter receives: the other body seen from the receiver.</summary>
	public partial class Collision
	{
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Vector3 relativeVelocity { get; internal set; }
		public ContactPoint[] contacts { get; internal set; }
		/// <summary>
		/// Always zero in this stub. The engine gives the total impulse applied to resolve the
		/// collision.
		/// </summary>
		public Vector3 impulse { get { return Vector3.zero; } }
	}
}
