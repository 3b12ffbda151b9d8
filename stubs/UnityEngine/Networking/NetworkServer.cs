// Stand-in for the engine's NetworkServer: the spawned-object table, connections (only the host's local
// client exists here), message handlers, spawning/destroying and player objects. Each frame it sends the
// changed SyncVars of spawned objects (OnSerialize) to remote clients; the host's own client shares the
// objects, so it needs no copy.
using System;
using System.Collections.Generic;
using UnityEngine.Networking.NetworkSystem;

namespace UnityEngine.Networking
{
	public sealed partial class NetworkServer
	{
		internal static readonly Dictionary<NetworkInstanceId, NetworkIdentity> s_Objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();
		static readonly Dictionary<short, NetworkMessageDelegate> s_Handlers = new Dictionary<short, NetworkMessageDelegate>();
		static readonly List<NetworkConnection> s_Connections = new List<NetworkConnection>();
		static uint s_NextNetId = 1;
		static bool s_Hooked;

		public static bool active { get; private set; }
		public static bool localClientActive { get; private set; }
		public static bool dontListen { get; set; }
		public static int listenPort { get; private set; }
		public static NetworkConnection localConnection { get; private set; }
		public static List<NetworkConnection> connections { get { return s_Connections; } }
		public static Dictionary<short, NetworkMessageDelegate> handlers { get { return s_Handlers; } }
		public static Dictionary<NetworkInstanceId, NetworkIdentity> objects { get { return s_Objects; } }

		/// <summary>
		/// Only marks the server active and records the port. No socket is opened, unlike the
		/// engine's Listen, which starts listening on that port through the transport layer.
		/// </summary>
		public static bool Listen(int serverPort)
		{
			active = true;
			listenPort = serverPort;
			if (!s_Hooked) { s_Hooked = true; FrameLoop.BeforeFrame += Update; }
			RegisterHandler(MsgType.Command, OnCommandMessage);
			RegisterHandler(MsgType.Ready, m => SetClientReady(m.conn));
			return true;
		}

		// Pairs the server's end (connection 0) with the local client's connection.
		internal static NetworkConnection AddLocalClient(NetworkConnection clientEnd)
		{
			NetworkConnection c = new NetworkConnection { connectionId = 0, m_ToClient = true, m_Peer = clientEnd, m_Handlers = s_Handlers };
			clientEnd.m_Peer = c;
			localConnection = c;
			localClientActive = true;
			s_Connections.Add(c);
			c.InvokeHandlerNoData(MsgType.Connect);
			return c;
		}

		internal static void RemoveConnection(NetworkConnection conn)
		{
			s_Connections.Remove(conn);
			if (conn == localConnection) { localConnection = null; localClientActive = false; }
		}

		public static void RegisterHandler(short msgType, NetworkMessageDelegate handler) { s_Handlers[msgType] = handler; }
		public static void UnregisterHandler(short msgType) { s_Handlers.Remove(msgType); }
		public static void ClearHandlers() { s_Handlers.Clear(); }

		public static bool SendToAll(short msgType, MessageBase msg)
		{
			bool ok = true;
			foreach (NetworkConnection c in s_Connections.ToArray()) ok &= c.Send(msgType, msg);
			return ok;
		}
		public static bool SendToReady(GameObject contextObj, short msgType, MessageBase msg)
		{
			bool ok = true;
			foreach (NetworkConnection c in s_Connections.ToArray()) if (c.isReady) ok &= c.Send(msgType, msg);
			return ok;
		}
		public static void SendToClient(int connectionId, short msgType, MessageBase msg)
		{
			foreach (NetworkConnection c in s_Connections.ToArray()) if (c.connectionId == connectionId) c.Send(msgType, msg);
		}
		public static void SendToClientOfPlayer(GameObject player, short msgType, MessageBase msg)
		{
			NetworkIdentity ni = player.GetComponent<NetworkIdentity>();
			if (ni != null && ni.connectionToClient != null) ni.connectionToClient.Send(msgType, msg);
		}
		public static void SendWriterToReady(GameObject contextObj, NetworkWriter writer, int channelId)
		{
			foreach (NetworkConnection c in s_Connections.ToArray()) if (c.isReady) c.SendWriter(writer, channelId);
		}

