using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Text;
using System.Linq;
using BarebonesMOBA.FogOfWar;
using Mow.Battle;
using Mow.Logic;
using CharacterModule;
using PlayerUnitsModule;
using CommandModule;
using CompanyModule;
using LiveEventsModule;
using SocialModule;
using I2.Loc;

#if UNITY_IOS || UNITY_ANDROID
#else
using TenjinPlugin;
#endif

public class ProfileManager : MonoBehaviour
{
    public static Action<Achievement> OnAchievementStepCompleted              = null;
    public static readonly Dictionary<string, string> GOOGLEPLAYGAMES_ACHIEVEMENT_IDS = new Dictionary<string, string>()
    {
        { "GRADUATION", "<GOOGLE_PLAY_ACHIEVEMENT_ID_GRADUATION>" },
        { "SAPPER", "<GOOGLE_PLAY_ACHIEVEMENT_ID_SAPPER>"     },
        { "HUNTER", "<GOOGLE_PLAY_ACHIEVEMENT_ID_HUNTER>"     },
        { "PIPER", "<GOOGLE_PLAY_ACHIEVEMENT_ID_PIPER>"      },
        { "NICK_OF_TIME", "<GOOGLE_PLAY_ACHIEVEMENT_ID_NICK_OF_TIME>" },
    };
    public enum ACHIEVEMENT_ID
    {
        GRADUATION,
        SAPPER,            //sap
        HUNTER,            //hunter
        PIPER,             //piper

        DISTINGUISHED,     //the distinguished

        PURVEYOUR_CROSS,   //first chest
        CROSS_OF_THE_VICTOR,//win 5
        SPECIALIST_CROSS,  //squad heroes 5

        CLOSE_CALL,        //battles to 1 cent
        FRUGAL,            //less than 5 cards
        NO_SUPPORT,        //win without a command
        MASSACRE,          //destroy 6 in zone
        TOO_EASY,          //15m win
        NICK_OF_TIME,      //last cent

        NONE
    }

    public enum PROMOTION_RESULT
    {
        PROMOTED,
        DEMOTED,
        NONE
    }

    public static List<AchievementRewardWait> waitingAchievement = new List<AchievementRewardWait>();
    public class AchievementRewardWait
    {
        public int waitingStep                  = 0;
        public ACHIEVEMENT_ID waitingID         = ACHIEVEMENT_ID.DISTINGUISHED;
    }

    public static List<LiveEventRewardWait> waitingLiveEvents = new List<LiveEventRewardWait>();
    public class LiveEventRewardWait
    {
        public int operationId = 0;
        public string eventId = string.Empty;
    }

	internal static List<Card> m_playerBattleDeck 					        = new List<Card>();
	internal static PROMOTION_RESULT m_PromotionResult						= PROMOTION_RESULT.NONE;
	internal static string m_ServerToken = string.Empty;
	internal static string m_PlayerId = string.Empty;
    internal static string m_clanId = string.Empty;
    internal static string m_clanName = string.Empty;

    internal static int m_PlayerMedals;
	internal static int m_PlayerXP;
    internal static int m_PlayerRank = 1;
    internal static int m_DemotionFailSafeCounter;
    private static int _PlayerGold;
    internal static string PlayerCountry { get; private set; }
    internal static bool m_PlayerAutomaticSignin = true;

    internal static string RetentionId { get; set; }
    internal static int MatchesWon { get; set; }
    internal static int MatchesLost { get; set; }
    internal static string PlayerFavoriteCard { get; private set; }

    internal static Dictionary<CharacterManager.SquadTypes, int> UnitCardsPlayed = new Dictionary<CharacterManager.SquadTypes, int>();
    internal static int PlayerWinAmount{ get; private set; }
    internal static int PlayerLostAmount{ get; private set; }
    internal static int PlayerCardsFound{ get; private set; }

    internal static Dictionary<CommandManager.CommandTypes, int> CommandCardsPlayed = new Dictionary<CommandManager.CommandTypes, int>();
    internal static int PlayerCompanyDonationsSent{ get; private set; }
    internal static int PlayerNextLevelProgressReq { get; private set; }
    internal static int BotRank                  { get; set; }

    public static DailyOperations           dailyOperations = new DailyOperations();
    internal static Dictionary<ACHIEVEMENT_ID, Achievement> achievements = new Dictionary<ACHIEVEMENT_ID, Achievement>();

    private int nameChangeAmount;
    private string nameChangeCurrency = "silver_keys";
	private static int _PlayerSilverKeys;
    private static int _PlayerGoldenKeys;
	internal static int m_LastResultMedals;
	internal static int m_LastResultXP;
    internal static int m_LastResultGold;
	internal static int m_LastResultSilverKeys;
    internal static int m_LastResultGoldenKeys;
    internal static int LastResultInfantryMaterial;
    internal static int LastResultVehicleMaterial;
    internal static int LastResultCommandMaterial;
    internal static int m_days;
	internal static int m_sessions;
	internal static int m_CampaignProgress;
	internal static bool m_CampaignCompleted;
	internal static bool m_LastResultWin;
	internal static bool m_TutorialCompleted;
	internal static bool m_TutorialFirstBattleCompleted;
    internal static bool m_TutorialMainMenuCompleted;
    internal static bool m_TutorialUnitSoldCompleted;
    internal static bool m_TutorialUnitUpgradedCompleted;
    internal static bool m_TutorialCampaignMenuCompleted;
    internal static bool m_TutorialCampaignBattleCompleted;
	internal static bool m_RateMeCompleted;

	internal static Action OnProfileLoaded = null;
	internal static Action OnCurrencyUpdate = null;

	internal static bool IsResultScreenWaiting = false;
    internal static bool AskToRate = false;

	internal static int m_CurrentMedalRank;
	internal static int m_LastEarnedMedalRank;
    internal bool isLoadingDailyOperations;
    internal bool isLoadingLiveOps;

    internal static int m_PlayerGold
    {
        get
        {
            return _PlayerGold;
        }
        set
        {
            if (_PlayerGold != value)
            {
                _PlayerGold = value;
                if (OnCurrencyUpdate != null)
                    OnCurrencyUpdate();
            }
        }
    }

    internal static int m_PlayerSilverKeys
    {
        get
        {
            return _PlayerSilverKeys;
        }
        set
        {
            if (_PlayerSilverKeys != value)
            {
                _PlayerSilverKeys = value;
                if (OnCurrencyUpdate != null)
                    OnCurrencyUpdate();
            }
        }
    }

    internal static int m_PlayerGoldenKeys
    {
        get
        {
            return _PlayerGoldenKeys;
        }
        set
        {
            if (_PlayerGoldenKeys != value)
            {
                _PlayerGoldenKeys = value;
                if (OnCurrencyUpdate != null)
                    OnCurrencyUpdate();
            }
        }
    }

    internal static DateTime LatestNewsDate
    {
        get
        {
            return _latestNewsDate;
        }
        set
        {
            _latestNewsDate = value;
        }
    }
    internal static DateTime DonationRequestTime { get; set; }

    internal static Dictionary<ACHIEVEMENT_ID, Achievement> AchievementList { get { return achievements; } }

    internal static bool SessionFirstDailyOperationsCheck = false;
    private static ProfileManager _instance;
    internal static ProfileManager Instance { get { return _instance; } }

    internal bool Loaded { get { return _loaded; } }
    internal static Officer.OfficerType PlayersActiveOfficer { get; private set; }
    
    internal static int HighestEverMedalRank { get; set; }
    internal static int HighestEverMedals { get; set; }
    internal static string FavoriteCard { get; set; }
    public static bool skipRestartWhenReturning = false;
    public static bool ApplicationIsRestarting = false;
    internal static bool day1XPBoost
    {
        get { return Instance && Instance.m_day1XPBoost; }
    }

    internal static string m_PlayerName;
    private static DateTime _latestNewsDate;
    protected bool m_day1XPBoost;
	public bool OpenChest = true;
    private bool _firstBoot = true;
    private bool _loading;
    private bool _loaded;
    private bool _nameChanged;
    public void OnNameChange()
    {
        if(LobbyMainMenu.instance == null)
        {
            return;
        }
        if(GUIManager.CurrentPanel == GUIManager.Panel.PlayerProfilePanel
            || (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial()))
        {
            _nameChanged = true;
            SavePlayerNameData();
        }
    }
    public void OnFreeNameChange()
    {
        if (LobbyMainMenu.instance == null)
        {
            return;
        }
        if (GUIManager.CurrentPanel == GUIManager.Panel.PlayerProfilePanel
            || (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial()))
        {
            _nameChanged = true;
            SaveFreePlayerNameData();
        }
    }

