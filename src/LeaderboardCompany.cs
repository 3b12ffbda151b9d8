/*
 * One row of the companies' top list; the badge is the company icon's sprite name.
 */
public class LeaderboardCompany
{
	public string _id;
	public int _position;
	public string _name;
	public int _score;
	public string _badge;

	public LeaderboardCompany(string id, int position, string name, int score, string badge)
	{
		_id = id;
		_position = position;
		_name = name;
		_score = score;
		_badge = badge;
	}
}
