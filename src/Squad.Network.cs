/*
 * The network half of Squad: senders for its commands and RPCs, the SyncVar setters, the command
 * and RPC ids with their handlers, and the SyncVar serialization, in the form of the other network
 * behaviours of the game. Setters of hooked SyncVars run the hook on a host under syncVarHookGuard,
 * because the hooks assign through the setter again.
 */
using System.Runtime.InteropServices;
using Unity;
using UnityEngine;
using UnityEngine.Networking;

public partial class Squad
{
	/// <summary>
	/// Each kCmd/kRpc field holds the id that routes one command or RPC. The sender writes it into
	/// the message and the static constructor registers the matching handler under it, so a command
	/// only reaches its handler when both ends run the same assignment.
	/// </summary>
	private static int kCmdCmdSetPlayerRank;
	private static int kCmdCmdSetPlayerShowOffAchievementInfo;
	private static int kCmdCmdIndexChange;
	private static int kCmdCmdTeamChange;
	private static int kCmdCmdRemoveCommandPoints;
	private static int kCmdCmdSpawnCharacters;
	private static int kCmdCmdSpawnCommandAgents;
	private static int kCmdCmdSpawnUnitSquadAt;
	private static int kCmdCmdSpawnCommandSquadAt;
	private static int kCmdCmdOrderCover;
	private static int kCmdCmdRemoveCover;
	private static int kCmdCmdConsumeRally;
	private static int kCmdCmdRally;
	/// <summary>
	/// RPC ids live in the same per-type table as the command ids but are registered with
	/// RegisterRpcDelegate, so they are dispatched as server-to-client calls rather than
	/// client-to-server ones.
	/// </summary>
	private static int kRpcRpcShowCoverObject;
	private static int kRpcRpcPlayCommandSound;

