/*
 * When the lobby server finishes loading the game scene for a player, the lobby player's profile
 * is copied to three places: the spawned Squad, MatchManager's static fields and a
 * NetworkPlayerData record. That record goes into NetworkPlayerHub, a static list that other code
 * searches by network id, team or connection. A record can also post its progress to a server
 * endpoint through Save. The squad must already have a valid netId when the hook runs, or the hub
 * drops the record.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class NetworkLobbyHook : LobbyHook
{
    /// <summary>
    /// This runs on the server for each player. lobbyPlayer must carry a LobbyPlayer and gamePlayer
    /// a Squad, or GetComponent returns null and the assignments below throw.
    /// </summary>
    public override void OnLobbyServerSceneLoadedForPlayer(NetworkManager manager,
                                                            GameObject lobbyPlayer,
                                                            GameObject gamePlayer)
    {
        LobbyPlayer player = lobbyPlayer.GetComponent<LobbyPlayer>();
        Squad squad = gamePlayer.GetComponent<Squad>();
        squad.NetworkplayerIndex = player.playerIndex;
        squad.Network_team = player.playerIndex;
        squad.name = "Squad_" + player.playerName;
        squad.NetworkplayerName = player.playerName;
        squad.NetworkplayerXP = player.playerXP;
        squad.NetworkisAuthorSquad = true;
        squad.PlayerMedalRank = player._rank;
        
        // We're accessing the projects static variables to set the player data.
        if (player.playerIndex == 0)
        {
            MatchManager.initname0 = player.playerName;
            MatchManager.initxp0 = player.playerXP;
            MatchManager.InitOfficer0 = (int)(player.activeOfficer);
        }
        else
        {
            // Any index other than 0 lands in the second slot, so an index of 2 or more would
            // overwrite player 1's values.
            MatchManager.initname1 = player.playerName;
            MatchManager.initxp1 = player.playerXP;
            MatchManager.InitOfficer1 = (int)(player.activeOfficer);
        }

        // NetworkPlayerData is a struct, so the hub stores a copy; editing an entry read back from
        // the hub does not change the stored item.
        NetworkPlayerData networkPlayer = new NetworkPlayerData();
        networkPlayer.Index = player.playerIndex;
        networkPlayer.MedalRank = player._rank;
        networkPlayer.Name = player.playerName;
        // The squad's NetworkIdentity is the key the hub uses to find this record and to reject
        // duplicates.
        networkPlayer.NetIdentity = squad.GetComponent<NetworkIdentity>();
        networkPlayer.Team = networkPlayer.Index;
        networkPlayer.Experince = player.playerXP;
        networkPlayer.MedalAmount = player.playerMedals;
        networkPlayer.CampaignProgress = player.campaignProgress;
        networkPlayer.ServerToken = player.serverToken;
        networkPlayer.connection = player.connectionToClient;
        networkPlayer.DemotionFailSafeCounter = player.demotionFailSafeCounter;
        networkPlayer.MatchesLost = player.matchesLost;
        networkPlayer.MatchesWon = player.matchesWon;
        networkPlayer.SilverKeys = player.silverKeys;
        networkPlayer.GoldKeys = player.goldenKeys;
        networkPlayer.Gold = player.gold;
        networkPlayer.PlayerOfficer = player.activeOfficer;
        networkPlayer.Id = player.playerId;

        // Running this again for the same squad adds nothing, because the hub skips a netId it
        // already holds.
        NetworkPlayerHub.AddNetworkPlayer(networkPlayer);

        // The team-name command is sent only when a MatchManager instance exists and this side has
        // authority over it.
        if (MatchManager.instance && MatchManager.instance.hasAuthority)
            MatchManager.instance.CallCmdSetTeamName(player.playerIndex, player.playerName);
    }
}

/// <summary>
/// This is a value record of one player's profile, session token, network identity and connection.
/// </summary>
struct NetworkPlayerData
{
    public string Id;
    public string Name;
    public int Index;
    public int Team;
    public int Experince;
    public int MedalRank;
    public int SilverKeys;
    public int GoldKeys;
    public int Gold;
    public int MedalAmount;
    public int CampaignProgress;
    public int MatchesWon;
    public int MatchesLost;
    public int DemotionFailSafeCounter;
    public string ServerToken;
    public Officer.OfficerType PlayerOfficer;
    public int demotionFailSafeCounter;
    public int matchesLost;
    public int matchesWon;
    public int silverKeys;
    public int goldenKeys;
    public NetworkIdentity NetIdentity;
    public NetworkConnection connection;

    /// <summary>
    /// The profile fields go into a JSON object nested under a "bundle" key and are posted to
    /// "/player/update/" plus Id. onPlayerSaved is passed to NetworkRequestManager, so Id, Name and
    /// ServerToken must be set first.
    /// </summary>
    public void Save(System.Action<string> onPlayerSaved)
    {
        JSONObject playerData = new JSONObject(JSONObject.Type.OBJECT);
        playerData.AddField("name", Name);
        playerData.AddField("score", MedalAmount);
        playerData.AddField("xp", Experince);
        playerData.AddField("gold", Gold);
        playerData.AddField("silver_keys", SilverKeys);
        playerData.AddField("golden_keys", GoldKeys);
        playerData.AddField("campaign_progress", CampaignProgress);
        playerData.AddField("demotionFailSafeCounter", DemotionFailSafeCounter);
        playerData.AddField("matches_won", MatchesWon);
        playerData.AddField("matches_lost", MatchesLost);
        JSONObject playerBundle = new JSONObject(JSONObject.Type.OBJECT);
        playerBundle.AddField("bundle", playerData);
        // GetWWWHeader builds a new dictionary on each call, so adding Content-Type here cannot
        // clash with an earlier save.
        Dictionary<string, string> saveHeader = GetWWWHeader();
        saveHeader.Add("Content-Type", "application/json");
        NetworkRequestManager.Instance.Request("/player/update/" + Id, playerBundle, saveHeader, Id, ServerToken, onPlayerSaved);
    }

    internal Dictionary<string, string> GetWWWHeader()
    {
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("x-dev", SystemInfo.deviceUniqueIdentifier);
        headers.Add("x-token", ServerToken);
        // The name is sent as Base64 of its UTF-8 bytes so that any characters fit in a header;
        // for example "Ann" becomes "QW5u".
        headers.Add("x-name", Convert.ToBase64String(Encoding.UTF8.GetBytes(Name)));
        return headers;
    }
}

/// <summary>
/// This is a process-wide registry of the players in the current match, filled by the lobby hook
/// and emptied by ClearNetworkPlayers.
/// </summary>
static class NetworkPlayerHub
{
    static List<NetworkPlayerData> NetworkPlayers = new List<NetworkPlayerData>();

    internal static void AddNetworkPlayer(NetworkPlayerData networkPlayer)
    {
        // A record with no identity, or whose netId is still Invalid, is dropped without notice.
        if (networkPlayer.NetIdentity == null || networkPlayer.NetIdentity.netId == NetworkInstanceId.Invalid)
            return;

        for (int i = 0; i < NetworkPlayers.Count; i++)
        {
            if (NetworkPlayers[i].NetIdentity.netId == networkPlayer.NetIdentity.netId)
                return;
        }

        NetworkPlayers.Add(networkPlayer);
    }

    internal static void ClearNetworkPlayers()
    {
        NetworkPlayers.Clear();
    }

    /// <summary>
    /// This returns the live list itself, so any change a caller makes to it changes the registry.
    /// </summary>
    internal static List<NetworkPlayerData> GetPlayers
    {
        get
        {
            return NetworkPlayers;
        }
    }

    /// <summary>
    /// On a miss this returns a record whose NetIdentity is null, so callers test that field to
    /// detect it.
    /// </summary>
    internal static NetworkPlayerData GetPlayer(NetworkInstanceId networkInstanceId)
    {
        for (int i = 0; i < NetworkPlayers.Count; i++)
        {
            NetworkPlayerData data = NetworkPlayers[i];

            if (data.NetIdentity.netId == networkInstanceId)
                return data;
        }

        return new NetworkPlayerData { NetIdentity = null };
    }

    /// <summary>
    /// This returns the first entry with a different netId. With two players that is the other one;
    /// with only the asker registered it is the null-identity record.
    /// </summary>
    internal static NetworkPlayerData GetOpponent(NetworkInstanceId netId)
    {
        for(int i = 0; i < NetworkPlayers.Count; i++)
        {
            NetworkPlayerData data = NetworkPlayers[i];

            if (data.NetIdentity.netId != netId)
                return data;
        }

        return new NetworkPlayerData { NetIdentity = null };
    }
    
    internal static NetworkPlayerData GetPlayerByTeam(int team)
    {
        for (int i = 0; i < NetworkPlayers.Count; i++)
        {
            NetworkPlayerData data = NetworkPlayers[i];

            if (data.Team == team)
                return data;
        }

        // On a miss, Id holds the marker text "Invalid Data Id" and NetIdentity is null.
        return new NetworkPlayerData { NetIdentity = null, Id = "Invalid Data Id" };
    }

    internal static NetworkPlayerData GetOpponentByTeam(int team)
    {
        for (int i = 0; i < NetworkPlayers.Count; i++)
        {
            NetworkPlayerData data = NetworkPlayers[i];

            if (data.Team != team)
                return data;
        }

        // On a miss, NetIdentity is a newly created object rather than null, so a null check does
        // not detect this case.
        return new NetworkPlayerData { NetIdentity = new NetworkIdentity() };
    }

    internal static bool RemovePlayer(NetworkConnection connection)
    {
        for (int i = 0; i < NetworkPlayers.Count; i++)
        {
            // Only the first entry with this connection is removed, and the loop returns at once,
            // so the index shift after RemoveAt never matters.
            if(NetworkPlayers[i].connection == connection)
            {
                NetworkPlayers.RemoveAt(i);
                return true;
            }
        }

        return false;
    }
}
