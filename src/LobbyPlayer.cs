/*
 * The player's entry in the lobby. Its slot gives the player index (and team); the local player fills
 * in its profile (name, XP, medals, keys, officer, ...) when it starts and tells the lobby it is ready,
 * so the match starts as soon as every player has joined. The server reads these values on the same
 * object when it builds the game player (NetworkLobbyHook), as a host does.
 */
using UnityEngine.Networking;

public class LobbyPlayer : NetworkLobbyPlayer
{
	public int playerIndex = -1;
	public string playerName = string.Empty;
	public string playerId = string.Empty;
	public string serverToken = string.Empty;
	public int playerXP;
	public int _rank;
	public int playerMedals;
	public int campaignProgress;
	public int demotionFailSafeCounter;
	public int matchesWon;
	public int matchesLost;
	public int silverKeys;
	public int goldenKeys;
	public int gold;
	public Officer.OfficerType activeOfficer;

	public override void OnStartClient()
	{
		base.OnStartClient();
		playerIndex = slot;
	}

	public override void OnStartLocalPlayer()
	{
		base.OnStartLocalPlayer();
		playerIndex = slot;
		playerName = ProfileManager.m_PlayerName;
		playerId = ProfileManager.m_PlayerId;
		serverToken = ProfileManager.m_ServerToken;
		playerXP = ProfileManager.m_PlayerXP;
		_rank = ProfileManager.m_CurrentMedalRank;
		playerMedals = ProfileManager.m_PlayerMedals;
		campaignProgress = ProfileManager.m_CampaignProgress;
		demotionFailSafeCounter = ProfileManager.m_DemotionFailSafeCounter;
		matchesWon = ProfileManager.MatchesWon;
		matchesLost = ProfileManager.MatchesLost;
		silverKeys = ProfileManager.m_PlayerSilverKeys;
		goldenKeys = ProfileManager.m_PlayerGoldenKeys;
		gold = ProfileManager.m_PlayerGold;
		activeOfficer = ProfileManager.PlayersActiveOfficer;
		name = "LobbyPlayer_" + playerName;
		SendReadyToBeginMessage();
	}
}
