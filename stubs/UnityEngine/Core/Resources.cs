// Stand-in for the engine's Resources: builds assets through FrameLoop.Assets once per path and caches them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		public static Object Load(string path)
		{
			if (s_Cache.TryGetValue(path, out Object o) && Object.Alive(o)) return o;
			if (!FrameLoop.Assets.TryGetValue(path, out Func<Object> build))
			{
				Debug.LogWarning("Resources.Load: no asset at '" + path + "'");
				return null;
			}
			Object made = null;
			FrameLoop.RunBuild(() => made = build(), true, 0);
			s_Cache[path] = made;
			return made;
		}
		public static Object Load(string path, Type systemTypeInstance) { return As(Load(path), systemTypeInstance); }
		public static T Load<T>(string path) where T : Object { return (T)As(Load(path), typeof(T)); }

		static Object As(Object o, Type type)
		{
			if (o == null || type.IsInstanceOfType(o)) return o;
			if (o is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			return null;
		}

		/// <summary>
		/// Nothing is unloaded here and the operation comes back already finished, while Unity
		/// frees unreferenced assets asynchronously.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { isDone = true }; }
		internal static void Reset() { s_Cache.Clear(); }
	}
}