	/// <summary>
	/// Runs once, before any Squad is used. It assigns every id and registers its handler with
	/// NetworkBehaviour, so an incoming message for this type can be looked up by id and passed to
	/// the right static Invoke method with the reader positioned at the arguments.
	/// </summary>
	static Squad()
	{
		// The literal ids carry no meaning of their own. They only have to be distinct within
		// Squad and identical on client and server. Changing one here also changes what the
		// matching Call method writes, because that method reads the same field.
		kCmdCmdSetPlayerRank = 8294892;
		NetworkBehaviour.RegisterCommandDelegate(typeof(Squad), kCmdCmdSetPlayerRank, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSetPlayerRank));
		kCmdCmdSetPlayerShowOffAchievementInfo = 942268075;
		NetworkBehaviour.RegisterCommandDelegate(typeof(Squad), kCmdCmdSetPlayerShowOffAchievementInfo, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSetPlayerShowOffAchievementInfo));
		kCmdCmdIndexChange = 652179359;
		NetworkBehaviour.RegisterCommandDelegate(typeof(Squad), kCmdCmdIndexChange, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdIndexChange));
		kCmdCmdTeamChange = -1141141424;
		NetworkBehaviour.RegisterCommandDelegate(typeof(Squad), kCmdCmdTeamChange, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdTeamChange));
		kCmdCmdRemoveCommandPoints = -1555408537;
		NetworkBehaviour.RegisterCommandDelegate(typeof(Squad), kCmdCmdRemoveCommandPoints, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdRemoveCommandPoints));
		kCmdCmdSpawnCharacters = 852871746;
		NetworkBehaviour.RegisterCommandDelegate(typeof(Squad), kCmdCmdSpawnCharacters, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSpawnCharacters));
		kCmdCmdSpawnCommandAgents = 308000353;
		NetworkBehaviour.RegisterCommandDelegate(typeof(Squad), kCmdCmdSpawnCommandAgents, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSpawnCommandAgents));
		kCmdCmdSpawnUnitSquadAt = -17879279;
		NetworkBehaviour.RegisterCommandDelegate(typeof(Squad), kCmdCmdSpawnUnitSquadAt, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSpawnUnitSquadAt));
		kCmdCmdSpawnCommandSquadAt = 53937178;
		NetworkBehaviour.RegisterCommandDelegate(typeof(Squad), kCmdCmdSpawnCommandSquadAt, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSpawnCommandSquadAt));
		kCmdCmdOrderCover = 1554547948;
		NetworkBehaviour.RegisterCommandDelegate(typeof(Squad), kCmdCmdOrderCover, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdOrderCover));
		kCmdCmdRemoveCover = -541208048;
		NetworkBehaviour.RegisterCommandDelegate(typeof(Squad), kCmdCmdRemoveCover, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdRemoveCover));
		kCmdCmdConsumeRally = 848379633;
		NetworkBehaviour.RegisterCommandDelegate(typeof(Squad), kCmdCmdConsumeRally, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdConsumeRally));
		kCmdCmdRally = -305510233;
		NetworkBehaviour.RegisterCommandDelegate(typeof(Squad), kCmdCmdRally, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdRally));
		// Registered as RPCs. The handler type is still CmdDelegate, because commands and RPCs
		// share the same (behaviour, reader) signature.
		kRpcRpcShowCoverObject = 1522017419;
		NetworkBehaviour.RegisterRpcDelegate(typeof(Squad), kRpcRpcShowCoverObject, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcShowCoverObject));
		kRpcRpcPlayCommandSound = -779119066;
		NetworkBehaviour.RegisterRpcDelegate(typeof(Squad), kRpcRpcPlayCommandSound, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcPlayCommandSound));
		// Registers the behaviour name with NetworkCRC, which lets client and server compare their
		// sets of networked scripts when they connect.
		NetworkCRC.RegisterBehaviour("Squad", 0);
	}

	/// <summary>
	/// Each plain SyncVar setter passes its own power-of-two bit, from 1u up to 131072u. SetSyncVar
	/// stores the value and marks that bit in syncVarDirtyBits when it changes. OnSerialize and
	/// OnDeserialize test the same bits in the same order, so a bit moved here must be moved in
	/// both of them as well.
	/// </summary>
	public bool NetworkisAuthorSquad { get { return isAuthorSquad; } [param: In] set { base.SetSyncVar<bool>(value, ref isAuthorSquad, 1u); } }

	public bool NetworkisBot { get { return isBot; } [param: In] set { base.SetSyncVar<bool>(value, ref isBot, 2u); } }

	public bool NetworkisReinforcements { get { return isReinforcements; } [param: In] set { base.SetSyncVar<bool>(value, ref isReinforcements, 4u); } }

	public bool NetworkisBoss { get { return isBoss; } [param: In] set { base.SetSyncVar<bool>(value, ref isBoss, 8u); } }

	/// <summary>
	/// The enum SyncVars travel as a plain 4-byte int (see OnSerialize), so any enum value,
	/// including one outside the declared members, survives the round trip unchanged.
	/// </summary>
	public CharacterModule.CharacterManager.SquadTypes NetworkType { get { return Type; } [param: In] set { base.SetSyncVar<CharacterModule.CharacterManager.SquadTypes>(value, ref Type, 16u); } }

	public CommandModule.CommandManager.CommandTypes NetworkCommandType { get { return CommandType; } [param: In] set { base.SetSyncVar<CommandModule.CommandManager.CommandTypes>(value, ref CommandType, 32u); } }

	public int NetworkRank { get { return Rank; } [param: In] set { base.SetSyncVar<int>(value, ref Rank, 64u); } }

	public int NetworkLevel { get { return Level; } [param: In] set { base.SetSyncVar<int>(value, ref Level, 128u); } }

	public int NetworkBuildingId { get { return BuildingId; } [param: In] set { base.SetSyncVar<int>(value, ref BuildingId, 256u); } }

	public int NetworkPlayerRank { get { return PlayerRank; } [param: In] set { base.SetSyncVar<int>(value, ref PlayerRank, 512u); } }

	public bool NetworkHasSquadLinked { get { return HasSquadLinked; } [param: In] set { base.SetSyncVar<bool>(value, ref HasSquadLinked, 1024u); } }

	public ProfileManager.ACHIEVEMENT_ID NetworkShowOffAchievementID_String { get { return ShowOffAchievementID_String; } [param: In] set { base.SetSyncVar<ProfileManager.ACHIEVEMENT_ID>(value, ref ShowOffAchievementID_String, 2048u); } }

	public int NetworkShowOffAchievementStep { get { return ShowOffAchievementStep; } [param: In] set { base.SetSyncVar<int>(value, ref ShowOffAchievementStep, 4096u); } }

	/// <summary>
	/// On a host, this setter runs OnNameChanged with the new value before storing it. Inside the
	/// hook, playerName still holds the old value. On a dedicated server with no local client, the
	/// hook is skipped and only the value is stored. Remote clients reach the same hook from
	/// OnDeserialize instead.
	/// </summary>
	public string NetworkplayerName
	{
		get { return playerName; }
		[param: In]
		set
		{
			// While syncVarHookGuard is true, a nested assignment made from inside the hook skips
			// this block and goes straight to SetSyncVar. Without the guard, each nested
			// assignment would call the hook again and never return.
			if (NetworkServer.localClientActive && !syncVarHookGuard)
			{
				syncVarHookGuard = true;
				OnNameChanged(value);
				syncVarHookGuard = false;
			}
			// This runs after the hook in every case, so the value assigned here is stored and
			// marked dirty even if the hook also wrote the field.
			base.SetSyncVar<string>(value, ref playerName, 8192u);
		}
	}

	/// <summary>
	/// Follows the same host-only hook pattern as NetworkplayerName, with OnXPChanged and dirty bit
	/// 16384u.
	/// </summary>
	public int NetworkplayerXP
	{
		get { return playerXP; }
		[param: In]
		set
		{
			if (NetworkServer.localClientActive && !syncVarHookGuard)
			{
				syncVarHookGuard = true;
				OnXPChanged(value);
				syncVarHookGuard = false;
			}
			base.SetSyncVar<int>(value, ref playerXP, 16384u);
		}
	}

	/// <summary>
	/// Follows the same host-only hook pattern, with OnIndexChanged and dirty bit 32768u.
	/// </summary>
	public int NetworkplayerIndex
	{
		get { return playerIndex; }
		[param: In]
		set
		{
			if (NetworkServer.localClientActive && !syncVarHookGuard)
			{
				syncVarHookGuard = true;
				OnIndexChanged(value);
				syncVarHookGuard = false;
			}
			base.SetSyncVar<int>(value, ref playerIndex, 32768u);
		}
	}

	/// <summary>
	/// Follows the same host-only hook pattern, with OnTeamChanged and dirty bit 65536u. The guard
	/// flag is shared by all four hooked setters, so a hook that assigns a different hooked SyncVar
	/// also skips that variable's hook.
	/// </summary>
	public int Network_team
	{
		get { return _team; }
		[param: In]
		set
		{
			if (NetworkServer.localClientActive && !syncVarHookGuard)
			{
				syncVarHookGuard = true;
				OnTeamChanged(value);
				syncVarHookGuard = false;
			}
			base.SetSyncVar<int>(value, ref _team, 65536u);
		}
	}

	/// <summary>
	/// This is the last and highest dirty bit. A Vector3 is written as three floats, both in full
	/// and in deltas.
	/// </summary>
	public Vector3 Network_wantedSpawnWaypointPosition { get { return _wantedSpawnWaypointPosition; } [param: In] set { base.SetSyncVar<Vector3>(value, ref _wantedSpawnWaypointPosition, 131072u); } }

	/// <summary>
	/// Each InvokeCmd handler is the server-side entry point registered in the static constructor.
	/// It casts the behaviour to Squad and reads the arguments in exactly the order the matching
	/// Call method wrote them.
	/// </summary>
	protected static void InvokeCmdCmdSetPlayerRank(NetworkBehaviour obj, NetworkReader reader)
	{
		// Refuses to run when no server is active, so the command body only executes where the
		// server owns the state. The check just logs and returns; it does not throw.
		if (!NetworkServer.active) { Debug.LogError("Command CmdSetPlayerRank called on client."); return; }
		((Squad)obj).CmdSetPlayerRank((int)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// The achievement id arrives as a fixed 4-byte int and the step as a packed uint. The two
	/// reads must stay in this order to match CallCmdSetPlayerShowOffAchievementInfo.
	/// </summary>
	protected static void InvokeCmdCmdSetPlayerShowOffAchievementInfo(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active) { Debug.LogError("Command CmdSetPlayerShowOffAchievementInfo called on client."); return; }
		((Squad)obj).CmdSetPlayerShowOffAchievementInfo((ProfileManager.ACHIEVEMENT_ID)reader.ReadInt32(), (int)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// Ints are sent as packed uints and cast back. A negative value such as -1 travels as
	/// 0xFFFFFFFF and comes back as -1. It takes the longest packed form, but it does not change.
	/// </summary>
	protected static void InvokeCmdCmdIndexChange(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active) { Debug.LogError("Command CmdIndexChange called on client."); return; }
		((Squad)obj).CmdIndexChange((int)reader.ReadPackedUInt32());
	}

	protected static void InvokeCmdCmdTeamChange(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active) { Debug.LogError("Command CmdTeamChange called on client."); return; }
		((Squad)obj).CmdTeamChange((int)reader.ReadPackedUInt32());
	}

	protected static void InvokeCmdCmdRemoveCommandPoints(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active) { Debug.LogError("Command CmdRemoveCommandPoints called on client."); return; }
		((Squad)obj).CmdRemoveCommandPoints((int)reader.ReadPackedUInt32());
	}

	/// <summary>
	/// CharData is read by GeneratedNetworkCode._ReadCharData_None, which must consume exactly what
	/// _WriteCharData_None wrote. Otherwise the following netId read starts at the wrong byte.
	/// </summary>
	protected static void InvokeCmdCmdSpawnCharacters(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active) { Debug.LogError("Command CmdSpawnCharacters called on client."); return; }
		((Squad)obj).CmdSpawnCharacters(GeneratedNetworkCode._ReadCharData_None(reader), reader.ReadNetworkId());
	}

	/// <summary>
	/// The arguments are read in this order: command data, owner id, spawn position, waypoint. Both
	/// vectors have the same type, so swapping them on either side would not fail to compile. It
	/// would just exchange the positions.
	/// </summary>
	protected static void InvokeCmdCmdSpawnCommandAgents(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active) { Debug.LogError("Command CmdSpawnCommandAgents called on client."); return; }
		((Squad)obj).CmdSpawnCommandAgents(GeneratedNetworkCode._ReadCommandData_None(reader), reader.ReadNetworkId(), reader.ReadVector3(), reader.ReadVector3());
	}

	/// <summary>
	/// Reads six arguments: char data, position, waypoint, owner id, reinforcements flag, parent
	/// link id. The two NetworkInstanceIds are separated by the bool, and their order must match
	/// CallCmdSpawnUnitSquadAt.
	/// </summary>
	protected static void InvokeCmdCmdSpawnUnitSquadAt(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active) { Debug.LogError("Command CmdSpawnUnitSquadAt called on client."); return; }
		((Squad)obj).CmdSpawnUnitSquadAt(GeneratedNetworkCode._ReadCharData_None(reader), reader.ReadVector3(), reader.ReadVector3(), reader.ReadNetworkId(), reader.ReadBoolean(), reader.ReadNetworkId());
	}

	protected static void InvokeCmdCmdSpawnCommandSquadAt(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active) { Debug.LogError("Command CmdSpawnCommandSquadAt called on client."); return; }
		((Squad)obj).CmdSpawnCommandSquadAt(GeneratedNetworkCode._ReadCommandData_None(reader), reader.ReadVector3(), reader.ReadNetworkId());
	}

	/// <summary>
	/// Reads the cover position as a Vector3, the range as a float and the level as a packed uint.
	/// </summary>
	protected static void InvokeCmdCmdOrderCover(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active) { Debug.LogError("Command CmdOrderCover called on client."); return; }
		((Squad)obj).CmdOrderCover(reader.ReadVector3(), reader.ReadSingle(), (int)reader.ReadPackedUInt32());
	}

	protected static void InvokeCmdCmdRemoveCover(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active) { Debug.LogError("Command CmdRemoveCover called on client."); return; }
		((Squad)obj).CmdRemoveCover(reader.ReadNetworkId());
	}

	protected static void InvokeCmdCmdConsumeRally(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active) { Debug.LogError("Command CmdConsumeRally called on client."); return; }
		((Squad)obj).CmdConsumeRally(reader.ReadNetworkId());
	}

	/// <summary>
	/// The two floats are separated by the Vector3: the duration is read before the position and
	/// the speed multiplier after it.
	/// </summary>
	protected static void InvokeCmdCmdRally(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkServer.active) { Debug.LogError("Command CmdRally called on client."); return; }
		((Squad)obj).CmdRally(reader.ReadNetworkId(), reader.ReadSingle(), reader.ReadVector3(), reader.ReadSingle());
	}

	/// <summary>
	/// Each CallCmd method is the client-side way to run a command. On a host it calls the command
	/// directly. On a pure client it serializes the call and sends it to the server's copy of this
	/// object.
	/// </summary>
	public void CallCmdSetPlayerRank(int rank)
	{
		// A command can only be sent from a running client. A server-only process logs here and
		// does nothing.
		if (!NetworkClient.active) { Debug.LogError("Command function CmdSetPlayerRank called on server."); return; }
		// On a host, the call runs in-process with no message, so the command body sees the
		// arguments as passed instead of a serialized round trip.
		if (base.isServer) { this.CmdSetPlayerRank(rank); return; }
		// The writer layout is: a length placeholder, the message type, the command id, the target
		// object's netId, then the arguments.
		NetworkWriter networkWriter = new NetworkWriter();
		// A zero placeholder for the message length, left to be filled in when the message is
		// finished during the send.
		networkWriter.Write((short)0);
		// Message type 5 is the command message type of UNET, which routes the message to the
		// command handlers registered in the static constructor.
		networkWriter.Write((short)5);
		// The id selects the handler on the server. It is cast to uint and packed, so negative ids
		// take the long form but round-trip exactly.
		networkWriter.WritePackedUInt32((uint)kCmdCmdSetPlayerRank);
		// The server uses this netId to find the Squad instance the command runs on. That makes
		// this object's NetworkIdentity a precondition for every send.
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		// Arguments are written in the same order and encoding that InvokeCmdCmdSetPlayerRank
		// reads them.
		networkWriter.WritePackedUInt32((uint)rank);
		// Sends on channel 0. The method name is passed for logging and statistics, not for
		// dispatch, which uses the id.
		base.SendCommandInternal(networkWriter, 0, "CmdSetPlayerRank");
	}

	/// <summary>
	/// The enum is written as a fixed int and the step as a packed uint, mirroring the two reads in
	/// its handler.
	/// </summary>
	public void CallCmdSetPlayerShowOffAchievementInfo(ProfileManager.ACHIEVEMENT_ID id, int step)
	{
		if (!NetworkClient.active) { Debug.LogError("Command function CmdSetPlayerShowOffAchievementInfo called on server."); return; }
		if (base.isServer) { this.CmdSetPlayerShowOffAchievementInfo(id, step); return; }
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)5);
		networkWriter.WritePackedUInt32((uint)kCmdCmdSetPlayerShowOffAchievementInfo);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		// The cast to int matches the ReadInt32 on the server. Writing the enum any other way
		// would shift every later read.
		networkWriter.Write((int)id);
		networkWriter.WritePackedUInt32((uint)step);
		base.SendCommandInternal(networkWriter, 0, "CmdSetPlayerShowOffAchievementInfo");
	}

	public void CallCmdIndexChange(int value)
	{
		if (!NetworkClient.active) { Debug.LogError("Command function CmdIndexChange called on server."); return; }
		if (base.isServer) { this.CmdIndexChange(value); return; }
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)5);
		networkWriter.WritePackedUInt32((uint)kCmdCmdIndexChange);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)value);
		base.SendCommandInternal(networkWriter, 0, "CmdIndexChange");
	}

	public void CallCmdTeamChange(int value)
	{
		if (!NetworkClient.active) { Debug.LogError("Command function CmdTeamChange called on server."); return; }
		if (base.isServer) { this.CmdTeamChange(value); return; }
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)5);
		networkWriter.WritePackedUInt32((uint)kCmdCmdTeamChange);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)value);
		base.SendCommandInternal(networkWriter, 0, "CmdTeamChange");
	}

	public void CallCmdRemoveCommandPoints(int points)
	{
		if (!NetworkClient.active) { Debug.LogError("Command function CmdRemoveCommandPoints called on server."); return; }
		if (base.isServer) { this.CmdRemoveCommandPoints(points); return; }
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)5);
		networkWriter.WritePackedUInt32((uint)kCmdCmdRemoveCommandPoints);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.WritePackedUInt32((uint)points);
		base.SendCommandInternal(networkWriter, 0, "CmdRemoveCommandPoints");
	}

	/// <summary>
	/// The character data goes through _WriteCharData_None, the counterpart of the reader used in
	/// InvokeCmdCmdSpawnCharacters.
	/// </summary>
	public void CallCmdSpawnCharacters(CharData data, NetworkInstanceId netId)
	{
		if (!NetworkClient.active) { Debug.LogError("Command function CmdSpawnCharacters called on server."); return; }
		if (base.isServer) { this.CmdSpawnCharacters(data, netId); return; }
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)5);
		networkWriter.WritePackedUInt32((uint)kCmdCmdSpawnCharacters);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		GeneratedNetworkCode._WriteCharData_None(networkWriter, data);
		networkWriter.Write(netId);
		base.SendCommandInternal(networkWriter, 0, "CmdSpawnCharacters");
	}

	/// <summary>
	/// Writes the command data, owner id, spawn position and waypoint in the order the handler
	/// reads them.
	/// </summary>
	public void CallCmdSpawnCommandAgents(CommandData data, NetworkInstanceId ownerNetId, Vector3 spawnPos, Vector3 waypoint)
	{
		if (!NetworkClient.active) { Debug.LogError("Command function CmdSpawnCommandAgents called on server."); return; }
		if (base.isServer) { this.CmdSpawnCommandAgents(data, ownerNetId, spawnPos, waypoint); return; }
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)5);
		networkWriter.WritePackedUInt32((uint)kCmdCmdSpawnCommandAgents);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		GeneratedNetworkCode._WriteCommandData_None(networkWriter, data);
		networkWriter.Write(ownerNetId);
		networkWriter.Write(spawnPos);
		networkWriter.Write(waypoint);
		base.SendCommandInternal(networkWriter, 0, "CmdSpawnCommandAgents");
	}

	/// <summary>
	/// Writes six arguments. Adding or reordering one here requires the same change in
	/// InvokeCmdCmdSpawnUnitSquadAt, or the server reads garbage without any error.
	/// </summary>
	public void CallCmdSpawnUnitSquadAt(CharData data, Vector3 pos, Vector3 waypoint, NetworkInstanceId ownerId, bool isReinforcements, NetworkInstanceId parentLinkId)
	{
		if (!NetworkClient.active) { Debug.LogError("Command function CmdSpawnUnitSquadAt called on server."); return; }
		if (base.isServer) { this.CmdSpawnUnitSquadAt(data, pos, waypoint, ownerId, isReinforcements, parentLinkId); return; }
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)5);
		networkWriter.WritePackedUInt32((uint)kCmdCmdSpawnUnitSquadAt);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		GeneratedNetworkCode._WriteCharData_None(networkWriter, data);
		networkWriter.Write(pos);
		networkWriter.Write(waypoint);
		networkWriter.Write(ownerId);
		networkWriter.Write(isReinforcements);
		networkWriter.Write(parentLinkId);
		base.SendCommandInternal(networkWriter, 0, "CmdSpawnUnitSquadAt");
	}

	public void CallCmdSpawnCommandSquadAt(CommandData data, Vector3 pos, NetworkInstanceId ownerId)
	{
		if (!NetworkClient.active) { Debug.LogError("Command function CmdSpawnCommandSquadAt called on server."); return; }
		if (base.isServer) { this.CmdSpawnCommandSquadAt(data, pos, ownerId); return; }
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)5);
		networkWriter.WritePackedUInt32((uint)kCmdCmdSpawnCommandSquadAt);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		GeneratedNetworkCode._WriteCommandData_None(networkWriter, data);
		networkWriter.Write(pos);
		networkWriter.Write(ownerId);
		base.SendCommandInternal(networkWriter, 0, "CmdSpawnCommandSquadAt");
	}

	/// <summary>
	/// The range goes out as a full float and the level as a packed uint, so a level of 3 costs one
	/// byte.
	/// </summary>
	public void CallCmdOrderCover(Vector3 digInPosition, float digInRange, int level)
	{
		if (!NetworkClient.active) { Debug.LogError("Command function CmdOrderCover called on server."); return; }
		if (base.isServer) { this.CmdOrderCover(digInPosition, digInRange, level); return; }
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)5);
		networkWriter.WritePackedUInt32((uint)kCmdCmdOrderCover);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(digInPosition);
		networkWriter.Write(digInRange);
		networkWriter.WritePackedUInt32((uint)level);
		base.SendCommandInternal(networkWriter, 0, "CmdOrderCover");
	}

	/// <summary>
	/// Sends only this object's netId and the target id.
	/// </summary>
	public void CallCmdRemoveCover(NetworkInstanceId id)
	{
		if (!NetworkClient.active) { Debug.LogError("Command function CmdRemoveCover called on server."); return; }
		if (base.isServer) { this.CmdRemoveCover(id); return; }
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)5);
		networkWriter.WritePackedUInt32((uint)kCmdCmdRemoveCover);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(id);
		base.SendCommandInternal(networkWriter, 0, "CmdRemoveCover");
	}

	/// <summary>
	/// Sends only this object's netId and the rally id to consume.
	/// </summary>
	public void CallCmdConsumeRally(NetworkInstanceId id)
	{
		if (!NetworkClient.active) { Debug.LogError("Command function CmdConsumeRally called on server."); return; }
		if (base.isServer) { this.CmdConsumeRally(id); return; }
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)5);
		networkWriter.WritePackedUInt32((uint)kCmdCmdConsumeRally);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(id);
		base.SendCommandInternal(networkWriter, 0, "CmdConsumeRally");
	}

	/// <summary>
	/// Writes the id, duration, position and speed multiplier, matching the mixed float and vector
	/// order in InvokeCmdCmdRally.
	/// </summary>
	public void CallCmdRally(NetworkInstanceId id, float duration, Vector3 pos, float speedMultiplier)
	{
		if (!NetworkClient.active) { Debug.LogError("Command function CmdRally called on server."); return; }
		if (base.isServer) { this.CmdRally(id, duration, pos, speedMultiplier); return; }
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)5);
		networkWriter.WritePackedUInt32((uint)kCmdCmdRally);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(id);
		networkWriter.Write(duration);
		networkWriter.Write(pos);
		networkWriter.Write(speedMultiplier);
		base.SendCommandInternal(networkWriter, 0, "CmdRally");
	}

	/// <summary>
	/// Each InvokeRpc handler runs on clients, including a host's local client. It reads the
	/// arguments in the order the CallRpc method wrote them.
	/// </summary>
	protected static void InvokeRpcRpcShowCoverObject(NetworkBehaviour obj, NetworkReader reader)
	{
		// When no client is active, as on a dedicated server, the RPC body does not run; the
		// handler only logs.
		if (!NetworkClient.active) { Debug.LogError("RPC RpcShowCoverObject called on server."); return; }
		((Squad)obj).RpcShowCoverObject(reader.ReadBoolean());
	}

	/// <summary>
	/// Reads the command type as a fixed int, the level as a packed uint and the position as a
	/// Vector3.
	/// </summary>
	protected static void InvokeRpcRpcPlayCommandSound(NetworkBehaviour obj, NetworkReader reader)
	{
		if (!NetworkClient.active) { Debug.LogError("RPC RpcPlayCommandSound called on server."); return; }
		((Squad)obj).RpcPlayCommandSound((CommandModule.CommandManager.CommandTypes)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), reader.ReadVector3());
	}

	/// <summary>
	/// Each CallRpc method asks the server to run the RPC on every client's copy of this object.
	/// Unlike the command senders, it has no direct-call shortcut, so a host's own client receives
	/// it through the normal RPC path.
	/// </summary>
	public void CallRpcShowCoverObject(bool status)
	{
		// Only a server may send an RPC. On a pure client this logs and returns without sending.
		if (!NetworkServer.active) { Debug.LogError("RPC Function RpcShowCoverObject called on client."); return; }
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		// Message type 2 is the RPC message type of UNET, which routes the message to the RPC
		// handlers registered in the static constructor.
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcShowCoverObject);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.Write(status);
		// Sent on channel 0.
		base.SendRPCInternal(networkWriter, 0, "RpcShowCoverObject");
	}

	/// <summary>
	/// The argument order is type, level, position, matching InvokeRpcRpcPlayCommandSound.
	/// </summary>
	public void CallRpcPlayCommandSound(CommandModule.CommandManager.CommandTypes type, int level, Vector3 pos)
	{
		if (!NetworkServer.active) { Debug.LogError("RPC Function RpcPlayCommandSound called on client."); return; }
		NetworkWriter networkWriter = new NetworkWriter();
		networkWriter.Write((short)0);
		networkWriter.Write((short)2);
		networkWriter.WritePackedUInt32((uint)kRpcRpcPlayCommandSound);
		networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
		networkWriter.Write((int)type);
		networkWriter.WritePackedUInt32((uint)level);
		networkWriter.Write(pos);
		base.SendRPCInternal(networkWriter, 0, "RpcPlayCommandSound");
	}

	// A full state writes every field with no mask; a delta writes the dirty mask before the first
	// changed field (or alone, as zero), then the changed fields in bit order.
	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		// The base state is written first, so it must also be read first. OnDeserialize follows
		// the same order.
		bool result = base.OnSerialize(writer, forceAll);
		// In a full snapshot every field is written unconditionally, in bit order. Example: a new
		// observer reads 18 values, each with no mask in front.
		if (forceAll)
		{
			writer.Write(isAuthorSquad);
			writer.Write(isBot);
			writer.Write(isReinforcements);
			writer.Write(isBoss);
			writer.Write((int)Type);
			writer.Write((int)CommandType);
			writer.WritePackedUInt32((uint)Rank);
			writer.WritePackedUInt32((uint)Level);
			writer.WritePackedUInt32((uint)BuildingId);
			writer.WritePackedUInt32((uint)PlayerRank);
			writer.Write(HasSquadLinked);
			writer.Write((int)ShowOffAchievementID_String);
			writer.WritePackedUInt32((uint)ShowOffAchievementStep);
			writer.Write(playerName);
			writer.WritePackedUInt32((uint)playerXP);
			writer.WritePackedUInt32((uint)playerIndex);
			writer.WritePackedUInt32((uint)_team);
			writer.Write(_wantedSpawnWaypointPosition);
			// Reports true because a full snapshot always carries data.
			return true;
		}
		// For example, with dirty bits 64 and 8192 set, the writer emits the mask (8256), then
		// Rank, then playerName, and skips all other fields.
		bool maskWritten = false;
		if ((base.syncVarDirtyBits & 1u) != 0u)
		{
			// The whole mask is written, not just this bit, so the reader learns every field that
			// follows from a single value.
			if (!maskWritten) { writer.WritePackedUInt32(base.syncVarDirtyBits); maskWritten = true; }
			writer.Write(isAuthorSquad);
		}
		if ((base.syncVarDirtyBits & 2u) != 0u)
		{
			if (!maskWritten) { writer.WritePackedUInt32(base.syncVarDirtyBits); maskWritten = true; }
			writer.Write(isBot);
		}
		if ((base.syncVarDirtyBits & 4u) != 0u)
		{
			if (!maskWritten) { writer.WritePackedUInt32(base.syncVarDirtyBits); maskWritten = true; }
			writer.Write(isReinforcements);
		}
		if ((base.syncVarDirtyBits & 8u) != 0u)
		{
			if (!maskWritten) { writer.WritePackedUInt32(base.syncVarDirtyBits); maskWritten = true; }
			writer.Write(isBoss);
		}
		if ((base.syncVarDirtyBits & 16u) != 0u)
		{
			if (!maskWritten) { writer.WritePackedUInt32(base.syncVarDirtyBits); maskWritten = true; }
			writer.Write((int)Type);
		}
		if ((base.syncVarDirtyBits & 32u) != 0u)
		{
			if (!maskWritten) { writer.WritePackedUInt32(base.syncVarDirtyBits); maskWritten = true; }
			writer.Write((int)CommandType);
		}
		if ((base.syncVarDirtyBits & 64u) != 0u)
		{
			if (!maskWritten) { writer.WritePackedUInt32(base.syncVarDirtyBits); maskWritten = true; }
			writer.WritePackedUInt32((uint)Rank);
		}
		if ((base.syncVarDirtyBits & 128u) != 0u)
		{
			if (!maskWritten) { writer.WritePackedUInt32(base.syncVarDirtyBits); maskWritten = true; }
			writer.WritePackedUInt32((uint)Level);
		}
		if ((base.syncVarDirtyBits & 256u) != 0u)
		{
			if (!maskWritten) { writer.WritePackedUInt32(base.syncVarDirtyBits); maskWritten = true; }
			writer.WritePackedUInt32((uint)BuildingId);
		}
		if ((base.syncVarDirtyBits & 512u) != 0u)
		{
			if (!maskWritten) { writer.WritePackedUInt32(base.syncVarDirtyBits); maskWritten = true; }
			writer.WritePackedUInt32((uint)PlayerRank);
		}
		if ((base.syncVarDirtyBits & 1024u) != 0u)
		{
			if (!maskWritten) { writer.WritePackedUInt32(base.syncVarDirtyBits); maskWritten = true; }
			writer.Write(HasSquadLinked);
		}
		if ((base.syncVarDirtyBits & 2048u) != 0u)
		{
			if (!maskWritten) { writer.WritePackedUInt32(base.syncVarDirtyBits); maskWritten = true; }
			writer.Write((int)ShowOffAchievementID_String);
		}
		if ((base.syncVarDirtyBits & 4096u) != 0u)
		{
			if (!maskWritten) { writer.WritePackedUInt32(base.syncVarDirtyBits); maskWritten = true; }
			writer.WritePackedUInt32((uint)ShowOffAchievementStep);
		}
		if ((base.syncVarDirtyBits & 8192u) != 0u)
		{
			if (!maskWritten) { writer.WritePackedUInt32(base.syncVarDirtyBits); maskWritten = true; }
			writer.Write(playerName);
		}
		if ((base.syncVarDirtyBits & 16384u) != 0u)
		{
			if (!maskWritten) { writer.WritePackedUInt32(base.syncVarDirtyBits); maskWritten = true; }
			writer.WritePackedUInt32((uint)playerXP);
		}
		if ((base.syncVarDirtyBits & 32768u) != 0u)
		{
			if (!maskWritten) { writer.WritePackedUInt32(base.syncVarDirtyBits); maskWritten = true; }
			writer.WritePackedUInt32((uint)playerIndex);
		}
		if ((base.syncVarDirtyBits & 65536u) != 0u)
		{
			if (!maskWritten) { writer.WritePackedUInt32(base.syncVarDirtyBits); maskWritten = true; }
			writer.WritePackedUInt32((uint)_team);
		}
		if ((base.syncVarDirtyBits & 131072u) != 0u)
		{
			if (!maskWritten) { writer.WritePackedUInt32(base.syncVarDirtyBits); maskWritten = true; }
			writer.Write(_wantedSpawnWaypointPosition);
		}
		// When nothing is dirty, the loop above wrote nothing, so a lone zero mask is emitted.
		// This keeps the reader, which always reads a mask first, aligned.
		if (!maskWritten)
		{
			writer.WritePackedUInt32(base.syncVarDirtyBits);
		}
		// Returns true if this class or the base wrote changed data. A zero mask alone counts as
		// no change here.
		return maskWritten | result;
	}

	/// <summary>
	/// Reads what OnSerialize wrote. initialState picks the full layout without a mask, and
	/// otherwise the mask-first delta layout.
	/// </summary>
	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		// Consumes the base state before the Squad fields, mirroring the base call at the start of
		// OnSerialize.
		base.OnDeserialize(reader, initialState);
		// A full snapshot assigns all fields directly and runs none of the change hooks, so code
		// relying on those hooks sees only later changes.
		if (initialState)
		{
			isAuthorSquad = reader.ReadBoolean();
			isBot = reader.ReadBoolean();
			isReinforcements = reader.ReadBoolean();
			isBoss = reader.ReadBoolean();
			Type = (CharacterModule.CharacterManager.SquadTypes)reader.ReadInt32();
			CommandType = (CommandModule.CommandManager.CommandTypes)reader.ReadInt32();
			Rank = (int)reader.ReadPackedUInt32();
			Level = (int)reader.ReadPackedUInt32();
			BuildingId = (int)reader.ReadPackedUInt32();
			PlayerRank = (int)reader.ReadPackedUInt32();
			HasSquadLinked = reader.ReadBoolean();
			ShowOffAchievementID_String = (ProfileManager.ACHIEVEMENT_ID)reader.ReadInt32();
			ShowOffAchievementStep = (int)reader.ReadPackedUInt32();
			playerName = reader.ReadString();
			playerXP = (int)reader.ReadPackedUInt32();
			playerIndex = (int)reader.ReadPackedUInt32();
			_team = (int)reader.ReadPackedUInt32();
			_wantedSpawnWaypointPosition = reader.ReadVector3();
			return;
		}
		// The mask fits in an int because the highest bit used is 131072. Each field below is read
		// only when its bit is set, in the same order OnSerialize wrote them.
		int dirtyMask = (int)reader.ReadPackedUInt32();
		// Unhooked fields are assigned straight from the reader.
		if ((dirtyMask & 1) != 0) isAuthorSquad = reader.ReadBoolean();
		if ((dirtyMask & 2) != 0) isBot = reader.ReadBoolean();
		if ((dirtyMask & 4) != 0) isReinforcements = reader.ReadBoolean();
		if ((dirtyMask & 8) != 0) isBoss = reader.ReadBoolean();
		if ((dirtyMask & 16) != 0) Type = (CharacterModule.CharacterManager.SquadTypes)reader.ReadInt32();
		if ((dirtyMask & 32) != 0) CommandType = (CommandModule.CommandManager.CommandTypes)reader.ReadInt32();
		if ((dirtyMask & 64) != 0) Rank = (int)reader.ReadPackedUInt32();
		if ((dirtyMask & 128) != 0) Level = (int)reader.ReadPackedUInt32();
		if ((dirtyMask & 256) != 0) BuildingId = (int)reader.ReadPackedUInt32();
		if ((dirtyMask & 512) != 0) PlayerRank = (int)reader.ReadPackedUInt32();
		if ((dirtyMask & 1024) != 0) HasSquadLinked = reader.ReadBoolean();
		if ((dirtyMask & 2048) != 0) ShowOffAchievementID_String = (ProfileManager.ACHIEVEMENT_ID)reader.ReadInt32();
		if ((dirtyMask & 4096) != 0) ShowOffAchievementStep = (int)reader.ReadPackedUInt32();
		// The four hooked fields are not assigned here. The new value goes to OnNameChanged,
		// OnXPChanged, OnIndexChanged or OnTeamChanged, and whether the field changes is left to
		// that hook.
		if ((dirtyMask & 8192) != 0) OnNameChanged(reader.ReadString());
		if ((dirtyMask & 16384) != 0) OnXPChanged((int)reader.ReadPackedUInt32());
		if ((dirtyMask & 32768) != 0) OnIndexChanged((int)reader.ReadPackedUInt32());
		if ((dirtyMask & 65536) != 0) OnTeamChanged((int)reader.ReadPackedUInt32());
		// This last read must stay last to match the writer's bit order. A field added later needs
		// a higher bit in the setter, the writer and this reader together.
		if ((dirtyMask & 131072) != 0) _wantedSpawnWaypointPosition = reader.ReadVector3();
	}
}
