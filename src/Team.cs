/*
 * Team numbers as ints, the way squads, buildings and the match store them: -1 is nobody's,
 * 0 the first team (the left, blue side), 1 the second.
 */
public static class Team
{
	public const int None = -1;
	public const int Blue = 0;
	public const int Red = 1;
}

public static class TEAM
{
	public const int NEUTRAL = -1;
	public const int TEAM0 = 0;
	public const int TEAM1 = 1;
}
