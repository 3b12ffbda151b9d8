// Stand-in for the engine's Camera: draws nothing, but converts between world, viewport and screen points with a
// real perspective (or orthographic) projection from its transform, over the Screen size (or its target texture).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
	[Flags] public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

	public partial class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public DepthTextureMode depthTextureMode { get; set; }
		public int cullingMask { get; set; } = -1;
		public int eventMask { get; set; } = -1;
		public float depth { get; set; }
		public RenderTexture targetTexture { get; set; }
		public bool allowHDR { get; set; } = true;
		public bool allowMSAA { get; set; } = true;
		public bool useOcclusionCulling { get; set; } = true;
		/// <summary>Viewport rectangle (0..1).</summary>
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		float m_Aspect = -1f;
		public float aspect { get { return m_Aspect > 0f ? m_Aspect : pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } set { m_Aspect = value; } }
		public void ResetAspect() { m_Aspect = -1f; }

		int TargetW { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		int TargetH { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public Rect pixelRect { get { Rect r = rect; return new Rect(r.x * TargetW, r.y * TargetH, r.width * TargetW, r.height * TargetH); } }
		public int pixelWidth { get { return (int)pixelRect.width; } }
		public int pixelHeight { get { return (int)pixelRect.height; } }

		/// <summary>The tagged "MainCamera" that is enabled and active.</summary>
		public static Camera main
		{
			get
			{
				foreach (var c in Object.FindObjectsOfType<Camera>())
					if (c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera")) return c;
				return null;
			}
		}
		public static Camera current { get { return main; } }
		public static Camera[] allCameras
		{
			get
			{
				var l = new List<Camera>();
				foreach (var c in Object.FindObjectsOfType<Camera>()) if (c.isActiveAndEnabled) l.Add(c);
				l.Sort((a, b) => a.depth.CompareTo(b.depth));
				return l.ToArray();
			}
		}
		public static int allCamerasCount { get { return allCameras.Length; } }

		public void Render() { }
		public delegate void CameraCallback(Camera cam);
		// Called around each camera's render; this stand-in renders nothing, so they are never called.
		public static CameraCallback onPreRender, onPostRender;

		// Half extents of the view at distance 1 (perspective) or in world units (orthographic).
		Vector2 HalfSize
		{
			get
			{
				float h = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad * 0.5f);
				return new Vector2(h * aspect, h);
			}
		}

		/// <summary>x, y in 0..1 over the viewport; z = distance in front of the camera.</summary>
		public Vector3 WorldToViewportPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			Vector2 hs = HalfSize;
			float k = orthographic ? 1f : (Math.Abs(l.z) < 1e-7f ? 1e-7f : l.z);
			return new Vector3(l.x / (k * hs.x) * 0.5f + 0.5f, l.y / (k * hs.y) * 0.5f + 0.5f, l.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector2 hs = HalfSize;
			float k = orthographic ? 1f : v.z;
			var l = new Vector3((v.x * 2f - 1f) * hs.x * k, (v.y * 2f - 1f) * hs.y * k, v.z);
			return transform.position + transform.rotation * l;
		}
		public Vector3 ViewportToScreenPoint(Vector3 v) { Rect r = pixelRect; return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z); }
		public Vector3 ScreenToViewportPoint(Vector3 s)
		{
			Rect r = pixelRect;
			return new Vector3(r.width != 0 ? (s.x - r.x) / r.width : 0f, r.height != 0 ? (s.y - r.y) / r.height : 0f, s.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }
		public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }

		/// <summary>From the near plane through the point (perspective), or straight ahead (orthographic).</summary>
		public Ray ViewportPointToRay(Vector3 v)
		{
			Vector3 o = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
			return new Ray(o, orthographic ? transform.rotation * Vector3.forward : o - transform.position);
		}
		public Ray ScreenPointToRay(Vector3 s) { return ViewportPointToRay(ScreenToViewportPoint(s)); }
	}
}
