/*
 * What a command spawn asks the server for. Sent as a command argument, field by field in this
 * order.
 */
using CommandModule;

public struct CommandData
{
	public CommandManager.CommandTypes commandType;
	public int level;
	public int rank;
	public int agentCount;
	public bool isBot;
	public bool isBuilding;
}
