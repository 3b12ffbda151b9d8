// Stand-in for the engine's renderers, Material and MaterialPropertyBlock: value holders that draw nothing.
// Renderer.material gives the renderer its own copy of the shared material on first use, as the engine does.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }

	public partial class Renderer : Component
	{
		Material[] m_Shared = new Material[0];
		bool m_Own;

		public bool enabled { get; set; } = true;
		/// <summary>
		/// Checks only the enabled and active state. The engine reports whether any camera
		/// currently renders the object, so an enabled renderer that is out of view gives false
		/// there.
		/// </summary>
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		public bool receiveShadows { get; set; } = true;
		public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
		public int sortingOrder { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingLayerID { get; set; }
		/// <summary>
		/// A zero-size box at the transform position. The engine gives the world-space box around
		/// what the renderer draws.
		/// </summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public Material sharedMaterial
		{
			get { return m_Shared.Length > 0 ? m_Shared[0] : null; }
			set { if (m_Shared.Length == 0) m_Shared = new Material[1]; m_Shared[0] = value; m_Own = false; }
		}
		public Material[] sharedMaterials { get { return (Material[])m_Shared.Clone(); } set { m_Shared = value != null ? (Material[])value.Clone() : new Material[0]; m_Own = false; } }
		public Material material
		{
			get { var m = materials; return m.Length > 0 ? m[0] : null; }
			set { sharedMaterial = value; m_Own = true; }
		}
		public Material[] materials
		{
			get
			{
				if (m_Shared.Length == 0) m_Shared = new[] { new Material((Shader)null) };
				if (!m_Own)
				{
					for (int i = 0; i < m_Shared.Length; i++) m_Shared[i] = m_Shared[i] != null ? new Material(m_Shared[i]) : new Material((Shader)null);
					m_Own = true;
				}
				return (Material[])m_Shared.Clone();
			}
			set { sharedMaterials = value; m_Own = true; }
		}

		MaterialPropertyBlock m_Block;
		public void SetPropertyBlock(MaterialPropertyBlock b) { m_Block = b == null ? null : b.Copy(); }
		public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.CopyFrom(m_Block); }
	}

	public partial class MeshRenderer : Renderer { }
	public partial class SkinnedMeshRenderer : Renderer
	{
		public bool updateWhenOffscreen { get; set; }
		public Transform rootBone { get; set; }
	}
	public partial class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public bool emitting { get; set; } = true;
		public bool autodestruct { get; set; }
		public void Clear() { }
	}
	public partial class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
	}

	/// <summary>Named shader values kept in dictionaries.</summary>
	public partial class Material : Object
	{
		readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
		readonly HashSet<string> m_Keywords = new HashSet<string>();

		Material() { } // blank placeholder for unset inspector fields
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			if (source == null) return;
			shader = source.shader; renderQueue = source.renderQueue; name = source.name;
			foreach (var kv in source.m_Values) m_Values[kv.Key] = kv.Value;
			foreach (var k in source.m_Keywords) m_Keywords.Add(k);
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		T Get<T>(string n, T d) { object v; return m_Values.TryGetValue(n, out v) && v is T ? (T)v : d; }
		/// <summary>
		/// Answers true for any name. The engine returns whether the material's shader declares
		/// that property.
		/// </summary>
		public bool HasProperty(string name) { return true; }
		public void SetColor(string name, Color c) { m_Values[name] = c; }
		public Color GetColor(string name) { return Get(name, Color.white); }
		public void SetFloat(string name, float f) { m_Values[name] = f; }
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetInt(string name, int i) { m_Values[name] = (float)i; }
		public int GetInt(string name) { return (int)Get(name, 0f); }
		public void SetVector(string name, Vector4 v) { m_Values[name] = v; }
		public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
		public void SetTexture(string name, Texture t) { m_Values[name] = t; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
		public void EnableKeyword(string k) { m_Keywords.Add(k); }
		public void DisableKeyword(string k) { m_Keywords.Remove(k); }
		public bool IsKeywordEnabled(string k) { return m_Keywords.Contains(k); }
	}

	public sealed partial class MaterialPropertyBlock
	{
		Dictionary<string, object> m_Values = new Dictionary<string, object>();
		internal MaterialPropertyBlock Copy() { return new MaterialPropertyBlock { m_Values = new Dictionary<string, object>(m_Values) }; }
		internal void CopyFrom(MaterialPropertyBlock b) { m_Values = b == null ? new Dictionary<string, object>() : new Dictionary<string, object>(b.m_Values); }
		T Get<T>(string n, T d) { object v; return m_Values.TryGetValue(n, out v) && v is T ? (T)v : d; }
		public bool isEmpty { get { return m_Values.Count == 0; } }
		public void Clear() { m_Values.Clear(); }
		public void SetColor(string name, Color c) { m_Values[name] = c; }
		public Color GetColor(string name) { return Get(name, Color.clear); }
		public void SetFloat(string name, float f) { m_Values[name] = f; }
		public float GetFloat(string name) { return Get(name, 0f); }
		public void SetVector(string name, Vector4 v) { m_Values[name] = v; }
		public Vector4 GetVector(string name) { return Get(name, Vector4.zero); }
		public void SetTexture(string name, Texture t) { m_Values[name] = t; }
		public Texture GetTexture(string name) { return Get<Texture>(name, null); }
	}
}
