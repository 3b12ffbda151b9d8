// Stand-in for the engine's NetworkIdentity: the object's netId and its server/client/authority state,
// set when NetworkServer spawns it. In host mode the one object is both the server's and the client's.
using System;

namespace UnityEngine.Networking
{
	[DisallowMultipleComponent]
	public sealed partial class NetworkIdentity : MonoBehaviour
	{
		[SerializeField] bool m_ServerOnly;
		[SerializeField] bool m_LocalPlayerAuthority;
		[NonSerialized] NetworkInstanceId m_NetId;
		[NonSerialized] internal bool m_IsServer, m_IsClient, m_HasAuthority, m_IsLocalPlayer;
		[NonSerialized] internal short m_PlayerId = -1;
		[NonSerialized] internal bool m_SceneObject;
		[NonSerialized] internal NetworkConnection m_ConnectionToClient, m_ConnectionToServer, m_ClientAuthorityOwner;

		public NetworkInstanceId netId { get { return m_NetId; } }
		public bool isServer { get { return m_IsServer && NetworkServer.active; } }
		public bool isClient { get { return m_IsClient; } }
		public bool hasAuthority { get { return m_HasAuthority; } }
		public bool isLocalPlayer { get { return m_IsLocalPlayer; } }
		public short playerControllerId { get { return m_PlayerId; } }
		public bool serverOnly { get { return m_ServerOnly; } set { m_ServerOnly = value; } }
		public bool localPlayerAuthority { get { return m_LocalPlayerAuthority; } set { m_LocalPlayerAuthority = value; } }
		public NetworkConnection connectionToClient { get { return m_ConnectionToClient; } }
		public NetworkConnection connectionToServer { get { return m_ConnectionToServer; } }
		public NetworkConnection clientAuthorityOwner { get { return m_ClientAuthorityOwner; } }

		internal NetworkBehaviour[] behaviours { get { return GetComponents<NetworkBehaviour>(); } }

		// The object with that id in this process (server and local client share one table).
		internal static GameObject FindLocal(NetworkInstanceId id)
		{
			NetworkIdentity ni;
			return NetworkServer.s_Objects.TryGetValue(id, out ni) && ni != null ? ni.gameObject : null;
		}

		internal void StartOnServer(NetworkInstanceId id)
		{
			m_NetId = id;
			m_IsServer = true;
			m_HasAuthority = !m_LocalPlayerAuthority;
			NetworkServer.s_Objects[id] = this;
			foreach (NetworkBehaviour b in behaviours) b.OnStartServer();
			if (NetworkServer.localClientActive)
			{
				m_IsClient = true;
				m_ConnectionToServer = NetworkClient.s_LocalClient != null ? NetworkClient.s_LocalClient.connection : null;
				foreach (NetworkBehaviour b in behaviours) b.OnStartClient();
			}
			if (m_HasAuthority) foreach (NetworkBehaviour b in behaviours) b.OnStartAuthority();
			if (NetworkServer.localClientActive && m_ClientAuthorityOwner != null && m_ClientAuthorityOwner == NetworkServer.localConnection)
				SetLocalAuthority();
		}

		internal void SetLocalAuthority()
		{
			if (m_HasAuthority) return;
			m_HasAuthority = true;
			foreach (NetworkBehaviour b in behaviours) b.OnStartAuthority();
		}

		internal void SetLocalPlayer(short playerControllerId)
		{
			m_IsLocalPlayer = true;
			m_PlayerId = playerControllerId;
			bool had = m_HasAuthority;
			if (m_LocalPlayerAuthority) m_HasAuthority = true;
			foreach (NetworkBehaviour b in behaviours)
			{
				b.OnStartLocalPlayer();
				if (m_LocalPlayerAuthority && !had) b.OnStartAuthority();
			}
		}

		internal void SetPlayer(NetworkConnection conn, short playerControllerId)
		{
			m_ConnectionToClient = conn;
			m_PlayerId = playerControllerId;
		}

		public bool AssignClientAuthority(NetworkConnection conn)
		{
			// Unlike the engine, this stub does not refuse objects whose localPlayerAuthority is
			// off, and it does not add the object to conn.clientOwnedObjects.
			if (!isServer || m_ClientAuthorityOwner != null || conn == null) return false;
			m_ClientAuthorityOwner = conn;
			if (conn == NetworkServer.localConnection && NetworkServer.localClientActive && m_IsClient) SetLocalAuthority();
			return true;
		}

		public bool RemoveClientAuthority(NetworkConnection conn)
		{
			// Only the owner match is checked, so a null conn on an object with no owner returns
			// true; the engine's version refuses unless it runs on the server, on an object that
			// is not a player, whose authority is held by that connection.
			if (m_ClientAuthorityOwner != conn) return false;
			m_ClientAuthorityOwner = null;
			if (m_HasAuthority && m_IsClient && !m_IsServer) { m_HasAuthority = false; foreach (NetworkBehaviour b in behaviours) b.OnStopAuthority(); }
			return true;
		}

		internal void ClearState()
		{
			if (!m_NetId.IsEmpty()) NetworkServer.s_Objects.Remove(m_NetId);
			m_NetId = NetworkInstanceId.Zero;
			m_IsServer = m_IsClient = m_HasAuthority = m_IsLocalPlayer = false;
			m_ConnectionToClient = m_ConnectionToServer = m_ClientAuthorityOwner = null;
		}

		// A spawned object destroyed by the game (Destroy) leaves the network too.
		void OnDestroy()
		{
			if (m_NetId.IsEmpty() || !NetworkServer.s_Objects.ContainsKey(m_NetId)) return;
			if (m_IsClient) foreach (NetworkBehaviour b in behaviours) b.OnNetworkDestroy();
			ClearState();
		}
	}
}
