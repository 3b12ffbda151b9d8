/*
 * Tutorial step numbers. Steps are compared by order and sent to analytics as numbers.
 */
public enum TutorialSteps
{
	FTUE_NONE,
	FTUE_INTRO,
	FTUE_ENEMY_HQ_TUTORIAL_EVENT,
	FTUE_REVEAL_BATTLE_HUD,
	FTUE_SHOW_HOW_TO_SPAWN_UNITS,
	FTUE_SPAWN_ENEMY_SQUAD,
	FTUE_FIRST_SQUAD_BUTTON,
	FTUE_COMMANDS_EXPLAINED_DURING_DRAG,
	FTUE_EXPLAIN_COMMANDS,
	FTUE_WAITING_FOR_BATTLE_END,
	FTUE_END_TUTORIAL
}

public enum TutorialStepsCampaignMenu
{
	FTUECAMPAIGN_NONE,
	FTUECAMPAIGN_GO_TO_HOME_BUTTON,
	FTUECAMPAIGN_GO_TO_CAMPAIGN_BUTTON,
	FTUECAMPAIGN_END_TUTORIAL
}

public enum eTutorialSteps
{
	Info_screen
}

public enum FTUE
{
	FTUE_ACHIEVEMENT_COLLECTED,
	FTUE_LOBBY_PLAY_BUTTON_HIGHLIGHT
}

/// <summary>
/// What a tutorial highlight points at.
/// </summary>
public enum eHLElement
{
	NONE,
	ENEMY,
	FRIEND,
	GUIDE_DISMISSED_BUTTON
}

public enum eHighlightType
{
	DEFAULT
}
