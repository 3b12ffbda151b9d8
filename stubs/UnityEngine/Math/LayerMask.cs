// Stand-in for the engine's LayerMask: a 32-bit layer mask and the project's layer names.
// The engine's built-in layers keep their numbers; any other name gets the next free user layer (8..31) the first
// time it is asked for, so a scene can set `go.layer = LayerMask.NameToLayer("Ground")` and masks agree.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial struct LayerMask
	{
		static readonly string[] s_Names = new string[32];
		static LayerMask()
		{
			s_Names[0] = "Default"; s_Names[1] = "TransparentFX"; s_Names[2] = "Ignore Raycast"; s_Names[4] = "Water"; s_Names[5] = "UI";
		}

		int m_Mask;
		public int value { get { return m_Mask; } set { m_Mask = value; } }
		public static implicit operator int(LayerMask m) { return m.m_Mask; }
		public static implicit operator LayerMask(int i) { return new LayerMask { m_Mask = i }; }

		public static int NameToLayer(string name)
		{
			if (string.IsNullOrEmpty(name)) return -1;
			lock (s_Names)
			{
				for (int i = 0; i < 32; i++) if (s_Names[i] == name) return i;
				for (int i = 8; i < 32; i++) if (s_Names[i] == null) { s_Names[i] = name; return i; }
			}
			return -1;
		}
		public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? s_Names[layer] ?? "" : ""; }
		public static int GetMask(params string[] names)
		{
			int m = 0;
			if (names != null) foreach (var n in names) { int l = NameToLayer(n); if (l >= 0) m |= 1 << l; }
			return m;
		}
	}
}
