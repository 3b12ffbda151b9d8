/*
 * What a unit squad spawn asks the server for. Sent as a command argument, field by field in this
 * order.
 */
using CharacterModule;

public struct CharData
{
	public CharacterManager.SquadTypes squadType;
	public CharacterManager.CharacterTypes characterType;
	public int level;
	public int rank;
	public int characterCount;
	public int buildingId;
	public bool isBot;
	public bool isBoss;
	public bool isReinforcements;
}
