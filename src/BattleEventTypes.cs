/*
 * Battle announcements: what happened and how important it is. A lower priority never replaces an
 * announcement of higher priority on screen, so the priorities grow from NONE upwards.
 */
public enum BattleEventType
{
	BATTLE_OBJECTIVE_INFO
}

public enum BattleType
{
	CAMPAIGN,
	RANKED_MATCH
}

public enum EBattleEventType
{
	BattleObjectiveInfo,
	DoubleSupply,
	LowSupply,
	NMLOwnershipChange
}

public enum EBattleEventPriorityType
{
	NONE = 0,
	LOW = 1,
	MEDIUM = 2,
	HIGH = 3
}
