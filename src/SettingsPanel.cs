/*
 * Drives the settings screen. Each time it is enabled, it reads the Facebook, Google Play Games,
 * Google and SelleTro authentication state from SocialManager. It then switches each provider's
 * button sprite and label between login and logout, shows the flag for the current language, and
 * shows the audio toggles that match the mute settings. While enabled, it listens to Facebook and
 * SelleTro events so those buttons follow later logins and logouts. It also builds a support
 * email, switches language with a profile restart, and copies the player ID.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using Prime31;

 public partial class SettingsPanel : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, so other code sees null until this panel has started once.
    /// </summary>
    public static SettingsPanel instance;

	public Image loginButtonGoogle;
	public TextMeshProUGUI loginbuttonLabelGoogle;

	public Image loginButton;
	public TextMeshProUGUI loginbuttonLabel;

	/// <summary>
	/// Shared by all four provider buttons: loginSprite marks a signed-out provider, and
	/// logoutSprite marks a signed-in one.
	/// </summary>
	public Sprite loginSprite;
	public Sprite logoutSprite;

	public Image loginButtonGooglePlayGames;
	public TextMeshProUGUI loginbuttonLabelGooglePlayGames;

    [Header("SelleTro login button")]
    public Image loginButtonSelleTro;
    public TextMeshProUGUI loginbuttonLabelSelleTro;

    [Header("Languages")]
    public Image LanguageImage;
    /// <summary>
    /// Flag sprites indexed in the order SetFlag expects: ENG at 0 through ARABIC at 14, then
    /// SPANISH at 15 and PERSIAN at 16.
    /// </summary>
    public List<Image> LanguageImages = new List<Image>();

	[Space(10)]
	public TextMeshProUGUI playerIdText;

    public TextMeshProUGUI CopyrightText;
    public GameObject MuteSound, UnMuteSound, MuteSfx, UnMuteSfx, buttonGooglePlayGames, buttonGoogle, buttonFacebook;

	private void Awake()
	{
		// The Google Play Games and Facebook buttons are shown and the plain Google button is
		// hidden, whatever the login state.
		buttonGooglePlayGames.SetActive(true);
		buttonGoogle.SetActive(false);
		buttonFacebook.SetActive(true);

		playerIdText.text = string.Format("ID: {0}", ProfileManager.m_PlayerId);

        if (I2.Loc.LocalizationManager.IsRight2Left && CopyrightText) CopyrightText.isRightToLeftText = false;
    }

	private void Start ()
	{
        instance = this;
	}

    /// <summary>
    /// The current state is applied before subscribing, so existing sessions show at once. The
    /// login handlers run here only when the provider reports authenticated, so their error dialogs
    /// can only come from the events.
    /// </summary>
    void OnEnable () {
		if (SocialManager.Instance.IsFacebookAuthenticated) OnLogin(); else OnLogout();
		if (SocialManager.Instance.IsSocialAuthenticated) OnGooglePlayGamesLogin(); else OnGooglePlayGamesLogout();
		if (SocialManager.Instance.IsGoogleAuthenticated) OnGoogleLogin(); else OnGoogleLogout();
		if (SocialManager.Instance.IsSelleTroAuthenticated) OnSelleTroLogin(); else OnSelleTroLogout();
		
		SetFlag(I2.Loc.LocalizationManager.CurrentLanguage);

		SetAudioButtons();

		// Each handler added here is removed in OnDisable. Keeping these pairs matched stops a
		// re-enabled panel from handling each event twice.
		FacebookManager.sessionOpenedEvent += OnLogin;
		FacebookManager.loginFailedEvent += OnLoginFailed;
		FacebookManager.shareDialogSucceededEvent += OnInviteSent;
		FacebookHelper.onSessionEnded += OnLogout;

        SocialManager.OnSelleTroLoginSuccess += OnSelleTroLogin;
        SocialManager.OnSelleTroLoginFailed += OnSelleTroLogout;
    }

	void OnDisable () {
		FacebookManager.sessionOpenedEvent -= OnLogin;
		FacebookManager.loginFailedEvent -= OnLoginFailed;
		FacebookManager.shareDialogSucceededEvent -= OnInviteSent;
		FacebookHelper.onSessionEnded -= OnLogout;

        SocialManager.OnSelleTroLoginSuccess -= OnSelleTroLogin;
        SocialManager.OnSelleTroLoginFailed -= OnSelleTroLogout;
    }

	#region login
	/// <summary>
	/// Resets the Facebook button. It is called on enable when there is no session, and when the
	/// session-ended event fires.
	/// </summary>
	private void OnLogout()
	{
		if(loginButton)
			loginButton.sprite = loginSprite;
		
		if(loginbuttonLabel)
			loginbuttonLabel.text = I2.Loc.ScriptLocalization.Get("MoW/FACEBOOK_LOGIN");
	}
	#endregion

	#region buttons
	public void SendBackButtonClick()
	{
		if(GUIManager.instance != null)
			GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
	}

	/// <summary>
	/// Shows exactly one button of each pair. With sound effects muted, MuteSfx is hidden and
	/// UnMuteSfx is shown, and the reverse when unmuted; music works the same way. Comparing with
	/// enable, which is true, gives the flag itself. Without an AudioManager, no button is changed.
	/// </summary>
	private void SetAudioButtons()
	{
		Boolean enable = true;
        if (AudioManager.instance != null) {
            bool mute = AudioManager.instance.MuteSfx;
            bool muteSnd = AudioManager.instance.MuteSound;
            ToolKit.SetActive(this.MuteSfx, !mute);
            ToolKit.SetActive(this.UnMuteSfx, mute == enable);

            ToolKit.SetActive(this.MuteSound, !muteSnd);
            ToolKit.SetActive(this.UnMuteSound, muteSnd == enable);
        }
	}
	#endregion

	#region Facebook
	/// <summary>
	/// Parses the share result JSON: a missing didComplete counts as 0 and a missing
	/// completionGesture as empty. A result with no fields therefore shows the failure dialog,
	/// because the empty gesture is not "cancel".
	/// </summary>
	private void OnInviteSent(string str) {
		JSONObject shareResult = new JSONObject(str);
		int didComplete = shareResult.GetInt("didComplete", 0);
		string completionGesture = shareResult.GetString("completionGesture", string.Empty);
		if(didComplete == 1 && completionGesture != "cancel")
		{
			GUIManager.instance.dialog.Show(string.Empty, "Invitation(s) sent!",
				() =>
				{
					// OK on the success dialog opens the friend invite dialog only while HasAsked
					// is false. HasAsked is set first, so later successes skip it.
					if(!FacebookHelper.HasAsked)
					{
						FacebookHelper.HasAsked = true;
						GUIManager.instance.ShowDialog(GUIManager.Dialog.FriendInviteDialog, true);
					}
				}, "OK", null, "CANCEL");
		} else if (completionGesture != "cancel")
		{
			GUIManager.instance.dialog.Show(string.Empty, "Failed to send invitation(s)!",
				null, "OK", null, "CANCEL");
		}
		// else it was cancelled
	}

	private void OnLoginFailed(Prime31.P31Error error)
	{
		if(GUIManager.instance.dialog)
			GUIManager.instance.dialog.Show("Facebook", string.Format("Failed to login\nError {0}: {1}", error.code, error.message),
				null, "OK", null, "CANCEL");
	}

	/// <summary>
	/// Also the sessionOpenedEvent handler, so it rechecks the real state. If Facebook still
	/// reports unauthenticated, it shows an error and leaves the button unchanged.
	/// </summary>
	private void OnLogin()
	{
        if (!SocialManager.Instance.IsFacebookAuthenticated)
        {
            if (GUIManager.instance.dialog)
                GUIManager.instance.dialog.Show("Facebook Error", "Failed to authenticate session",
                    null, "OK", null, "CANCEL");
            return;
        }

        if (loginbuttonLabel != null)
			loginbuttonLabel.text = I2.Loc.ScriptLocalization.Get("MoW/FACEBOOK_LOGOUT");
        if (loginButton != null)
			loginButton.sprite = logoutSprite;
	}
	#endregion

	#region Google Play Games
	/// <summary>
	/// Same check-then-update pattern as OnLogin. No Play Games event is subscribed in OnEnable, so
	/// the button is refreshed only when the panel is enabled.
	/// </summary>
	private void OnGooglePlayGamesLogin()
	{
		if (!SocialManager.Instance.IsSocialAuthenticated)
		{
			if (GUIManager.instance.dialog)
				GUIManager.instance.dialog.Show("Google Play Games Error", "Failed to authenticate session",
					null, "OK", null, "CANCEL");
			return;
		}

		if (loginbuttonLabelGooglePlayGames != null)
			loginbuttonLabelGooglePlayGames.text = I2.Loc.ScriptLocalization.Get("MoW/FACEBOOK_LOGOUT");
		if (loginButtonGooglePlayGames != null)
			loginButtonGooglePlayGames.sprite = logoutSprite;
	}

	private void OnGooglePlayGamesLogout()
	{
		if (loginButtonGooglePlayGames != null)
			loginButtonGooglePlayGames.sprite = loginSprite;
		
		if (loginbuttonLabelGooglePlayGames != null)
			loginbuttonLabelGooglePlayGames.text = I2.Loc.ScriptLocalization.Get("MoW/FACEBOOK_LOGIN");
	}
	#endregion

    #region Google

    private void OnGoogleLogin()
    {
        if (!SocialManager.Instance.IsGoogleAuthenticated)
        {
            if (GUIManager.instance.dialog)
                GUIManager.instance.dialog.Show("Google Error", "Failed to authenticate session",
                    null, "OK", null, "CANCEL");
            return;
        }

        if (loginbuttonLabelGoogle != null)
            loginbuttonLabelGoogle.text = I2.Loc.ScriptLocalization.Get("MoW/FACEBOOK_LOGOUT");
        if (loginButtonGoogle != null)
            loginButtonGoogle.sprite = logoutSprite;
    }

    private void OnGoogleLogout()
    {
        if (loginButtonGoogle != null)
            loginButtonGoogle.sprite = loginSprite;

        if (loginbuttonLabelGoogle != null)
            loginbuttonLabelGoogle.text = I2.Loc.ScriptLocalization.Get("MoW/FACEBOOK_LOGIN");
    }
    #endregion

    #region SelleTro

    /// <summary>
    /// Also the OnSelleTroLoginSuccess handler, so a success event arriving while SocialManager
    /// still reports signed out produces the error dialog.
    /// </summary>
    private void OnSelleTroLogin()
    {
        if (!SocialManager.Instance.IsSelleTroAuthenticated)
        {
            if (GUIManager.instance.dialog)
                GUIManager.instance.dialog.Show("SelleTro Error", "Failed to authenticate session",
                    null, "OK", null, "CANCEL");
            return;
        }

        if (loginbuttonLabelSelleTro != null)
            loginbuttonLabelSelleTro.text = I2.Loc.ScriptLocalization.Get("MoW/FACEBOOK_LOGOUT");
        if (loginButtonSelleTro != null)
            loginButtonSelleTro.sprite = logoutSprite;
    }

    private void OnSelleTroLogout()
    {
        if (loginButtonSelleTro != null)
            loginButtonSelleTro.sprite = loginSprite;

        if (loginbuttonLabelSelleTro != null)
            loginbuttonLabelSelleTro.text = I2.Loc.ScriptLocalization.Get("MoW/FACEBOOK_LOGIN");
    }
    #endregion

    #region support
    /// <summary>
    /// Builds a mailto link whose body lists player, clan, device, graphics and OS details,
    /// followed by an empty feedback section.
    /// </summary>
    public void AskForSupport()
	{
		string bit = " (32bit)";
		// An 8-byte pointer means a 64-bit process; otherwise the 32-bit tag stays.
		if(IntPtr.Size == 8)
			bit = " (64bit)";
		
		string email = "support@studio.example";
		string subject = MyEscapeURL("Support request");
		string body =
			"\n\n--- Reporter Info (do not modify)---" +
		"\nNick Name:    " + ProfileManager.m_PlayerName +
		"\nPlayer info:    " + ProfileManager.m_PlayerName + " / " + ProfileManager.m_PlayerId +
		"\nCompany info:\t" + (!string.IsNullOrEmpty(ProfileManager.m_clanName) ? ProfileManager.m_clanName : "-") +
		"\nDevice info:    " + SystemInfo.deviceModel + " / " + SystemInfo.deviceType + " / " + SystemInfo.systemMemorySize + " MB" +
		"\nGraphic info:    " + SystemInfo.graphicsDeviceID + " / " + SystemInfo.graphicsDeviceName + " / " + SystemInfo.graphicsDeviceVendor + " / " + SystemInfo.graphicsMemorySize + " MB / " + SystemInfo.maxTextureSize +
		"\nOS:    " + SystemInfo.operatingSystem + bit;

		body += "\n--- Feedback ---\n\n";

		// Subject and body are escaped separately, so the "?", "=" and "&" separators of the link
		// stay literal.
		body = MyEscapeURL(body);

		Application.OpenURL("mailto:" + email + "?subject=" + subject + "&body=" + body);
	}

	private string MyEscapeURL (string url)
	{
		return WWW.EscapeURL(url).Replace("+","%20");
	}
	#endregion

	/// <summary>
	/// The argument is resolved to a supported language name, with ENGLISH used when nothing
	/// matches. The flag is set from the raw argument rather than the resolved name, and then
	/// ProfileManager restarts.
	/// </summary>
	public void SelectLanguage(string lang)
	{
		string Language = I2.Loc.LocalizationManager.GetSupportedLanguage(lang);

		I2.Loc.LocalizationManager.CurrentLanguage = string.IsNullOrEmpty(Language) ? "ENGLISH" : Language;

		SetFlag(lang);
		ProfileManager.Instance.Restart();
	}

	/// <summary>
	/// Does nothing without a target image or with an empty list, and unlisted codes leave the flag
	/// as it is. Each case reads a fixed index, so the list needs more entries than that index:
	/// "RUS" reads 8 and needs 9, and covering every code takes 17.
	/// </summary>
	public void SetFlag(string flag)
	{
		if (LanguageImage == null || LanguageImages == null || LanguageImages.Count < 1) return;
		
		switch (flag)
		{
			case "ENG":
				if (LanguageImages.Count > 0) LanguageImage.sprite = LanguageImages[0].sprite;
				break;
			case "FR":
				if (LanguageImages.Count > 0) LanguageImage.sprite = LanguageImages[1].sprite;
				break;
			case "ITA":
				if (LanguageImages.Count > 0) LanguageImage.sprite = LanguageImages[2].sprite;
				break;
			case "GER":
				if (LanguageImages.Count > 0) LanguageImage.sprite = LanguageImages[3].sprite;
				break;
			case "DUTCH":
				if (LanguageImages.Count > 0) LanguageImage.sprite = LanguageImages[4].sprite;
				break;
			case "TURKISH":
				if (LanguageImages.Count > 0) LanguageImage.sprite = LanguageImages[5].sprite;
				break;
			case "POR (BR)":
				if (LanguageImages.Count > 0) LanguageImage.sprite = LanguageImages[6].sprite;
				break;
			case "POR":
				if (LanguageImages.Count > 0) LanguageImage.sprite = LanguageImages[7].sprite;
				break;
			case "RUS":
				if (LanguageImages.Count > 0) LanguageImage.sprite = LanguageImages[8].sprite;
				break;
			case "POL":
				if (LanguageImages.Count > 0) LanguageImage.sprite = LanguageImages[9].sprite;
				break;
			case "KOR":
				if (LanguageImages.Count > 0) LanguageImage.sprite = LanguageImages[10].sprite;
				break;
			case "CHI (SIMP)":
				if (LanguageImages.Count > 0) LanguageImage.sprite = LanguageImages[11].sprite;
				break;
			case "CHI (TRAD)":
				if (LanguageImages.Count > 0) LanguageImage.sprite = LanguageImages[12].sprite;
				break;
			case "JAP":
				if (LanguageImages.Count > 0) LanguageImage.sprite = LanguageImages[13].sprite;
				break;
			case "ARABIC":
				if (LanguageImages.Count > 0) LanguageImage.sprite = LanguageImages[14].sprite;
				break;
			// PERSIAN reads index 16 and SPANISH reads index 15, so Spanish's flag must come
			// before Persian's in the list.
			case "PERSIAN":
				if (LanguageImages.Count > 0) LanguageImage.sprite = LanguageImages[16].sprite;
                break;
            case "SPANISH":
                if (LanguageImages.Count > 0) LanguageImage.sprite = LanguageImages[15].sprite;
                break;
        }
	}

    public void OnTermsClicked()
    {
        Application.OpenURL("https://www.studio.example/terms-of-service");
    }

    public void OnPrivacyClicked()
    {
        Application.OpenURL("http://help.publisher.example/policy/privacy_policy.asp");
    }

	public void CopyToClipBoard()
	{
		// Copies the bare ID, without the "ID: " prefix shown in playerIdText.
		UniClipboard.SetText(ProfileManager.m_PlayerId);
   	}
}