    internal static bool IsCampaignCompleted
    {
        get
        {
            return m_CampaignCompleted;
        }
        set
        {
            if (m_CampaignCompleted == false)
                m_CampaignCompleted = value;
        }
    }

    private Dictionary<CharacterManager.UpgradeMaterial, int> _upgradeMaterials = new Dictionary<CharacterManager.UpgradeMaterial, int>();

    internal static bool HasPlayerDemoted()
    {
        Tuple<string, GameConfig.MedalRank> curr_rank = GameConfig.GetMedalRank(m_CurrentMedalRank);
        if (curr_rank != null && curr_rank.Second.rankLevel > 0 && m_PlayerMedals < curr_rank.Second.requirement && m_DemotionFailSafeCounter >= 2)
        {
            return true;
        }
        return false;
    }

    internal static bool HasPlayerPromoted()
    {
        GameConfig.MedalRank next_rank = GameConfig.GetNextMedalRank(m_CurrentMedalRank);
        if (next_rank != null && m_PlayerMedals >= next_rank.requirement)
        {
            return true;
        }
        return false;
    }

    public int GetDailyOperationsRefreshCounter()
    {
        return dailyOperations.operation_refreshed;
    }
    public void SetDailyOperationRefreshCounter(int i = 0)
    {
        dailyOperations.operation_refreshed = i;
    }


    public string ParseTime(TimeSpan ts)
    {
        string time = string.Empty;

        if (ts.Days > 0)
            time = ts.Days + "d " + ts.Hours + "h";
        else if (ts.Hours > 0)
            time = ts.Hours + "h " + ts.Minutes + "m";
        else if (ts.Minutes > 0)
            time = ts.Minutes + "m ";
        else
            time = ts.Seconds + "s ";

        return time;
    }

    public void UpdateDailyOperations(RequirementType requirement, JSONObject jsonObject)
    {
        // Do not update DailyOperations when player is in tutorial (FTUE). 
        if (TutorialManager.Instance.IsInFTUETutorial() || TutorialManager.Instance.IsInTutorial())
        {
            return;
        }

        for (int i = 0; i < dailyOperations.operations.Length; ++i)
        {
            if (dailyOperations.operations[i] == null)
            {
                continue;
            }

            if (dailyOperations.operations[i].requirement == requirement)
            {
                dailyOperations.operations[i].UpdateProgress(jsonObject);
            }
        }
    }

    internal static DailyOperation[] GetDailyOperations()
    {
        return dailyOperations.operations;
    }
    internal static void SetDailyOperation(int id, DailyOperation op)
    {
        if (id < dailyOperations.operations.Length)
        {
            dailyOperations.operations[id] = null;
            if (op != null)
            {
                dailyOperations.operations[id] = new DailyOperation();
                dailyOperations.operations[id].Init(op);
            }
        }
    }

    public void SavePlayerName()
    {
        SavePlayer();
        _nameChanged = false;
    }

	internal void SavePlayer()
	{
		StartCoroutine(SavePlayerData());
	}
	
	private void OnEnable()
    {
		SocialManager.OnAllSocialMediaAccountsLoggedOut			+= OnAllSocialMediaAccountsLoggedOut;
		SocialManager.OnFacebookLogin							+= OnFacebookLogin;
		SocialManager.OnFacebookLogout							+= OnFacebookLogout;
		SocialManager.OnGooglePlayGamesLogin					+= OnGooglePlayGamesLogin;
		SocialManager.OnGooglePlayGamesLogout					+= OnGooglePlayGamesLogout;
        SocialManager.OnGoogleManuallyLoggedIn                  += OnGoogleManuallyLoggedIn;
        SocialManager.OnGoogleManuallyLoggedOut                 += OnGoogleManuallyLoggedOut;
        SocialManager.OnSelleTroLoginSuccess                    += OnSelleTroLoginSuccess;
        SocialManager.OnSelleTroLogoutSuccess                   += OnSelleTroLogoutSuccess;
	}
	
	private void OnDisable()
    {
		SocialManager.OnAllSocialMediaAccountsLoggedOut			-= OnAllSocialMediaAccountsLoggedOut;
		SocialManager.OnFacebookLogin							-= OnFacebookLogin;
		SocialManager.OnFacebookLogout							-= OnFacebookLogout;
		SocialManager.OnGooglePlayGamesLogin					-= OnGooglePlayGamesLogin;
		SocialManager.OnGooglePlayGamesLogout					-= OnGooglePlayGamesLogout;
        SocialManager.OnGoogleManuallyLoggedIn                  -= OnGoogleManuallyLoggedIn;
        SocialManager.OnGoogleManuallyLoggedOut                 -= OnGoogleManuallyLoggedOut;
        SocialManager.OnSelleTroLoginSuccess                    -= OnSelleTroLoginSuccess;
        SocialManager.OnSelleTroLogoutSuccess                   -= OnSelleTroLogoutSuccess;
    }

    private void Awake()
	{
		if(_instance)
		{
			Destroy(gameObject);
			return;
		}
		
		_instance = this;
        m_PlayerName = SystemInfo.deviceName;
		ToolKit.DontDestroyOnLoad(gameObject);
        _firstBoot = true;
    }
	
	private void Start()
	{
		if(NG.GameServer.IsServer)
			return;
		
		// pre-populate unit-types with a zero count
        string[] squad_type = Enum.GetNames(typeof(CharacterManager.SquadTypes));
        CharacterManager.SquadTypes squad_tmp = CharacterManager.SquadTypes.NONE;
        UnitCardsPlayed.Clear();
        for (int i = 0; i < squad_type.Length; ++i)
        {
            if (ToolKit.TryParseEnum(ref squad_tmp, squad_type[i]) && squad_tmp != CharacterManager.SquadTypes.NONE && squad_tmp < CharacterManager.SquadTypes.LAST_ITEM_UNIT)
            {
                UnitCardsPlayed.Add(squad_tmp, 0);
            }
        }

        string[] command_type = Enum.GetNames(typeof(CommandManager.CommandTypes));
        CommandManager.CommandTypes command_tmp = CommandManager.CommandTypes.NONE;

        CommandCardsPlayed.Clear();
        for (int i = 0; i < command_type.Length; ++i)
        {
            if (ToolKit.TryParseEnum(ref command_tmp, command_type[i]) && command_tmp != CommandManager.CommandTypes.NONE && command_tmp < CommandManager.CommandTypes.LAST_ITEM)
            {
                CommandCardsPlayed.Add(command_tmp, 0);
            }
        }


        StartCoroutine(LoadPlayerData());
	}

	private void OnDestroy()
	{
		if(_instance == this)
			_instance = null;
		
		OnProfileLoaded = null;
	}

	void OnAllSocialMediaAccountsLoggedOut()
	{

	}

	void OnFacebookLogin()
	{
        GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
		Restart();
	}
	
	void OnFacebookLogout()
	{
        
	}
	
	void OnGooglePlayGamesLogin()
	{
        GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
        Restart();
	}
	
	void OnGooglePlayGamesLogout()
	{
        
	}


    void OnGoogleManuallyLoggedIn()
    {
        GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
        Restart();
    }

    void OnGoogleManuallyLoggedOut()
    {
        
    }

    void OnSelleTroLoginSuccess() 
    {
        GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
        Restart();
    }

    void OnSelleTroLogoutSuccess()
    {
        
    }


