/*
 * One row of the players' top list.
 */
public class LeaderboardPlayer
{
	public string id;
	public int position;
	public string name;
	public int score;
	public int xp;

	public LeaderboardPlayer(string id, int position, string name, int score, int xp)
	{
		this.id = id;
		this.position = position;
		this.name = name;
		this.score = score;
		this.xp = xp;
	}
}
