/*
 * Button actions that sign in through the Google provider or sign out, each checking
 * SocialManager's Google authentication flag first so repeated presses do nothing.
 */
using UnityEngine;

public class GoogleHelper : MonoBehaviour {

    public void Login() {
        if (SocialManager.Instance.IsGoogleAuthenticated) return;
        SocialManager.Instance.LoginToAccount(SocialManager.LOGIN_PROVIDER.GOOGLE);
    }
    public void Logout() {
        if (SocialManager.Instance.IsGoogleAuthenticated == false) return;
        // Signing out ends every linked account session, not just Google.
        SocialManager.Instance.LogoutFromAllAccounts();
    }
    public void Toggle() {
        if (SocialManager.Instance.IsGoogleAuthenticated)
            Logout();
        else
            Login();
    }
}