		// Commands from a client: hash, netId, then the arguments for the registered InvokeCmd*.
		static void OnCommandMessage(NetworkMessage netMsg)
		{
			int cmdHash = (int)netMsg.reader.ReadPackedUInt32();
			GameObject go = FindLocalObject(netMsg.reader.ReadNetworkId());
			if (go == null) { Debug.LogWarning("Instance not found when handling Command message"); return; }
			NetworkBehaviour.Invoke(go, cmdHash, netMsg.reader);
		}

		public static GameObject FindLocalObject(NetworkInstanceId netId)
		{
			NetworkIdentity ni;
			return s_Objects.TryGetValue(netId, out ni) && ni != null ? ni.gameObject : null;
		}

		public static void Spawn(GameObject obj) { SpawnObject(obj, null); }
		public static bool SpawnWithClientAuthority(GameObject obj, GameObject player)
		{
			NetworkIdentity pi = player != null ? player.GetComponent<NetworkIdentity>() : null;
			if (pi == null || pi.connectionToClient == null) { Debug.LogError("SpawnWithClientAuthority player object has no connectionToClient"); return false; }
			return SpawnWithClientAuthority(obj, pi.connectionToClient);
		}
		public static bool SpawnWithClientAuthority(GameObject obj, NetworkConnection conn)
		{
			if (conn == null) { Debug.LogError("SpawnWithClientAuthority NetworkConnection is not ready!"); return false; }
			return SpawnObject(obj, conn);
		}

		/// <summary>
		/// Gives the object the next netId and starts it on the server, but sends no ObjectSpawn
		/// message to any client. The engine's spawn sends one to the object's observers.
		/// </summary>
		static bool SpawnObject(GameObject obj, NetworkConnection owner)
		{
			if (!active) { Debug.LogError("SpawnObject for " + obj + ", NetworkServer is not active. Cannot spawn objects without an active server."); return false; }
			NetworkIdentity ni = obj.GetComponent<NetworkIdentity>();
			if (ni == null) { Debug.LogError("SpawnObject " + obj + " has no NetworkIdentity. Please add a NetworkIdentity to " + obj); return false; }
			if (!ni.netId.IsEmpty() && s_Objects.ContainsKey(ni.netId)) return true;
			if (owner != null) { ni.m_ClientAuthorityOwner = owner; owner.clientOwnedObjects.Add(new NetworkInstanceId(s_NextNetId)); }
			ni.StartOnServer(new NetworkInstanceId(s_NextNetId++));
			return true;
		}

		// Scene objects that carry a NetworkIdentity are spawned once their scene has loaded.
		public static bool SpawnObjects()
		{
			if (!active) return true;
			foreach (NetworkIdentity ni in Object.FindObjectsOfType<NetworkIdentity>())
				if (ni.netId.IsEmpty()) { ni.m_SceneObject = true; SpawnObject(ni.gameObject, null); }
			return true;
		}

		public static void Destroy(GameObject obj) { DestroyObject(obj, true); }
		public static void UnSpawn(GameObject obj) { DestroyObject(obj, false); }
		/// <summary>
		/// No ObjectDestroy message goes to clients here, unlike the engine, which tells the
		/// object's observers to destroy it.
		/// </summary>
		static void DestroyObject(GameObject obj, bool destroy)
		{
			if (obj == null) return;
			NetworkIdentity ni = obj.GetComponent<NetworkIdentity>();
			if (ni != null && !ni.netId.IsEmpty())
			{
				if (ni.clientAuthorityOwner != null) ni.clientAuthorityOwner.clientOwnedObjects.Remove(ni.netId);
				if (ni.isClient) foreach (NetworkBehaviour b in ni.behaviours) b.OnNetworkDestroy();
				ni.ClearState();
			}
			if (destroy) Object.Destroy(obj);
		}

		public static bool AddPlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
		{
			NetworkIdentity ni = player.GetComponent<NetworkIdentity>();
			if (ni == null) { Debug.LogError("AddPlayer: playerGameObject has no NetworkIdentity."); return false; }
			foreach (PlayerController pc in conn.playerControllers)
				if (pc.playerControllerId == playerControllerId && pc.IsValid && pc.gameObject != null)
				{ Debug.LogError("AddPlayer: player object already exists for playerControllerId of " + playerControllerId); return false; }
			return FinishPlayer(conn, player, ni, playerControllerId);
		}

