// Stand-in for the engine's Bounds, Ray and Plane: axis-aligned boxes, rays and planes with their intersection tests.
using System;

namespace UnityEngine
{
	public partial struct Bounds
	{
		Vector3 m_Center, m_Extents;
		public Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

		public Vector3 center { get { return m_Center; } set { m_Center = value; } }
		public Vector3 extents { get { return m_Extents; } set { m_Extents = value; } }
		public Vector3 size { get { return m_Extents * 2f; } set { m_Extents = value * 0.5f; } }
		public Vector3 min { get { return m_Center - m_Extents; } set { SetMinMax(value, max); } }
		public Vector3 max { get { return m_Center + m_Extents; } set { SetMinMax(min, value); } }

		public void SetMinMax(Vector3 min, Vector3 max) { m_Extents = (max - min) * 0.5f; m_Center = min + m_Extents; }
		public void Encapsulate(Vector3 p) { SetMinMax(Vector3.Min(min, p), Vector3.Max(max, p)); }
		public void Encapsulate(Bounds b) { Encapsulate(b.min); Encapsulate(b.max); }
		public bool Contains(Vector3 p)
		{
			Vector3 a = min, b = max;
			return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z;
		}
		public bool Intersects(Bounds o)
		{
			Vector3 a = min, b = max, c = o.min, d = o.max;
			return a.x <= d.x && b.x >= c.x && a.y <= d.y && b.y >= c.y && a.z <= d.z && b.z >= c.z;
		}
		public Vector3 ClosestPoint(Vector3 p) { return Vector3.Max(min, Vector3.Min(max, p)); }

		/// <summary>Slab test; distance is 0 when the origin is inside.</summary>
		public bool IntersectRay(Ray ray, out float distance)
		{
			distance = 0f;
			double tmin = 0, tmax = double.PositiveInfinity;
			Vector3 a = min, b = max, o = ray.origin, d = ray.direction;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-9f)
				{
					if (o[i] < a[i] || o[i] > b[i]) return false;
					continue;
				}
				double t1 = (a[i] - o[i]) / d[i], t2 = (b[i] - o[i]) / d[i];
				if (t1 > t2) { double t = t1; t1 = t2; t2 = t; }
				tmin = Math.Max(tmin, t1); tmax = Math.Min(tmax, t2);
				if (tmin > tmax) return false;
			}
			distance = (float)tmin;
			return true;
		}
		public bool IntersectRay(Ray ray) { float d; return IntersectRay(ray, out d); }

		public override string ToString() { return "Center: " + m_Center + ", Extents: " + m_Extents; }
	}

	public partial struct Ray
	{
		Vector3 m_Origin, m_Direction;
		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
		public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
		public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
		public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }
		public override string ToString() { return "Origin: " + m_Origin + ", Dir: " + m_Direction; }
	}

	public partial struct Plane
	{
		Vector3 m_Normal; float m_Distance;
		public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }
		public Plane(Vector3 inNormal, float d) { m_Normal = inNormal.normalized; m_Distance = d; }
		public Plane(Vector3 a, Vector3 b, Vector3 c) { m_Normal = Vector3.Cross(b - a, c - a).normalized; m_Distance = -Vector3.Dot(m_Normal, a); }
		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public void SetNormalAndPosition(Vector3 n, Vector3 p) { m_Normal = n.normalized; m_Distance = -Vector3.Dot(m_Normal, p); }
		public float GetDistanceToPoint(Vector3 p) { return Vector3.Dot(m_Normal, p) + m_Distance; }
		public bool GetSide(Vector3 p) { return GetDistanceToPoint(p) > 0f; }
		public Vector3 ClosestPointOnPlane(Vector3 p) { return p - m_Normal * GetDistanceToPoint(p); }

		/// <summary>The engine's rule: true when the ray meets the plane in front; enter is negative when behind, 0 when parallel.</summary>
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_Normal);
			float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (Mathf.Approximately(vdot, 0f)) { enter = 0f; return false; }
			enter = ndot / vdot;
			return enter > 0f;
		}
	}
}
