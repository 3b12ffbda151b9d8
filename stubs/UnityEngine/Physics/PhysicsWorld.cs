// Stand-in for the engine's physics step (not public API): run at the start of each frame through
// FrameLoop.BeforeFrame. It moves non-kinematic rigidbodies, sends OnCollisionEnter on impact, and sends
// OnTriggerEnter/OnTriggerExit for trigger overlaps (as the engine: a Rigidbody or CharacterController on either side).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	internal static partial class PhysicsWorld
	{
		static bool s_Hooked;
		static int s_Frame = -1, s_Made = -1;
		static Collider[] s_All = new Collider[0];
		static HashSet<Tuple<Collider, Collider>> s_Pairs = new HashSet<Tuple<Collider, Collider>>();

		internal static void Hook()
		{
			if (s_Hooked) return;
			s_Hooked = true;
			FrameLoop.BeforeFrame += Step;
		}

		static Collider[] All()
		{
			if (s_Frame != Time.frameCount || s_Made != Collider.s_Created)
			{
				s_All = Object.FindObjectsOfType<Collider>();
				s_Frame = Time.frameCount; s_Made = Collider.s_Created;
			}
			return s_All;
		}

		internal static IEnumerable<Collider> Query(int layerMask, QueryTriggerInteraction q)
		{
			bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && Physics.queriesHitTriggers);
			foreach (var c in All())
				if (c.Live && (triggers || !c.isTrigger) && ((1 << c.gameObject.layer) & layerMask) != 0) yield return c;
		}

		/// <summary>Nearest solid hit along a ray, skipping the colliders of one body.</summary>
		internal static bool Sweep(Vector3 o, Vector3 d, float dist, Collider self, Rigidbody body, out RaycastHit best)
		{
			best = default(RaycastHit);
			bool found = false;
			var ray = new Ray(o, d);
			foreach (var c in Query(Physics.AllLayers, QueryTriggerInteraction.Ignore))
			{
				if (c == self || (body != null && c.attachedRigidbody == body)) continue;
				RaycastHit h;
				if (c.Raycast(ray, out h, dist) && (!found || h.distance < best.distance)) { best = h; found = true; }
			}
			return found;
		}

		/// <summary>
		/// Runs once per rendered frame using Time.deltaTime, unlike the engine, which steps
		/// physics at its fixed timestep. Only OnCollisionEnter, OnTriggerEnter and OnTriggerExit
		/// are sent, never the engine's Stay or collision Exit messages.
		/// </summary>
		static void Step()
		{
			float dt = Time.deltaTime;
			if (dt > 0f) foreach (var rb in Object.FindObjectsOfType<Rigidbody>()) Move(rb, dt);
			Triggers();
		}

		static void Move(Rigidbody rb, float dt)
		{
			if (rb == null || !rb.gameObject.activeInHierarchy || rb.isKinematic) return;
			// Drag and angularVelocity are never applied here, unlike the engine, which damps
			// velocity by drag and turns bodies by their angular velocity.
			Vector3 v = rb.velocity + rb.m_Push + rb.m_Force * dt;
			if (rb.useGravity) v += Physics.gravity * dt;
			rb.m_Push = rb.m_Force = Vector3.zero;
			rb.velocity = v;
			Vector3 step = v * dt;
			float len = step.magnitude;
			if (len < 1e-7f) return;
			Vector3 p = rb.transform.position;
			RaycastHit hit;
			// The sweep is one ray from the body's position, not the engine's sweep of its
			// collider's shape. So a body stops only when that point reaches a surface, and it
			// stops dead with no bounce or sliding.
			if (rb.detectCollisions && Sweep(p, step, len, null, rb, out hit))
			{
				rb.transform.position = hit.point;
				rb.velocity = Vector3.zero;
				if (hit.collider == rb.m_Contact) return;
				rb.m_Contact = hit.collider;
				Collider own = rb.GetComponentInChildren<Collider>();
				var contact = new ContactPoint { point = hit.point, normal = hit.normal, thisCollider = own, otherCollider = hit.collider };
				rb.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = hit.collider, relativeVelocity = v, contacts = new[] { contact } }, SendMessageOptions.DontRequireReceiver);
				if (hit.collider != null && hit.collider.gameObject != null)
				{
					var back = new ContactPoint { point = hit.point, normal = -hit.normal, thisCollider = hit.collider, otherCollider = own };
					hit.collider.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = own, relativeVelocity = -v, contacts = new[] { back } }, SendMessageOptions.DontRequireReceiver);
				}
			}
			else
			{
				rb.transform.position = p + step;
				rb.m_Contact = null;
			}
		}

		static void Triggers()
		{
			var all = new List<Collider>();
			foreach (var c in All()) if (c.Live) all.Add(c);
			var now = new HashSet<Tuple<Collider, Collider>>();
			foreach (var t in all)
			{
				if (!t.isTrigger) continue;
				foreach (var o in all)
				{
					if (o == t || o.gameObject == t.gameObject) continue;
					if (o.isTrigger && (o.m_Serial < t.m_Serial || (o.m_Serial == t.m_Serial && o.GetHashCode() < t.GetHashCode()))) continue;
					Rigidbody rt = t.attachedRigidbody, ro = o.attachedRigidbody;
					if (rt == null && ro == null && !(o is CharacterController) && !(t is CharacterController)) continue;
					if (rt != null && rt == ro) continue;
					if (Overlap(t, o)) now.Add(Tuple.Create(t, o));
				}
			}
			foreach (var p in now) if (!s_Pairs.Contains(p)) Send(p, "OnTriggerEnter");
			foreach (var p in s_Pairs) if (!now.Contains(p) && p.Item1.Live && p.Item2.Live) Send(p, "OnTriggerExit");
			s_Pairs = now;
		}

		static void Send(Tuple<Collider, Collider> p, string message)
		{
			if (p.Item1.Live) p.Item1.gameObject.SendMessage(message, p.Item2, SendMessageOptions.DontRequireReceiver);
			if (p.Item2.Live && p.Item1 != null) p.Item2.gameObject.SendMessage(message, p.Item1, SendMessageOptions.DontRequireReceiver);
		}

		internal static bool Overlap(Collider x, Collider y)
		{
			Vector3 a, b, c, d; float r, s;
			bool rx = x.Round(out a, out b, out r), ry = y.Round(out c, out d, out s);
			if (!x.bounds.Intersects(y.bounds)) return false;
			if (rx && ry) return SegSegDistance(a, b, c, d) <= r + s;
			// Two colliders that are not round count as overlapping as soon as their axis-aligned
			// bounds meet. This is looser than the engine's exact shape test for rotated boxes.
			if (!rx && !ry) return true;
			if (!rx) { var t = x; x = y; y = t; y.Round(out c, out d, out s); x.Round(out a, out b, out r); }
			// x is round, y is a box: walk to the closest pair of points between x's core segment and y.
			Vector3 p = (a + b) * 0.5f;
			for (int i = 0; i < 4; i++) p = OnSegment(a, b, y.ClosestPoint(p));
			return (y.ClosestPoint(p) - p).sqrMagnitude <= r * r;
		}

		internal static Vector3 OnSegment(Vector3 a, Vector3 b, Vector3 p)
		{
			Vector3 ab = b - a; float l = ab.sqrMagnitude;
			return l < 1e-12f ? a : a + ab * Mathf.Clamp01(Vector3.Dot(p - a, ab) / l);
		}

		internal static float SegSegDistance(Vector3 p1, Vector3 q1, Vector3 p2, Vector3 q2)
		{
			Vector3 d1 = q1 - p1, d2 = q2 - p2, r = p1 - p2;
			float a = d1.sqrMagnitude, e = d2.sqrMagnitude, f = Vector3.Dot(d2, r), s, t;
			if (a < 1e-12f && e < 1e-12f) return r.magnitude;
			if (a < 1e-12f) { s = 0f; t = Mathf.Clamp01(f / e); }
			else
			{
				float c = Vector3.Dot(d1, r);
				if (e < 1e-12f) { t = 0f; s = Mathf.Clamp01(-c / a); }
				else
				{
					float b = Vector3.Dot(d1, d2), den = a * e - b * b;
					s = den > 1e-12f ? Mathf.Clamp01((b * f - c * e) / den) : 0f;
					t = (b * s + f) / e;
					if (t < 0f) { t = 0f; s = Mathf.Clamp01(-c / a); }
					else if (t > 1f) { t = 1f; s = Mathf.Clamp01((b - c) / a); }
				}
			}
			return ((p1 + d1 * s) - (p2 + d2 * t)).magnitude;
		}

		internal static Vector3 ClosestOnRound(Collider c, Vector3 p)
		{
			Vector3 a, b; float r; c.Round(out a, out b, out r);
			Vector3 q = OnSegment(a, b, p), d = p - q;
			return d.sqrMagnitude <= r * r ? p : q + d.normalized * r;
		}

		internal static bool InsideRound(Collider c, Vector3 p)
		{
			Vector3 a, b; float r; c.Round(out a, out b, out r);
			return (p - OnSegment(a, b, p)).magnitude < r - 1e-4f;
		}

		/// <summary>Ray against a capsule (a sphere when both ends meet): the nearest of the side and the two caps.</summary>
		internal static bool RayRound(Collider c, Vector3 o, Vector3 d, out float t, out Vector3 n)
		{
			Vector3 a, b; float r; c.Round(out a, out b, out r);
			t = float.MaxValue; n = Vector3.up;
			Vector3 ba = b - a, oa = o - a;
			float baba = Vector3.Dot(ba, ba), bard = Vector3.Dot(ba, d), baoa = Vector3.Dot(ba, oa);
			float k2 = baba - bard * bard;
			if (baba > 1e-12f && k2 > 1e-9f)
			{
				float k1 = baba * Vector3.Dot(oa, d) - baoa * bard, k0 = baba * oa.sqrMagnitude - baoa * baoa - r * r * baba;
				float h = k1 * k1 - k2 * k0;
				if (h >= 0f)
				{
					float tc = (-k1 - (float)Math.Sqrt(h)) / k2, y = baoa + tc * bard;
					if (tc >= 0f && y > 0f && y < baba) t = tc;
				}
			}
			Cap(a, r, o, d, ref t); Cap(b, r, o, d, ref t);
			if (t == float.MaxValue) return false;
			Vector3 p = o + d * t;
			n = (p - OnSegment(a, b, p)).normalized;
			return true;
		}

		static void Cap(Vector3 c, float r, Vector3 o, Vector3 d, ref float t)
		{
			Vector3 oc = o - c;
			float b = Vector3.Dot(oc, d), h = b * b - (oc.sqrMagnitude - r * r);
			if (h < 0f) return;
			float tc = -b - (float)Math.Sqrt(h);
			if (tc >= 0f && tc < t) t = tc;
		}
	}
}
