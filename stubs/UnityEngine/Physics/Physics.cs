// Stand-in for the engine's Physics queries: rays, line casts and sphere overlaps tested for real against the
// live colliders of the loaded scenes (found with Object.FindObjectsOfType<Collider>, cached per frame).
// As in the engine, a ray that starts inside a collider does not hit it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Physics
	{
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);
		public static bool queriesHitTriggers = true;

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit h; return Raycast(new Ray(origin, direction), out h, maxDistance, layerMask, q);
		}
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, q);
		}
		public static bool Raycast(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit h; return Raycast(ray, out h, maxDistance, layerMask, q);
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			hitInfo = default(RaycastHit);
			bool found = false;
			foreach (var c in PhysicsWorld.Query(layerMask, q))
			{
				RaycastHit h;
				if (c.Raycast(ray, out h, maxDistance) && (!found || h.distance < hitInfo.distance)) { hitInfo = h; found = true; }
			}
			return found;
		}
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			var hits = new List<RaycastHit>();
			foreach (var c in PhysicsWorld.Query(layerMask, q)) { RaycastHit h; if (c.Raycast(ray, out h, maxDistance)) hits.Add(h); }
			return hits.ToArray();
		}
		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			return RaycastAll(new Ray(origin, direction), maxDistance, layerMask, q);
		}

		public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			RaycastHit h; return Linecast(start, end, out h, layerMask, q);
		}
		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			Vector3 d = end - start;
			return Raycast(new Ray(start, d), out hitInfo, d.magnitude, layerMask, q);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			var r = new List<Collider>();
			foreach (var c in PhysicsWorld.Query(layerMask, q)) if ((c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) r.Add(c);
			return r.ToArray();
		}
		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
		{
			foreach (var c in PhysicsWorld.Query(layerMask, q)) if ((c.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) return true;
			return false;
		}
	}
}