    IEnumerator LoadPlayerData()
    {
        AnalyticsEventSender.StartLoading("Authenticating", "PRE");

        while (NGNetworkManager.instance == null)
            yield return null;
        
        GUIManager.instance.ShowLoadingScreen();
        _loading = true;
        VersionCheck versionCheck;
        versionCheck = gameObject.AddComponent<VersionCheck>();
        versionCheck.CheckVersion();

        while (!ConfigData.ConfigsLoaded())
            yield return null;
        while (!versionCheck.IsVersionChecked())
            yield return null;

        Destroy(versionCheck);
        
        UnityEngine.Debug.Log("Requesting player profile");

        Dictionary<string, string> head = GetWWWHeader();

        float wait = 0f;
        while (!SocialManager.Instance.IsSocialAuthenticated && !SocialManager.Instance.AuthenticationFailed && wait < 5f)
        {
            yield return new WaitForSecondsRealtime(0.1f);
            wait += 0.1f;
        }
        string playerSocialPlatformID = SocialManager.Instance.SocialProfile.id;

        if (SocialManager.Instance.IsSocialAuthenticated &&
            !string.IsNullOrEmpty(playerSocialPlatformID) &&
            !playerSocialPlatformID.Equals("1000"))
        {
            head.Add("x-sociala", SocialManager.GetMd5SumForSocialUserId(playerSocialPlatformID));
        }
        

        // FACEBOOK
        string g_token = string.Empty;
#if UNITY_ANDROID || UNITY_IOS
        g_token = Prime31.FacebookCombo.getAccessToken();
#endif
        if (PlayerPrefs.HasKey("fb_login") && PlayerPrefs.GetString("fb_login") == g_token)
        {
            while (!SocialManager.Instance.IsFacebookAuthenticated)
            {
                yield return null;
            }
            SocialManager.Instance.LoadFacebook();

            while (SocialManager.Instance.FacebookProfile == null)
            {
                yield return null;
            }

            string fbID = SocialManager.Instance.FacebookProfile.id;

            if (!string.IsNullOrEmpty(fbID))
            {
                head.Add("x-fb", SocialManager.GetMd5SumForFacebookUserId(fbID));
            } 
        }

        //GOOGLE
        wait = 0f;
        while (!SocialManager.Instance.GoogleAuthenticationCompleted && wait < 5f)
        {
            yield return new WaitForSecondsRealtime(0.1f);
            wait += 0.1f;
        }
        if (SocialManager.Instance.GoogleUser != null &&
            SocialManager.Instance.GoogleUser.IdToken != null &&
            SocialManager.Instance.GoogleUser.UserId != string.Empty)
        {
            head.Add("x-goo", SocialManager.GetMd5SumForGoogleUserId(SocialManager.Instance.GoogleUser.UserId));
        }


        // SELLETRO
        string wb_user = string.Empty;
        string wb_pass = string.Empty;
        string wb_email = string.Empty;
        if (PlayerPrefs.HasKey("wb_username"))
        {
            wb_user = PlayerPrefs.GetString("wb_username");
        }
        if (PlayerPrefs.HasKey("wb_password"))
        {
            wb_pass = PlayerPrefs.GetString("wb_password");
        }
        if (PlayerPrefs.HasKey("wb_email"))
        {
            wb_email = PlayerPrefs.GetString("wb_email");
        }
        if ((!string.IsNullOrEmpty(wb_user) || !string.IsNullOrEmpty(wb_email)) && !string.IsNullOrEmpty(wb_pass))
        {
            SocialManager.Instance.SelleTroSilentLogin(wb_user, wb_pass, wb_email);
            while (!SocialManager.Instance.SelleTroAuthenticationCompleted)
            {
                yield return null;
            }
            if (SocialManager.Instance.IsSelleTroAuthenticated)
            {
                head.Add("x-wb", SocialManager.GetMd5SumForSelleTroUserId(SocialManager.Instance.SelleTroUserProfile.Id));
            }
        }


        UnityEngine.Debug.Log("* * /player header * *");
        foreach (KeyValuePair<string, string> h in head)
        {
            UnityEngine.Debug.Log("head: " + h.Key);
        }
		NetworkRequestManager.Instance.LegacyRequest("/player", null, head, OnProfileReceived);
	}

    internal void AddUpgradeMaterial(CharacterManager.UpgradeMaterial m, int addAmount)
    {
        if (_upgradeMaterials.ContainsKey(m))
        {
            _upgradeMaterials[m] += addAmount;
        }
        else
        {
            _upgradeMaterials.Add(m, addAmount);
        }
    }

    internal void SetUpgradeMaterial(CharacterManager.UpgradeMaterial m, int amount)
    {
        if (_upgradeMaterials.ContainsKey(m))
        {
            _upgradeMaterials[m] = amount;
        }
        else
        {
            _upgradeMaterials.Add(m, amount);
        }
    }

    internal void RemoveUpgradeMaterial(CharacterManager.UpgradeMaterial m, int decreaseAmount)
    {
        if (_upgradeMaterials.ContainsKey(m) && decreaseAmount <= _upgradeMaterials[m])
        {
            _upgradeMaterials[m] -= decreaseAmount;
        }
    }

    internal int GetMaterialAmount(CharacterManager.UpgradeMaterial type)
    {
        if (_upgradeMaterials.ContainsKey(type))
        {
            return _upgradeMaterials[type];
        }
        return 0;
    }

    internal static void SetAutomaticSignin(bool shouldAutoLogin = true)
    {
        if (shouldAutoLogin)
        {
            m_PlayerAutomaticSignin = true;
            PlayerPrefs.SetInt("autosignin", 1);
        }
        else
        {
            m_PlayerAutomaticSignin = false;
            PlayerPrefs.SetInt("autosignin", 0);
        }
        PlayerPrefs.Save();
    }

    void OnBannedStatusReceived(string response)
    {
        JSONObject received_data = new JSONObject(response, -2, false, false);
        bool is_current_user = false;
        if (received_data && received_data.HasField("player"))
        {
            JSONObject player_jo = received_data.GetField("player");
            if (player_jo.HasField("id"))
            {
                string id = player_jo.GetString("id", string.Empty);
                if (id.Equals(m_PlayerId))
                    is_current_user = true;
            }
        }
        if (is_current_user)
        {
            DateTime end_of_ban_dt = NGNetworkManager.Now;
            string reason = string.Empty;
            string detail = string.Empty;
            if (received_data.HasField("endOfBan"))
                end_of_ban_dt = received_data.GetDate("endOfBan", NGNetworkManager.Now);
            if (received_data.HasField("reason"))
                reason = received_data.GetString("reason", string.Empty);
            if (received_data.HasField("detail"))
                detail = received_data.GetString("detail", string.Empty);
            string end_of_ban = string.Format("{0:dd/MM/yyyy}", end_of_ban_dt);
            GUIManager.instance.ShowBannedScreen(ScriptLocalization.Get("MoW/ENDS") + ": " + end_of_ban,
                ScriptLocalization.Get("MoW/REASON") + ": " + reason + ". " + detail);
        }

        GUIManager.instance.HideLoadingScreen();
    }

