// Stand-in for the engine's NetworkLobbyManager and NetworkLobbyPlayer: players join in the lobby scene and
// get a lobby player in a slot; when every one has sent its ready message, OnLobbyServerPlayersReady runs
// (by default it changes to the play scene). Once a player's client is ready in the play scene, its lobby
// player is kept (it survives scene loads) and a game player made from gamePlayerPrefab (or playerPrefab)
// replaces it after OnLobbyServerSceneLoadedForPlayer.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.SceneManagement;

namespace UnityEngine.Networking
{
	public partial class NetworkLobbyManager : NetworkManager
	{
		[SerializeField] string m_LobbyScene = "";
		[SerializeField] string m_PlayScene = "";
		/// <summary>
		/// Nothing reads this flag in the stub, so no lobby GUI is drawn, unlike the engine's
		/// OnGUI, which shows one when it is set.
		/// </summary>
		public bool showLobbyGUI = true;
		public int maxPlayers = 4;
		public int maxPlayersPerConnection = 1;
		public int minPlayers;
		public NetworkLobbyPlayer lobbyPlayerPrefab;
		public GameObject gamePlayerPrefab;
		[NonSerialized] public NetworkLobbyPlayer[] lobbySlots = new NetworkLobbyPlayer[0];
		[NonSerialized] readonly List<KeyValuePair<NetworkConnection, GameObject>> m_PendingPlayers = new List<KeyValuePair<NetworkConnection, GameObject>>();

		public string lobbyScene { get { return m_LobbyScene; } set { m_LobbyScene = value; offlineScene = value; } }
		public string playScene { get { return m_PlayScene; } set { m_PlayScene = value; } }

		static string LoadedScene { get { return SceneManager.GetSceneAt(0).name; } }

		public override void OnStartHost() { OnLobbyStartHost(); }
		public override void OnStopHost() { OnLobbyStopHost(); }

		public override void OnStartServer()
		{
			if (string.IsNullOrEmpty(m_LobbyScene)) Debug.LogError("NetworkLobbyManager LobbyScene is empty. Set the LobbyScene in the inspector for the NetworkLobbyMangaer");
			if (lobbySlots.Length == 0) lobbySlots = new NetworkLobbyPlayer[maxPlayers];
			NetworkServer.RegisterHandler(MsgType.LobbyReadyToBegin, OnServerReadyToBeginMessage);
			NetworkServer.RegisterHandler(MsgType.LobbySceneLoaded, m =>
			{
				short id = (short)m.ReadMessage<IntegerMessage>().value;
				PlayerController pc = m.conn.playerControllers.Find(p => p.playerControllerId == id);
				if (pc != null) SceneLoadedForPlayer(m.conn, pc.gameObject);
			});
			NetworkServer.RegisterHandler(MsgType.LobbyReturnToLobby, m => ServerReturnToLobby());
			OnLobbyStartServer();
		}

		public override void OnStartClient(NetworkClient lobbyClient)
		{
			if (lobbySlots.Length == 0) lobbySlots = new NetworkLobbyPlayer[maxPlayers];
			lobbyClient.RegisterHandler(MsgType.LobbyReadyToBegin, m =>
			{
				LobbyReadyToBeginMessage msg = m.ReadMessage<LobbyReadyToBeginMessage>();
				if (msg.slotId >= lobbySlots.Length || lobbySlots[msg.slotId] == null) return;
				lobbySlots[msg.slotId].readyToBegin = msg.readyState;
				lobbySlots[msg.slotId].OnClientReady(msg.readyState);
			});
			lobbyClient.RegisterHandler(MsgType.LobbyAddPlayerFailed, m => OnLobbyClientAddPlayerFailed());
			OnLobbyStartClient(lobbyClient);
		}

		public override void OnStopClient()
		{
			OnLobbyStopClient();
			CallOnClientExitLobby();
		}

		public override void OnServerConnect(NetworkConnection conn)
		{
			if (numPlayers >= maxPlayers || LoadedScene != m_LobbyScene) { conn.Disconnect(); return; }
			base.OnServerConnect(conn);
			OnLobbyServerConnect(conn);
		}

