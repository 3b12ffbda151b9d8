// Stand-in for the engine's SceneManager and Scene: loads scenes by running FrameLoop.Scenes builders.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public partial struct Scene
	{
		internal readonly int m_Handle;
		internal Scene(int handle) { m_Handle = handle; }
		SceneManager.Data D { get { return SceneManager.Get(m_Handle); } }
		public int handle { get { return m_Handle; } }
		public string name { get { return D?.Name; } }
		/// <summary>
		/// The path is always built from a fixed Assets/Scenes folder and the scene name, whereas
		/// Unity reports the scene asset's real project path.
		/// </summary>
		public string path { get { return D == null ? null : "Assets/Scenes/" + D.Name + ".unity"; } }
		public int buildIndex { get { return D != null ? D.BuildIndex : -1; } }
		public bool isLoaded { get { return D != null && D.Loaded; } }
		public bool IsValid() { return D != null; }
		public int rootCount { get { return GetRootGameObjects().Length; } }
		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> l = new List<GameObject>();
			foreach (GameObject go in FrameLoop.LiveObjects()) if (go.transform.parent == null && go.m_Scene == m_Handle) l.Add(go);
			return l.ToArray();
		}
		public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
		public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
		public override bool Equals(object o) { return o is Scene s && s.m_Handle == m_Handle; }
		public override int GetHashCode() { return m_Handle; }
	}

	public static partial class SceneManager
	{
		internal sealed class Data { public int Handle; public string Name; public int BuildIndex; public bool Loaded; }
		sealed class Pending { public string Name; public LoadSceneMode Mode; public AsyncOperation Op; public int Frame; }

		static readonly List<Data> s_Loaded = new List<Data>();
		static readonly List<Pending> s_Pending = new List<Pending>();
		static Data s_Active, s_DontDestroy;
		static int s_NextHandle;

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		internal static Data Get(int handle)
		{
			foreach (Data d in s_Loaded) if (d.Handle == handle) return d;
			return s_DontDestroy != null && s_DontDestroy.Handle == handle ? s_DontDestroy : null;
		}
		// The scene new root objects belong to: the active one (an untitled one before any load).
		internal static int CurrentHandle()
		{
			// Before any load, the first query makes an "Untitled" scene with build index -1 and
			// makes it active, unlike a Unity player, which starts with the first build-settings
			// scene already loaded.
			if (s_Active == null) { s_Active = new Data { Handle = ++s_NextHandle, Name = "Untitled", BuildIndex = -1, Loaded = true }; s_Loaded.Add(s_Active); }
			return s_Active.Handle;
		}
		internal static int DontDestroyHandle()
		{
			if (s_DontDestroy == null) s_DontDestroy = new Data { Handle = ++s_NextHandle, Name = "DontDestroyOnLoad", BuildIndex = -1, Loaded = true };
			return s_DontDestroy.Handle;
		}
		internal static bool IsLoading { get { return s_Pending.Count > 0; } }

		public static int sceneCount { get { return s_Loaded.Count; } }
		public static int sceneCountInSettings { get { return FrameLoop.Scenes.Count; } }
		public static Scene GetActiveScene() { return new Scene(CurrentHandle()); }
		public static Scene GetSceneAt(int index) { return new Scene(s_Loaded[index].Handle); }
		public static Scene GetSceneByName(string name)
		{
			foreach (Data d in s_Loaded) if (d.Name == name) return new Scene(d.Handle);
			return default(Scene);
		}
		public static bool SetActiveScene(Scene scene)
		{
			Data d = Get(scene.m_Handle);
			if (d == null || !s_Loaded.Contains(d)) return false;
			Scene old = GetActiveScene(); s_Active = d;
			activeSceneChanged?.Invoke(old, scene);
			return true;
		}

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
		public static void LoadScene(int sceneBuildIndex) { LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single); }
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(NameOf(sceneBuildIndex), mode); }
		public static void LoadScene(string sceneName, LoadSceneMode mode) { Queue(sceneName, mode, null); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) { return LoadSceneAsync(NameOf(sceneBuildIndex), mode); }
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			return Queue(sceneName, mode, op) ? op : null;
		}

		static string NameOf(int index)
		{
			int i = 0;
			foreach (string n in FrameLoop.Scenes.Keys) if (i++ == index) return n;
			return "#" + index;
		}
		static int IndexOf(string name)
		{
			int i = 0;
			foreach (string n in FrameLoop.Scenes.Keys) { if (n == name) return i; i++; }
			return -1;
		}
		static bool Queue(string name, LoadSceneMode mode, AsyncOperation op)
		{
			if (!FrameLoop.Scenes.ContainsKey(name))
			{
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings.");
				return false;
			}
			s_Pending.Add(new Pending { Name = name, Mode = mode, Op = op, Frame = Time.frameCount });
			return true;
		}

		// Called by FrameLoop at the start of each frame: performs the loads queued on earlier frames.
		internal static void ProcessPending()
		{
			foreach (Pending p in s_Pending.ToArray())
			{
				if (p.Frame >= Time.frameCount) continue;
				if (p.Op != null && !p.Op.allowSceneActivation) { p.Op.progress = 0.9f; continue; }
				s_Pending.Remove(p);
				Load(p.Name, p.Mode);
				if (p.Op != null) p.Op.isDone = true;
			}
		}

		static void Load(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in FrameLoop.LiveObjects())
				{
					if (go.transform.parent != null) continue;
					if (go.m_DontDestroy) { go.m_Scene = DontDestroyHandle(); continue; }
					FrameLoop.DestroyNow(go);
				}
				foreach (Data d in s_Loaded.ToArray()) { d.Loaded = false; s_Loaded.Remove(d); sceneUnloaded?.Invoke(new Scene(d.Handle)); }
				s_Active = null;
			}
			Data nd = new Data { Handle = ++s_NextHandle, Name = name, BuildIndex = IndexOf(name), Loaded = true };
			s_Loaded.Add(nd);
			if (s_Active == null)
			{
				s_Active = nd;
				activeSceneChanged?.Invoke(default(Scene), new Scene(nd.Handle));
			}
			Time.LevelLoaded();
			FrameLoop.RunBuild(FrameLoop.Scenes[name], false, nd.Handle);
			sceneLoaded?.Invoke(new Scene(nd.Handle), mode);
		}

		internal static void Reset()
		{
			s_Loaded.Clear(); s_Pending.Clear(); s_Active = null; s_DontDestroy = null;
			sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
		}
	}
}
