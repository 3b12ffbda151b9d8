/*
 * Connects the game to its sign-in providers (Google Play Games through Unity's Social API,
 * Facebook through Prime31, Google Sign-In and the SelleTro web login), loads news and messages,
 * and keeps the player's friend list. A single instance survives scene loads. Awake sets up the
 * singleton and provider hooks, and OnEnable starts silent sign-ins and the news and message
 * downloads. Each provider's login finishes by sending a hashed or raw user id in a header to a
 * "/player/..._login/" endpoint. Those calls and every server request wait until
 * ProfileManager.m_PlayerId is set. Friend ids from Play Games and Facebook are hashed and posted
 * to the server, and the merged friend list comes back through UpdateFriends.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using GooglePlayGames.BasicApi;
using GooglePlayGames;
using Prime31;
using System;
using System.Security.Cryptography;
using UnityEngine.Networking;
using Google;
using System.Threading.Tasks;

public class SocialManager : MonoBehaviour
{
	/// <summary>
	/// Set by CreateSingleton and cleared in OnDestroy. The coroutines and callbacks check it so
	/// they stop once the live instance is gone.
	/// </summary>
	private static SocialManager _instance = null;

	/// <summary>
	/// Static helpers shared by every Md5Sum call. The builder is cleared at the start of each call
	/// and reused.
	/// </summary>
	private static System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
	private static System.Text.StringBuilder builder = new System.Text.StringBuilder();
	private static System.Security.Cryptography.MD5CryptoServiceProvider crypto = new System.Security.Cryptography.MD5CryptoServiceProvider();

	public enum LOGIN_PROVIDER
	{
		NONE,
		FACEBOOK,
		GOOGLE,
		GOOGLE_PLAY_GAMES,
		SELLETRO
	}

	// Events to listen to in Main Menu panel.
	public static System.Action OnSocialAuthenticated = null;
	public static System.Action<UnityEngine.SocialPlatforms.IUserProfile[]> OnSocialFriendsLoaded = null;
	public static System.Action<FriendInfo[]> OnFriendsUpdated = null;

	private bool initialized = false;
	public string deepLinkUrl = string.Empty;

	public static System.Action OnAllSocialMediaAccountsLoggedOut = null;
	public static System.Action<GUIManager.Panel> OnDeepLinkOpened;

	public static System.Action OnFacebookLogin = null;
	public static System.Action OnFacebookLogout = null;
	public static System.Action<FacebookFriendsResult> OnFacebookFriendsLoaded;
	public static System.Action<FacebookMeResult> OnFacebookProfileLoaded;

	public static System.Action OnGooglePlayGamesLogin = null;
	public static System.Action OnGooglePlayGamesLogout = null;

	private bool loggingOutFromAllAccounts = false;

	/// <summary>
	/// The provider chosen through LoginToAccount while the other accounts sign out. It is reset to
	/// NONE once that login has been started, and while it is not NONE further LoginToAccount calls
	/// are ignored.
	/// </summary>
	private LOGIN_PROVIDER playerLoginProvider = LOGIN_PROVIDER.NONE;
	/// <summary>
	/// Only read for SELLETRO, which needs the "username", "password" and "email" keys.
	/// </summary>
	private Dictionary<string, string> playerLoginDetails = null;

	public Tellevik tellevik = null;

	private readonly List<MessageData> _messageItems = new List<MessageData>();
	private readonly List<NewsData> _newsItems = new List<NewsData>();
	private readonly List<FriendInfo> _friends = new List<FriendInfo>();

	/// <summary>
	/// The result of the last HandleDeepLinkUrl call. It falls back to MainMenu when the URL names
	/// neither the shop nor the news.
	/// </summary>
	private GUIManager.Panel deepLinkDestinationPanel = GUIManager.Panel.MainMenu;

	public const string gameUrlScheme = "mow";
	public const string gameWwwUrlScheme = "http://www.gamesite.example/app";
	private const string gameUrlToShop = "shop";
	private const string gameUrlToNews = "news";

	public static System.Action OnGoogleLoggedIn;
	public static System.Action OnGoogleManuallyLoggedIn;
	public static System.Action OnGoogleManuallyLoggedOut;

	private const string GoogleWebClientId = "YOUR_GOOGLE_WEB_CLIENT_ID";

	private GoogleSignInConfiguration GoogleSignInConfig;
	public GoogleSignInUser GoogleUser;

	private bool PlayerLoggingInToGoogle = false;
	private bool _googleAuthenticationCompleted = false;

	public static System.Action OnSelleTroLoginSuccess;
	public static System.Action OnSelleTroLoginFailed;
	public static System.Action OnSelleTroLogoutSuccess;

	private bool PlayerLoggingInToSelleTro = false;

	private static readonly string SelleTroAuthenticationUrl = Environment.GetEnvironmentVariable("SELLETRO_URL") ?? "https://www.selletro.com/Authentication/Authenticate";
	private const string SelleTroApplicationId = "YOUR_SELLETRO_APPLICATION_ID";

	public SelleTroUser SelleTroUserProfile;
	private bool _selleTroAuthenticationCompleted = false;

	public bool GoogleAuthenticationCompleted { get { return _googleAuthenticationCompleted; } }

	public bool IsGoogleAuthenticated
	{
		get
		{
			// Needs both a token and a user id; a user object with either one empty does not count
			// as signed in.
			if (GoogleUser != null && !string.IsNullOrEmpty(GoogleUser.IdToken) && !string.IsNullOrEmpty(GoogleUser.UserId))
			{
				return true;
			}
			return false;
		}
	}

	public bool SelleTroAuthenticationCompleted { get { return _selleTroAuthenticationCompleted; } }

	public bool IsSelleTroAuthenticated
	{
		get
		{
			if (SelleTroUserProfile != null && !string.IsNullOrEmpty(SelleTroUserProfile.Id) && !string.IsNullOrEmpty(SelleTroUserProfile.AccessToken))
			{
				return true;
			}
			return false;
		}
	}

	internal List<MessageData> MessageItems
	{
		get { return _messageItems; }
	}

	internal int MessageAmount
	{
		get { return _messageItems.Count; }
	}

	/// <summary>
	/// Unlike LoadNews, this clears the list first, so reloading does not add duplicate messages.
	/// </summary>
	public void ReloadMessages()
	{
		MessageItems.Clear();
		StartCoroutine(LoadMessages());
	}

	/// <summary>
	/// Waits at most one frame for NetworkRequestManager, then waits without limit for a player id.
	/// The first request's reply is ignored and only starts the request that fetches the messages.
	/// </summary>
	private IEnumerator LoadMessages()
	{
		if (_instance == null)
		{
			yield break;
		}

		if (NetworkRequestManager.Instance == null)
		{
			yield return new WaitForEndOfFrame();
		}

		MessagesLoaded = false;

		while (string.IsNullOrEmpty(ProfileManager.m_PlayerId))
		{
			yield return null;
		}

		NetworkRequestManager.Instance.Request("/message/loginEvents/" + ProfileManager.m_PlayerId, response =>
		{
			NetworkRequestManager.Instance.Request("/message/" + ProfileManager.m_PlayerId, reply =>
			{
				// Unity's null check, which is true once this component has been destroyed while
				// the request was running.
				if (this == null)
				{
					return;
				}

				// Set before the instance check, so the flag is true even when the reply is
				// dropped.
				MessagesLoaded = true;

				if (_instance == null)
				{
					return;
				}

				JSONObject jsonArray = new JSONObject(reply);

				for (int i = 0; i < jsonArray.Count; i++)
				{
					MessageData message = new MessageData(jsonArray[i]);
					_messageItems.Add(message);
				}

				// Sorted newest first: b compared to a gives descending dates.
				_messageItems.Sort((a, b) => b.Date.CompareTo(a.Date));
			});

		});
	}

	internal bool MessagesLoaded { get; private set; }

	internal List<NewsData> NewsItems
	{
		get { return _newsItems; }
	}

	internal int NewsAmount
	{
		get { return _newsItems.Count; }
	}

	internal NewsData GetFeaturedNews()
	{
		// After the sort in LoadNews this is the newest featured item, or null if none is
		// featured.
		return _newsItems.Find((obj) => { return obj.Featured == true; } );
	}

	/// <summary>
	/// Counts items dated after the newest date the profile has stored. Null entries are skipped.
	/// </summary>
	internal int GetUnreadNewsAmount()
	{
		int result = 0;
		NewsData n = null;

		for (int i = 0; i < _newsItems.Count; i++)
		{
			n = _newsItems[i];

			if (n == null)
				continue;

			if (n.Date > ProfileManager.LatestNewsDate)
				result++;
		}

		return result;
	}

	/// <summary>
	/// Counts messages not yet collected, which is separate from the read state counted below.
	/// </summary>
	internal int GetUnSeenMessages()
	{
		int result = 0;
		
		for (int i = 0; i < MessageItems.Count; i++)
		{
			if (!MessageItems[i].Collected)
			{
				result++;
			}
		}

		return result;
	}

	internal int GetUnReadMessagesAmount()
	{
		int result = 0;

		for (int i = 0; i < MessageItems.Count; i++)
		{
			if (!MessageItems[i].IsRead)
			{
				result++;
			}
		}

		return result;
	}

	/// <summary>
	/// Items are appended without clearing, so each call adds the full server list again. The
	/// request is keyed by language code, yet it still waits for a player id first.
	/// </summary>
	private IEnumerator LoadNews()
	{
		if (_instance == null)
		{
			yield break;
		}

		if (NetworkRequestManager.Instance == null)
		{
			yield return new WaitForEndOfFrame();
		}

		NewsLoaded = false;

		while (string.IsNullOrEmpty(ProfileManager.m_PlayerId))
		{
			yield return null;
		}

		NetworkRequestManager.Instance.Request("/news/" + I2.Loc.LocalizationManager.CurrentLanguageCode, reply =>
		{
			if (this == null)
			{
				return;
			}

			NewsLoaded = true;

			if (_instance == null)
			{
				return;
			}

			JSONObject jsonArray = new JSONObject(reply);

			for (int i = 0; i < jsonArray.Count; i++)
			{
				NewsData news = new NewsData(jsonArray[i]);
				_newsItems.Add(news);
			}

			_newsItems.Sort((a, b) => b.Date.CompareTo(a.Date));
		});
	}
	
	internal bool NewsLoaded { get; private set; }

	public static SocialManager Instance { get { return _instance; } }

	// Ensure only one singleton is instantiated
	private bool CreateSingleton()
	{
		// If an instance of this component exists and this instance is not this instance, remove this instance (ensure only one singleton)
		if (_instance != null)
		{
			Destroy(gameObject);
			return false;
		}
		else if (transform.parent == false)
		{
			DontDestroyOnLoad(gameObject);
		}

		_instance = this;

		return true;
	}

	private void Awake()
	{
		// Runs before the singleton check, so duplicate instances also reset these flags.
		m_FacebookFriendsLoaded = false;
		m_FacebookProfileLoaded = false;
		m_SocialFriendsLoaded = false;
		NewsLoaded = false;

		if (!CreateSingleton())
		{
			return;
		}

		if (GetComponent<FacebookEventListener>() == null)
		{
			gameObject.AddComponent<FacebookEventListener>();
		}

		FacebookAndroid.setSessionLoginBehavior(FacebookSessionLoginBehavior.ForcingWebView);
		FacebookManager.sessionOpenedEvent += OnFacebookSessionOpened;
		FacebookManager.loginFailedEvent += OnFacebookLoginFailed;

		// When the "restart" key holds a nonzero value, the Google configuration is skipped and
		// the key is removed so the next launch configures it again.
		int restart = 0;

		if (PlayerPrefs.HasKey("restart"))
			restart = PlayerPrefs.GetInt("restart");

		if (restart == 0)
		{
			if (GoogleSignInConfig == null || GoogleSignIn.Configuration == null)
			{
				GoogleSignInConfig = new GoogleSignInConfiguration
				{
					WebClientId = GoogleWebClientId,
					UseGameSignIn = false,
					RequestIdToken = true,
					RequestEmail = true,
					RequestAuthCode = true,
					RequestProfile = true,
				};

				GoogleSignIn.Configuration = GoogleSignInConfig;
			}
		}
		else
		{
			PlayerPrefs.DeleteKey("restart");
			PlayerPrefs.Save();
		}

		bool tenjinDebug = false;

		tellevik = new Tellevik(tenjinDebug);
	}

	private void OnEnable()
	{
		// Keeps HandleDeepLinkUrl from acting while the startup calls below are still running.
		initialized = false;

		ProfileManager.OnProfileLoaded += OnProfileLoaded;

		FacebookCombo.init();
		FacebookCombo.logEvent("fb_mobile_activate_app", null);

		Tenjin instance = Tenjin.getInstance(Loader._TenjinAPIKey);

		instance.SendEvent("activated_app");

		SocialAuthenticate();
		GoogleSilentLogin();

		if (!NewsLoaded)
		{
			StartCoroutine(LoadNews());
		}

		if (!MessagesLoaded)
		{
			StartCoroutine(LoadMessages());
		}

		initialized = true;
	}

	private void OnApplicationPause(bool paused)
	{
		if (!paused)
		{
			HandleDeepLinkUrl();
		}
	}

	/// <summary>
	/// For example, a launch URL of gameUrlScheme followed by "://news/1" gives dest "news/1" and
	/// selects NewsPanel. "shop" is tested first, so a dest containing both words opens the shop.
	/// URLs with either prefix fire OnDeepLinkOpened even when neither word is found, passing
	/// MainMenu. URLs with other prefixes are stored in deepLinkUrl but fire nothing.
	/// </summary>
	public void HandleDeepLinkUrl()
	{
		if (initialized)
		{
			deepLinkUrl = string.Empty;
			deepLinkDestinationPanel = GUIManager.Panel.MainMenu;

			string url = string.Empty;
			url = FacebookAndroid.getAppLaunchUrl();

			Debug.Log("SocialManager > HandleDeepLinkUrl: " + url);

			if (!string.IsNullOrEmpty(url))
			{
				deepLinkUrl = url;

				string separator = gameUrlScheme + "://";
				if (deepLinkUrl.StartsWith(separator, StringComparison.Ordinal))
				{
					string dest = url.Substring(separator.Length);

					if (dest.Contains(gameUrlToShop))
					{
						deepLinkDestinationPanel = GUIManager.Panel.ShopPanel;
					}
					else if (dest.Contains(gameUrlToNews))
					{
						deepLinkDestinationPanel = GUIManager.Panel.NewsPanel;
					}

					if (OnDeepLinkOpened != null)
						OnDeepLinkOpened(deepLinkDestinationPanel);
				}
				else if (deepLinkUrl.StartsWith(gameWwwUrlScheme, StringComparison.Ordinal))
				{
					string dest = url.Substring(gameWwwUrlScheme.Length);

					if (dest.Contains(gameUrlToShop))
					{
						deepLinkDestinationPanel = GUIManager.Panel.ShopPanel;
					}
					else if (dest.Contains(gameUrlToNews))
					{
						deepLinkDestinationPanel = GUIManager.Panel.NewsPanel;
					}

					if (OnDeepLinkOpened != null)
						OnDeepLinkOpened(deepLinkDestinationPanel);
				}
			}
		}
	}

	public GUIManager.Panel GetDeepLinkDestination()
	{
		return deepLinkDestinationPanel;
	}

	private void OnDestroy()
	{
		// Unsubscribed for every instance, since OnEnable subscribed each one. The static events
		// are cleared only by the live singleton.
		ProfileManager.OnProfileLoaded -= OnProfileLoaded;

		if (_instance == this)
		{
			OnFacebookFriendsLoaded = null;
			OnFacebookProfileLoaded = null;
			OnFacebookLogin = null;
			OnFacebookLogout = null;

			OnSocialAuthenticated = null;
			OnSocialFriendsLoaded = null;

			FacebookManager.sessionOpenedEvent -= OnFacebookSessionOpened;
			FacebookManager.loginFailedEvent -= OnFacebookLoginFailed;

			_instance = null;
		}
	}

	private bool m_SocialFriendsLoaded = false;
	private bool m_FacebookFriendsLoaded = false;
	private bool m_FacebookProfileLoaded = false;

	/// <summary>
	/// Play Games friends take precedence. Facebook friends are requested only when Play Games is
	/// not signed in and they have not been loaded yet.
	/// </summary>
	private void OnProfileLoaded()
	{
		if (Social.localUser.authenticated)
		{
			LoadSocialFriends();
		}
		else if (IsFacebookAuthenticated && !m_FacebookFriendsLoaded)
		{
			StartCoroutine(LoadFacebookFriends());
		}
	}

	/// <summary>
	/// An empty id gives null. A null id passes the check and concatenates as empty, so only the
	/// suffix is hashed.
	/// </summary>
	internal static string GetMd5SumForSocialUserId(string socialUserId)
	{
		if (socialUserId != string.Empty)
		{
			return Md5Sum(socialUserId + "socuser");
		}

		return null;
	}

	#region Social API

	public bool IsSocialAuthenticated
	{
		get
		{
			return Social.localUser.authenticated;
		}
	}

	public UnityEngine.SocialPlatforms.ILocalUser SocialProfile
	{
		get
		{
			return Social.localUser;
		}
	}

	private bool _authenticationFailed = false;
	public bool AuthenticationFailed
	{
		get
		{
			return _authenticationFailed;
		}
		set
		{
			_authenticationFailed = value;
		}
	}

	public int FriendCount
	{
		get { return _friends.Count; }
	}

	/// <summary>
	/// Returns null instead of throwing for an index outside 0..Count-1.
	/// </summary>
	public FriendInfo GetFriendInfoAt(int index)
	{
		if (_friends == null)
		{
			return null;
		}

		if (index < 0 || index >= _friends.Count)
		{
			return null;
		}

		return _friends[index];
	}

	/// <summary>
	/// A linear scan that returns the first match, or null.
	/// </summary>
	public FriendInfo GetFriendInfoById(string id)
	{
		if (_friends == null)
		{
			return null;
		}

		int count = _friends.Count;

		for (int i = 0; i < count; i++)
		{
			if (_friends[i].Id == id)
			{
				return _friends[i];
			}
		}

		return null;
	}

	public FriendInfo GetFriendInfoByFacebookId(string facebookId)
	{
		if (_friends == null)
		{
			return null;
		}

		int count = _friends.Count;

		for (int i = 0; i < count; i++)
		{
			if (_friends[i].FacebookId == facebookId)
			{
				return _friends[i];
			}
		}

		return null;
	}

	public List<FriendInfo> GetFriendsWithFacebookLinked()
	{
		List<FriendInfo> result = new List<FriendInfo>();

		if (_friends == null)
		{
			return null;
		}

		int count = _friends.Count;

		for (int i = 0; i < count; i++)
		{
			// Keeps every friend whose FacebookId is not exactly the empty string.
			if (_friends[i].FacebookId != string.Empty)
			{
				result.Add(_friends[i]);
			}
		}

		return result;
	}

	/// <summary>
	/// The argument is ignored; the whole list is fetched again from "/friends". It is also used as
	/// the reply handler of the "/friends/add/..." posts.
	/// </summary>
	internal void UpdateFriends(string response)
	{
		StartCoroutine(Request("/friends", null, OnFriendsListReceived));
	}

	private void OnFriendsListReceived(string data)
	{
		// Replaces the list. Entries that are not objects or have no "_id" are dropped.
		_friends.Clear();

		JSONObject jsonArray = new JSONObject(data);

		for (int i = 0; i < jsonArray.Count; i++)
		{
			JSONObject friendJson = jsonArray[i];

			if (!friendJson)
				continue;

			string friendId = friendJson.GetString("_id", null);

			if (string.IsNullOrEmpty(friendId))
				continue;

			_friends.Add(new FriendInfo(friendJson));
		}

		// On the first pass with Facebook signed in, the event is held back. LoadFacebookFriends
		// posts the ids, which comes back here through UpdateFriends with the flag now set, and
		// the event then fires. If the Facebook fetch fails, the event does not fire.
		if (IsFacebookAuthenticated && !m_FacebookFriendsLoaded)
		{
			StartCoroutine(LoadFacebookFriends());
		}
		else if (OnFriendsUpdated != null)
		{
			OnFriendsUpdated(_friends.ToArray());
		}
	}

	/// <summary>
	/// Ignored while another login is pending. Otherwise every other signed-in provider is logged
	/// out, and then WaitForSocialMediaAccountsToLogout starts the chosen login.
	/// </summary>
	public void LoginToAccount(LOGIN_PROVIDER loginProvider, Dictionary<string, string> loginDetails = null)
	{
		if (playerLoginProvider == LOGIN_PROVIDER.NONE)
		{
			playerLoginProvider = loginProvider;

			if (loginDetails != null)
			{
				playerLoginDetails = loginDetails;
			}

			LogoutFromAllAccounts(false);
		}
	}

	public void LogoutFromAllAccounts(bool restartWhenDone = false)
	{
		// Guards against starting a second logout pass while one is running.
		if (loggingOutFromAllAccounts)
		{
			return;
		}

		loggingOutFromAllAccounts = true;

		if (playerLoginProvider != LOGIN_PROVIDER.FACEBOOK && IsFacebookAuthenticated)
		{
			FacebookLogout();
		}

		if (playerLoginProvider != LOGIN_PROVIDER.GOOGLE && IsGoogleAuthenticated)
		{
			GoogleLogout();
		}

		if (playerLoginProvider != LOGIN_PROVIDER.GOOGLE_PLAY_GAMES && IsSocialAuthenticated)
		{
			GooglePlayGamesLogout();
		}

		if (playerLoginProvider != LOGIN_PROVIDER.SELLETRO && IsSelleTroAuthenticated)
		{
			SelleTroLogout();
		}

		StartCoroutine(WaitForSocialMediaAccountsToLogout(restartWhenDone));
	}

	/// <summary>
	/// Yields one frame if any provider still reports being signed in, then proceeds either way.
	/// With restartWhenDone the pending provider is dropped and the profile restarts; otherwise the
	/// pending provider's login is started.
	/// </summary>
	private IEnumerator WaitForSocialMediaAccountsToLogout(bool restartWhenDone = false)
	{
		if (IsFacebookAuthenticated || IsGoogleAuthenticated || IsSocialAuthenticated || IsSelleTroAuthenticated)
		{
			yield return null;
		}

		loggingOutFromAllAccounts = false;

		if (restartWhenDone)
		{
			playerLoginProvider = LOGIN_PROVIDER.NONE;
			ProfileManager.Instance.Restart();
		}
		else
		{
			if (playerLoginProvider == LOGIN_PROVIDER.FACEBOOK)
			{
				FacebookLogin();
			}
			else if (playerLoginProvider == LOGIN_PROVIDER.GOOGLE)
			{
				GoogleLogin();
			}
			else if (playerLoginProvider == LOGIN_PROVIDER.GOOGLE_PLAY_GAMES)
			{
				GooglePlayGamesLogin();
			}
			else if (playerLoginProvider == LOGIN_PROVIDER.SELLETRO && playerLoginDetails != null && playerLoginDetails.ContainsKey("username") && playerLoginDetails.ContainsKey("password") && playerLoginDetails.ContainsKey("email"))
			{
				SelleTroLogin(playerLoginDetails["username"], playerLoginDetails["password"], playerLoginDetails["email"]);
			}

			playerLoginProvider = LOGIN_PROVIDER.NONE;
		}
	}

	/// <summary>
	/// Skipped on the game server. A missing "autosignin" pref means auto sign-in is on; any stored
	/// value other than 1 turns it off.
	/// </summary>
	private void SocialAuthenticate()
	{
		if (NG.GameServer.IsServer)
		{
			return;
		}

		// Instantiating PlayGamesPlatform here.
		PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();

		PlayGamesPlatform.InitializeInstance(config);
		PlayGamesPlatform.DebugLogEnabled = true;

		PlayGamesPlatform.Activate();

		bool autoSignin = true;

		if (PlayerPrefs.HasKey("autosignin"))
		{
			int autoSigninValue = PlayerPrefs.GetInt("autosignin");

			if (autoSigninValue != 1)
			{
				autoSignin = false;
			}
		}

		// Automatically authenticate with Google Play Games
		if (autoSignin && !Social.localUser.authenticated)
		{
			Social.localUser.Authenticate((success) =>
			{
				if (success)
				{
					if (OnSocialAuthenticated != null)
					{
						OnSocialAuthenticated();
					}

					// Remembers the result so the next launch either signs in automatically or
					// skips it.
					ProfileManager.SetAutomaticSignin(true);
				}
				else
				{
					_authenticationFailed = true;
					ProfileManager.SetAutomaticSignin(false);
				}
			});
		}
	}

	private void LoadSocialFriends()
	{
		if (!Social.localUser.authenticated)
		{
			return;
		}

		// On success, each friend id is salted and hashed with GetMd5SumForSocialUserId and posted
		// as {"ids":[...]}. The server reply then triggers a full friend list refresh.
		Social.localUser.LoadFriends((success) =>
		{
			if (success)
			{
				if (OnSocialFriendsLoaded != null)
				{
					OnSocialFriendsLoaded(Social.localUser.friends);
				}

				JSONObject js = new JSONObject(JSONObject.Type.OBJECT);
				JSONObject jsonIds = new JSONObject(JSONObject.Type.ARRAY);
				js.AddField("ids", jsonIds);
				string md5SocialUserId;

				foreach (var friend in Social.localUser.friends)
				{
					md5SocialUserId = GetMd5SumForSocialUserId(friend.id);
					jsonIds.Add(md5SocialUserId);
				}

				m_SocialFriendsLoaded = true;

				StartCoroutine(Request("/friends/add/social", js, UpdateFriends));
			}
		});
	}
	#endregion

	#region Google Play Games API

	public void GooglePlayGamesLogin()
	{
		if (Instance.IsSocialAuthenticated)
		{
			return;
		}

		Social.localUser.Authenticate((success) =>
		{
			if (success)
			{
				if (OnGooglePlayGamesLogin != null)
				{
					OnGooglePlayGamesLogin();
				}

				ProfileManager.SetAutomaticSignin(true);
			}
			else
			{
				_authenticationFailed = true;
				ProfileManager.SetAutomaticSignin(false);
			}
		});
	}

	public void GooglePlayGamesLogout()
	{
		if (Instance.IsSocialAuthenticated)
		{
			GooglePlayGames.PlayGamesPlatform.Instance.SignOut();

			ProfileManager.SetAutomaticSignin(false);

			if (OnGooglePlayGamesLogout != null)
			{
				OnGooglePlayGamesLogout();
			}
		}
	}

	/// <summary>
	/// Builds url + "/" + player id. A JSON body is wrapped as {"data": j}. When no player id
	/// exists, the callback is called with null at once and no request is sent.
	/// </summary>
	private IEnumerator Request(string url, JSONObject j, System.Action<string> callback)
	{
		if (NetworkRequestManager.Instance == null)
		{
			yield return new WaitForEndOfFrame();
		}

		if (string.IsNullOrEmpty(ProfileManager.m_PlayerId))
		{
			if (callback != null)
			{
				callback(null);
			}

			yield break;
		}

		string uri = url + "/" + ProfileManager.m_PlayerId;

		if (j != null)
		{
			JSONObject payload = new JSONObject(JSONObject.Type.OBJECT);
			payload.AddField("data", j);

			NetworkRequestManager.Instance.Request(uri, payload, null, callback);
		}
		else
		{
			NetworkRequestManager.Instance.Request(uri, callback);
		}
	}

	#endregion

	#region Facebook API
	private readonly string[] permissions = new string[] { "email", "user_friends" };

	public bool IsFacebookAuthenticated
	{
		get
		{
			return Prime31.FacebookAndroid.isSessionValid();
		}
	}

	internal FacebookMeResult FacebookProfile { get; private set; }

	public void FacebookLogin()
	{
		// Completion is reported through OnFacebookSessionOpened or OnFacebookLoginFailed, which
		// Awake subscribes.
		FacebookAndroid.loginWithReadPermissions(permissions);
	}

	public void FacebookLogout()
	{
		FacebookAndroid.logout();

		if (OnFacebookLogout != null)
		{
			OnFacebookLogout();
		}

		if (PlayerPrefs.HasKey("fb_login"))
		{
			PlayerPrefs.DeleteKey("fb_login");
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// The token is saved under "fb_login" only when present, but OnFacebookLogin fires either way.
	/// FacebookLogout deletes the key.
	/// </summary>
	private void OnFacebookSessionOpened()
	{
		string fbToken = string.Empty;

		fbToken = FacebookAndroid.getAccessToken();

		Debug.Log("SocialManager > OnFacebookSessionOpened");

		if (!string.IsNullOrEmpty(fbToken))
		{
			Debug.Log("Facebook access token received");

			PlayerPrefs.SetString("fb_login", fbToken);
			PlayerPrefs.Save();
		}

		if (OnFacebookLogin != null)
		{
			OnFacebookLogin();
		}
	}

	private void OnFacebookLoginFailed(P31Error error)
	{
		Debug.Log("SocialManager > OnFacebookLoginFailed: error: " + error);
	}

	public void LoadFacebook()
	{
		if (!m_FacebookProfileLoaded)
		{
			StartCoroutine(LoadFacebookProfile());
		}

		StartCoroutine(FinishFacebookLoading());
	}

	/// <summary>
	/// m_FacebookProfileLoaded becomes true only when the profile fetch succeeds, so after a failed
	/// fetch this keeps waiting. The raw Facebook id is sent in the "x-fb" header, while the Google
	/// and SelleTro headers carry hashed ids.
	/// </summary>
	private IEnumerator FinishFacebookLoading()
	{
		while (!m_FacebookProfileLoaded)
		{
			yield return null;
		}

		if (FacebookProfile == null || string.IsNullOrEmpty(FacebookProfile.id))
		{
			Debug.LogError("Failed to send Facebook login data: No fb id available");
			yield break;
		}

		Debug.Log("Sending Facebook login data");

		Dictionary<string, string> header = new Dictionary<string, string>();

		header.Add("x-fb", FacebookProfile.id);

		while (string.IsNullOrEmpty(ProfileManager.m_PlayerId))
		{
			yield return null;
		}

		NetworkRequestManager.Instance.Request("/player/fb_login/" + ProfileManager.m_PlayerId, null, header, (response) =>
		{
			if (!string.IsNullOrEmpty(response))
			{
				Debug.Log(response);
			}
		});
	}

	/// <summary>
	/// The coroutine ends at once; the work happens in the getFriends callback. An error or an
	/// empty result leaves m_FacebookFriendsLoaded false, so a later profile load or friend refresh
	/// tries again.
	/// </summary>
	private IEnumerator LoadFacebookFriends()
	{
		Facebook.instance.getFriends((string error, FacebookFriendsResult result) =>
		{
			if (Instance == null)
			{
				return;
			}

			if (!string.IsNullOrEmpty(error))
			{
				Debug.LogError("Error when fetching Facebook friends: " + error);
				return;
			}

			if (result == null || result.data == null || result.data.Count <= 0)
			{
				Debug.LogError("Unable to fetch Facebook friends");
				return;
			}

			JSONObject js = new JSONObject(JSONObject.Type.OBJECT);
			JSONObject jsonIds = new JSONObject(JSONObject.Type.ARRAY);
			js.AddField("ids", jsonIds);

			for (int i = 0; i < result.data.Count; i++)
			{
				FacebookFriend fbResultFriend = result.data[i];

				string md5SocialUserId = GetMd5SumForFacebookUserId(fbResultFriend.id);

				Debug.Log("Added facebook friend: " + md5SocialUserId);

				jsonIds.Add(md5SocialUserId);
			}

			m_FacebookFriendsLoaded = true;

			StartCoroutine(Request("/friends/add/facebook", js, UpdateFriends));
		});

		yield break;
	}

	internal static string GetMd5SumForFacebookUserId(string facebookId)
	{
		if (facebookId != string.Empty)
		{
			return Md5Sum(facebookId + "fbuser");
		}

		return null;
	}

	private IEnumerator LoadFacebookProfile()
	{
		Facebook.instance.getMe((string error, FacebookMeResult me) =>
		{
			if (Instance == null)
			{
				return;
			}

			if (!string.IsNullOrEmpty(error))
			{
				Debug.LogError("Error when fetching Facebook profile: " + error);
				return;
			}

			if (me == null)
			{
				Debug.LogError("Unable to fetch Facebook profile");
				return;
			}

			FacebookProfile = me;

			if (OnFacebookProfileLoaded != null)
			{
				OnFacebookProfileLoaded(me);
			}

			m_FacebookProfileLoaded = true;
		});

		yield break;
	}

	public void FriendInvite()
	{
		string appInviteUrl = ServerConfig.GetConfigValue("FB_APP_INVITE_LINK", string.Empty);
		string previewImage = ServerConfig.GetConfigValue("FB_PREVIEW_IMAGE", string.Empty);

		Prime31.FacebookAndroid.showAppInviteDialog(appInviteUrl, previewImage);
	}

	/// <summary>
	/// Each hash byte is written as two lowercase hex digits; for example, byte 10 becomes "a" and
	/// is padded to "0a". MD5 gives 16 bytes, so the string is already 32 characters and the final
	/// PadLeft does not change it.
	/// </summary>
	internal static string Md5Sum(string strToEncrypt)
	{
		builder.Length = 0;

		byte[] bytes = encoding.GetBytes(strToEncrypt);
		byte[] hashBytes = crypto.ComputeHash(bytes);

		for (int i = 0; i < hashBytes.Length; i++)
		{
			builder.Append(Convert.ToString(hashBytes[i], 16).PadLeft(2, '0'));
		}

		return builder.ToString().PadLeft(32, '0');
	}

	#endregion

	#region SelleTro API

	/// <summary>
	/// Follows the same path as SelleTroLogin, posting the credentials to the one authentication
	/// URL.
	/// </summary>
	public void SelleTroRegister(string username, string password, string email)
	{
		SelleTroHelper helper = GameObject.Find("_SettingsWindow").GetComponent<SelleTroHelper>();

		if (helper != null)
		{
			helper.ShowLoadingIcon(false);
		}

		_selleTroAuthenticationCompleted = false;

		StartCoroutine(SelleTroLoginHandler(username, password, email));
	}

	public void SelleTroLogin(string username, string password, string email)
	{
		_selleTroAuthenticationCompleted = false;

		SelleTroHelper helper = GameObject.Find("_SettingsWindow").GetComponent<SelleTroHelper>();

		if (helper != null)
		{
			helper.ShowLoadingIcon(false);
		}

		StartCoroutine(SelleTroLoginHandler(username, password, email));
	}

	/// <summary>
	/// Runs the handler without failure handling or success event, then FinishSelleTroLoading waits
	/// for its result before sending the hashed id to the server.
	/// </summary>
	public void SelleTroSilentLogin(string username, string password, string email)
	{
		_selleTroAuthenticationCompleted = false;

		if (!_selleTroAuthenticationCompleted)
		{
			StartCoroutine(SelleTroLoginHandler(username, password, email, true));
		}

		StartCoroutine(FinishSelleTroLoading());
	}

	/// <summary>
	/// Posts the application id and credentials as a form. A network or HTTP error, or an empty
	/// body, leaves the completion flag false, and the failure handler runs only when the login is
	/// not silent.
	/// </summary>
	private IEnumerator SelleTroLoginHandler(string username, string password, string email, bool silentLogin = false)
	{
		SelleTroHelper helper = null;

		GameObject settingsWindow = GameObject.Find("_SettingsWindow");

		if (settingsWindow != null)
		{
			helper = settingsWindow.GetComponent<SelleTroHelper>();

			if (helper != null)
			{
				helper.ShowLoadingIcon(true);
			}
		}

		WWWForm apiForm = new WWWForm();
		apiForm.AddField("ApplicationId", SelleTroApplicationId);
		apiForm.AddField("UserName", username);
		apiForm.AddField("Password", password);
		apiForm.AddField("Email", email);

		using (UnityWebRequest loginRequest = UnityWebRequest.Post(SelleTroAuthenticationUrl, apiForm))
		{
			yield return loginRequest.SendWebRequest();

			if (loginRequest.isNetworkError || loginRequest.isHttpError)
			{
				if (!silentLogin)
				{
					SelleTroLoginFailed();
				}
			}
			else if (!string.IsNullOrEmpty(loginRequest.downloadHandler.text))
			{
				JSONObject j = new JSONObject(loginRequest.downloadHandler.text);

				if (j != null)
				{
					string userId = string.Empty;
					string accessToken = string.Empty;
					bool successfulRegister = false;

					// Reads UserId, AccessToken and IsSucceed from the top-level keys. If
					// IsSucceed is missing or does not parse as a bool, the login counts as
					// failed.
					foreach (string k in j.keys)
					{
						if (string.Equals("UserId", k))
						{
							userId = j[k].ToString();
						}
						else if (string.Equals("AccessToken", k))
						{
							accessToken = j[k].ToString();
						}
						else if (string.Equals("IsSucceed", k))
						{
							bool.TryParse(j[k].ToString(), out successfulRegister);
						}
					}

					if (successfulRegister)
					{
						if (helper != null)
						{
							print("MAKE: LOGIN SUCCEEDED");
							helper.ShowLoadingIcon(false);
						}

						SelleTroUserProfile = new SelleTroUser(userId, accessToken);
						// Stores the credentials through SelleTroUser so a later silent login can
						// reuse them. SelleTroLoginFailed and SelleTroLogout delete the "wb_"
						// keys.
						SelleTroUserProfile.SaveLogin(username, password, email);

						if (!silentLogin && OnSelleTroLoginSuccess != null)
						{
							OnSelleTroLoginSuccess();
						}
					}
					else
					{
						print("MAKE: LOGIN FAIL: ");

						if (helper != null)
						{
							helper.ShowLoadingIcon(false);
						}

						if (!silentLogin)
						{
							SelleTroLoginFailed();
						}
					}

					// Set for both a successful and a rejected reply. FinishSelleTroLoading waits
					// for this flag.
					_selleTroAuthenticationCompleted = true;
				}
				else
				{
					if (!silentLogin)
					{
						SelleTroLoginFailed();
					}
				}
			}
			else
			{
				if (!silentLogin)
				{
					SelleTroLoginFailed();
				}
			}
		}
	}

	/// <summary>
	/// Clears the profile and the saved "wb_" credentials, updates the settings window if it has a
	/// helper, and then fires OnSelleTroLoginFailed.
	/// </summary>
	public void SelleTroLoginFailed()
	{
		SelleTroUserProfile = null;

		SelleTroHelper helper = GameObject.Find("_SettingsWindow").GetComponent<SelleTroHelper>();

		if (helper)
		{
			helper.LoginFailed();
			helper.ShowLoadingIcon(false);
		}

		// Clear out player prefs
		if (PlayerPrefs.HasKey("wb_username"))
		{
			PlayerPrefs.DeleteKey("wb_username");
		}

		if (PlayerPrefs.HasKey("wb_password"))
		{
			PlayerPrefs.DeleteKey("wb_password");
		}

		if (PlayerPrefs.HasKey("wb_email"))
		{
			PlayerPrefs.DeleteKey("wb_email");
		}

		PlayerPrefs.Save();

		if (OnSelleTroLoginFailed != null)
		{
			OnSelleTroLoginFailed();
		}
	}

	/// <summary>
	/// Clears the profile and the saved credentials in the same way as a failed login, but fires
	/// OnSelleTroLogoutSuccess and does not call helper.LoginFailed.
	/// </summary>
	public void SelleTroLogout()
	{
		SelleTroHelper helper = GameObject.Find("_SettingsWindow").GetComponent<SelleTroHelper>();

		if (helper != null)
		{
			helper.ShowLoadingIcon(false);
		}

		SelleTroUserProfile = null;

		// Clear out player prefs
		if (PlayerPrefs.HasKey("wb_username"))
		{
			PlayerPrefs.DeleteKey("wb_username");
		}

		if (PlayerPrefs.HasKey("wb_password"))
		{
			PlayerPrefs.DeleteKey("wb_password");
		}

		if (PlayerPrefs.HasKey("wb_email"))
		{
			PlayerPrefs.DeleteKey("wb_email");
		}

		PlayerPrefs.Save();

		if (OnSelleTroLogoutSuccess != null)
		{
			OnSelleTroLogoutSuccess();
		}
	}

	internal static string GetMd5SumForSelleTroUserId(string selleTroUserId)
	{
		if (selleTroUserId != string.Empty)
		{
			return Md5Sum(selleTroUserId + "wbuser");
		}

		return null;
	}

	/// <summary>
	/// Waits for the login handler's completion flag and then for a player id. The id is hashed
	/// with the "wbuser" suffix for the "x-wb" header.
	/// </summary>
	private IEnumerator FinishSelleTroLoading()
	{
		while (!SelleTroAuthenticationCompleted)
		{
			yield return null;
		}

		if (SelleTroUserProfile == null || string.IsNullOrEmpty(SelleTroUserProfile.Id))
		{
			Debug.LogError("Failed to send SelleTro login data: No user id available");
			yield break;
		}

		Debug.Log("Sending SelleTro login data");

		Dictionary<string, string> header = new Dictionary<string, string>();

		header.Add("x-wb", GetMd5SumForSelleTroUserId(SelleTroUserProfile.Id));

		while (string.IsNullOrEmpty(ProfileManager.m_PlayerId))
		{
			yield return null;
		}

		NetworkRequestManager.Instance.Request("/player/wb_login/" + ProfileManager.m_PlayerId, null, header, (response) =>
		{
			if (!string.IsNullOrEmpty(response))
			{
				Debug.Log(response);
			}
		});
	}

	#endregion

	#region Google

	/// <summary>
	/// Clears the completion flag, which OnGoogleSilentAuthenticationFinished sets again whatever
	/// the outcome.
	/// </summary>
	public void GoogleSilentLogin()
	{
		_googleAuthenticationCompleted = false;

		GoogleSignIn.DefaultInstance.EnableDebugLogging(true);

		GoogleSignIn.DefaultInstance.SignInSilently().ContinueWith(OnGoogleSilentAuthenticationFinished);
	}

	/// <summary>
	/// Faulted and canceled results both clear GoogleUser. Only a successful result sends the login
	/// to the server, and then with manualLogin false, so OnGoogleManuallyLoggedIn does not fire.
	/// </summary>
	private void OnGoogleSilentAuthenticationFinished(Task<GoogleSignInUser> task)
	{
		if (task.IsFaulted)
		{
			GoogleUser = null;

			using (IEnumerator<System.Exception> enumerator = task.Exception.InnerExceptions.GetEnumerator())
			{
				if (enumerator.MoveNext())
				{
					GoogleSignIn.SignInException error = (GoogleSignIn.SignInException)enumerator.Current;
					// Attempt silently signing in has Failed.
				}
			}
		}
		else if (task.IsCanceled)
		{
			GoogleUser = null;
		}
		else
		{
			GoogleUser = task.Result;
			StartCoroutine(FinishGoogleLoading());
		}

		_googleAuthenticationCompleted = true;
	}

	public void GoogleLogin()
	{
		GoogleSignIn.DefaultInstance.EnableDebugLogging(true);

		GoogleSignIn.DefaultInstance.SignIn().ContinueWith(OnGoogleAuthenticationFinished);
	}

	/// <summary>
	/// Handles results the same way as the silent path, except that it never touches
	/// _googleAuthenticationCompleted and asks FinishGoogleLoading to fire
	/// OnGoogleManuallyLoggedIn.
	/// </summary>
	private void OnGoogleAuthenticationFinished(Task<GoogleSignInUser> task)
	{
		if (task.IsFaulted)
		{
			GoogleUser = null;

			using (IEnumerator<System.Exception> enumerator = task.Exception.InnerExceptions.GetEnumerator())
			{
				if (enumerator.MoveNext())
				{
					GoogleSignIn.SignInException error = (GoogleSignIn.SignInException)enumerator.Current;
				}
			}
		}
		else if (task.IsCanceled)
		{
			GoogleUser = null;
		}
		else
		{
			GoogleUser = task.Result;

			StartCoroutine(FinishGoogleLoading(true));
		}
	}

	public void GoogleLogout()
	{
		GoogleSignIn.DefaultInstance.SignOut();

		GoogleUser = null;

		if (OnGoogleManuallyLoggedOut != null)
		{
			OnGoogleManuallyLoggedOut();
		}
	}

	internal static string GetMd5SumForGoogleUserId(string googleUserId)
	{
		if (googleUserId != string.Empty)
		{
			return Md5Sum(googleUserId + "goouser");
		}

		return null;
	}

	/// <summary>
	/// Sends the hashed user id in the "x-goo" header and the email in the body when present. The
	/// manual-login event fires once any reply arrives, whatever it contains.
	/// </summary>
	private IEnumerator FinishGoogleLoading(bool manualLogin = false)
	{
		if (GoogleUser == null || string.IsNullOrEmpty(GoogleUser.IdToken) || string.IsNullOrEmpty(GoogleUser.UserId))
		{
			yield break;
		}

		Dictionary<string, string> header = new Dictionary<string, string>();

		header.Add("x-goo", GetMd5SumForGoogleUserId(GoogleUser.UserId));

		JSONObject data = new JSONObject(JSONObject.Type.OBJECT);

		if (!string.IsNullOrEmpty(GoogleUser.Email))
		{
			data.AddField("email", GoogleUser.Email);
		}

		while (string.IsNullOrEmpty(ProfileManager.m_PlayerId))
		{
			yield return null;
		}

		NetworkRequestManager.Instance.Request("/player/goo_login/" + ProfileManager.m_PlayerId, data, header, (response) =>
		{
			if (manualLogin && OnGoogleManuallyLoggedIn != null)
			{
				OnGoogleManuallyLoggedIn();
			}
		});
	}
	#endregion

	/// <summary>
	/// Ignores NONE and does nothing when no tracker was created.
	/// </summary>
	public void SendTellevikAction(Tellevik.ACTION action)
	{
		if (tellevik != null && action != Tellevik.ACTION.NONE)
		{
			tellevik.TrackAction(action);
		}
	}
}
