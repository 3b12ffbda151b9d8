/*
 * The two sides a player can be on; the value is the team index.
 */
public partial class Player
{
	public enum Team
	{
		TeamA = 0,
		TeamB = 1
	}
}
