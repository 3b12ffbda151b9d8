// Stand-in for the Barebones master server client (Barebones.MasterServer: Msf and its client modules, packets,
// spawn requests, room connector). No master server is run: this one answers as a reachable master that accepts
// a guest login, lists no games and has no free spawner, so the game's matchmaker falls back to a bot match.
using System;
using System.Collections.Generic;
using Barebones.Logging;
using UnityEngine;

namespace Barebones.MasterServer
{
	public static class Msf
	{
		public static readonly ClientSocket Connection = new ClientSocket();
		public static readonly MsfClient Client = new MsfClient();
		public static readonly MsfCreate Create = new MsfCreate();
		public static readonly EventsChannel Events = new EventsChannel();
		public static readonly MsfEventNames EventNames = new MsfEventNames();
	}

	public class ClientSocket
	{
		public bool IsConnected { get; private set; }
		public bool IsConnecting { get { return false; } }

		public void Connect(string ip, int port) { IsConnected = true; }

		public void Disconnect()
		{
			IsConnected = false;
			Msf.Client.Auth.IsLoggedIn = false;
		}

		// Answers at once: the socket is connected if Connect was called.
		public void WaitConnection(Action<ClientSocket> connectionCallback, float timeoutSeconds) { connectionCallback(this); }
	}

	public class MsfCreate
	{
		public BmLogger Logger(string name) { return new BmLogger(name); }
	}

	public class MsfEventNames
	{
		public string ShowLoading = "ShowLoading";
	}

	public class EventsChannel
	{
		public class Promise
		{
			public bool IsFinished { get; private set; }
			public void Finish() { IsFinished = true; }
		}

		public Promise FireWithPromise(string eventName, object arg = null) { return new Promise(); }
	}

	public class MsfClient
	{
		public readonly MsfAuthClient Auth = new MsfAuthClient();
		public readonly MsfMatchmakerClient Matchmaker = new MsfMatchmakerClient();
		public readonly MsfSpawnersClient Spawners = new MsfSpawnersClient();
		public readonly MsfRoomsClient Rooms = new MsfRoomsClient();
	}

	public class AccountInfoPacket
	{
		public string Username;
		public bool IsGuest;
	}

	public class MsfAuthClient
	{
		public bool IsLoggedIn { get; internal set; }

		public void LogInAsGuest(Action<AccountInfoPacket, string> callback)
		{
			if (!Msf.Connection.IsConnected) { callback(null, "Not connected to the master server"); return; }
			IsLoggedIn = true;
			callback(new AccountInfoPacket { Username = "Guest", IsGuest = true }, null);
		}
	}

	public enum GameInfoType { Unknown, Room, Lobby, Custom }

	public class GameInfoPacket
	{
		public int Id;
		public string Address;
		public GameInfoType Type;
		public string Name;
		public bool IsPasswordProtected;
		public int MaxPlayers;
		public int OnlinePlayers;
	}

	public class MsfMatchmakerClient
	{
		public void FindGames(Dictionary<string, string> filter, Action<List<GameInfoPacket>> callback) { callback(new List<GameInfoPacket>()); }
	}

	public enum SpawnStatus { Killed = -3, Unknown = -2, Aborted = -1, None = 0, InQueue, StartingProcess, WaitingForProcess, ProcessRegistered, Finalized, Aborting }

	public class SpawnRequestController
	{
		public SpawnStatus Status { get; private set; }
		public void Abort() { Status = SpawnStatus.Aborted; }
		public void GetFinalizationData(Action<Dictionary<string, string>, string> callback) { callback(null, "No finalization data"); }
	}

	public class MsfSpawnersClient
	{
		public void RequestSpawn(Dictionary<string, string> options, string customArgs, Action<SpawnRequestController, string> callback)
		{
			callback(null, "No free spawner");
		}
	}

	public class RoomAccessPacket
	{
		public string RoomIp;
		public int RoomPort;
		public string Token;
		public int RoomId;
		public override string ToString() { return string.Format("[RoomAccess {0} at {1}:{2}]", RoomId, RoomIp, RoomPort); }
	}

	public class MsfRoomsClient
	{
		public void GetAccess(int roomId, Action<RoomAccessPacket, string> callback) { callback(null, "No such room"); }
	}

	public static class MsfDictKeys
	{
		public const string RoomId = "-roomId";
		public const string RoomName = "-roomName";
		public const string MapName = "-map";
		public const string SceneName = "-scene";
		public const string MaxPlayers = "-maxPlayers";
		public const string ScoreRequirement = "-scoreRequirement";
		public const string RankRequirement = "-rankRequirement";
		public const string IsFriendlyBattle = "-isFriendlyBattle";
		public const string FriendlyRoomId = "-friendlyRoomId";
	}

	// Connects a client to a game room once the master has granted access.
	public abstract class RoomConnector : MonoBehaviour
	{
		public static RoomConnector Instance;
		protected virtual void Awake() { Instance = this; }
		public abstract void ConnectToGame(RoomAccessPacket access);
	}
}
