// Stand-ins for the engine's device facades: SystemInfo, Screen, Input (the touches and mouse buttons as the device sets
// them, no keys), QualitySettings, Shader.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

	public static partial class SystemInfo
	{
		// A stable device id: DEVICE_ID if set, else a hash of the machine and user names.
		public static string deviceUniqueIdentifier
		{
			get
			{
				string id = Environment.GetEnvironmentVariable("DEVICE_ID");
				if (!string.IsNullOrEmpty(id)) return id;
				byte[] h = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
				return Convert.ToHexString(h).ToLowerInvariant();
			}
		}
		public static string deviceName { get { return Environment.MachineName; } }
		public static string deviceModel { get { return "PC"; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
		public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
		/// <summary>
		/// These graphics values are fixed in this stub, while Unity reports the actual graphics
		/// hardware.
		/// </summary>
		public static int graphicsMemorySize { get { return 1024; } }
		public static string graphicsDeviceName { get { return "None"; } }
		public static string graphicsDeviceVendor { get { return "None"; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static int maxTextureSize { get { return 4096; } }
	}

	public static partial class Screen
	{
		/// <summary>
		/// Width and height can be set in this stub, while in Unity they are read-only and follow
		/// the window or Screen.SetResolution.
		/// </summary>
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get; set; } = 96f;
		public static int sleepTimeout { get; set; } = -2;
	}

	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
	public partial struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode { None = 0, A = 97, C = 99, H = 104, S = 115, X = 120 }

	public static partial class Input
	{
		static Touch[] s_Touches = new Touch[0];
		static readonly bool[] s_Held = new bool[3];
		static readonly int[] s_Changed = { -1, -1, -1 };

		/// <summary>The touches on the screen, as the device reports them (none by default).</summary>
		public static Touch[] touches { get { return s_Touches; } set { s_Touches = value ?? new Touch[0]; } }
		public static int touchCount { get { return s_Touches.Length; } }
		public static Touch GetTouch(int index) { if (index < 0 || index >= s_Touches.Length) throw new ArgumentException("Index out of bounds."); return s_Touches[index]; }
		public static bool multiTouchEnabled { get; set; } = true;
		public static Vector3 mousePosition { get; set; }
		/// <summary>The device presses or releases a mouse button; GetMouseButtonDown/Up report the change during this frame.</summary>
		public static void SetMouseButton(int button, bool down) { s_Held[button] = down; s_Changed[button] = Time.frameCount; }
		public static bool GetMouseButton(int button) { return s_Held[button]; }
		public static bool GetMouseButtonDown(int button) { return s_Held[button] && s_Changed[button] == Time.frameCount; }
		public static bool GetMouseButtonUp(int button) { return !s_Held[button] && s_Changed[button] == Time.frameCount; }
		internal static void Reset() { s_Touches = new Touch[0]; Array.Clear(s_Held); Array.Fill(s_Changed, -1); }
		/// <summary>
		/// No key is ever reported held, pressed or released in this stub, unlike Unity, which
		/// reads the keyboard.
		/// </summary>
		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
	}


	public static partial class QualitySettings
	{
		public static int vSyncCount { get; set; }
	}

	public partial class Shader : Object
	{
		static readonly HashSet<string> s_Keywords = new HashSet<string>();
		static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
		/// <summary>
		/// Any name gives a new Shader in this stub, while Unity returns null for a shader it
		/// cannot find.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
		public static void EnableKeyword(string keyword) { s_Keywords.Add(keyword); }
		public static void DisableKeyword(string keyword) { s_Keywords.Remove(keyword); }
		public static bool IsKeywordEnabled(string keyword) { return s_Keywords.Contains(keyword); }
		public static int PropertyToID(string name)
		{
			lock (s_Ids) { if (!s_Ids.TryGetValue(name, out int id)) s_Ids[name] = id = s_Ids.Count + 1; return id; }
		}
	}
}