	void OnProfileReceived(string response)
	{
        if (this == null)
            return;
		
		JSONObject player_jo			= new JSONObject(response, -2, false, false);
		
		if(player_jo)
        {
            m_PlayerId = player_jo.GetString("playerId", string.Empty);
            m_ServerToken           = player_jo.GetString("token", string.Empty);
            if (!string.IsNullOrEmpty(m_PlayerId))
            {
                NetworkRequestManager.Instance.LegacyRequest("/ban/" + m_PlayerId, null, GetWWWHeader(), OnBannedStatusReceived);
            }
            m_clanId = player_jo.GetString("clan", string.Empty);
            if (!string.IsNullOrEmpty(player_jo.GetString("name", string.Empty)))
            {
                m_PlayerName = player_jo.GetString("name", string.Empty);

                if (LobbyMainMenu.instance != null && LobbyMainMenu.instance.playerNameInput != null)
                {
                    LobbyMainMenu.instance.playerNameInput.text = LocalizationManager.TreatAsName(m_PlayerName);
                    LobbyMainMenu.instance.UpdateClanNameLabel(string.Empty);
                }
                
            }
            else
            {
                StartCoroutine(SavePlayerData());
            }
            
            m_PlayerMedals		= Mathf.Clamp(player_jo.GetInt("score", 0),      0, 100000);
            m_PlayerXP			= Mathf.Clamp(player_jo.GetInt("xp", 0),         0, 200000);

            m_CampaignProgress	= Mathf.Clamp(player_jo.GetInt("campaign_progress", 0), 0, 100000);

            if (m_CampaignProgress == 1320)
            {
                IsCampaignCompleted = true;
                UnityEngine.Debug.Log("Campaign is completed");
            }

            m_PlayerGold		= Mathf.Clamp(player_jo.GetInt("gold", 0),       0, 1000000000);
            m_PlayerSilverKeys	= Mathf.Clamp(player_jo.GetInt("silver_keys", 0),0, 1000000000);
            m_PlayerGoldenKeys	= Mathf.Clamp(player_jo.GetInt("golden_keys", 0),0, 1000000000);
            m_PlayerRank		= GetRankForXP(m_PlayerXP);
            m_LastResultMedals	= 0;
            m_LastResultXP		= 0;
            m_LastResultGold	= 0;
            m_LastResultSilverKeys	= 0;
            m_LastResultGoldenKeys	= 0;
            m_TutorialCompleted = player_jo.GetBool("tutorial_completed", false);
            m_TutorialFirstBattleCompleted = player_jo.GetBool("tutorial_first_battle_completed", false);
            m_TutorialMainMenuCompleted = player_jo.GetBool("tutorial_main_menu_completed", false);
            m_TutorialUnitSoldCompleted = player_jo.GetBool("tutorial_unit_sold_completed", false);
            m_TutorialUnitUpgradedCompleted = player_jo.GetBool("tutorial_unit_upgraded_completed", false);
            m_TutorialCampaignMenuCompleted = player_jo.GetBool("tutorial_campaign_menu_completed", false);
            m_TutorialCampaignBattleCompleted = player_jo.GetBool("tutorial_campaign_battle_completed", false);
            m_CurrentMedalRank  = player_jo.GetInt("currentMedalRank", 0);
            m_LastEarnedMedalRank = player_jo.GetInt("lastEarnedMedalRank", 0);
            IsResultScreenWaiting = player_jo.GetBool("isRewardScreenWaiting", false);
            m_DemotionFailSafeCounter = player_jo.GetInt("demotionFailSafeCounter", 0);
            MatchesWon = player_jo.GetInt("matches_won", 0);
            MatchesLost = player_jo.GetInt("matches_lost", 0);
            HighestEverMedalRank = player_jo.GetInt("highestEverMedalRank", 0);
            HighestEverMedals = player_jo.GetInt("highestEverMedals", 0);
            FavoriteCard = player_jo.GetString("favorite_card", "To Be Decided");
            PlayerCountry = player_jo.GetString("country", "-");
            RetentionId = player_jo.GetString("retention_id", string.Empty);
            BotRank = player_jo.GetInt("bot_rank", 1);
            m_PlayerAutomaticSignin = player_jo.GetBool("automatic_signin", true);
            //  NEEDED FOR FTUE. THE BOOL IN SERVER SAVES MAD SHIT. JUST READ LOCALLY
            if (PlayerPrefs.HasKey("autosignin"))
            {
                int value = PlayerPrefs.GetInt("autosignin");
                if (value == 1)
                {
                    SetAutomaticSignin(true);
                }
                else
                {
                    SetAutomaticSignin(false);
                }
            }
            else
            {
                int value = m_PlayerAutomaticSignin ? 1 : 0;
                PlayerPrefs.SetInt("autosignin", value);
            }

            PlayerPrefs.Save();
            LatestNewsDate = player_jo.GetDate("latest_news_recieved", NGNetworkManager.Now);
            PlayersActiveOfficer = player_jo.GetEnum<Officer.OfficerType>("officer", Officer.OfficerType.JACK_MAVERICK);

            JSONObject show_off          = player_jo.GetField("showOffAchievement");
            if (show_off)
            {
                string id = show_off.GetString("achievementId", string.Empty);
                int step = show_off.GetInt("achievementStep", 0);
                if (string.IsNullOrEmpty(id) == false)
                {
                    ToolKit.TryParseEnum(ref ShowOffAchievement.ID, id);
                    ShowOffAchievement.step = step;
                }
            }
            if (m_TutorialCompleted)
            {
                m_TutorialFirstBattleCompleted = true;
                m_TutorialMainMenuCompleted = true;
            }

            m_RateMeCompleted               = player_jo.GetBool("rate_me_completed", true);

            if (NG.GameServer.IsServer)
                m_TutorialCompleted = true;

            player_jo.GetField(ref m_sessions, "sessions");

            if (player_jo.HasField("free_chest"))
            {
                JSONObject free_chest_jo = player_jo["free_chest"];
                string timestamp_str = free_chest_jo.GetString("timestamp", "0");
                long timestamp = 0;
                DateTime next_chest_timestamp;
                if (!long.TryParse(timestamp_str, out timestamp))
                {
                    next_chest_timestamp = DateTime.UtcNow;
                }
                else
                {
                    next_chest_timestamp = UnixTimeStampToDateTime(timestamp);
                }
                int freeChestEXP = free_chest_jo.GetInt("stack", 0);

                FreeChestManager.InitChestStatus(next_chest_timestamp, freeChestEXP);
            }
            else
            {
                FreeChestManager.initToDefault = true;
                FreeChestManager.InitToDefault();
            }

            int dailyChestsOpen = 0;
            if (player_jo.HasField("chests_opened"))
            {
                JSONObject chests_opened_jo = player_jo["chests_opened"];
                dailyChestsOpen = chests_opened_jo.GetInt("DAILY", 0);
            }
            if (player_jo.HasField("daily_chest"))
            {
                JSONObject daily_chest_jo = player_jo["daily_chest"];
                string timestamp_str = daily_chest_jo.GetString("timestamp", "0");
                long timestamp = 0;
                DateTime next_chest_timestamp;
                if (!long.TryParse(timestamp_str, out timestamp))
                {
                    next_chest_timestamp = DateTime.UtcNow;
                }
                else
                {
                    next_chest_timestamp = UnixTimeStampToDateTime(timestamp);
                }
                int dailyChestEXP = daily_chest_jo.GetInt("stack", 0);


                DailyRewardManager.Instance.InitChestStatus(next_chest_timestamp, dailyChestEXP, dailyChestsOpen);
               
            }
            else
            {
                DailyRewardManager.Instance.initToDefault = true;
                DailyRewardManager.Instance.InitToDefault();              
            }

            if(player_jo.HasField("energy"))
            {
                StaminaManager.instance.LoadEnergy();
            }

            // Achievements
            if (player_jo.HasField("achievements"))
            {
                JSONObject achievements_jo = player_jo.GetField("achievements");
                if (achievements_jo.IsArray)
                {
                    for (int i = 0; i < achievements_jo.Count; ++i)
                    {
                        JSONObject jo = achievements_jo[i];
                        string id = jo.GetString("achievementId", string.Empty);
                        if (!string.IsNullOrEmpty(id))
                        {
                            ACHIEVEMENT_ID achievementID = ACHIEVEMENT_ID.NONE;
                            ToolKit.TryParseEnum(ref achievementID, id);
                            if (achievements.ContainsKey(achievementID))
                            {
                                Achievement achievement = achievements[achievementID];
                                achievement.CurrentStep = jo.GetInt("currentStep", 0);
                                JSONObject stepProgressList = jo.GetField("steps");
                                for (int stepIndex = 0; stepIndex < stepProgressList.Count; ++stepIndex)
                                {
                                    int step_progress = stepProgressList[stepIndex].GetInt("currentProgress", 0);
                                    bool is_step_acknowledeged = stepProgressList[stepIndex].GetBool("hasPlayerAckwnolegde", false);
                                    
                                    achievement.SetStepProgress(stepIndex, step_progress);
                                    achievement.SetIsStepCompleteAckwnoledged(stepIndex, is_step_acknowledeged);
                                }
                            }
                        }
                    }
                }
            }
            GetPlayedUnitCards(player_jo.GetField("amount_played_units"));
            GetPlayedCommandCards(player_jo.GetField("amount_played_commands"));

            if (player_jo.HasField("achievementsWaiting"))
            {
                JSONObject wait_achieve_list = player_jo.GetField("achievementsWaiting");
                waitingAchievement.Clear();
                try
                {
                    for (int i = 0; i < wait_achieve_list.Count; ++i)
                    {
                        string id = wait_achieve_list[i].GetString("achievementId", string.Empty);
                        int step = wait_achieve_list[i].GetInt("step", 0);
                        AchievementRewardWait awaitclass = new AchievementRewardWait();
                        ToolKit.TryParseEnum(ref awaitclass.waitingID, id);
                        awaitclass.waitingStep = step;
                        waitingAchievement.Add(awaitclass);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(" Achievement Waiting list Error " + e.Message);
                }
            }

            if (player_jo.HasField("materials"))
            {
                JSONObject upgrade_mats = player_jo["materials"];
                string mat_str;
                for (int i = 0; i < upgrade_mats.keys.Count; i++)
                {
                    mat_str = upgrade_mats.keys[i];
                    CharacterManager.UpgradeMaterial new_mat = CharacterManager.UpgradeMaterial.NONE;
                    if (ToolKit.TryParseEnum(ref new_mat, mat_str))
                    {
                        _upgradeMaterials.Add(new_mat, (int)upgrade_mats[mat_str].n);
                    }
                }
            }

            if (player_jo.HasField("server_message"))
            {
                JSONObject server_message = player_jo.GetField("server_message");
                GUIManager.ShowServerMessage(server_message.GetString("message", string.Empty), 
                                             server_message.GetString("url", string.Empty));
            }

            AudioManager.instance.MuteSound = ! player_jo.GetBool          ("music",   true);
            if (AudioManager.instance.MuteSound)
            {
                AudioManager.instance.musicSource.Stop();
            }
            else
            {
                AudioManager.instance.musicSource.Play();
            }
            AudioManager.instance.MuteSfx   = ! player_jo.GetBool          ("sfx",     true);

            PlayerPrefs.SetInt("sound_muted", (AudioManager.instance.MuteSfx) ? 1 : 0);

            DonationRequestTime = player_jo.GetDate("donation_requested", NGNetworkManager.Now);
            NotificationManager.Instance.ClearReceivedNotifications();
            GUIManager.instance.bottomMenu.GetComponent<BottomMenuPanel>().StartChatUpdate();
            TenjinSendSessionStartEvent(m_sessions < 1);

        }

        _loading = false;
		_loaded = true;

		if(OnProfileLoaded != null)
			OnProfileLoaded();

        PlayerUnitsManager.LoadPlayerCards();
        PlayerUnitsManager.LoadPlayerBattleDeck();

        

        if (m_TutorialFirstBattleCompleted || m_TutorialCompleted)
        {
            if (_firstBoot)
            {
                _firstBoot = false;

                GUIManager.Panel deepLinkDestination = SocialManager.Instance.GetDeepLinkDestination();
                if (deepLinkDestination != GUIManager.Panel.MainMenu)
				{
                    GUIManager.instance.ChangeTo(deepLinkDestination);
				}
            }
        } 
        else
        {
            NGNetworkManager.instance.SetupTutorialMatch();
            GUIManager.instance.ShowConnectingScreen(MatchCategory.Tutorial);
            TutorialManager.Instance.StartTutorial(TutorialManager.TutorialType.FTUE);
        }

        AnalyticsEventSender.EndLoading();



        // THIS IS ONLY FOR INITIAL ACHIEVEMENT CHECK. THIS WILL SEE IF PLAYER HAS ALREADY 'COMPLETED' ACHIEVEMENTS
        // EX : PLAYER IS ALREADY AT 2 XP ACHIEVEMENT.. HE WILL COMPLETE THE ACHIEVEMENT NUMBER 2
        if (!PlayerPrefs.HasKey("Achievements_check"))
        {
            int campaignComplete = 0;

            CampaignConfig campaignData = ConfigData.GetCampaignConfig();
            System.Collections.Generic.SortedDictionary<int, CampaignBattleData> data = campaignData.GetData();
            foreach (KeyValuePair<int, CampaignBattleData> d in data)
            {
                if (d.Value.BattleIndex <= m_CampaignProgress)
                {
                    if (d.Value.achievementId != ACHIEVEMENT_ID.NONE)
                    {
                        if (GetAchievement(d.Value.achievementId).IsCompleted() == false)
                        {
                                UnityEngine.Debug.Log("Campaign Achievement " + d.Value.BattleName + " : " + d.Value.achievementId + " NOT COMPLETED .... UPDATING");
                                UpdateAchievementProgress(d.Value.achievementId, 1f);
                        } 

                    }

                    campaignComplete++;
                }
            }
        UpdateAchievementProgress(ACHIEVEMENT_ID.DISTINGUISHED, campaignComplete);


            PlayerPrefs.SetInt("Achievements_check",1);
        }




    }

    void GetPlayedUnitCards(JSONObject json)
    {
        if (json == null)
            return;
        CharacterManager.SquadTypes squad_tmp;
        for (int i = 0; i < json.Count; ++i)
        {
            JSONObject jo = json[i];
            string squad_name = jo.GetString("unit", string.Empty);
            int amount = jo.GetInt("amount", 0);
            squad_tmp = CharacterManager.SquadTypes.NONE;
            if (jo != null && ToolKit.TryParseEnum(ref squad_tmp, squad_name) && squad_tmp != CharacterManager.SquadTypes.NONE)
            {
                if (UnitCardsPlayed.ContainsKey(squad_tmp))
                {
                    UnitCardsPlayed[squad_tmp] = amount;
                }
            }
        }
    }

    void GetPlayedCommandCards(JSONObject json)
    {
        if (json == null)
            return;
        CommandManager.CommandTypes command_tmp;
        for (int i = 0; i < json.Count; ++i)
        {
            JSONObject jo = json[i];
            string squad_name = jo.GetString("command", string.Empty);
            int amount = jo.GetInt("amount", 0);
            command_tmp = CommandManager.CommandTypes.NONE;
            if (jo != null && ToolKit.TryParseEnum(ref command_tmp, squad_name) && command_tmp != CommandManager.CommandTypes.NONE)
            {
                if (CommandCardsPlayed.ContainsKey(command_tmp))
                {
                    CommandCardsPlayed[command_tmp] = amount;
                }
            }
        }
    }

    internal TimeSpan NextAvailDailyRefreshTime()
    {
        DateTime nextAvailDT = DateTime.UtcNow;
        TimeSpan nextTime = dailyOperations.nextAvail_refresh_date - nextAvailDT;
        return nextTime;
    }

    internal void CheckLiveOps()
    {
        if (TutorialManager.Instance.IsInFTUETutorial() || TutorialManager.Instance.IsInTutorial())
        {
            return;
        }

        isLoadingLiveOps = true;

        NetworkRequestManager.Instance.Request("/player/checkLiveOps/" + m_PlayerId, (reply) =>
        {
            isLoadingLiveOps = false;
            JSONObject replyJson = new JSONObject(reply, -2, false, false);

            if (replyJson.HasField("live_events_waiting"))
            {
                JSONObject live_event_wait_list = replyJson.GetField("live_events_waiting");
                waitingLiveEvents.Clear();
                try
                {
                    for (int i = 0; i < live_event_wait_list.Count; ++i)
                    {
                        string eventId = live_event_wait_list[i].GetString("eventId", string.Empty);
                        int operationId = live_event_wait_list[i].GetInt("operationId", -1);
                        LiveEventRewardWait liveClass = new LiveEventRewardWait();
                        liveClass.eventId = eventId;
                        liveClass.operationId = operationId;
                        waitingLiveEvents.Add(liveClass);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(" 'LiveOps Reward Waiting list Error " + e.Message);
                }
            }
        });
    }

    internal void CheckDailyOperations()
    {
        // Do not refresh DailyOperation when player is in tutorial (FTUE). daily refresh is handlered by server change date 
        if (TutorialManager.Instance.IsInFTUETutorial() || TutorialManager.Instance.IsInTutorial())
        {
            return;
        }

        if (isLoadingDailyOperations)
        {
            return;
        }
        isLoadingDailyOperations = true;

        NetworkRequestManager.Instance.Request("/player/checkDailyOperations/" + m_PlayerId, (reply) =>
        {
            JSONObject json = new JSONObject(reply, -2, false, false);
            if (json.HasField("operationData"))
            {

                JSONObject dailyOps = json.GetField("operationData");
                JSONObject operations_list = dailyOps.GetField("operations");
                bool isDayReset = json.GetBool("dailyReset", false);
                dailyOperations.operation_refreshed = dailyOps.GetInt("operations_refreshed", 0);

                /** CONVERT TO UTC **/
                DateTime nextRefreshAvail = dailyOps.GetDate("nextTime_refresh_avail", DateTime.MinValue);
                nextRefreshAvail = nextRefreshAvail.ToUniversalTime();
                dailyOperations.nextAvail_refresh_date = nextRefreshAvail;


                dailyOperations.operations = new DailyOperation[operations_list.Count];
                DailyOperation op;
                int realOperationCounter = 0;

                for (int i = 0; i < operations_list.Count; ++i)
                {
                    JSONObject op_jo = operations_list[i];
                    if (op_jo == null || op_jo.IsNull)
                        continue;

                    op = GameConfig.GetDailyOperation(op_jo.GetInt("operationId", -1));
                    if (op != null)
                    {
                        dailyOperations.operations[i] = new DailyOperation();
                        dailyOperations.operations[i].Init(op);
                        dailyOperations.operations[i].InitOperationProgress(op_jo.GetInt("progress", 0));

                        if (dailyOperations.operations[i].IsCompleted())
                        {
                            DailyOperationCompleted target = GUIManager.instance.dailyOperationCompleted.GetComponent<DailyOperationCompleted>();
                            target.SetCompletedOperation(dailyOperations.operations[i]);
                        }
                        else
                        {
                            realOperationCounter++;
                        }
                    }
                }

                //to show daily missions is done by calling this method this SessionFirst known as first player go to LobbyMainMenu

                if (isDayReset || !SessionFirstDailyOperationsCheck)
                {
                    if (LobbyMainMenu.instance != null)
                    {
                        SessionFirstDailyOperationsCheck = true;
                        LobbyMainMenu.instance.ShowDailyMissionsAmountNotification(realOperationCounter > 0, realOperationCounter);
                    }
                }

                if (isDayReset)
                {
                    GUIManager.instance.ChangeTo(GUIManager.Panel.DailyOperationDaily);
                }
                else
                {
                    //if not isDayReset show Complete panel if there is a valid target
                    DailyOperationCompleted target = GUIManager.instance.dailyOperationCompleted.GetComponent<DailyOperationCompleted>();
                    if (target.HasTargetOperation())
                    {
                        GUIManager.instance.ChangeTo(GUIManager.Panel.DailyOperationCompleted);
                    }
                }


            }

            isLoadingDailyOperations = false;

        });


    }

    internal void OnCurrenciesReloaded(string response)
    {
        if (this == null)
            return;

        JSONObject currenciesData = new JSONObject(response, -2, false, false);
        if(currenciesData)
        {
            StaminaManager.instance.LoadEnergy();
        }

        if (OnCurrencyUpdate != null)
        {
            OnCurrencyUpdate();
        }
    }

    internal void SavePlayerOfficer(Officer.OfficerType wantedOfficerType, Action<string> callback)
    {
        PlayersActiveOfficer = wantedOfficerType;
        SavePlayerOfficerData(callback);
    }

    private void SavePlayerOfficerData(Action<string> callback)
    {
        JSONObject updatePlayerOfficerJSON = new JSONObject(JSONObject.Type.OBJECT);
        updatePlayerOfficerJSON.AddField("officer", PlayersActiveOfficer.ToString());

        JSONObject temporaryJSON = new JSONObject(JSONObject.Type.OBJECT);
        temporaryJSON.AddField("bundle", updatePlayerOfficerJSON);

        NetworkRequestManager.Instance.Request("/player/updateOfficer/" + m_PlayerId, temporaryJSON, null, callback);   
    }

    void SavePlayerNameData()
    {
        JSONObject updatePlayerNameJSON = new JSONObject(JSONObject.Type.OBJECT);
        updatePlayerNameJSON.AddField("name",       m_PlayerName);
        updatePlayerNameJSON.AddField("cost",       GameConfig.NAME_CHANGE_COST);
        updatePlayerNameJSON.AddField("currency",   GameConfig.NAME_CHANGE_CURRENCY);
        
        JSONObject temporaryJSON = new JSONObject(JSONObject.Type.OBJECT);
        temporaryJSON.AddField("bundle", updatePlayerNameJSON);

        Dictionary<string, string> headers = GetWWWHeader();
        headers.Add("Content-Type", "application/json");

        nameChangeCurrency = GameConfig.NAME_CHANGE_CURRENCY;
        nameChangeAmount = GameConfig.NAME_CHANGE_COST;

        var encoding = new UTF8Encoding();
        NetworkRequestManager.Instance.LegacyRequest("/player/buy/name_change/" + m_PlayerId, encoding.GetBytes(temporaryJSON.ToString()), headers, OnNameChangeResponse);
    }


    void SaveFreePlayerNameData()
    {
        JSONObject updatePlayerNameJSON = new JSONObject(JSONObject.Type.OBJECT);
        updatePlayerNameJSON.AddField("name", m_PlayerName);
        

        JSONObject temporaryJSON = new JSONObject(JSONObject.Type.OBJECT);
        temporaryJSON.AddField("bundle", updatePlayerNameJSON);

        Dictionary<string, string> headers = GetWWWHeader();
        headers.Add("Content-Type", "application/json");

        nameChangeAmount = 0;

        var encoding = new UTF8Encoding();
        NetworkRequestManager.Instance.LegacyRequest("/player/update/name/" + m_PlayerId, encoding.GetBytes(temporaryJSON.ToString()), headers, OnNameChangeResponse);
    }

    internal Achievement GetAchievement(ACHIEVEMENT_ID id)
    {
        if (achievements.ContainsKey(id))
        {
            return achievements[id];
        }
        return null;
    }


    internal void CheckAchievementWaitingList()
    {
        if(waitingAchievement.Count > 0)
        {
            AchievementRewardWait temp                  = waitingAchievement[0];
            AchievementEarnedPanel aep                  = GUIManager.instance.achievementReceivedPanel.GetComponent<AchievementEarnedPanel>();
            ProfileManager.Achievement achievement      = ProfileManager.Instance.GetAchievement(temp.waitingID);
            int step                                    = temp.waitingStep;


            if (aep) aep.SetAchievement(achievement, step);
            if (LobbyMainMenu.instance != null)
            {
                LobbyMainMenu.instance.ShowAchievementMedalsAmountNotificaiton(true, waitingAchievement.Count);
            }

            if (achievement.GetStepInfo(step).IsCompleted())
            {
                GUIManager.instance.ChangeTo(GUIManager.Panel.AchievementRewardPanel);
            }
        }
    }

    internal void CheckLiveEventWaitingList()
    {
        if (waitingLiveEvents.Count > 0)
        {
            LiveEventOperation liveOp   = EventManager.Instance.GetLiveEventOperation(waitingLiveEvents[0].operationId);
            LiveEventsModule.LiveEventCompletePanel aep     = GUIManager.instance.liveEventReceivedPanel.GetComponent<LiveEventsModule.LiveEventCompletePanel>();
            aep.SetCompletedOperation(liveOp);
            GUIManager.instance.ChangeTo(GUIManager.Panel.LiveEventRewardPanel);
            waitingLiveEvents.RemoveAt(0);
        }
    }


    IEnumerator WaitAchievementProgressUpdate()
    {
        while (isUpdatingAchievement)
        {
            yield return null;
        }
        foreach (KeyValuePair<ACHIEVEMENT_ID, int> pair in achievementUpdateCache)
        {
            SendAchievementUpdateInfo(pair.Key, pair.Value);
        }

        achievementUpdateCache.Clear();
        WaitAchievementProgressUpdateHandle = null;
        yield break;
    }

    internal void SendAchievementUpdateInfo(ACHIEVEMENT_ID id, float add_to_progress)
    {
        JSONObject bundle = new JSONObject();
        bundle.AddField("achievement", id.ToString());
        bundle.AddField("achievementAdd", add_to_progress);
        JSONObject temporaryJSON = new JSONObject();
        temporaryJSON.AddField("bundle", bundle);

        NetworkRequestManager.Instance.Request("/player/updateAchievement/" + m_PlayerId, temporaryJSON, null, (reply) =>
        {
            isUpdatingAchievement = false;
            JSONObject replyJson = new JSONObject(reply, -2, false, false);
            JSONObject achievement_jo = replyJson.GetField("achievement");
            if (achievement_jo != null)
            {
                int currentStep = achievement_jo.GetInt("currentStep", 0);
                if (ProfileManager.achievements.ContainsKey(id))
                {
                    Achievement achievement = ProfileManager.achievements[id];
                    JSONObject stepProgressList = achievement_jo.GetField("steps");

                    AchievementEarnedPanel aep = GUIManager.instance.achievementReceivedPanel.GetComponent<AchievementEarnedPanel>();
                    GameObject panelButtonReturn = GUIManager.instance.currentPanel;
                    JSONObject wait_achieve_list = replyJson.GetField("achievementsWaiting");
                    if (wait_achieve_list != null && wait_achieve_list.Count > 0)
                    {
                        waitingAchievement.Clear();
                        for (int i = 0; i < wait_achieve_list.Count; i++)
                        {

                            string _id = wait_achieve_list[i].GetString("achievementId", string.Empty);
                            int _step = wait_achieve_list[i].GetInt("step", 0);
                            AchievementRewardWait awaitclass = new AchievementRewardWait();
                            ToolKit.TryParseEnum(ref awaitclass.waitingID, _id);
                            awaitclass.waitingStep = _step;
                            ProfileManager.waitingAchievement.Add(awaitclass);
                        }
                    }
                    if (TutorialManager.Instance.IsInFTUETutorial() || TutorialManager.Instance.IsInTutorial())
                    {
                        OpenChest = true;
                        return;
                    }
                    if (panelButtonReturn == GUIManager.instance.loadingScreen ||
                        panelButtonReturn == GUIManager.instance.BattleResultsPanel ||
                        panelButtonReturn == GUIManager.instance.ingamePanel ||
                        panelButtonReturn == GUIManager.instance.achievementReceivedPanel
                        )
                    {
                        OpenChest = true;
                        return;
                    }

                    int step = achievement.CurrentStep;
                    if (aep)
                    {
                        aep.SetAchievement(achievement, achievement.CurrentStep);
                        aep.ReturnToPanel(panelButtonReturn);
                    }
                    for (int i = 0; i < stepProgressList.Count; ++i)
                    {
                        int step_progress = stepProgressList[i].GetInt("currentProgress", 0);
                        achievement.SetStepProgress(i, step_progress);
                    }
                    if (achievement.GetStepInfo(step).IsCompleted())
                    {
                        GUIManager.instance.ChangeTo(GUIManager.Panel.AchievementRewardPanel);
                    }

                    // NOTIFIERS
                    if (OnAchievementStepCompleted != null)
                    {
                        OnAchievementStepCompleted(achievement);
                    }
                }
            }

            OpenChest = true;
        });
    }
	
	internal void UpdateAchievementProgress(ACHIEVEMENT_ID id, float add_to_progress)
	{
        int step = 0;
        int currentStepProgress = 0;
		if(achievements.ContainsKey(id))
		{
			Achievement achievement = achievements[id];
			if(achievement.IsCompleted()) return;
            
            int currentStepAchievement          = achievement.CurrentStepProgress;
            int currentStepCompleteValue        = achievement.CurrentStepCompleteValue;

            

            step = achievement.CurrentStep;
            currentStepProgress = currentStepAchievement + (int)add_to_progress;
            achievement.SetCurrentStepProgress(currentStepProgress);

            if (achievement.CurrentStepProgress >= achievement.CurrentStepCompleteValue && id == ACHIEVEMENT_ID.PURVEYOUR_CROSS && !TutorialManager.Instance.IsInTutorial())
			{
			    OpenChest = false;
            }
        }

        if (isUpdatingAchievement)
        {
            // add to update cache list
            if (achievementUpdateCache.ContainsKey(id))
            {
                achievementUpdateCache[id] += (int)add_to_progress;
            }
            else
            {
                achievementUpdateCache.Add(id, (int)add_to_progress);
            }
            if (WaitAchievementProgressUpdateHandle == null)
            {
                WaitAchievementProgressUpdateHandle = StartCoroutine(WaitAchievementProgressUpdate());
            }
        }
        else
        {
            isUpdatingAchievement = true;
            SendAchievementUpdateInfo(id, add_to_progress);
        }
    }

    void OnNameChangeResponse(string response)
    {
        if (this == null)
            return;

        if(nameChangeCurrency == "golden_keys")
        {
            m_PlayerGoldenKeys = Mathf.Clamp(m_PlayerGoldenKeys - nameChangeAmount, 0, 1000000000);
            MonoBehaviour.print("GOLDKEY");
        }
        else if(nameChangeCurrency == "gold")
        {
            m_PlayerGold = Mathf.Clamp(m_PlayerGold - nameChangeAmount, 0, 1000000000);
            MonoBehaviour.print("GOLD");
        }
        else if(nameChangeCurrency == "silver_keys")
        {
            m_PlayerSilverKeys      = Mathf.Clamp(m_PlayerSilverKeys - nameChangeAmount, 0, 1000000000);
            MonoBehaviour.print("silverKEY");
        }
        else
        {
            MonoBehaviour.print("ELSE");
        }


        CompanyManager.OnCompanyLoaded(response);

        NotificationManager.Instance.ScheduleAllLocalNotifications(true);
    }
	
	IEnumerator SavePlayerData()
	{
		while(!_loaded)
			yield return null;

		if(HighestEverMedalRank < m_CurrentMedalRank)
			HighestEverMedalRank = m_CurrentMedalRank;
		
		if(HighestEverMedals < m_PlayerMedals)
			HighestEverMedals = m_PlayerMedals;

		JSONObject bundle = new JSONObject(JSONObject.Type.OBJECT);
        bundle.AddField("name",                             m_PlayerName);
        bundle.AddField("tutorial_completed",               m_TutorialCompleted);
        bundle.AddField("tutorial_main_menu_completed",     m_TutorialMainMenuCompleted);
        bundle.AddField("tutorial_unit_sold_completed",     m_TutorialUnitSoldCompleted);
        bundle.AddField("tutorial_unit_upgraded_completed", m_TutorialUnitUpgradedCompleted);
        bundle.AddField("tutorial_campaign_menu_completed", m_TutorialCampaignMenuCompleted);
        bundle.AddField("tutorial_campaign_battle_completed", m_TutorialCampaignBattleCompleted);
        bundle.AddField("rate_me_completed",                m_RateMeCompleted);
        bundle.AddField("latest_news_recieved",             LatestNewsDate.ToUniversalTime().ToString("o"));
        bundle.AddField("retention_id",                     RetentionId);

        if (!string.IsNullOrEmpty(NotificationManager.m_NotificationToken))
            bundle.AddField("push_token", NotificationManager.m_NotificationToken);

        JSONObject j = new JSONObject(JSONObject.Type.ARRAY);
        foreach (KeyValuePair<CharacterManager.SquadTypes, int> p in UnitCardsPlayed)
        {
            JSONObject u = new JSONObject(JSONObject.Type.OBJECT);
            u.AddField("unit", p.Key.ToString());
            u.AddField("amount", p.Value);
            j.Add(u);
        }
        bundle.AddField("amount_played_units", j);

        bundle.AddField("music",                            !AudioManager.instance.MuteSound);
        bundle.AddField("sfx",                              !AudioManager.instance.MuteSfx);

        bundle.AddField("automatic_signin", m_PlayerAutomaticSignin);

        JSONObject j2 = new JSONObject(JSONObject.Type.ARRAY);
        foreach (KeyValuePair<CommandManager.CommandTypes, int> p in CommandCardsPlayed)
        {
            JSONObject c = new JSONObject(JSONObject.Type.OBJECT);
            c.AddField("command", p.Key.ToString());
            c.AddField("amount", p.Value);
            j2.Add(c);
        }
        bundle.AddField("amount_played_commands", j2);

        JSONObject temporaryJSON = new JSONObject(JSONObject.Type.OBJECT);
        temporaryJSON.AddField("bundle", bundle);

        Dictionary<string, string> headers = GetWWWHeader();
        headers.Add("Content-Type", "application/json");

        var encoding = new UTF8Encoding();
        NetworkRequestManager.Instance.LegacyRequest("/player/update/" + m_PlayerId, encoding.GetBytes(temporaryJSON.ToString()), headers, OnSaveResponse);
    }
	
	void OnSaveResponse(string response)
	{
        UnityEngine.Debug.Log(response);
        if (this == null)
			return;

        GetFavoriteCard();
        NotificationManager.Instance.ScheduleAllLocalNotifications(true);
    }
	
	private void GetFavoriteCard()
    {
       NetworkRequestManager.Instance.Request("/player/favoriteCard/" + m_PlayerId, OnGetFavoriteCardResponse);
    }
	
	private void OnGetFavoriteCardResponse(string data)
    {
        if (string.IsNullOrEmpty(data))
            return;

        JSONObject arsenal_jo = new JSONObject(data, -2, false, false);

        if (arsenal_jo == null)
            return;

        FavoriteCard = arsenal_jo.GetString("favorite_card", FavoriteCard);
    }


    internal static Dictionary<string, string> GetWWWHeader()
    {
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("x-dev", SystemInfo.deviceUniqueIdentifier);
        headers.Add("x-token", m_ServerToken);
        headers.Add("x-name", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(m_PlayerName)));

        return headers;
    }
	
	private void OnApplicationPause(bool bPause)
	{
		if(bPause)
		{
        }
		else
		{
            if (!string.IsNullOrEmpty(m_PlayerId))
                StartCoroutine(RenewToken());
		}
	}
	
	private bool m_RenewingToken = false;
    private Coroutine WaitAchievementProgressUpdateHandle;
    private bool isUpdatingAchievement;

    Dictionary<ACHIEVEMENT_ID, int> achievementUpdateCache = new Dictionary<ACHIEVEMENT_ID, int>();
    IEnumerator RenewToken()
	{
		if(   m_RenewingToken 
		   || m_PlayerId == string.Empty 
		   || PurchaseManager.purchaseInProgress) yield break;
		
		m_RenewingToken = true;
		
		NetworkRequestManager.Instance.LegacyRequest("/player/renew_token/" + m_PlayerId, null, GetWWWHeader(), OnTokenResponse);
	}
	
	void OnTokenResponse(string response)
	{
        if (this == null)
			return;
		
		JSONObject access_jo = new JSONObject(response, -2, false, false);
		if(access_jo)
        {
            m_ServerToken			= access_jo.GetString("token", string.Empty);
        }

        m_RenewingToken			= false;
        TenjinSendSessionStartEvent(false);
	}
	
	internal static string GetRankIconNameForXP(int xp)
    {
        return GetRankIcon(GetRankForXP(xp));
    }

    internal static string GetRankIcon(int rank)
    {
        if (LocalizationManager.CurrentLanguageCode == "ar")
            return "AR_RankIcon_" + ((rank >= 10) ? string.Empty : "0") + rank;
        else if (LocalizationManager.CurrentLanguageCode == "tr")
            return "TR_RankIcon_" + ((rank >= 10) ? string.Empty : "0") + rank;
        else
            return "Rank_" + ((rank >= 10) ? string.Empty : "0") + rank;
    }

    internal static int GetRankForXP(int xp)
	{
        return ConfigData.GetRankConfig().GetRankForXP(xp);
	}

	internal static int GetXPForRank(int rank)
	{
        return ConfigData.GetRankConfig().GetXPForRank(rank);
	}

    internal static int GetPlayerNextRankLevelExperienceRequired()
    {
        int ExpReq      = 0;
        int playerXp    = m_PlayerXP;
        int nextRankXp  = GetXPForRank(m_PlayerRank + 1);

        if (nextRankXp == 0)
        {
            return ExpReq;
        }

        ExpReq          = nextRankXp - playerXp;

        if(ExpReq > 0)
        {
            return ExpReq;
        }
        return 0;
    }

    internal static int GetExperienceRequiredBetweenRanks(int rank1, int rank2)
    {
        int rank1Xp = GetXPForRank(rank1);
        int rank2Xp = GetXPForRank(rank2);

        if (rank1Xp <= 0 && rank1 != 1)
        {
            Debug.LogError("Incorrect rank as the first argument.");
        }
        if (rank2Xp <= 0)
        {
            Debug.LogError("Incorrect rank as the second argument.");
        }

        if (rank1 > rank2)
        {
            return rank1Xp - rank2Xp;
        }
        if (rank2 > rank1)
        {
            return rank2Xp - rank1Xp;
        }
        return 0;
    }

    public static DateTime UnixTimeStampToDateTime(long unixTimeStamp)
    {
        System.DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0, System.DateTimeKind.Utc);
        dtDateTime = dtDateTime.AddMilliseconds(unixTimeStamp*1000);
        return dtDateTime;
    }