		public override void OnServerDisconnect(NetworkConnection conn)
		{
			base.OnServerDisconnect(conn);
			for (int i = 0; i < lobbySlots.Length; i++)
			{
				NetworkLobbyPlayer p = lobbySlots[i];
				if (p != null && p.connectionToClient == conn) { lobbySlots[i] = null; NetworkServer.Destroy(p.gameObject); }
			}
			OnLobbyServerDisconnect(conn);
		}

		public override void OnServerAddPlayer(NetworkConnection conn, short playerControllerId)
		{
			if (LoadedScene != m_LobbyScene) return;
			if (conn.playerControllers.Count >= maxPlayersPerConnection) { conn.Send(MsgType.LobbyAddPlayerFailed, new EmptyMessage()); return; }
			int slot = Array.FindIndex(lobbySlots, p => p == null);
			if (slot < 0) { conn.Send(MsgType.LobbyAddPlayerFailed, new EmptyMessage()); return; }
			GameObject go = OnLobbyServerCreateLobbyPlayer(conn, playerControllerId);
			if (go == null)
			{
				if (lobbyPlayerPrefab == null) { Debug.LogError("NetworkLobbyManager no LobbyPlayer prefab is registered. Please add a LobbyPlayer prefab."); return; }
				go = Instantiate(lobbyPlayerPrefab.gameObject, Vector3.zero, Quaternion.identity);
			}
			NetworkLobbyPlayer lp = go.GetComponent<NetworkLobbyPlayer>();
			lp.slot = (byte)slot;
			lobbySlots[slot] = lp;
			NetworkServer.AddPlayerForConnection(conn, go, playerControllerId);
		}

		public override void OnServerRemovePlayer(NetworkConnection conn, PlayerController player)
		{
			NetworkLobbyPlayer lp = player.gameObject != null ? player.gameObject.GetComponent<NetworkLobbyPlayer>() : null;
			if (lp != null) { lobbySlots[lp.slot] = null; OnLobbyServerPlayerRemoved(conn, player.playerControllerId); }
			base.OnServerRemovePlayer(conn, player);
		}

		public override void OnServerReady(NetworkConnection conn)
		{
			base.OnServerReady(conn);
			foreach (PlayerController pc in conn.playerControllers.ToArray())
				if (pc.gameObject != null && pc.gameObject.GetComponent<NetworkLobbyPlayer>() != null) SceneLoadedForPlayer(conn, pc.gameObject);
		}

		void SceneLoadedForPlayer(NetworkConnection conn, GameObject lobbyPlayerGameObject)
		{
			if (lobbyPlayerGameObject.GetComponent<NetworkLobbyPlayer>() == null || LoadedScene == m_LobbyScene) return;
			if (networkSceneName != LoadedScene) { m_PendingPlayers.Add(new KeyValuePair<NetworkConnection, GameObject>(conn, lobbyPlayerGameObject)); return; }
			short controllerId = lobbyPlayerGameObject.GetComponent<NetworkIdentity>().playerControllerId;
			GameObject gamePlayer = OnLobbyServerCreateGamePlayer(conn, controllerId);
			if (gamePlayer == null)
			{
				GameObject prefab = gamePlayerPrefab != null ? gamePlayerPrefab : playerPrefab;
				// The game player is always placed at the origin; the engine's version uses a
				// start position from GetStartPosition when one exists.
				gamePlayer = Instantiate(prefab, Vector3.zero, Quaternion.identity);
				gamePlayer.name = prefab.name;
			}
			if (!OnLobbyServerSceneLoadedForPlayer(lobbyPlayerGameObject, gamePlayer)) return;
			NetworkServer.ReplacePlayerForConnection(conn, gamePlayer, controllerId);
		}

		public override void OnServerSceneChanged(string sceneName)
		{
			if (sceneName != m_LobbyScene)
			{
				foreach (KeyValuePair<NetworkConnection, GameObject> p in m_PendingPlayers.ToArray()) SceneLoadedForPlayer(p.Key, p.Value);
				m_PendingPlayers.Clear();
			}
			OnLobbyServerSceneChanged(sceneName);
		}

