/*
 * The scene references of DailyRewardManager, beside its main part.
 */
using UnityEngine;

public partial class DailyRewardManager
{
    public GameObject DailyChestButton, RewardListButton;
}
