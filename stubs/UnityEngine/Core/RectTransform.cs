// Stand-in for the engine's RectTransform: anchors, pivot and size held as values; anchoredPosition maps onto localPosition.
namespace UnityEngine
{
	public partial class RectTransform : Transform
	{
		public enum Axis { Horizontal = 0, Vertical = 1 }

		Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f), m_AnchorMax = new Vector2(0.5f, 0.5f), m_SizeDelta = new Vector2(100f, 100f), m_Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchorMin { get { return m_AnchorMin; } set { m_AnchorMin = value; } }
		public Vector2 anchorMax { get { return m_AnchorMax; } set { m_AnchorMax = value; } }
		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }
		/// <summary>
		/// anchoredPosition simply mirrors localPosition in this stub, while Unity measures it from
		/// the anchor reference point, so the two differ unless the anchors sit at the parent's
		/// pivot.
		/// </summary>
		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		public Vector3 anchoredPosition3D { get { return localPosition; } set { localPosition = value; } }

		// Size: the parent's size over the anchor span plus sizeDelta.
		Vector2 Size
		{
			get
			{
				Vector2 ps = m_Parent is RectTransform p ? p.Size : Vector2.zero;
				return new Vector2(ps.x * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x, ps.y * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y);
			}
		}
		public Rect rect { get { Vector2 s = Size; return new Rect(-m_Pivot.x * s.x, -m_Pivot.y * s.y, s.x, s.y); } }

		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			Vector2 ps = m_Parent is RectTransform p ? p.Size : Vector2.zero;
			int i = (int)axis;
			Vector2 sd = m_SizeDelta;
			sd[i] = size - ps[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
			m_SizeDelta = sd;
		}
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
		}
		public void ForceUpdateRectTransforms() { }
	}
}
