// Stand-in for the small types of the engine's old multiplayer API: NetworkInstanceId, message ids and
// base classes, errors, the script CRC table, connection settings, the attributes the code marks its
// network methods and fields with, and NetworkAnimator (a value holder).
using System;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
	[Serializable]
	public partial struct NetworkInstanceId : IEquatable<NetworkInstanceId>
	{
		[SerializeField] readonly uint m_Value;
		public NetworkInstanceId(uint value) { m_Value = value; }
		public uint Value { get { return m_Value; } }
		public bool IsEmpty() { return m_Value == 0; }
		public static NetworkInstanceId Invalid = new NetworkInstanceId(uint.MaxValue);
		public static NetworkInstanceId Zero = new NetworkInstanceId(0);
		public bool Equals(NetworkInstanceId other) { return m_Value == other.m_Value; }
		public override bool Equals(object obj) { return obj is NetworkInstanceId && Equals((NetworkInstanceId)obj); }
		public override int GetHashCode() { return (int)m_Value; }
		public static bool operator ==(NetworkInstanceId a, NetworkInstanceId b) { return a.m_Value == b.m_Value; }
		public static bool operator !=(NetworkInstanceId a, NetworkInstanceId b) { return a.m_Value != b.m_Value; }
		public override string ToString() { return m_Value.ToString(); }
	}

	public partial class MsgType
	{
		public const short ObjectDestroy = 1, Rpc = 2, ObjectSpawn = 3, Owner = 4, Command = 5, LocalPlayerTransform = 6,
			SyncEvent = 7, UpdateVars = 8, SyncList = 9, ObjectSpawnScene = 10, NetworkInfo = 11, SpawnFinished = 12,
			ObjectHide = 13, CRC = 14, LocalClientAuthority = 15, Connect = 32, Disconnect = 33, Error = 34, Ready = 35,
			NotReady = 36, AddPlayer = 37, RemovePlayer = 38, Scene = 39, Animation = 40, AnimationParameters = 41,
			AnimationTrigger = 42, LobbyReadyToBegin = 43, LobbySceneLoaded = 44, LobbyAddPlayerFailed = 45,
			LobbyReturnToLobby = 46, Highest = 47;
	}

	public enum NetworkError { Ok = 0, WrongHost, WrongConnection, WrongChannel, NoResources, BadMessage, Timeout, MessageToLong, WrongOperation, VersionMismatch, CRCMismatch, DNSFailure, UsageError }
	public enum QosType { Unreliable, UnreliableFragmented, UnreliableSequenced, Reliable, ReliableFragmented, ReliableSequenced, StateUpdate, ReliableStateUpdate, AllCostDelivery }
	public enum ConnectionAcksType { Acks32 = 1, Acks64 = 2, Acks96 = 3, Acks128 = 4 }

	public partial class ConnectionConfig
	{
		public ConnectionAcksType AcksType = ConnectionAcksType.Acks32;
		public ushort MaxSentMessageQueueSize = 512, FragmentSize = 500, PacketSize = 1440;
		public byte MaxConnectionAttempt = 10, NetworkDropThreshold = 5, OverflowDropThreshold = 5;
		public uint ConnectTimeout = 2000, DisconnectTimeout = 2000, PingTimeout = 500, ReducedPingTimeout = 100, ResendTimeout = 1200;
		public readonly List<QosType> Channels = new List<QosType>();
		public byte AddChannel(QosType value) { Channels.Add(value); return (byte)(Channels.Count - 1); }
	}

	// Script name -> channel/qos table, as the engine kept it to compare server and client builds.
	public partial class NetworkCRC
	{
		public static bool scriptCRCCheck = true;
		internal static readonly Dictionary<string, int> scripts = new Dictionary<string, int>();
		public static void RegisterBehaviour(string name, int channel) { scripts[name] = channel; }
		/// <summary>
		/// Does nothing here. The engine's version registers the network behaviours it finds in the
		/// given assembly.
		/// </summary>
		public static void ReinitializeScriptCRCs(System.Reflection.Assembly callingAssembly) { }
	}

	public abstract partial class MessageBase
	{
		public virtual void Deserialize(NetworkReader reader) { }
		public virtual void Serialize(NetworkWriter writer) { }
	}

	public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

	public partial class NetworkMessage
	{
		public short msgType;
		public NetworkConnection conn;
		public NetworkReader reader;
		public int channelId;
		public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new() { TMsg m = new TMsg(); m.Deserialize(reader); return m; }
		public void ReadMessage<TMsg>(TMsg msg) where TMsg : MessageBase { msg.Deserialize(reader); }
	}

	public partial class PlayerController
	{
		public short playerControllerId = -1;
		public NetworkIdentity unetView;
		public GameObject gameObject;
		public PlayerController() { }
		internal PlayerController(GameObject go, short id) { gameObject = go; unetView = go.GetComponent<NetworkIdentity>(); playerControllerId = id; }
		public bool IsValid { get { return playerControllerId != -1; } }
	}

	[AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { public string hook; }
	[AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { public int channel = 0; }
	[AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { public int channel = 0; }
	[AttributeUsage(AttributeTargets.Method)] public class TargetRpcAttribute : Attribute { public int channel = 0; }
	[AttributeUsage(AttributeTargets.Method)] public class ServerAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Method)] public class ServerCallbackAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Method)] public class ClientAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Method)] public class ClientCallbackAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Class)] public class NetworkSettingsAttribute : Attribute { public int channel = 0; public float sendInterval = 0.1f; }

	// Holds the animator and the triggers asked for; it syncs nothing (animation only shows).
	public partial class NetworkAnimator : NetworkBehaviour
	{
		public Animator animator;
		[NonSerialized] public readonly List<string> triggers = new List<string>();
		/// <summary>
		/// Only records the trigger name in the list. The engine's NetworkAnimator sends the
		/// trigger over the network to the other side.
		/// </summary>
		public void SetTrigger(string triggerName) { triggers.Add(triggerName); }
		public void SetTrigger(int hash) { triggers.Add(hash.ToString()); }
		public void ResetTrigger(string triggerName) { triggers.Remove(triggerName); }
		/// <summary>
		/// The flag is ignored and GetParameterAutoSend always gives false here. The engine stores
		/// the flag per parameter index and returns it.
		/// </summary>
		public void SetParameterAutoSend(int index, bool value) { }
		public bool GetParameterAutoSend(int index) { return false; }
	}
}

