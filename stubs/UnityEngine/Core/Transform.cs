// Stand-in for the engine's Transform: parenting, children, local/world position, rotation and scale with real maths.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World = 0, Self = 1 }

	public partial class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform m_Parent;
		[NonSerialized] internal List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;
		public bool hasChanged { get; set; } = true;

		internal void MoveTo(Transform t)
		{
			t.m_Parent = m_Parent; t.m_Children = m_Children;
			t.m_LocalPosition = m_LocalPosition; t.m_LocalRotation = m_LocalRotation; t.m_LocalScale = m_LocalScale;
			if (m_Parent != null) m_Parent.m_Children[m_Parent.m_Children.IndexOf(this)] = t;
			foreach (Transform c in m_Children) c.m_Parent = t;
			m_Children = new List<Transform>(); m_Parent = null;
		}

		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_Parent) return;
			for (Transform t = p; t != null; t = t.m_Parent) if (t == this) return;
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			bool was = gameObject.activeInHierarchy;
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			m_Parent = p;
			if (p != null) p.m_Children.Add(this);
			else if (gameObject.m_Scene == 0 && !gameObject.m_Prefab) gameObject.m_Scene = SceneManagement.SceneManager.CurrentHandle();
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			hasChanged = true;
			bool now = gameObject.activeInHierarchy;
			if (was != now) FrameLoop.ActiveChanged(gameObject, now);
		}
		static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

		public Transform root { get { Transform t = this; while (t.m_Parent != null) t = t.m_Parent; return t; } }
		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index) { return m_Children[index]; }
		public IEnumerator GetEnumerator() { return m_Children.ToArray().GetEnumerator(); }
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.m_Parent) if (t == p) return true; return false; }
		public void DetachChildren() { foreach (Transform c in m_Children.ToArray()) c.SetParent(null, true); }
		/// <summary>
		/// Every root transform reports index 0 here, and SetSiblingIndex leaves roots unchanged,
		/// unlike Unity, which orders root objects within their scene.
		/// </summary>
		public int GetSiblingIndex() { return m_Parent != null ? m_Parent.m_Children.IndexOf(this) : 0; }
		public void SetSiblingIndex(int index)
		{
			if (m_Parent == null) return;
			List<Transform> l = m_Parent.m_Children;
			l.Remove(this);
			l.Insert(Math.Max(0, Math.Min(index, l.Count)), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (string part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (Transform c in t.m_Children) if (c.name == part && !c.m_Destroyed) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		public Transform FindChild(string n) { return Find(n); }

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; hasChanged = true; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; hasChanged = true; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; hasChanged = true; } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return m_Parent != null ? m_Parent.TransformPoint(m_LocalPosition) : m_LocalPosition; }
			set { localPosition = m_Parent != null ? m_Parent.InverseTransformPoint(value) : value; }
		}
		public Quaternion rotation
		{
			get { return m_Parent != null ? m_Parent.rotation * m_LocalRotation : m_LocalRotation; }
			set { localRotation = m_Parent != null ? Quaternion.Inverse(m_Parent.rotation) * value : value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return m_Parent != null ? Vector3.Scale(m_Parent.lossyScale, m_LocalScale) : m_LocalScale; } }
		public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

		public Matrix4x4 localToWorldMatrix { get { Matrix4x4 m = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale); return m_Parent != null ? m_Parent.localToWorldMatrix * m : m; } }
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 v = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
			return m_Parent != null ? m_Parent.TransformPoint(v) : v;
		}
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
			return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
		}
		public Vector3 InverseTransformPoint(float x, float y, float z) { return InverseTransformPoint(new Vector3(x, y, z)); }
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 TransformDirection(float x, float y, float z) { return TransformDirection(new Vector3(x, y, z)); }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public Vector3 InverseTransformDirection(float x, float y, float z) { return InverseTransformDirection(new Vector3(x, y, z)); }
		public Vector3 TransformVector(Vector3 v) { return TransformPoint(v) - TransformPoint(Vector3.zero); }
		public Vector3 InverseTransformVector(Vector3 v) { return InverseTransformPoint(v) - InverseTransformPoint(Vector3.zero); }

		public void Translate(Vector3 translation) { Translate(translation, Space.Self); }
		public void Translate(Vector3 translation, Space relativeTo) { position += relativeTo == Space.World ? translation : TransformDirection(translation); }
		public void Translate(float x, float y, float z, Space relativeTo = Space.Self) { Translate(new Vector3(x, y, z), relativeTo); }
		public void Translate(Vector3 translation, Transform relativeTo) { position += relativeTo != null ? relativeTo.TransformDirection(translation) : translation; }

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			Quaternion q = Quaternion.Euler(eulers);
			if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
			else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) { Rotate(new Vector3(x, y, z), relativeTo); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
		{
			if (relativeTo == Space.Self) localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
			else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
		}
		public void RotateAround(Vector3 point, Vector3 axis, float angle)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			position = point + q * (position - point);
			rotation = q * rotation;
		}
		public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
		public void LookAt(Transform target, Vector3 worldUp) { LookAt(target.position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp)
		{
			Vector3 d = worldPosition - position;
			if (d.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(d, worldUp);
		}
	}
}
