// Stand-in for the engine's NetworkManager: starts and stops the host/server/client, changes the network
// scene (loads it through SceneManager, then runs the server callbacks and, through the local client's
// message queue, the client ones), and routes the connection messages to the virtual callbacks in the
// engine's order. Only host mode (server plus local client in this process) and a server alone run here.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.Match;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
	public partial class NetworkManager : MonoBehaviour
	{
		public static NetworkManager singleton;
		public static string networkSceneName = "";

		public string networkAddress = "localhost";
		public int networkPort = 7777;
		public string serverBindAddress = "";
		public int maxConnections = 4;
		public bool dontDestroyOnLoad = true;
		/// <summary>
		/// Nothing reads this in the stub; the engine's version sets Application.runInBackground
		/// when it is on.
		/// </summary>
		public bool runInBackground = true;
		public bool scriptCRCCheck = true;
		public bool autoCreatePlayer = true;
		public bool customConfig;
		public string offlineScene = "";
		public string onlineScene = "";
		public GameObject playerPrefab;
		/// <summary>
		/// Nothing reads this list in the stub; the engine's version registers each prefab, and
		/// playerPrefab, with ClientScene when the client starts.
		/// </summary>
		public List<GameObject> spawnPrefabs = new List<GameObject>();
		public ConnectionConfig connectionConfig = new ConnectionConfig();
		public string matchHost = "127.0.0.1";
		public int matchPort = 443;
		public string matchName = "default";
		public uint matchSize = 4;
		[NonSerialized] public NetworkClient client;
		[NonSerialized] public bool isNetworkActive;
		[NonSerialized] public NetworkMatch matchMaker;
		[NonSerialized] public MatchInfo matchInfo;
		[NonSerialized] NetworkConnection m_ClientReadyConnection;
		static string s_LoadingScene;

		public int numPlayers
		{
			get
			{
				int n = 0;
				foreach (NetworkConnection c in NetworkServer.connections)
					foreach (PlayerController pc in c.playerControllers) if (pc.IsValid) n++;
				return n;
			}
		}

		void Awake() { InitializeSingleton(); }

		void InitializeSingleton()
		{
			// A second manager (its scene loaded again) goes away at once, before its Start runs.
			if (singleton != null && singleton != this) { if (dontDestroyOnLoad) DestroyImmediate(gameObject); return; }
			singleton = this;
			if (dontDestroyOnLoad) DontDestroyOnLoad(gameObject);
		}

		public bool IsClientConnected() { return client != null && client.isConnected; }

		public bool StartServer()
		{
			InitializeSingleton();
			OnStartServer();
			NetworkCRC.scriptCRCCheck = scriptCRCCheck;
			NetworkServer.Listen(networkPort);
			RegisterServerMessages();
			isNetworkActive = true;
			string loaded = SceneManager.GetSceneAt(0).name;
			if (!string.IsNullOrEmpty(onlineScene) && onlineScene != loaded && onlineScene != offlineScene) ServerChangeScene(onlineScene);
			else NetworkServer.SpawnObjects();
			// Always true here; the engine's version returns false when it cannot listen on the
			// port.
			return true;
		}

		public NetworkClient StartClient()
		{
			InitializeSingleton();
			isNetworkActive = true;
			client = new NetworkClient();
			RegisterClientMessages(client);
			client.Connect(networkAddress, networkPort);
			OnStartClient(client);
			return client;
		}

		public virtual NetworkClient StartHost()
		{
			InitializeSingleton();
			OnStartHost();
			if (!StartServer()) return null;
			NetworkClient c = ConnectLocalClient();
			OnStartClient(c);
			return c;
		}

		NetworkClient ConnectLocalClient()
		{
			client = new NetworkClient();
			RegisterClientMessages(client);
			client.ConnectLocal();
			return client;
		}

		public void StopHost()
		{
			OnStopHost();
			StopServer();
			StopClient();
		}

		public void StopServer()
		{
			if (!NetworkServer.active) return;
			OnStopServer();
			NetworkServer.Shutdown();
			isNetworkActive = false;
			if (!string.IsNullOrEmpty(offlineScene) && s_LoadingScene != offlineScene) ServerChangeScene(offlineScene);
		}

		public void StopClient()
		{
			OnStopClient();
			if (client != null) client.Shutdown();
			client = null;
			ClientScene.Shutdown();
			if (!NetworkServer.active) isNetworkActive = false;
			if (!string.IsNullOrEmpty(offlineScene) && SceneManager.GetActiveScene().name != offlineScene) ClientChangeScene(offlineScene);
		}

		public virtual void ServerChangeScene(string newSceneName)
		{
			if (string.IsNullOrEmpty(newSceneName)) { Debug.LogError("ServerChangeScene empty scene name"); return; }
			NetworkServer.SetAllClientsNotReady();
			networkSceneName = s_LoadingScene = newSceneName;
			AsyncOperation op = SceneManager.LoadSceneAsync(newSceneName);
			if (NetworkServer.active) NetworkServer.SendToAll(MsgType.Scene, new StringMessage(networkSceneName));
			if (op != null) op.completed += o => FinishLoadScene();
		}

		void ClientChangeScene(string newSceneName)
		{
			if (s_LoadingScene == newSceneName) return;
			networkSceneName = s_LoadingScene = newSceneName;
			AsyncOperation op = SceneManager.LoadSceneAsync(newSceneName);
			if (op != null) op.completed += o => FinishLoadScene();
		}

		// After a load: server spawns the scene's network objects and hears OnServerSceneChanged; the local
		// client hears OnClientSceneChanged once the server's earlier messages (NotReady) have reached it.
		void FinishLoadScene()
		{
			s_LoadingScene = null;
			if (NetworkServer.active)
			{
				try { NetworkServer.SpawnObjects(); OnServerSceneChanged(networkSceneName); }
				catch (Exception e) { Debug.LogException(e); }
			}
			if (client != null)
			{
				NetworkClient c = client;
				NetworkClient.Post(() =>
				{
					if (c != client) return;
					if (m_ClientReadyConnection != null) { NetworkConnection r = m_ClientReadyConnection; m_ClientReadyConnection = null; OnClientConnect(r); }
					else if (IsClientConnected()) OnClientSceneChanged(c.connection);
				});
			}
		}

		void RegisterServerMessages()
		{
			NetworkServer.RegisterHandler(MsgType.Connect, m => OnServerConnect(m.conn));
			NetworkServer.RegisterHandler(MsgType.Disconnect, m => OnServerDisconnect(m.conn));
			NetworkServer.RegisterHandler(MsgType.Ready, m => OnServerReady(m.conn));
			NetworkServer.RegisterHandler(MsgType.AddPlayer, m => OnServerAddPlayer(m.conn, m.ReadMessage<AddPlayerMessage>().playerControllerId));
			NetworkServer.RegisterHandler(MsgType.RemovePlayer, m =>
			{
				short id = (short)m.ReadMessage<IntegerMessage>().value;
				PlayerController pc = m.conn.playerControllers.Find(p => p.playerControllerId == id);
				if (pc != null) { OnServerRemovePlayer(m.conn, pc); m.conn.playerControllers.Remove(pc); }
			});
			// The error code passed on is always 0 here, unlike the engine, which reads it from
			// the error message; the client handler below does the same.
			NetworkServer.RegisterHandler(MsgType.Error, m => OnServerError(m.conn, 0));
		}

		void RegisterClientMessages(NetworkClient c)
		{
			c.RegisterHandler(MsgType.Connect, m =>
			{
				if (string.IsNullOrEmpty(onlineScene) || onlineScene == offlineScene) OnClientConnect(m.conn);
				else m_ClientReadyConnection = m.conn;
			});
			c.RegisterHandler(MsgType.Disconnect, m => OnClientDisconnect(m.conn));
			c.RegisterHandler(MsgType.NotReady, m => { ClientScene.SetNotReady(); OnClientNotReady(m.conn); });
			c.RegisterHandler(MsgType.Error, m => OnClientError(m.conn, 0));
			c.RegisterHandler(MsgType.Scene, m =>
			{
				string scene = m.reader.ReadString();
				if (IsClientConnected() && !NetworkServer.active) ClientChangeScene(scene);
			});
		}

		public virtual void OnServerConnect(NetworkConnection conn) { }
		public virtual void OnServerDisconnect(NetworkConnection conn)
		{
			NetworkServer.DestroyPlayersForConnection(conn);
			if (conn.lastError != NetworkError.Ok) Debug.LogError("ServerDisconnected due to error: " + conn.lastError);
		}
		public virtual void OnServerReady(NetworkConnection conn) { NetworkServer.SetClientReady(conn); }
		public virtual void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
		{
			if (playerPrefab == null) { Debug.LogError("The PlayerPrefab is empty on the NetworkManager. Please setup a PlayerPrefab object."); return; }
			if (playerPrefab.GetComponent<NetworkIdentity>() == null) { Debug.LogError("The PlayerPrefab does not have a NetworkIdentity. Please add a NetworkIdentity to the player prefab."); return; }
			// The player is always placed at the origin; the engine's version uses a start
			// position from GetStartPosition when one exists.
			GameObject player = Instantiate(playerPrefab, Vector3.zero, Quaternion.identity);
			NetworkServer.AddPlayerForConnection(conn, player, playerControllerId);
		}
		public virtual void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
		{
			if (player.gameObject != null) NetworkServer.Destroy(player.gameObject);
		}
		public virtual void OnServerError(NetworkConnection conn, int errorCode) { }
		public virtual void OnServerSceneChanged(string sceneName) { }

		public virtual void OnClientConnect(NetworkConnection conn)
		{
			if (string.IsNullOrEmpty(onlineScene) || onlineScene == offlineScene)
			{
				ClientScene.Ready(conn);
				if (autoCreatePlayer) ClientScene.AddPlayer(0);
			}
		}
		public virtual void OnClientDisconnect(NetworkConnection conn)
		{
			StopClient();
			if (conn.lastError != NetworkError.Ok) Debug.LogError("ClientDisconnected due to error: " + conn.lastError);
		}
		public virtual void OnClientError(NetworkConnection conn, int errorCode) { }
		public virtual void OnClientNotReady(NetworkConnection conn) { }
		public virtual void OnClientSceneChanged(NetworkConnection conn)
		{
			if (!ClientScene.ready) ClientScene.Ready(conn);
			if (!autoCreatePlayer) return;
			bool addPlayer = ClientScene.localPlayers.Count == 0;
			bool found = false;
			foreach (PlayerController pc in ClientScene.localPlayers) if (pc.gameObject != null) { found = true; break; }
			if (!found) addPlayer = true;
			if (addPlayer) ClientScene.AddPlayer(0);
		}

		public virtual void OnStartHost() { }
		public virtual void OnStartServer() { }
		public virtual void OnStartClient(NetworkClient client) { }
		public virtual void OnStopServer() { }
		public virtual void OnStopClient() { }
		public virtual void OnStopHost() { }
		public virtual void OnDropConnection(bool success, string extendedInfo) { }
	}
}