		public override void ServerChangeScene(string sceneName)
		{
			if (sceneName == m_LobbyScene)
				foreach (NetworkLobbyPlayer lp in lobbySlots)
				{
					if (lp == null) continue;
					NetworkIdentity ni = lp.GetComponent<NetworkIdentity>();
					lp.readyToBegin = false;
					// The play-scene game player is not destroyed here before the lobby player
					// takes its place again, unlike in the engine's version.
					if (lp.connectionToClient != null) NetworkServer.ReplacePlayerForConnection(lp.connectionToClient, lp.gameObject, ni.playerControllerId);
				}
			base.ServerChangeScene(sceneName);
		}

		void OnServerReadyToBeginMessage(NetworkMessage netMsg)
		{
			LobbyReadyToBeginMessage msg = netMsg.ReadMessage<LobbyReadyToBeginMessage>();
			PlayerController pc = netMsg.conn.playerControllers.Find(p => p.playerControllerId == msg.slotId);
			NetworkLobbyPlayer lp = pc != null && pc.gameObject != null ? pc.gameObject.GetComponent<NetworkLobbyPlayer>() : null;
			if (lp == null) { Debug.LogError("NetworkLobbyManager OnServerReadyToBeginMessage invalid playerControllerId " + msg.slotId); return; }
			lp.readyToBegin = msg.readyState;
			NetworkServer.SendToReady(null, MsgType.LobbyReadyToBegin, new LobbyReadyToBeginMessage { slotId = lp.slot, readyState = msg.readyState });
			CheckReadyToBegin();
		}

		public void CheckReadyToBegin()
		{
			if (LoadedScene != m_LobbyScene) return;
			int ready = 0, players = 0;
			foreach (NetworkConnection c in NetworkServer.connections)
				foreach (PlayerController pc in c.playerControllers)
				{
					if (!pc.IsValid || pc.gameObject == null) continue;
					players++;
					NetworkLobbyPlayer lp = pc.gameObject.GetComponent<NetworkLobbyPlayer>();
					if (lp != null && lp.readyToBegin) ready++;
				}
			if (minPlayers > 0 && ready < minPlayers) return;
			if (ready < players) return;
			OnLobbyServerPlayersReady();
		}

		public void ServerReturnToLobby()
		{
			if (!NetworkServer.active) return;
			ServerChangeScene(m_LobbyScene);
		}

		public void SendReturnToLobby()
		{
			if (client != null && client.isConnected) client.Send(MsgType.LobbyReturnToLobby, new EmptyMessage());
		}

		public void TryToAddPlayer()
		{
			if (!NetworkClient.active || client == null) return;
			List<PlayerController> controllers = client.connection.playerControllers;
			short id = -1;
			if (controllers.Count < maxPlayers) id = (short)controllers.Count;
			else for (short i = 0; i < maxPlayers; i++) if (!controllers[i].IsValid) { id = i; break; }
			if (id == -1) return;
			if (ClientScene.ready) ClientScene.AddPlayer(id);
			else ClientScene.AddPlayer(client.connection, id);
		}

		public override void OnClientConnect(NetworkConnection conn)
		{
			OnLobbyClientConnect(conn);
			CallOnClientEnterLobby();
			base.OnClientConnect(conn);
		}

		public override void OnClientDisconnect(NetworkConnection conn)
		{
			OnLobbyClientDisconnect(conn);
			base.OnClientDisconnect(conn);
		}

		public override void OnClientSceneChanged(NetworkConnection conn)
		{
			if (LoadedScene == m_LobbyScene) { if (client != null && client.isConnected) CallOnClientEnterLobby(); }
			else CallOnClientExitLobby();
			base.OnClientSceneChanged(conn);
			OnLobbyClientSceneChanged(conn);
		}

		void CallOnClientEnterLobby()
		{
			OnLobbyClientEnter();
			foreach (NetworkLobbyPlayer lp in lobbySlots) if (lp != null) { lp.readyToBegin = false; lp.OnClientEnterLobby(); }
		}

		void CallOnClientExitLobby()
		{
			OnLobbyClientExit();
			foreach (NetworkLobbyPlayer lp in lobbySlots) if (lp != null) lp.OnClientExitLobby();
		}

