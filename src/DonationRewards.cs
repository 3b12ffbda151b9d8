/*
 * Two small read-only records parsed from a reward JSON entry, with missing fields reading as 0.
 * DonationData is keyed by rank, and DonationClanData is keyed by a required threshold, which its
 * Rank property returns.
 */
using UnityEngine;

public class DonationData
{
    public DonationData(JSONObject j)
    {
        _rank = j.GetInt("rank", 0);
        _rewardAmount = j.GetInt("amount", 0);
    }

    int _rank = 0;
    int _rewardAmount = 0;

    public int Rank
    {
        get
        {
            return _rank;
        }
    }

    public int RewardAmount
    {
        get
        {
            return _rewardAmount;
        }
    }
}

class DonationClanData
{
    public DonationClanData(JSONObject j)
    {
        _required = j.GetInt("required", 0);
        _rewardAmount = j.GetInt("amount", 0);
    }

    int _required = 0;
    int _rewardAmount = 0;

    public int Rank
    {
        get
        {
            return _required;
        }
    }

    public int RewardAmount
    {
        get
        {
            return _rewardAmount;
        }
    }
}
