// Stand-in for the engine's Rect: an axis-aligned 2D rectangle (x, y = minimum corner).
using System.Globalization;

namespace UnityEngine
{
	public partial struct Rect
	{
		float m_X, m_Y, m_W, m_H;
		public Rect(float x, float y, float width, float height) { m_X = x; m_Y = y; m_W = width; m_H = height; }
		public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y) { }
		public Rect(Rect r) : this(r.x, r.y, r.width, r.height) { }

		public static Rect zero { get { return new Rect(0, 0, 0, 0); } }
		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) { return new Rect(xmin, ymin, xmax - xmin, ymax - ymin); }

		public float x { get { return m_X; } set { m_X = value; } }
		public float y { get { return m_Y; } set { m_Y = value; } }
		public float width { get { return m_W; } set { m_W = value; } }
		public float height { get { return m_H; } set { m_H = value; } }
		public Vector2 position { get { return new Vector2(m_X, m_Y); } set { m_X = value.x; m_Y = value.y; } }
		public Vector2 size { get { return new Vector2(m_W, m_H); } set { m_W = value.x; m_H = value.y; } }
		public Vector2 center { get { return new Vector2(m_X + m_W / 2f, m_Y + m_H / 2f); } set { m_X = value.x - m_W / 2f; m_Y = value.y - m_H / 2f; } }
		public Vector2 min { get { return new Vector2(xMin, yMin); } set { xMin = value.x; yMin = value.y; } }
		public Vector2 max { get { return new Vector2(xMax, yMax); } set { xMax = value.x; yMax = value.y; } }
		public float xMin { get { return m_X; } set { float old = xMax; m_X = value; m_W = old - m_X; } }
		public float yMin { get { return m_Y; } set { float old = yMax; m_Y = value; m_H = old - m_Y; } }
		public float xMax { get { return m_W + m_X; } set { m_W = value - m_X; } }
		public float yMax { get { return m_H + m_Y; } set { m_H = value - m_Y; } }

		public void Set(float x, float y, float width, float height) { m_X = x; m_Y = y; m_W = width; m_H = height; }
		public bool Contains(Vector2 p) { return p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax; }
		public bool Contains(Vector3 p) { return Contains((Vector2)p); }
		public bool Overlaps(Rect o) { return o.xMax > xMin && o.xMin < xMax && o.yMax > yMin && o.yMin < yMax; }

		public static bool operator ==(Rect a, Rect b) { return a.m_X == b.m_X && a.m_Y == b.m_Y && a.m_W == b.m_W && a.m_H == b.m_H; }
		public static bool operator !=(Rect a, Rect b) { return !(a == b); }
		public override bool Equals(object o) { return o is Rect && this == (Rect)o; }
		public override int GetHashCode() { return m_X.GetHashCode() ^ (m_W.GetHashCode() << 2) ^ (m_Y.GetHashCode() >> 2) ^ (m_H.GetHashCode() >> 1); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height); }
	}
}
