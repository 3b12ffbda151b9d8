// Stand-in for the engine's NetworkConnection. Only in-process connections exist: the host's local client
// and the server's end of it are a pair; what one end sends runs the other end's message handler (the
// server's at once, the client's at the start of the next frame, as the engine's local client did).
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	public partial class NetworkConnection
	{
		public int hostId = -1;
		public int connectionId = -1;
		public bool isReady;
		public string address = "localClient";
		public float lastMessageTime;
		public NetworkError lastError = NetworkError.Ok;
		public bool logNetworkMessages;
		public readonly List<PlayerController> playerControllers = new List<PlayerController>();
		public readonly HashSet<NetworkInstanceId> clientOwnedObjects = new HashSet<NetworkInstanceId>();
		internal Dictionary<short, NetworkMessageDelegate> m_Handlers = new Dictionary<short, NetworkMessageDelegate>();
		internal NetworkConnection m_Peer;
		internal bool m_ToClient, m_Connected = true;

		public bool isConnected { get { return m_Connected && m_Peer != null; } }

		public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { m_Handlers[msgType] = handler; }
		public void UnregisterHandler(short msgType) { m_Handlers.Remove(msgType); }
		public bool CheckHandler(short msgType) { return m_Handlers.ContainsKey(msgType); }
		public bool InvokeHandlerNoData(short msgType) { return InvokeHandler(msgType, new NetworkReader(), 0); }

		public bool Send(short msgType, MessageBase msg) { return SendByChannel(msgType, msg, 0); }
		public bool SendUnreliable(short msgType, MessageBase msg) { return SendByChannel(msgType, msg, 1); }
		public bool SendByChannel(short msgType, MessageBase msg, int channelId)
		{
			NetworkWriter w = new NetworkWriter();
			w.StartMessage(msgType);
			msg.Serialize(w);
			w.FinishMessage();
			return SendWriter(w, channelId);
		}
		public bool SendWriter(NetworkWriter writer, int channelId) { byte[] b = writer.ToArray(); return SendBytes(b, b.Length, channelId); }
		/// <summary>
		/// numBytes is ignored and the whole array goes to the peer, with no check of the byte
		/// count or of channelId; the engine's version sends only numBytes and refuses a send of
		/// zero bytes or on a channel that is not configured.
		/// </summary>
		public bool SendBytes(byte[] bytes, int numBytes, int channelId)
		{
			if (!isConnected) { lastError = NetworkError.WrongConnection; return false; }
			NetworkConnection peer = m_Peer;
			if (m_ToClient) NetworkClient.Post(() => peer.HandleBytes(bytes, channelId));
			else peer.HandleBytes(bytes, channelId);
			return true;
		}

		// Splits the bytes into messages (ushort size, short type, payload) and runs the handler of each.
		internal void HandleBytes(byte[] bytes, int channelId)
		{
			if (!m_Connected) return;
			lastMessageTime = Time.time;
			NetworkReader r = new NetworkReader(bytes);
			while (r.Position + 4 <= bytes.Length)
			{
				ushort size = r.ReadUInt16();
				short type = r.ReadInt16();
				InvokeHandler(type, new NetworkReader(r.ReadBytes(size)), channelId);
			}
		}

		public bool InvokeHandler(short msgType, NetworkReader reader, int channelId)
		{
			NetworkMessageDelegate h;
			if (!m_Handlers.TryGetValue(msgType, out h))
			{
				if (logNetworkMessages) Debug.LogError("Unknown message ID " + msgType + " connId:" + connectionId);
				return false;
			}
			h(new NetworkMessage { msgType = msgType, conn = this, reader = reader, channelId = channelId });
			return true;
		}

		public virtual void Disconnect()
		{
			if (!m_Connected) return;
			m_Connected = false;
			NetworkConnection peer = m_Peer;
			if (m_ToClient) { NetworkServer.RemoveConnection(this); if (peer != null) NetworkClient.Post(() => peer.Closed()); }
			else if (peer != null) { NetworkServer.RemoveConnection(peer); peer.Closed(); }
		}
		void Closed()
		{
			if (!m_Connected) return;
			m_Connected = false;
			InvokeHandlerNoData(MsgType.Disconnect);
		}

		internal void AddPlayerController(PlayerController pc)
		{
			playerControllers.RemoveAll(p => p.playerControllerId == pc.playerControllerId);
			playerControllers.Add(pc);
		}

		/// <summary>
		/// The channel count is fixed at 2 in this stub, while the engine's version reports how
		/// many channels the connection actually has.
		/// </summary>
		public override string ToString() { return "hostId: " + hostId + " connectionId: " + connectionId + " isReady: " + isReady + " channel count: 2"; }
	}
}
