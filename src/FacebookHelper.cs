/*
 * Gives UI hooks for Facebook through SocialManager: login, logout, toggling between them, friend
 * invites and opening the game's page. Inviting while signed out starts a login and waits for it
 * before sending the invite. HasAsked keeps a single flag in PlayerPrefs.
 */
using System;
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

public sealed class FacebookHelper : MonoBehaviour
{
    internal static readonly string PageURL = "https://www.facebook.com/ExampleGamePage/";
    internal static Action onSessionEnded;

    /// <summary>
    /// True only once the server config has loaded and its SHARE_ENABLED value is above zero.
    /// </summary>
    internal static bool AllowInvitations
    {
        get
        {
            return (ServerConfig._serverConfigLoaded &&
                    ServerConfig.GetConfigValue("SHARE_ENABLED", 0) > 0);
        }
    }

    /// <summary>
    /// The flag is the presence of the "fb_like" key. Setting true stores 1, setting false deletes
    /// the key, and either write is saved at once.
    /// </summary>
    internal static bool HasAsked
    {
        get
        {
            return PlayerPrefs.HasKey("fb_like");
        }

        set
        {
            if (value)
            {
                PlayerPrefs.SetInt("fb_like", 1);
            }
            else if (PlayerPrefs.HasKey("fb_like") && !value)
            {
                PlayerPrefs.DeleteKey("fb_like");
            }
            PlayerPrefs.Save();
        }
    }

    public void SendFriendInvite()
    {
        if (!SocialManager.Instance.IsFacebookAuthenticated)
        {
            SocialManager.Instance.FacebookLogin();
            StartCoroutine(WaitForAuthentication());
        }
        else
        {
            SocialManager.Instance.FriendInvite();
        }
    }

    private IEnumerator WaitForAuthentication()
    {
        // Polls once per frame with no timeout, so while login stays incomplete the coroutine
        // keeps running as long as this object is alive.
        while (!SocialManager.Instance.IsFacebookAuthenticated) { yield return null; }
        SocialManager.Instance.FriendInvite();
    }

    public void OpenFacebookPage()
    {
        Application.OpenURL(PageURL);
    }

    /// <summary>
    /// Force login.
    /// </summary>
    public void Login()
    {
        if (SocialManager.Instance.IsFacebookAuthenticated)
            return;

        SocialManager.Instance.LoginToAccount(SocialManager.LOGIN_PROVIDER.FACEBOOK);
    }

    /// <summary>
    /// Force logout.
    /// </summary>
    public void Logout()
    {
        if (!SocialManager.Instance.IsFacebookAuthenticated)
            return;

        SocialManager.Instance.LogoutFromAllAccounts(true);

        // Listeners are told only after an actual logout, never when the user was already signed
        // out.
        if (onSessionEnded != null)
        {
            onSessionEnded();
        }
    }

    public void Toggle()
    {
        if (SocialManager.Instance.IsFacebookAuthenticated)
            Logout();
        else
            Login();
    }
}
