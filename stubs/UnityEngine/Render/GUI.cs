// Stand-in for the engine's immediate-mode GUI (GUI, GUIStyle, GUIContent, GUISkin, GUIUtility) and GL:
// state holders; nothing is drawn and buttons are never pressed.
namespace UnityEngine
{
	public static partial class GUI
	{
		public static Color color { get; set; } = Color.white;
		public static Color contentColor { get; set; } = Color.white;
		public static Color backgroundColor { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static int depth { get; set; }
		public static bool enabled { get; set; } = true;
		static GUISkin s_Skin;
		public static GUISkin skin { get { return s_Skin ?? (s_Skin = new GUISkin()); } set { s_Skin = value; } }

		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
		public static void Label(Rect position, GUIContent content) { }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { }
		public static void Box(Rect position, string text) { }
		public static bool Button(Rect position, string text) { return false; }
		public static void DrawTexture(Rect position, Texture image) { }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode, bool alphaBlend = true, float imageAspect = 0f) { }
	}
	public enum ScaleMode { StretchToFill = 0, ScaleAndCrop = 1, ScaleToFit = 2 }

	public partial class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
		public Texture2D background { get; set; }
	}

	public partial class GUIStyle
	{
		public GUIStyle() { }
		/// <summary>
		/// Copies only fontSize, normal.textColor and wordWrap, so font, richText and
		/// normal.background start unset. The engine's copy constructor takes over every setting of
		/// the source style.
		/// </summary>
		public GUIStyle(GUIStyle other) { if (other != null) { fontSize = other.fontSize; normal.textColor = other.normal.textColor; wordWrap = other.wordWrap; } }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public int fontSize { get; set; }
		public Font font { get; set; }
		public bool wordWrap { get; set; }
		public bool richText { get; set; }
		/// <summary>A rough size: half the font size per character, one line high.</summary>
		public Vector2 CalcSize(GUIContent content)
		{
			float fs = fontSize > 0 ? fontSize : 13f;
			int n = content != null && content.text != null ? content.text.Length : 0;
			return new Vector2(n * fs * 0.5f + 4f, fs + 6f);
		}
	}

	public partial class GUISkin : Object
	{
		public GUIStyle label { get; set; } = new GUIStyle();
		public GUIStyle box { get; set; } = new GUIStyle();
		public GUIStyle button { get; set; } = new GUIStyle();
		public Font font { get; set; }
	}

	public partial class GUIContent
	{
		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
		public string text { get; set; } = "";
		public Texture image { get; set; }
		public string tooltip { get; set; } = "";
	}

	public static partial class GUIUtility
	{
		public static int hotControl { get; set; }
		public static int keyboardControl { get; set; }
		/// <summary>Turns GUI.matrix by angle degrees around the screen point pivot.</summary>
		public static void RotateAroundPivot(float angle, Vector2 pivot)
		{
			Vector3 p = pivot;
			GUI.matrix = Matrix4x4.TRS(p, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-p, Quaternion.identity, Vector3.one) * GUI.matrix;
		}
	}

	public static partial class GL
	{
		public static bool invertCulling { get; set; }
		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
		public static void PushMatrix() { }
		public static void PopMatrix() { }
	}
}
