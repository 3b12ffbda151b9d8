// Stand-in for the engine's NetworkClient and ClientScene. The host's local client is connected to the
// in-process server; messages from the server are queued and handled at the start of the next frame,
// RPCs through the InvokeRpc* registered for their hash. A client to another process never connects.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
	public partial class NetworkClient
	{
		static readonly List<NetworkClient> s_Clients = new List<NetworkClient>();
		static readonly Queue<Action> s_Queue = new Queue<Action>();
		static bool s_Hooked;
		internal static NetworkClient s_LocalClient;

		NetworkConnection m_Connection;
		string m_ServerIp = "";
		int m_ServerPort;
		internal bool m_IsLocal;

		public NetworkClient()
		{
			s_Clients.Add(this);
			active = true;
			m_Connection = new NetworkConnection { connectionId = 0, m_Connected = false };
			if (!s_Hooked) { s_Hooked = true; FrameLoop.BeforeFrame += Flush; }
		}

		public static bool active { get; private set; }
		public static List<NetworkClient> allClients { get { return s_Clients; } }
		public NetworkConnection connection { get { return m_Connection; } }
		public bool isConnected { get { return m_Connection != null && m_Connection.isConnected; } }
		public string serverIp { get { return m_ServerIp; } }
		public int serverPort { get { return m_ServerPort; } }
		public Dictionary<short, NetworkMessageDelegate> handlers { get { return m_Connection.m_Handlers; } }

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { m_Connection.RegisterHandler(msgType, handler); }
		public void UnregisterHandler(short msgType) { m_Connection.UnregisterHandler(msgType); }
		public bool Send(short msgType, MessageBase msg) { return m_Connection.Send(msgType, msg); }
		public bool SendByChannel(short msgType, MessageBase msg, int channelId) { return m_Connection.SendByChannel(msgType, msg, channelId); }
		/// <summary>
		/// This stub always returns 0, whereas UNET reports the round-trip time measured by its
		/// transport for a connected client.
		/// </summary>
		public int GetRTT() { return 0; }

		// No transport to other processes: the attempt stays unconnected (the callers time out).
		public void Connect(string serverIp, int serverPort) { m_ServerIp = serverIp; m_ServerPort = serverPort; }

		internal void ConnectLocal()
		{
			m_IsLocal = true;
			s_LocalClient = this;
			m_ServerIp = "localhost";
			m_Connection.m_Connected = true;
			ClientScene.RegisterSystemHandlers(this);
			NetworkServer.AddLocalClient(m_Connection);
			NetworkConnection conn = m_Connection;
			Post(() => conn.InvokeHandlerNoData(MsgType.Connect));
		}

		public void Disconnect() { if (m_Connection.m_Connected) m_Connection.Disconnect(); }

		public void Shutdown()
		{
			if (m_Connection.m_Connected && m_Connection.m_Peer != null) m_Connection.Disconnect();
			m_Connection.m_Connected = false;
			s_Clients.Remove(this);
			if (s_LocalClient == this) { s_LocalClient = null; s_Queue.Clear(); ClientScene.DestroyAllClientObjects(); }
			if (s_Clients.Count == 0) active = false;
			ClientScene.Shutdown();
		}

		public static void ShutdownAll()
		{
			foreach (NetworkClient c in s_Clients.ToArray()) c.Shutdown();
			s_Clients.Clear();
			active = false;
			ClientScene.Shutdown();
		}

		internal static void Post(Action a) { s_Queue.Enqueue(a); }

		static void Flush()
		{
			int n = s_Queue.Count;
			while (n-- > 0 && s_Queue.Count > 0)
			{
				Action a = s_Queue.Dequeue();
				try { a(); }
				catch (Exception e) { Debug.LogException(e); }
			}
		}
	}

	public partial class ClientScene
	{
		static readonly List<PlayerController> s_LocalPlayers = new List<PlayerController>();

		public static List<PlayerController> localPlayers { get { return s_LocalPlayers; } }
		public static bool ready { get; private set; }
		public static NetworkConnection readyConnection { get; private set; }
		public static Dictionary<NetworkInstanceId, NetworkIdentity> objects { get { return NetworkServer.s_Objects; } }
		public static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

		public static GameObject FindLocalObject(NetworkInstanceId netId) { return NetworkIdentity.FindLocal(netId); }

		public static NetworkClient ConnectLocalServer()
		{
			NetworkClient c = new NetworkClient();
			c.ConnectLocal();
			return c;
		}

		internal static void RegisterSystemHandlers(NetworkClient client)
		{
			client.RegisterHandler(MsgType.Rpc, OnRPCMessage);
			client.RegisterHandler(MsgType.SyncEvent, OnRPCMessage);
			client.RegisterHandler(MsgType.NotReady, msg => SetNotReady());
		}

		// RPCs from the server: hash, netId, then the arguments for the registered InvokeRpc*.
		static void OnRPCMessage(NetworkMessage netMsg)
		{
			int cmdHash = (int)netMsg.reader.ReadPackedUInt32();
			NetworkInstanceId netId = netMsg.reader.ReadNetworkId();
			GameObject go = FindLocalObject(netId);
			if (go == null) { Debug.LogWarning("Did not find target for RPC message for " + netId); return; }
			NetworkBehaviour.Invoke(go, cmdHash, netMsg.reader);
		}

		public static bool Ready(NetworkConnection conn)
		{
			if (ready) { Debug.LogError("A connection has already been set as ready. There can only be one."); return false; }
			// A null connection fails silently in this stub, whereas UNET logs an error before
			// returning false.
			if (conn == null) return false;
			ready = true;
			readyConnection = conn;
			conn.isReady = true;
			conn.Send(MsgType.Ready, new EmptyMessage());
			return true;
		}

		public static void SetNotReady() { ready = false; if (readyConnection != null) readyConnection.isReady = false; }

		public static bool AddPlayer(short playerControllerId) { return AddPlayer(null, playerControllerId); }
		public static bool AddPlayer(NetworkConnection readyConn, short playerControllerId)
		{
			if (readyConn != null) { ready = true; readyConnection = readyConn; }
			if (!ready || readyConnection == null) { Debug.LogError("Must call AddPlayer() with a connection the first time to become ready."); return false; }
			// UNET also rejects a negative playerControllerId, or one above its per-client
			// maximum, with an error. This stub only rejects an id that is already in use by a
			// valid local player.
			foreach (PlayerController pc in s_LocalPlayers)
				if (pc.playerControllerId == playerControllerId && pc.IsValid && pc.gameObject != null)
				{ Debug.LogError("ClientScene::AddPlayer: playerControllerId of " + playerControllerId + " already in use."); return false; }
			readyConnection.Send(MsgType.AddPlayer, new AddPlayerMessage { playerControllerId = playerControllerId });
			return true;
		}

		public static bool RemovePlayer(short playerControllerId)
		{
			PlayerController pc = s_LocalPlayers.Find(p => p.playerControllerId == playerControllerId);
			if (pc == null || readyConnection == null) return false;
			// UNET also removes the controller from the ready connection and destroys the player's
			// object. This stub only drops its local entry and sends the message.
			s_LocalPlayers.Remove(pc);
			readyConnection.Send(MsgType.RemovePlayer, new IntegerMessage(playerControllerId));
			return true;
		}

		internal static void AddLocalPlayer(GameObject player, short playerControllerId)
		{
			s_LocalPlayers.RemoveAll(p => p.playerControllerId == playerControllerId);
			s_LocalPlayers.Add(new PlayerController(player, playerControllerId));
			if (readyConnection != null) readyConnection.AddPlayerController(new PlayerController(player, playerControllerId));
		}

		public static void RegisterPrefab(GameObject prefab) { if (prefab != null) prefabs[prefab.name] = prefab; }
		public static void DestroyAllClientObjects() { NetworkServer.DestroySpawned(); }

		internal static void Shutdown()
		{
			s_LocalPlayers.Clear();
			ready = false;
			readyConnection = null;
		}
	}
}
