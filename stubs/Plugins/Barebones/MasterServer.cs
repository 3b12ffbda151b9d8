// Stand-in for the Barebones master server client (Barebones.MasterServer: Msf and its client modules, packets,
// spawn requests, room connector). No master server is run: this one answers as a reachable master that accepts
// a guest login and has one spawner, which starts private rooms for friendly battles only (one at a time, a new
// one replacing the last); the master lists that room, grants access to it and hands the access to the room
// connector. The room's game server is not run, so connecting to it fails; a ranked search finds no public room
// and no spawner for one, so the game's matchmaker falls back to a bot match.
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
		public void FindGames(Dictionary<string, string> filter, Action<List<GameInfoPacket>> callback) { callback(new List<GameInfoPacket>(Msf.Client.Rooms.Registered)); }
	}

	public enum SpawnStatus { Killed = -3, Unknown = -2, Aborted = -1, None = 0, InQueue, StartingProcess, WaitingForProcess, ProcessRegistered, Finalized, Aborting }

	public class SpawnRequestController
	{
		internal Dictionary<string, string> FinalizationData;
		public SpawnStatus Status { get; internal set; }
		public void Abort() { Status = SpawnStatus.Aborted; }
		public void GetFinalizationData(Action<Dictionary<string, string>, string> callback)
		{
			if (FinalizationData == null) callback(null, "No finalization data");
			else callback(FinalizationData, null);
		}
	}

	public class MsfSpawnersClient
	{
		// The one spawner: a friendly battle's private room starts at once and is registered with the master.
		public void RequestSpawn(Dictionary<string, string> options, string customArgs, Action<SpawnRequestController, string> callback)
		{
			string friendly;
			if (!Msf.Connection.IsConnected || !options.TryGetValue(MsfDictKeys.IsFriendlyBattle, out friendly) || friendly != "TRUE")
			{
				callback(null, "No free spawner");
				return;
			}
			GameInfoPacket room = Msf.Client.Rooms.Register(options);
			var controller = new SpawnRequestController { Status = SpawnStatus.Finalized };
			controller.FinalizationData = new Dictionary<string, string> { { MsfDictKeys.RoomId, room.Id.ToString() } };
			callback(controller, null);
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
		internal readonly List<GameInfoPacket> Registered = new List<GameInfoPacket>();
		int m_NextId;

		internal GameInfoPacket Register(Dictionary<string, string> options)
		{
			string name, max;
			options.TryGetValue(MsfDictKeys.RoomName, out name);
			options.TryGetValue(MsfDictKeys.MaxPlayers, out max);
			var room = new GameInfoPacket { Id = ++m_NextId, Address = "127.0.0.1:7777", Type = GameInfoType.Room, Name = name ?? "", MaxPlayers = max == null ? 2 : int.Parse(max) };
			Registered.Clear();
			Registered.Add(room);
			return room;
		}

		// Access to a listed room: answered, then handed to the room connector, as the master's client does.
		public void GetAccess(int roomId, Action<RoomAccessPacket, string> callback)
		{
			GameInfoPacket room = Registered.Find(r => r.Id == roomId);
			if (room == null) { callback(null, "No such room"); return; }
			string[] address = room.Address.Split(':');
			var access = new RoomAccessPacket { RoomId = roomId, RoomIp = address[0], RoomPort = int.Parse(address[1]), Token = Guid.NewGuid().ToString("N") };
			callback(access, null);
			if (RoomConnector.Instance != null) RoomConnector.Instance.ConnectToGame(access);
		}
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