    private static void TenjinSendSessionStartEvent(bool newPlayer)
    {
#if UNITY_IOS || UNITY_ANDROID
        Tenjin.getInstance(Loader._TenjinAPIKey).SendEvent(newPlayer ? "NewPlayerLogin" : "OldPlayerLogin");
#endif
    }

    public static void SendLevelUpEvent(int level)
    {

#if UNITY_IOS || UNITY_ANDROID
        Dictionary<string, object> properties = new Dictionary<string, object>();
        properties.Add("level", level);
        Prime31.FacebookCombo.logEvent("fb_mobile_level_achieved", properties);
        Tenjin.getInstance(Loader._TenjinAPIKey).SendEvent("level_achieved", level.ToString());
        AnalyticsEventSender.SendLevelUpEvent(level);
#endif
    }

    public void Restart()
    {
        skipRestartWhenReturning = false;
        if (!ApplicationIsRestarting)
        {
            ApplicationIsRestarting = true;
            StartCoroutine(DoRestart());
        }
    }

    IEnumerator DoRestart()
    {
        UnityEngine.Debug.Log("**************** RESTART ****************");

        if (PurchaseManager.validateReceiptInProgress)
        {
            PurchaseManager.validateReceiptWait = 20f;
            while (PurchaseManager.validateReceiptInProgress && PurchaseManager.validateReceiptWait > 0f)
            {
                PurchaseManager.validateReceiptWait -= 0.5f;
                yield return new WaitForSeconds(0.5f);
            }
            yield return new WaitForSeconds(0.5f);
            PurchaseManager.validateReceiptInProgress = false;
        }

        if (PurchaseManager.purchaseInProgress)
        {
            PurchaseManager.validateReceiptWait = 20f;
            while (PurchaseManager.purchaseInProgress && PurchaseManager.validateReceiptWait > 0f)
            {
                PurchaseManager.validateReceiptWait -= 0.5f;
                yield return new WaitForSeconds(0.5f);
            }
        }

        PlayerPrefs.SetInt("restart", 1);
        PlayerPrefs.Save();

        GUIManager.instance.ShowLoadingScreen();

        UnityEngine.Object bck = Resources.Load("BackgroundCamera");
        GameObject _bck = (!bck) ? null : Instantiate(bck) as GameObject;
        Camera backgroundCamera = (!_bck) ? null : _bck.GetComponent<Camera>();
        
        ApplicationIsRestarting = true;

        ToolKit.ClearAllAnimations();
        if (PurchaseManager.Instance != null) PurchaseManager.Instance.OnRestart();

        yield return new WaitForEndOfFrame();

        List<GameObject> dont_destory_list = new List<GameObject>();
        DontDestroyOnLoad[] obj_array = FindObjectsOfType<DontDestroyOnLoad>();

        for (int i = 0; i < obj_array.Length; i++)
        {
            DontDestroyOnLoad d = obj_array[i];
            if (d == null || d.gameObject == null)
                continue;

            d.SendMessage("OnApplicationRestart", SendMessageOptions.DontRequireReceiver);
            dont_destory_list.Add(d.gameObject);
        }

        yield return null;

        for (int i = 0; i < dont_destory_list.Count; ++i)
        {
            GameObject g = dont_destory_list[i];

            if (g == null)
            {
                continue;
            }
            if (g == _bck)
            {
                continue;
            }
            if (g == gameObject || g == Managers.instance.gameObject)
            {
                continue;
            }

            DestroyImmediate(g);
        }
        dont_destory_list.Clear();


        DestroyImmediate(gameObject);
        DestroyImmediate(Managers.instance.gameObject);
        ApplicationIsRestarting = false;

        
        if (Camera.main && Camera.main != backgroundCamera)
            Camera.main.enabled = false;


        UnityEngine.SceneManagement.SceneManager.LoadScene("Loader");

        if (Camera.main)
            Camera.main.enabled = true;

        if (_bck != null)
            Destroy(_bck, 1f);
    }

