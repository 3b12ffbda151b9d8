/*
 * How a match is won (MatchType, also kept in PlayerPrefs by name) and what kind of match it is
 * (MatchCategory, sent to the server and analytics by name).
 */
public enum MatchType
{
	NONE,
	Invalid,
	Training,
	DestroyHQ,
	VictoryPointControl
}

public enum MatchCategory
{
	RankedMatch,
	RankedBotMatch,
	CampaignMatch,
	RaidEvent,
	Tutorial,
	FRIENDLY_PVP
}
