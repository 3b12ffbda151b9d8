/*
 * Opens the achievements screen when already signed in. Otherwise it starts Google Play Games
 * login, and a later click shows achievements.
 */
using UnityEngine;
using UnityEngine.UI;
using GooglePlayGames;

public class GooglePlayGamesButton : MonoBehaviour {

    public void Clicked()
    {
        if (SocialManager.Instance.IsSocialAuthenticated)
        {
            Social.ShowAchievementsUI();
            return;
        }

        SocialManager.Instance.GooglePlayGamesLogin();
    }
}
