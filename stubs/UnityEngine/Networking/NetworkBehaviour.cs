// Stand-in for the engine's NetworkBehaviour: the object's network state (read from its NetworkIdentity),
// SyncVar dirty bits, the start callbacks, and the command/RPC table. The generated CallCmd*/CallRpc*
// senders write a message (size, type, hash, netId, arguments); Send*Internal hand it to the connection,
// whose receiver finds the object by netId and runs the InvokeCmd*/InvokeRpc* registered for the hash.
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	[RequireComponent(typeof(NetworkIdentity))]
	public partial class NetworkBehaviour : MonoBehaviour
	{
		public delegate void CmdDelegate(NetworkBehaviour obj, NetworkReader reader);
		protected delegate void EventDelegate(List<Delegate> targets, NetworkReader reader);

		class Invoker { public Type type; public CmdDelegate fn; public string kind; }
		static readonly Dictionary<int, Invoker> s_Invokers = new Dictionary<int, Invoker>();

		[NonSerialized] uint m_SyncVarDirtyBits;
		[NonSerialized] float m_LastSendTime;
		[NonSerialized] NetworkIdentity m_Identity;

		protected bool syncVarHookGuard { get; set; }

		NetworkIdentity identity
		{
			get
			{
				// When the object has no NetworkIdentity, this stub adds one, whereas UNET logs an
				// error and has no identity to read from.
				if (m_Identity == null) m_Identity = GetComponent<NetworkIdentity>() ?? gameObject.AddComponent<NetworkIdentity>();
				return m_Identity;
			}
		}

		public bool localPlayerAuthority { get { return identity.localPlayerAuthority; } }
		public bool isServer { get { return identity.isServer; } }
		public bool isClient { get { return identity.isClient; } }
		public bool isLocalPlayer { get { return identity.isLocalPlayer; } }
		public bool hasAuthority { get { return identity.hasAuthority; } }
		public NetworkInstanceId netId { get { return identity.netId; } }
		public short playerControllerId { get { return identity.playerControllerId; } }
		public NetworkConnection connectionToServer { get { return identity.connectionToServer; } }
		public NetworkConnection connectionToClient { get { return identity.connectionToClient; } }
		protected uint syncVarDirtyBits { get { return m_SyncVarDirtyBits; } }
		internal uint syncVarDirtyBitsValue { get { return m_SyncVarDirtyBits; } }

		public void SetDirtyBit(uint dirtyBit) { m_SyncVarDirtyBits |= dirtyBit; }
		public void ClearAllDirtyBits() { m_LastSendTime = Time.time; m_SyncVarDirtyBits = 0; }

		protected void SetSyncVar<T>(T value, ref T fieldValue, uint dirtyBit)
		{
			if (EqualityComparer<T>.Default.Equals(value, fieldValue)) return;
			SetDirtyBit(dirtyBit);
			fieldValue = value;
		}
		protected void SetSyncVarGameObject(GameObject newGameObject, ref GameObject gameObjectField, uint dirtyBit, ref NetworkInstanceId netIdField)
		{
			if (syncVarHookGuard) return;
			NetworkInstanceId id = newGameObject != null && newGameObject.GetComponent<NetworkIdentity>() != null ? newGameObject.GetComponent<NetworkIdentity>().netId : NetworkInstanceId.Zero;
			if (id == netIdField) return;
			SetDirtyBit(dirtyBit);
			gameObjectField = newGameObject;
			netIdField = id;
		}

		public virtual bool OnSerialize(NetworkWriter writer, bool initialState)
		{
			if (!initialState) writer.WritePackedUInt32(0);
			return false;
		}
		public virtual void OnDeserialize(NetworkReader reader, bool initialState)
		{
			if (!initialState) reader.ReadPackedUInt32();
		}

		public virtual void OnNetworkDestroy() { }
		public virtual void OnStartServer() { }
		public virtual void OnStartClient() { }
		public virtual void OnStartLocalPlayer() { }
		public virtual void OnStartAuthority() { }
		public virtual void OnStopAuthority() { }
		public virtual void PreStartClient() { }
		public virtual void OnSetLocalVisibility(bool vis) { }
		public virtual int GetNetworkChannel() { return 0; }
		public virtual float GetNetworkSendInterval() { return 0.1f; }
		internal float lastSendTime { get { return m_LastSendTime; } }

		protected static void RegisterCommandDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { Register(invokeClass, cmdHash, func, "Command"); }
		protected static void RegisterRpcDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { Register(invokeClass, cmdHash, func, "Rpc"); }
		protected static void RegisterEventDelegate(Type invokeClass, int cmdHash, CmdDelegate func) { Register(invokeClass, cmdHash, func, "Event"); }
		static void Register(Type invokeClass, int cmdHash, CmdDelegate func, string kind)
		{
			if (!s_Invokers.ContainsKey(cmdHash)) s_Invokers[cmdHash] = new Invoker { type = invokeClass, fn = func, kind = kind };
		}

		// Finds the component of the registered class on the object and runs the handler with the arguments.
		internal static bool Invoke(GameObject go, int cmdHash, NetworkReader reader)
		{
			Invoker inv;
			if (go == null || !s_Invokers.TryGetValue(cmdHash, out inv)) return false;
			foreach (NetworkBehaviour b in go.GetComponents<NetworkBehaviour>())
				if (inv.type.IsInstanceOfType(b)) { inv.fn(b, reader); return true; }
			return false;
		}

		protected void SendCommandInternal(NetworkWriter writer, int channelId, string cmdName)
		{
			if (!isLocalPlayer && !hasAuthority) { Debug.LogWarning("Trying to send command for object without authority."); return; }
			if (ClientScene.readyConnection == null) { Debug.LogError("Send command attempted with no client running [client=" + connectionToServer + "]."); return; }
			writer.FinishMessage();
			ClientScene.readyConnection.SendWriter(writer, channelId);
		}

		protected void SendRPCInternal(NetworkWriter writer, int channelId, string rpcName)
		{
			if (!isServer) { Debug.LogWarning("ClientRpc call on un-spawned object"); return; }
			writer.FinishMessage();
			NetworkServer.SendWriterToReady(gameObject, writer, channelId);
		}

		protected void SendTargetRPCInternal(NetworkConnection conn, NetworkWriter writer, int channelId, string rpcName)
		{
			if (!isServer) { Debug.LogWarning("TargetRpc call on un-spawned object"); return; }
			writer.FinishMessage();
			conn.SendWriter(writer, channelId);
		}

		protected void SendEventInternal(NetworkWriter writer, int channelId, string eventName)
		{
			if (!NetworkServer.active) return;
			writer.FinishMessage();
			NetworkServer.SendWriterToReady(gameObject, writer, channelId);
		}
	}
}
