// Stand-in for the engine's PlayerPrefs: typed key/value store kept in a JSON file (PLAYERPREFS_PATH or persistentDataPath).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static partial class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}
		static Store s_Store;
		static string s_Path;
		static readonly object s_Lock = new object();

		static string FilePath
		{
			get { string p = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH"); return string.IsNullOrEmpty(p) ? Path.Combine(Application.persistentDataPath, "playerprefs.json") : p; }
		}
		static Store Data
		{
			get
			{
				if (s_Store != null && s_Path == FilePath) return s_Store;
				s_Path = FilePath; s_Store = null;
				try { s_Store = File.Exists(FilePath) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(FilePath)) : null; }
				catch (Exception e) { Debug.LogWarning("PlayerPrefs: unreadable file, starting empty: " + e.Message); }
				return s_Store = s_Store ?? new Store();
			}
		}
		static void Put<T>(Dictionary<string, T> d, string key, T value)
		{
			// Every change is written to the file at once in this stub, while Unity keeps changes
			// in memory until Save or quit.
			lock (s_Lock) { Data.ints.Remove(key); Data.floats.Remove(key); Data.strings.Remove(key); d[key] = value; Save(); }
		}

		public static void SetInt(string key, int value) { lock (s_Lock) Put(Data.ints, key, value); }
		public static void SetFloat(string key, float value) { lock (s_Lock) Put(Data.floats, key, value); }
		public static void SetString(string key, string value) { lock (s_Lock) Put(Data.strings, key, value ?? ""); }
		public static int GetInt(string key, int defaultValue = 0) { lock (s_Lock) return Data.ints.TryGetValue(key, out int v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { lock (s_Lock) return Data.floats.TryGetValue(key, out float v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { lock (s_Lock) return Data.strings.TryGetValue(key, out string v) ? v : defaultValue; }
		public static bool HasKey(string key) { lock (s_Lock) return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key); }
		public static void DeleteKey(string key) { lock (s_Lock) { Data.ints.Remove(key); Data.floats.Remove(key); Data.strings.Remove(key); Save(); } }
		public static void DeleteAll() { lock (s_Lock) { s_Store = new Store(); Save(); } }
		public static void Save()
		{
			lock (s_Lock)
			{
				string p = FilePath;
				string dir = Path.GetDirectoryName(p);
				if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
				File.WriteAllText(p, JsonSerializer.Serialize(Data));
			}
		}
	}
}
