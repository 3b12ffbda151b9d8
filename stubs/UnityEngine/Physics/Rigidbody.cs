// Stand-in for the engine's Rigidbody and CharacterController. A non-kinematic body moves each frame by its velocity
// (gravity and forces added), swept against the scene's solid colliders: on impact it stops there and gets
// OnCollisionEnter. A kinematic body moves only through MovePosition. Other settings are held.
using System;

namespace UnityEngine
{
	public partial class Rigidbody : Component
	{
		public Rigidbody() { PhysicsWorld.Hook(); }

		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public bool detectCollisions { get; set; } = true;
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		internal Vector3 m_Push;      // velocity change waiting for the next step
		internal Vector3 m_Force;     // force (per second) waiting for the next step
		internal Collider m_Contact;  // what the body rests on, so OnCollisionEnter is sent once per contact

		public void MovePosition(Vector3 p) { transform.position = p; }
		public void AddForce(Vector3 f, ForceMode mode = ForceMode.Force)
		{
			switch (mode)
			{
				// a force added in a FixedUpdate pass acts for that physics step only
				case ForceMode.Force: if (Time.s_InFixed) m_Push += f / mass * Time.fixedDeltaTime; else m_Force += f / mass; break;
				case ForceMode.Acceleration: if (Time.s_InFixed) m_Push += f * Time.fixedDeltaTime; else m_Force += f; break;
				case ForceMode.Impulse: m_Push += f / mass; break;
				default: m_Push += f; break;
			}
		}
		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }
	}

	public partial class CharacterController : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public float slopeLimit = 45f;
		public float stepOffset = 0.3f;
		public float skinWidth = 0.08f;
		public bool isGrounded { get; private set; }
		public Vector3 velocity { get; private set; }
		public CollisionFlags collisionFlags { get; private set; }

		internal override bool Round(out Vector3 a, out Vector3 b, out float r)
		{
			Vector3 s = transform.lossyScale, c = transform.TransformPoint(center);
			r = radius * MaxAbs(s.x, s.z);
			float half = Math.Max(height * Math.Abs(s.y) * 0.5f - r, 0f);
			a = c - Vector3.up * half; b = c + Vector3.up * half;
			return true;
		}
		public override Bounds bounds
		{
			get { Vector3 a, b; float r; Round(out a, out b, out r); var bb = new Bounds(a, Vector3.one * r * 2f); bb.Encapsulate(new Bounds(b, Vector3.one * r * 2f)); return bb; }
		}
		public override Vector3 ClosestPoint(Vector3 p) { return PhysicsWorld.ClosestOnRound(this, p); }
		internal override bool Inside(Vector3 p) { return PhysicsWorld.InsideRound(this, p); }
		internal override bool Intersect(Vector3 o, Vector3 d, out float t, out Vector3 n) { return PhysicsWorld.RayRound(this, o, d, out t, out n); }

		/// <summary>Moves by motion; a solid collider under the feet stops a downward move on its surface.</summary>
		public CollisionFlags Move(Vector3 motion)
		{
			Vector3 start = transform.position, p = start + motion;
			float foot = (transform.TransformPoint(center) - start).y - height * Math.Abs(transform.lossyScale.y) * 0.5f;
			Vector3 from = new Vector3(p.x, start.y + foot + stepOffset, p.z);
			float reach = stepOffset + Math.Max(0f, -motion.y) + skinWidth;
			RaycastHit hit;
			isGrounded = PhysicsWorld.Sweep(from, Vector3.down, reach, this, null, out hit);
			if (isGrounded && motion.y <= 0f) p.y = hit.point.y - foot;
			transform.position = p;
			float dt = Time.deltaTime;
			velocity = dt > 0f ? (p - start) / dt : Vector3.zero;
			collisionFlags = isGrounded ? CollisionFlags.Below : CollisionFlags.None;
			return collisionFlags;
		}
	}
}
