/*
 * Runs a login and sign-up panel that reads the username, email and password fields and passes
 * them to SocialManager to log in, register or log out. Sign-up takes two Register calls, tracked
 * by the registering flag: the first reveals the email field and hides the login button, and the
 * second checks all three fields and submits them. Toggle clears that flag and then either logs
 * out, when already authenticated, or replaces the settings window with this panel. LoginFailed
 * reveals the failure label.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using UnityEngine.Assertions;

public partial class SelleTroHelper : MonoBehaviour
{
    [Header("Input fields")]
    public TMP_InputField inputUsername;
    public TMP_InputField inputEmail;
    public TMP_InputField inputPassword;

    public TMP_Text usernameLabel;
    public TMP_Text eMailLabel;
    public TMP_Text loginFailedLabel;
    private bool registering = false;
    public GameObject loginButton, emailField, settingsWindows, selleTroWindow, loading;

    public void Login()
    {
        if (SocialManager.Instance.IsSelleTroAuthenticated) return;
        // Either a username or an email is enough to identify the account, but a password is
        // required; all three values are sent, so the unused one goes as an empty string.
        if (!String.IsNullOrEmpty(inputUsername.text) || !String.IsNullOrEmpty(inputEmail.text))
        {
            if (!String.IsNullOrEmpty(inputPassword.text))
            {
                ShowLoadingIcon(true);
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("username", inputUsername.text);
                data.Add("password", inputPassword.text);
                data.Add("email", inputEmail.text);
                SocialManager.Instance.LoginToAccount(SocialManager.LOGIN_PROVIDER.SELLETRO, data);
            }
        }
    }

    public void Logout()
    {
        if (!SocialManager.Instance.IsSelleTroAuthenticated) return;
        ShowLoadingIcon(true);
        SocialManager.Instance.LogoutFromAllAccounts(true);
    }

    public void Toggle()
    {
        // Clearing the flag makes the next Register call start at the step that reveals the email
        // field.
        registering = false;
        ToolKit.SetActive(loginButton, !SocialManager.Instance.IsSelleTroAuthenticated);
        ToolKit.SetActive(loginFailedLabel, false);
        ToolKit.SetActive(emailField, false);
        ToolKit.SetActive(eMailLabel, false);
        if (SocialManager.Instance.IsSelleTroAuthenticated)
        {
            Logout();
        }
        else
        {
            settingsWindows.SetActive(false);
            selleTroWindow.SetActive(true);
        }
    }

    public void LoginFailed()
    {
        ToolKit.SetActive(loginFailedLabel, true);
    }

    public void ShowLoadingIcon(bool load)
    {
        ToolKit.SetActive(loading, load);
    }

    public void Register()
    {
        if (!registering)
        {
            ToolKit.SetActive(eMailLabel, true);
            ToolKit.SetActive(emailField, true);
            ToolKit.SetActive(loginButton, false);
            registering = true;
        }
        else
        {
            if (SocialManager.Instance.IsSelleTroAuthenticated) return;
            // Unlike Login, registration needs all three fields filled in.
            if (String.IsNullOrEmpty(inputUsername.text) || String.IsNullOrEmpty(inputPassword.text) || String.IsNullOrEmpty(inputEmail.text)) return;
            ShowLoadingIcon(true);
            SocialManager.Instance.SelleTroRegister(inputUsername.text, inputPassword.text, inputEmail.text);
        }
    }
}
