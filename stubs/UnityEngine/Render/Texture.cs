// Stand-in for the engine's Texture, Texture2D, RenderTexture, Sprite and Font: value holders. Texture2D keeps its
// pixels in memory and LoadImage reads the size from PNG/JPEG headers (pixels are not decoded).
using System;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14 }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, Default = 7 }
	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

	public partial class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
		public TextureWrapMode wrapMode { get; set; }
		public int anisoLevel { get; set; } = 1;
	}

	public partial class Texture2D : Texture
	{
		Color[] m_Pixels;
		public TextureFormat format { get; private set; }

		Texture2D() : this(2, 2) { } // blank placeholder for unset inspector fields
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height, format, mipChain, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipChain, bool linear)
		{
			this.width = width; this.height = height; this.format = format;
		}

		static Texture2D s_White, s_Black;
		public static Texture2D whiteTexture { get { return s_White ?? (s_White = Filled(Color.white)); } }
		public static Texture2D blackTexture { get { return s_Black ?? (s_Black = Filled(Color.black)); } }
		static Texture2D Filled(Color c) { var t = new Texture2D(4, 4); var p = t.Pixels; for (int i = 0; i < p.Length; i++) p[i] = c; return t; }

		Color[] Pixels { get { int n = Math.Max(0, width * height); if (m_Pixels == null || m_Pixels.Length != n) m_Pixels = new Color[n]; return m_Pixels; } }
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) Pixels[y * width + x] = c; }
		/// <summary>
		/// Out-of-range coordinates are clamped to the nearest edge whatever wrapMode says. The
		/// engine clamps or repeats them according to wrapMode. A texture with a zero width or
		/// height gives Color.clear here.
		/// </summary>
		public Color GetPixel(int x, int y) { return width > 0 && height > 0 ? Pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)] : Color.clear; }
		public void SetPixels(Color[] colors) { Array.Copy(colors, Pixels, Math.Min(colors.Length, Pixels.Length)); }
		public Color[] GetPixels() { return (Color[])Pixels.Clone(); }
		public void SetPixels32(Color32[] colors) { var p = Pixels; for (int i = 0; i < p.Length && i < colors.Length; i++) p[i] = colors[i]; }
		public Color32[] GetPixels32() { var p = Pixels; var r = new Color32[p.Length]; for (int i = 0; i < p.Length; i++) r[i] = p[i]; return r; }
		public void Apply() { }
		public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
		public bool Resize(int w, int h) { width = w; height = h; return true; }
		/// <summary>
		/// Leaves the pixels untouched. The engine copies the source area of the active render
		/// target into the texture at destX, destY.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }

		/// <summary>Takes the size of a PNG or JPEG image; false (texture unchanged) for anything else.</summary>
		public bool LoadImage(byte[] data, bool markNonReadable = false)
		{
			int w, h;
			if (!ImageSize(data, out w, out h)) return false;
			width = w; height = h; m_Pixels = null;
			return true;
		}

		static bool ImageSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null || d.Length < 24) return false;
			if (d[0] == 0x89 && d[1] == 0x50 && d[2] == 0x4E && d[3] == 0x47)
			{
				w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
				h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
				return w > 0 && h > 0;
			}
			if (d[0] != 0xFF || d[1] != 0xD8) return false;
			int i = 2;
			while (i + 9 < d.Length)
			{
				if (d[i] != 0xFF) { i++; continue; }
				byte m = d[i + 1];
				if (m == 0xFF) { i++; continue; }
				int len = (d[i + 2] << 8) | d[i + 3];
				if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
				{
					h = (d[i + 5] << 8) | d[i + 6];
					w = (d[i + 7] << 8) | d[i + 8];
					return w > 0 && h > 0;
				}
				i += 2 + len;
			}
			return false;
		}
	}

	public partial class RenderTexture : Texture
	{
		public static RenderTexture active { get; set; }
		RenderTexture() : this(256, 256, 24) { } // blank placeholder for unset inspector fields
		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width; this.height = height; this.depth = depth; this.format = format;
		}
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public int antiAliasing { get; set; } = 1;
		bool m_Created;
		public bool Create() { m_Created = true; return true; }
		public void Release() { m_Created = false; }
		public bool IsCreated() { return m_Created; }
	}

	public partial class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect { get { return rect; } }
		/// <summary>Pivot in pixels from the rect's bottom-left corner.</summary>
		public Vector2 pivot { get; private set; }
		public float pixelsPerUnit { get; private set; } = 100f;
		public Vector4 border { get; private set; }
		public Bounds bounds { get { return new Bounds((rect.size * 0.5f - pivot) / pixelsPerUnit, rect.size / pixelsPerUnit); } }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
		{
			return new Sprite { texture = texture, rect = rect, pivot = Vector2.Scale(pivot, rect.size), pixelsPerUnit = pixelsPerUnit };
		}
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
		{
			var s = Create(texture, rect, pivot, pixelsPerUnit); s.border = border; return s;
		}
	}
	public enum SpriteMeshType { FullRect = 0, Tight = 1 }

	public partial class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }
		public int fontSize { get; set; }
		/// <summary>
		/// Fixed to true. In the engine it depends on how the font was imported.
		/// </summary>
		public bool dynamic { get { return true; } }
	}
}