		public virtual void OnLobbyStartHost() { }
		public virtual void OnLobbyStopHost() { }
		public virtual void OnLobbyStartServer() { }
		public virtual void OnLobbyServerConnect(NetworkConnection conn) { }
		public virtual void OnLobbyServerDisconnect(NetworkConnection conn) { }
		public virtual void OnLobbyServerSceneChanged(string sceneName) { }
		public virtual GameObject OnLobbyServerCreateLobbyPlayer(NetworkConnection conn, short playerControllerId) { return null; }
		public virtual GameObject OnLobbyServerCreateGamePlayer(NetworkConnection conn, short playerControllerId) { return null; }
		public virtual void OnLobbyServerPlayerRemoved(NetworkConnection conn, short playerControllerId) { }
		public virtual bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer) { return true; }
		public virtual void OnLobbyServerPlayersReady() { ServerChangeScene(m_PlayScene); }
		public virtual void OnLobbyClientEnter() { }
		public virtual void OnLobbyClientExit() { }
		public virtual void OnLobbyClientConnect(NetworkConnection conn) { }
		public virtual void OnLobbyClientDisconnect(NetworkConnection conn) { }
		public virtual void OnLobbyStartClient(NetworkClient lobbyClient) { }
		public virtual void OnLobbyStopClient() { }
		public virtual void OnLobbyClientSceneChanged(NetworkConnection conn) { }
		public virtual void OnLobbyClientAddPlayerFailed() { }
	}

	[DisallowMultipleComponent]
	public partial class NetworkLobbyPlayer : NetworkBehaviour
	{
		/// <summary>
		/// Nothing reads this flag in the stub, so no per-player lobby GUI is drawn, unlike the
		/// engine's OnGUI.
		/// </summary>
		[SerializeField] public bool ShowLobbyGUI = true;
		[NonSerialized] public byte slot;
		[NonSerialized] public bool readyToBegin;

		void Start() { DontDestroyOnLoad(gameObject); }

		public override void OnStartClient()
		{
			DontDestroyOnLoad(gameObject);
			NetworkLobbyManager lobby = NetworkManager.singleton as NetworkLobbyManager;
			if (lobby == null) { Debug.LogError("LobbyPlayer could not find a NetworkLobbyManager. The LobbyPlayer requires a NetworkLobbyManager object to function. Make sure that there is one in the scene."); return; }
			if (slot < lobby.lobbySlots.Length) lobby.lobbySlots[slot] = this;
			readyToBegin = false;
			OnClientEnterLobby();
		}

		public void SendReadyToBeginMessage() { SendReady(true); }
		public void SendNotReadyToBeginMessage() { SendReady(false); }
		void SendReady(bool state)
		{
			NetworkLobbyManager lobby = NetworkManager.singleton as NetworkLobbyManager;
			if (lobby != null && lobby.client != null) lobby.client.Send(MsgType.LobbyReadyToBegin, new LobbyReadyToBeginMessage { slotId = (byte)playerControllerId, readyState = state });
		}

		public void SendSceneLoadedMessage()
		{
			NetworkLobbyManager lobby = NetworkManager.singleton as NetworkLobbyManager;
			if (lobby != null && lobby.client != null) lobby.client.Send(MsgType.LobbySceneLoaded, new IntegerMessage(playerControllerId));
		}

		public void RemovePlayer()
		{
			if (isLocalPlayer && !readyToBegin) ClientScene.RemovePlayer(playerControllerId);
		}

		public virtual void OnClientEnterLobby() { }
		public virtual void OnClientExitLobby() { }
		public virtual void OnClientReady(bool readyState) { }

		public override bool OnSerialize(NetworkWriter writer, bool initialState)
		{
			writer.WritePackedUInt32(1);
			writer.Write(slot);
			writer.Write(readyToBegin);
			return true;
		}
		public override void OnDeserialize(NetworkReader reader, bool initialState)
		{
			if (reader.ReadPackedUInt32() == 0) return;
			slot = reader.ReadByte();
			readyToBegin = reader.ReadBoolean();
		}
	}
}