    internal static class ShowOffAchievement
    {
        public static int step = 0;
        public static ACHIEVEMENT_ID ID = ACHIEVEMENT_ID.NONE;
    }

    public class DailyOperations
    {
        public int operation_refreshed;
        public DateTime nextAvail_refresh_date;
        public DailyOperation[] operations = new DailyOperation[3];
    }

    public class AchievementStep
    {

        private int _currentProgress;
        private int _maxProgress;
        private string description = string.Empty;

        public AchievementStep(int maxProgress, string _description)
        {
            _maxProgress = maxProgress;
            description = _description;
        }

        public bool HasAcknowledged { get; set; }

        public void AddToProgress(int _add)
        {
            _currentProgress += _add;
            if (_currentProgress > _maxProgress)
            {
                _currentProgress = _maxProgress;
            }
        }

        public void SetProgress(int _progress)
        {
            _currentProgress = _progress;
            if (_currentProgress > _maxProgress)
            {
                _currentProgress = _maxProgress;
            }
        }

        public int CurrentProgress
        {
            get
            {
                return _currentProgress;
            }
        }

        public int CompletedProgressValue
        {
            get
            {
                return _maxProgress;
            }
        }

        public bool IsCompleted()
        {
            return _currentProgress >= _maxProgress;
        }

        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }
    }

    public class Achievement
    {

        string name = string.Empty;
        List<AchievementStep> steps = new List<AchievementStep>();

        int _currentStep;
        ProfileManager.ACHIEVEMENT_ID achievementId;
        bool isCompleted;

        string description;
        public Achievement(string _name, ProfileManager.ACHIEVEMENT_ID id)
        {
            name = _name;
            achievementId = id;
        }

        public ProfileManager.ACHIEVEMENT_ID ID
        {
            get
            {
                return achievementId;
            }
        }

        public void InitStep(AchievementStep step)
        {
            steps.Add(step);
        }

        public int CurrentStepProgress
        {
            get
            {
                if (IsCompleted())
                {
                    return steps[steps.Count - 1].CompletedProgressValue;
                }
                return steps[_currentStep].CurrentProgress;
            }
        }

        public int CurrentStepCompleteValue
        {
            get
            {

                if (IsCompleted())
                {
                    return steps[steps.Count - 1].CompletedProgressValue;
                }
                return steps[_currentStep].CompletedProgressValue;
            }
        }

        public bool IsCompleted()
        {
            if (steps.Count == 0)
                return false;
            return steps[steps.Count - 1].IsCompleted();
        }

        public void SetCurrentStepProgress(int progress)
        {
            if (!IsCompleted())
            {
                steps[CurrentStep].SetProgress(progress);
            }
        }

        public void SetStepProgress(int step, int progress)
        {
            if (step < steps.Count)
            {
                steps[step].SetProgress(progress);
                if (steps[CurrentStep].IsCompleted())
                {
                    CurrentStep += 1;
                }
            }
        }
        public void SetIsStepCompleteAckwnoledged(int step, bool b)
        {
            if (step < steps.Count)
            {
                steps[step].HasAcknowledged = b;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
        }

        public string StepDescription
        {
            get
            {
                if (IsCompleted())
                {
                    return steps[steps.Count - 1].Description;
                }
                return steps[CurrentStep].Description;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public int CurrentStep
        {
            get
            {
                if (_currentStep > steps.Count - 1)
                {
                    return steps.Count - 1;
                }
                return _currentStep;
            }
            set
            {
                _currentStep = value;
            }
        }

        public int StepCount
        {
            get
            {
                return steps.Count;
            }
        }

        public AchievementStep GetStepInfo(int step)
        {
            if (step < steps.Count)
            {
                return steps[step];
            }
            if (step < 0)
            {
                return steps[0];
            }
            if (step > steps.Count - 1)
            {
                return steps[steps.Count - 1];
            }
            return null;
        }
    }
}
