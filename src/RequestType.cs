/*
 * Which top list the leaderboard shows.
 */
public enum RequestType
{
	PLAYER,
	COMPANIES
}
