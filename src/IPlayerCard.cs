/*
 * What unit cards and command cards have in common for the upgrade panels.
 */
public interface IPlayerCard
{
	string Id { get; }
	int Level { get; }
	int Amount { get; set; }
}
