/*
 * Turns one JSON object into a friend's profile with fixed values. The constructor reads each
 * property once from its key, passing an empty string or 0 as the default, and the private setters
 * keep the values unchanged after that.
 */
using I2.Loc;

public class FriendInfo {
    public string Id { get; private set;}

    public string Name { get; private set; }

    public int XP { get; private set; }

    public int Medals { get; private set; }

    public string FacebookId { get; private set; }

    public int MatchesWon { get; private set; }

    public int MatchesLost { get; private set; }

    public int HighestEverMedalRank { get; private set; }

    public int HighestEverMedals { get; private set; }

    public string FavoriteCard { get; private set; }

    public FriendInfo(JSONObject data)
    {
        Id = data.GetString("_id", string.Empty);
        FacebookId = data.GetString("facebookId", string.Empty);
        Name = data.GetString("name", string.Empty);
        XP = data.GetInt("xp", 0);
        // Medals is read from the "score" key, so a JSON object carrying only a "medals" key
        // leaves it at 0.
        Medals = data.GetInt("score", 0);
        MatchesWon = data.GetInt("matches_won", 0);
        MatchesLost = data.GetInt("matches_lost", 0);
        HighestEverMedalRank = data.GetInt("highestEverMedalRank", 0);
        HighestEverMedals = data.GetInt("highestEverMedals", 0);
        FavoriteCard = data.GetString("favorite_card", string.Empty);
    }
}