		public static bool ReplacePlayerForConnection(NetworkConnection conn, GameObject player, short playerControllerId)
		{
			NetworkIdentity ni = player.GetComponent<NetworkIdentity>();
			if (ni == null) { Debug.LogError("ReplacePlayer: playerGameObject has no NetworkIdentity."); return false; }
			foreach (PlayerController pc in conn.playerControllers)
				if (pc.playerControllerId == playerControllerId && pc.unetView != null) { pc.unetView.m_IsLocalPlayer = false; pc.unetView.m_ClientAuthorityOwner = null; }
			return FinishPlayer(conn, player, ni, playerControllerId);
		}

		static bool FinishPlayer(NetworkConnection conn, GameObject player, NetworkIdentity ni, short playerControllerId)
		{
			ni.SetPlayer(conn, playerControllerId);
			conn.AddPlayerController(new PlayerController(player, playerControllerId));
			if (ni.netId.IsEmpty()) SpawnObject(player, null);
			if (conn == localConnection && localClientActive)
			{
				ClientScene.AddLocalPlayer(player, playerControllerId);
				ni.SetLocalPlayer(playerControllerId);
			}
			return true;
		}

		/// <summary>
		/// Only sets the flag. The engine's SetClientReady also sends the client spawn messages for
		/// the objects that client can see.
		/// </summary>
		public static void SetClientReady(NetworkConnection conn) { conn.isReady = true; }
		public static void SetClientNotReady(NetworkConnection conn) { conn.isReady = false; }
		public static void SetAllClientsNotReady()
		{
			foreach (NetworkConnection c in s_Connections) { c.isReady = false; c.Send(MsgType.NotReady, new EmptyMessage()); }
		}

		public static void DestroyPlayersForConnection(NetworkConnection conn)
		{
			foreach (PlayerController pc in conn.playerControllers.ToArray()) if (pc.gameObject != null) Destroy(pc.gameObject);
			conn.playerControllers.Clear();
		}

		public static void DisconnectAll()
		{
			foreach (NetworkConnection c in s_Connections.ToArray()) c.Disconnect();
			s_Connections.Clear();
			localConnection = null;
			localClientActive = false;
		}

		public static void Shutdown()
		{
			DisconnectAll();
			DestroySpawned();
			active = false;
			dontListen = false;
		}

		public static void Reset()
		{
			active = false;
			localClientActive = false;
			localConnection = null;
			s_Connections.Clear();
			s_Handlers.Clear();
			DestroySpawned();
		}

		// When the network stops, spawned objects leave it: those made at runtime are destroyed, scene objects are reset.
		internal static void DestroySpawned()
		{
			foreach (NetworkIdentity ni in new List<NetworkIdentity>(s_Objects.Values))
			{
				if (ni == null) continue;
				if (ni.isClient) foreach (NetworkBehaviour b in ni.behaviours) b.OnNetworkDestroy();
				bool sceneObject = ni.m_SceneObject;
				ni.ClearState();
				if (!sceneObject) Object.Destroy(ni.gameObject);
			}
			s_Objects.Clear();
		}

		// The server's frame: changed SyncVars go out to ready remote clients.
		static void Update()
		{
			if (!active) return;
			foreach (NetworkIdentity ni in new List<NetworkIdentity>(s_Objects.Values))
			{
				if (ni == null) continue;
				foreach (NetworkBehaviour b in ni.behaviours)
				{
					if (b.syncVarDirtyBitsValue == 0 || Time.time - b.lastSendTime < b.GetNetworkSendInterval()) continue;
					NetworkWriter w = new NetworkWriter();
					w.StartMessage(MsgType.UpdateVars);
					w.Write(ni.netId);
					try { b.OnSerialize(w, false); }
					catch (Exception e) { Debug.LogException(e); }
					w.FinishMessage();
					b.ClearAllDirtyBits();
					// Every ready remote connection gets the update, whereas the engine sends it
					// only to the connections observing the object.
					foreach (NetworkConnection c in s_Connections) if (c.isReady && c != localConnection) c.SendWriter(w, b.GetNetworkChannel());
				}
			}
		}
	}
}