namespace UnityEngine.Networking.NetworkSystem
{
	public partial class StringMessage : MessageBase
	{
		public string value;
		public StringMessage() { }
		public StringMessage(string v) { value = v; }
		public override void Deserialize(NetworkReader reader) { value = reader.ReadString(); }
		public override void Serialize(NetworkWriter writer) { writer.Write(value); }
	}

	public partial class IntegerMessage : MessageBase
	{
		public int value;
		public IntegerMessage() { }
		public IntegerMessage(int v) { value = v; }
		public override void Deserialize(NetworkReader reader) { value = (int)reader.ReadPackedUInt32(); }
		public override void Serialize(NetworkWriter writer) { writer.WritePackedUInt32((uint)value); }
	}

	public partial class EmptyMessage : MessageBase { }

	public partial class AddPlayerMessage : MessageBase
	{
		public short playerControllerId;
		public override void Deserialize(NetworkReader reader) { playerControllerId = (short)reader.ReadUInt16(); }
		public override void Serialize(NetworkWriter writer) { writer.Write((ushort)playerControllerId); }
	}

	public partial class LobbyReadyToBeginMessage : MessageBase
	{
		public byte slotId;
		public bool readyState;
		public override void Deserialize(NetworkReader reader) { slotId = (byte)reader.ReadPackedUInt32(); readyState = reader.ReadBoolean(); }
		public override void Serialize(NetworkWriter writer) { writer.WritePackedUInt32(slotId); writer.Write(readyState); }
	}
}

namespace UnityEngine.Networking.Match
{
	// The engine's relay matchmaking; the game only reaches it through NetworkManager.matchMaker, never set here.
	public partial class NetworkMatch : MonoBehaviour { }
	public partial class MatchInfo { public ulong networkId; public ushort nodeId; public string address; public int port; }
}
