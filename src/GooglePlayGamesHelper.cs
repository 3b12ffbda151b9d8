/*
 * Gives UI hooks to sign in to Google Play Games, sign out, or toggle between the two. Login and
 * Logout do nothing when IsSocialAuthenticated already matches the requested state.
 */
using UnityEngine;

public class GooglePlayGamesHelper : MonoBehaviour {
    
    /// <summary>
    /// Force login.
    /// </summary>
    public void Login()
    {
        if(SocialManager.Instance.IsSocialAuthenticated)
            return;

        SocialManager.Instance.LoginToAccount(SocialManager.LOGIN_PROVIDER.GOOGLE_PLAY_GAMES);
    }

    /// <summary>
    /// Force logout.
    /// </summary>
    public void Logout()
    {
        if (!SocialManager.Instance.IsSocialAuthenticated)
            return;

        SocialManager.Instance.LogoutFromAllAccounts(true);
    }

    public void Toggle()
    {
        if(SocialManager.Instance.IsSocialAuthenticated)
            Logout();
        else
            Login();
    }
}
