/*
 * Runs one battle as a networked singleton: the server spawns the two no-man's-land capture
 * sections, seeds manpower, command points and scores, counts down the clock, feeds manpower each
 * frame, drives a bot opponent and fires HQ artillery for the team holding both sections. State
 * lives in synchronized fields whose hooks refresh the client HUD. Awake claims the static
 * instance, StartMatch runs the start sequence and Update ticks the clock. Every end path raises
 * resultSequence and goes through BackDelegateDelay into RequestMatchResults, whose backend reply
 * RpcDoAfterBattle hands to each client to apply rewards, analytics and achievements before
 * EndMatch. The last part serializes commands, RPCs and field changes.
 */
using BarebonesMOBA;
using CharacterModule;
using CommandModule;
using CompanyModule;
using NG;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity;
using UnityEngine;
using UnityEngine.Networking;

public partial class MatchManager : NGNetworkBehaviour
{
	/// <summary>
	/// Backing store for the singleton. Awake sets it only when it is empty, and OnDestroy clears
	/// it only when the dying object is the one stored, so a destroyed duplicate never wipes the
	/// live manager.
	/// </summary>
	private static MatchManager _instance;

	/// <summary>
	/// Stays empty until the /matchmanager/start/ reply arrives in RequestMatchStart.
	/// RequestMatchResults appends it to the end-of-match URL, so the start reply has to land
	/// before results are posted for the URL to carry an id.
	/// </summary>
	private string matchId;

    /// <summary>
    /// Per-player statistics keyed by the network id of the player's identity, each holding stat
    /// name to value. Filled through SetSessionStat and AddSessionStat, and turned into the
    /// players_stats array in RequestMatchResults.
    /// </summary>
    private Dictionary<NetworkInstanceId, Dictionary<string, float>> sessionStats;

    /// <summary>
    /// Snapshot sent to clients twice: once at match start, with opponent ids, medals and starting
    /// HQ health, and once inside RpcDoAfterBattle after RequestMatchResults overwrites HQ health,
    /// section owners and time left. MatchId is only filled once the start request replies.
    /// </summary>
    internal MatchAnalyticsData RequiredMatchAnalyticsData;

    /// <summary>
    /// Static flag for friendly matches. It forces the match type string sent to the backend, adds
    /// the friendly analytics event, and makes RpcDoAfterBattle skip rank, win and loss counts and
    /// the summary analytics. TryFindValidMatch clears it.
    /// </summary>
    public static bool FriendlyPvP = false;

    /// <summary>
    /// Reported as MatchMade in the friendly-match analytics event and not read anywhere else here.
    /// </summary>
    public static bool CreatedFriendlyMatch = false;

    /// <summary>
    /// Raised by both name hooks with the pair (team 0 name, team 1 name), whichever side changed.
    /// </summary>
    public static Action<string, string> onNamesChanged;

    /// <summary>
    /// Raised by both XP hooks with both teams' ranks, each derived from that team's XP through
    /// ProfileManager.GetRankForXP.
    /// </summary>
    public static Action<int, int> onRanksChanged;

    /// <summary>
    /// Static campaign data for the current battle. Awake and OnDestroy null it, and Start sets it
    /// only for a campaign match with a selected item. When non-null it supplies battle length,
    /// starting points, the assassination mode and the mission id used in analytics.
    /// </summary>
    public static CampaignBattleData m_CampaignBattleData;

    /// <summary>
    /// Result flag set on the server by OnDeath and on clients by RpcHQDestroyed;
    /// ResetMatchResultBooleans clears it with the other two result flags.
    /// </summary>
    [SyncVar]
    public bool HQDestroyed;

    /// <summary>
    /// Result flag set by DoTimeRanOut on the server and by RpcTimeRanOut on clients.
    /// </summary>
    [SyncVar]
    public bool TimeRunOut;

    /// <summary>
    /// Result flag set only by RpcOpponentDisconnected.
    /// </summary>
    [SyncVar]
    public bool OpponentDisconnected;

    /// <summary>
    /// Left section (capture index 0). The server sets it in SpawnNoMansLandSections and clients in
    /// ClientRegisterNoMansLand. Every section query below needs this and the second section to be
    /// non-null.
    /// </summary>
    private CaptureAreaComponent FirstNoMansLandSectionArea;

    /// <summary>
    /// Right section (capture index 1), filled the same way as the first.
    /// </summary>
    private CaptureAreaComponent SecondNoMansLandSectionArea;

    /// <summary>
    /// True from just after the three-second setup wait until the match is flagged started. The
    /// hook shows the battle HUD when it turns true.
    /// </summary>
    [SyncVar(hook = "OnMatchStarting")]
    public bool matchStarting;

    /// <summary>
    /// Seconds ShowBattleHUD waits for each HQ to become active before forcing the match to end;
    /// set to 10 in the constructor.
    /// </summary>
    private float showBattleHudTimeOut;

    /// <summary>
    /// Elapsed wait inside ShowBattleHUD, reset before each HQ is awaited.
    /// </summary>
    private float showBattleHudTimer;

    /// <summary>
    /// Number of squads present when the start sequence runs; it decides whether a bot is needed.
    /// </summary>
    [SyncVar]
    public int playerAmount;

    /// <summary>
    /// Always 2 minus playerAmount, floored at 0, so one human gives one bot and two humans give
    /// none.
    /// </summary>
    [SyncVar]
    public int botAmount;

    /// <summary>
    /// Latched once the clock reaches GameConfig.SUPPLY_GAIN_INCREASE_TIME. While set, positive
    /// manpower gains are doubled and the bot's cooldowns and think waits are halved. The start
    /// sequence clears it.
    /// </summary>
    public bool _supplyDoubled;

    /// <summary>
    /// Battle duration in seconds chosen by the start sequence. RequestMatchResults subtracts the
    /// remaining time from it to get the session length.
    /// </summary>
    private float battleLength;

    /// <summary>
    /// Team 0 officer perks, looked up from OfficerBattlePerks by the team's officer index and
    /// mirrored to clients by RpcSetTeamBattlePerks.
    /// </summary>
    internal Officer.OfficerBattlePerk Team0BattlePerks;

    /// <summary>
    /// Team 1 officer perks, set alongside the team 0 perks.
    /// </summary>
    internal Officer.OfficerBattlePerk Team1BattlePerks;

    /// <summary>
    /// Deadline in Time.realtimeSinceStartup seconds. The start sequence sets it, and Update pushes
    /// it back by the length of each tutorial pause.
    /// </summary>
    public float endTime = 5f;

    private float _startTime;

    private float preBattleAnimEndTime;

    [SyncVar]
    public bool matchStarted;

    [SyncVar]
    public int totalTimeLeft;

    [SyncVar]
    private bool _resultSequence;

    /// <summary>
    /// Realtime at which the current tutorial pause began; -1 means no pause is being tracked.
    /// </summary>
    private float _gameTimeWhenPaused = -1f;

    /// <summary>
    /// Length of the current tutorial pause, recomputed every paused frame and added to endTime on
    /// resume.
    /// </summary>
    private float _timePaused;

    /// <summary>
    /// Realtime of the last accepted missile launch, or of the last NML ownership change; the
    /// launch cadence is measured from here.
    /// </summary>
    private float _intervalStartTime;

    /// <summary>
    /// Seconds since the last launch, recomputed on each launch attempt and compared with the HQ's
    /// loading time.
    /// </summary>
    private float _damageHQInterval;

    /// <summary>
    /// Raised after every artillery hit is applied, for listeners outside this class.
    /// </summary>
    internal static Action OnMissileHitOnHQ;

    /// <summary>
    /// Raised by NMLOwnershipChanged after the launch cadence is reset.
    /// </summary>
    internal static Action OnNMLOwnershipChanged;

    /// <summary>
    /// Guard so only one BackDelegateDelayRoutine goes past its first check. It is cleared by the
    /// results callback and by EndMatch.
    /// </summary>
    private bool backDelegateRunning;

    /// <summary>
    /// Bot's normal wait between decisions. Cached as 2 seconds here, then replaced from
    /// BotData.ThinkInterval when the bot starts thinking.
    /// </summary>
    private WaitForSeconds m_ThinkWait;

    /// <summary>
    /// Bot's shorter wait used once supply is doubled or its HQ is under fire; half the think
    /// interval once bot data is loaded.
    /// </summary>
    private WaitForSeconds m_ThinkWaitLastMinute;

    /// <summary>
    /// Out-parameters filled by BotAI for the next unit or boss; they keep the chosen unit between
    /// loop passes so it is only replaced after it is spawned.
    /// </summary>
    private CharacterManager.SquadTypes m_SpawnType;

    private int m_SpawnRank;

    private int m_SpawnLevel;

    /// <summary>
    /// Set by the private setter of AssassinationTarget; not read by the code shown.
    /// </summary>
    private bool _assassinationTargetIsSet;

    /// <summary>
    /// Backing field of AssassinationTarget; only RpcSetAssassinationTarget writes it.
    /// </summary>
    private NGNetworkBehaviour _assassinationTarget;

    /// <summary>
    /// Makes ConfigureBotAI call BotAI.Configure at most once per manager.
    /// </summary>
    private bool _botAIConfigured;

    /// <summary>
    /// Seconds since the bot HQ last took damage below which it counts as in danger.
    /// </summary>
    private float _dangerTimeThreshold = 5f;

    private const float _manPowerGainBaseRateTime = 1f;

    /// <summary>
    /// Starting score for team 0; campaign data overrides it in InitPoints.
    /// </summary>
    public int m_InitialTeam0Points = 100;

    /// <summary>
    /// Starting score for team 1; campaign data overrides it in InitPoints.
    /// </summary>
    public int m_InitialTeam1Points = 100;

    /// <summary>
    /// Team 0 score; InitPoints sets it from the starting points, and WinMatch or LoseMatch drop
    /// one side to 0.
    /// </summary>
    [SyncVar]
    public int team0score = 1;

    [SyncVar]
    public int team1score = 1;

    /// <summary>
    /// Team 0 manpower, kept between 0 and GameConfig.BASE_SUPPLY_CAP by AddManPower. The hook
    /// notifies manPowerChanged and the HUD.
    /// </summary>
    [SyncVar(hook = "OnTeam0ManPower")]
    public float team0manpower;

    [SyncVar(hook = "OnTeam1ManPower")]
    public float team1manpower;

    /// <summary>
    /// Team 0 command points, kept between 0 and 5 by AddCommandPoints.
    /// </summary>
    [SyncVar(hook = "OnTeam0CommandPointsChange")]
    public float team0commandPoints;

    [SyncVar(hook = "OnTeam1CommandPointsChange")]
    public float team1commandPoints;

    /// <summary>
    /// Raised by both manpower hooks with the team index and the new value.
    /// </summary>
    public Action<int, float> manPowerChanged;

    /// <summary>
    /// Team 0 display name; CmdSetTeamName and InitPoints write it, and the hook raises
    /// onNamesChanged.
    /// </summary>
    [SyncVar(hook = "Name0Changed")]
    public string team0name = "Player 0";

    [SyncVar(hook = "Name1Changed")]
    public string team1name = "Player 1";

    /// <summary>
    /// Team 0 XP; the hook turns it into a rank for onRanksChanged.
    /// </summary>
    [SyncVar(hook = "XP0Changed")]
    public int team0xp;

    [SyncVar(hook = "XP1Changed")]
    public int team1xp;

    /// <summary>
    /// Team 0 officer index, -1 when none. ServerSetTeamBattlePerks casts it to an officer type to
    /// look up perks, and RpcDoAfterBattle shows the opponent's officer only when both indices are
    /// set.
    /// </summary>
    [SyncVar(hook = "Team0OfficerChanged")]
    public int Team0Officer = -1;

    [SyncVar(hook = "Team1OfficerChanged")]
    public int Team1Officer = -1;

    /// <summary>
    /// Static values prepared before the match; InitPoints copies the names, XP and officers into
    /// the synchronized fields.
    /// </summary>
    public static string initname0;

    public static string initname1;

    public static int initxp0;

    public static int initxp1;

    public static int InitOfficer0 = -1;

    public static int InitOfficer1 = -1;

    /// <summary>
    /// Stat names used as session stat keys and as JSON field names in players_stats;
    /// RpcDoAfterBattle reads the same names back as literals, so a rename must change both sides.
    /// </summary>
    internal const string HQ_HEALTH_STAT = "HQ_Health";

    internal const string HQ_MAX_HEALTH = "HQ_Maxhealth";

    internal const string ASSASANATION_HEALTH = "ASSASANATION_HEALTH";

    internal const string ASSASANATION_MAX_HEALTH = "ASSASANATION_MAX_HEALTH";

    internal const string SESSION_TIME_LEFT = "Timeleft";
	internal const string SESSION_LENGTH = "Session_Length";
    internal const string SESSION_SPAWN_COMMAND_COUNT = "Spawn_Command";
	internal const string SESSION_SPAWN_UNIT_COUNT = "Spawn_Unit";
	/// <summary>
	/// Matched as a substring: RequestMatchResults moves every stat whose key contains this marker
	/// into the Command_Kills array, keyed by the rest of the key.
	/// </summary>
	internal const string SESSION_COMMAND_KILL_COUNT = "Command_Kill_Count";

	/// <summary>
	/// Makes RequestMatchResults post results only once per match; StartMatch clears it.
	/// </summary>
	internal bool sendingMatchResult;

    /// <summary>
    /// Message ids for each command and RPC. The static constructor assigns them, registers them
    /// with their invoke handlers, and the Call methods write them into outgoing messages so the
    /// receiver can route them.
    /// </summary>
    private static int kRpcRpcSetTeamBattlePerks;

    private static int kRpcRpcSendAnalyticEvents;

    private static int kRpcRpcBaseCaptured;

    private static int kRpcRpcBattleSupplyGainDoubledAnim;

    private static int kRpcRpcShowBattleObjective;

    private static int kRpcRpcTimeRanOut;

    private static int kRpcRpcHideBattleHUD;

    private static int kCmdCmdForceEndMatch;

    private static int kRpcRpcHQDestroyed;

    private static int kRpcRpcLeaveInvalidMatch;

    private static int kRpcRpcOpponentDisconnected;

    private static int kRpcRpcSetAssassinationTarget;

    private static int kCmdCmdSpawnBossAt;

    private static int kCmdCmdSpawnBotAt;

    private static int kCmdCmdSpawnBotCommandAt;

    private static int kCmdCmdSetTeamName;

    private static int kCmdCmdSetTeamXP;

    private static int kRpcRpcDoAfterBattle;

    public enum MatchTeam { TEAM0, TEAM1 }

    /// <summary>
    /// Capture section prefab, instantiated twice by SpawnNoMansLandSections.
    /// </summary>
    public GameObject CaptureAreaGameObject;

    /// <summary>
    /// Direct children of both spawned sections, toggled together by ShowNMLIndicators.
    /// </summary>
    internal List<GameObject> NMLOwnerIndicators;

    /// <summary>
    /// Team 0 unit spawn marker, registered on the server by RegisterTeamSquadSpawnPoint.
    /// </summary>
    internal GameObject Team0UnitSpawnPoint;

    /// <summary>
    /// Team 1 unit spawn marker; SpawnBoss and BotSquadSpawnPosition read it.
    /// </summary>
    internal GameObject Team1UnitSpawnPoint;

    /// <summary>
    /// Placement for the first section; when either this or the right point is missing, fixed
    /// fallback positions are used.
    /// </summary>
    [NonSerialized] public GameObject LeftNMLSpawnPoint;

    [NonSerialized] public GameObject RightNMLSpawnPoint;


    /// <summary>
    /// Repeats the field defaults. The two WaitForSeconds objects are cached so the bot loop does
    /// not allocate a wait every pass; bot data replaces them later.
    /// </summary>
    public MatchManager()
    {
        matchId = string.Empty;
        sessionStats = new Dictionary<NetworkInstanceId, Dictionary<string, float>>();
        showBattleHudTimeOut = 10f;
        NMLOwnerIndicators = new List<GameObject>();
        endTime = 5f;
        _gameTimeWhenPaused = -1f;
        m_ThinkWait = new WaitForSeconds(2f);
        m_ThinkWaitLastMinute = new WaitForSeconds(1f);
        _dangerTimeThreshold = 5f;
        m_InitialTeam0Points = 100;
        m_InitialTeam1Points = 100;
        team0score = 1;
        team1score = 1;
        team0name = "Player 0";
        team1name = "Player 1";
        Team0Officer = -1;
        Team1Officer = -1;
    }

    /// <summary>
    /// Current manager, or null before Awake and after the registered instance is destroyed.
    /// </summary>
    public static MatchManager instance
    {
        get
        {
            return _instance;
        }
    }

    /// <summary>
    /// A second manager destroys its whole GameObject and keeps the first one. Clearing the
    /// campaign data here drops a previous battle's data until Start decides it again.
    /// </summary>
    private void Awake()
    {
        if (_instance)
        {
            UnityEngine.Object.Destroy(base.gameObject);
            return;
        }
        _instance = this;
        m_CampaignBattleData = null;
    }

    /// <summary>
    /// Only the registered instance cleans up: it releases the singleton and campaign data, removes
    /// the OnDeath subscription added by the start sequence and clears the player hub.
    /// </summary>
    private void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
            m_CampaignBattleData = null;
            InterfaceInstances.onDeath -= new Action<IHealth>(OnDeath);
            NetworkPlayerHub.ClearNetworkPlayers();
        }
    }

    /// <summary>
    /// Picks the match category, with a dedicated server always treated as ranked, so the server
    /// never loads campaign data. Raid events and non-tutorial campaign battles configure the bot
    /// here. The FTUE tutorial registers a scripted bot player on team 1 tied to this object's
    /// NetworkIdentity and gives team 1 officer index 1.
    /// </summary>
    private void Start()
    {
        MatchCategory matchCategory = NGNetworkManager.instance._matchCategory;

        if (GameServer.IsServer)
        {
            matchCategory = MatchCategory.RankedMatch;
        }

        m_CampaignBattleData = ((matchCategory == MatchCategory.CampaignMatch && CampaignItem.m_SelectedItem != null) ? CampaignItem.m_SelectedItem.m_Data : null);
        if (matchCategory == MatchCategory.RaidEvent || (m_CampaignBattleData != null && !TutorialFTUEIsActive))
        {
            BotAI.Configure();
        }

        if (TutorialFTUEIsActive)
        {
            MatchManager.InitOfficer1 = 1;
            NetworkPlayerHub.AddNetworkPlayer(new NetworkPlayerData
            {
                Name = "Bot_Tutorial",
                Id = "Tutorial_Bot",
                Team = 1,
                Index = 1,
                MedalAmount = 0,
                NetIdentity = MatchManager.instance.GetComponent<NetworkIdentity>()
            });
        }
    }

    /// <summary>
    /// True only when campaign data exists and marks the battle as an assassination mission; in
    /// that mode no sections spawn and the boss replaces team 1's HQ as the target.
    /// </summary>
    internal static bool IsAssassinationMission
    {
        get
        {
            return m_CampaignBattleData != null && m_CampaignBattleData.IsAssassinationMission;
        }
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
    }

    /// <summary>
    /// Only the lobby name is used, sent through CmdSetTeamName with the lobby player index as the
    /// team.
    /// </summary>
    internal void InitPlayer(LobbyPlayer lobby, Squad squad)
    {
        this.CallCmdSetTeamName(lobby.playerIndex, lobby.playerName);
    }

    /// <summary>
    /// Server entry point. Clearing matchStarted and sendingMatchResult first lets a new match post
    /// its own results, then the start sequence runs as a coroutine.
    /// </summary>
    [Server]
    public void StartMatch()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MatchManager::StartMatch()' called on client");
            return;
        }
        NetworkmatchStarted = false;
		sendingMatchResult = false;
		base.StartCoroutine(StartMatchCoroutine());
    }

    /// <summary>
    /// True during the FTUE tutorial except its first act; many server paths switch behaviour on
    /// it.
    /// </summary>
    internal bool TutorialFTUEIsActive
    {
        get
        {
            return TutorialManager.Instance != null && TutorialManager.Instance.IsInFTUETutorial() && TutorialManager.Instance.CurrentTutorialType != TutorialManager.TutorialType.FTUEFirstAct;
        }
    }

    /// <summary>
    /// True in the tutorial's first act or first campaign battle. It is tested against
    /// IsInTutorial, where TutorialFTUEIsActive uses IsInFTUETutorial.
    /// </summary>
    internal bool TutorialIsActive
    {
        get
        {
            return TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial() && (TutorialManager.Instance.CurrentTutorialType == TutorialManager.TutorialType.FTUEFirstAct || TutorialManager.Instance.CurrentTutorialType == TutorialManager.TutorialType.FTUEFirstCampaignBattle);
        }
    }

    /// <summary>
    /// Both sections must be registered before any section query reports real data.
    /// </summary>
    internal bool NMLExists
        {
            get
            {
            if (FirstNoMansLandSectionArea != null && SecondNoMansLandSectionArea != null)
            {
                return true;
            }

            return false;
        }
        }

    /// <summary>
    /// Team that owns both sections, used as artillery owner and tie-breaker. Equal owners return
    /// that shared value; split owners give -1. For example, owners 0 and 0 give 0, while 0 and 1
    /// give -1.
    /// </summary>
    internal int NMLOwnerTeam
    {
        get
        {
            if (FirstNoMansLandSectionArea != null && SecondNoMansLandSectionArea != null)
            {
                if (FirstNMLSectionCurrentOwnerTeam == SecondNMLSectionCurrentOwnerTeam)
                {
                    return FirstNMLSectionCurrentOwnerTeam;
                }
                else
                {
                    return -1;
                }
            }
            else
            {
                return -1;
            }
        }
    }

    /// <summary>
    /// This and the section properties that follow forward to the matching section when both exist
    /// and otherwise return a neutral value: -1 for teams, false for contested, 0 for capture
    /// amounts and lengths, zero vector for positions.
    /// </summary>
    internal int FirstNMLSectionCurrentOwnerTeam
    {
        get
        {
            if (NMLExists)
            {
                return FirstNoMansLandSectionArea.CurrentTeamOwner;
            }
            else
            {
                return -1;
            }
        }
    }

    internal int SecondNMLSectionCurrentOwnerTeam
    {
        get
        {
            if (NMLExists)
            {
                return SecondNoMansLandSectionArea.CurrentTeamOwner;
            }
            else
            {
                return -1;
            }
        }
    }

    internal int FirstNMLSectionPreviousOwnerTeam
    {
        get
        {
            if (NMLExists)
            {
                return FirstNoMansLandSectionArea.PreviousTeamOwner;
            }
            else
            {
                return -1;
            }
        }
    }

    internal int SecondNMLSectionPreviousOwnerTeam
    {
        get
        {
            if (NMLExists)
            {
                return SecondNoMansLandSectionArea.PreviousTeamOwner;
            }
            else
            {
                return -1;
            }
        }
    }

    internal int FirstNMLSectionDominatingTeam
    {
        get
        {
            if (NMLExists)
            {
                return FirstNoMansLandSectionArea.m_dominatingTeam;
            }
            else
            {
                return -1;
            }
        }
    }

    internal int SecondNMLSectionDominatingTeam
    {
        get
        {
            if (NMLExists)
            {
                return SecondNoMansLandSectionArea.m_dominatingTeam;
            }
            else
            {
                return -1;
            }
        }
    }

    internal bool FirstNMLSectionIsContested
    {
        get
        {
            if (NMLExists)
            {
                return FirstNoMansLandSectionArea.IsContested;
            }
            else
            {
                return false;
            }

        }
    }

    internal bool SecondNMLSectionIsContested
    {
        get
        {
            if (NMLExists)
            {
                return SecondNoMansLandSectionArea.IsContested;
            }
            else
            {
                return false;
            }
        }
    }

    internal float FirstNMLSectionTotalCaptureAmount
    {
        get
        {
            if (NMLExists)
            {
                return FirstNoMansLandSectionArea.m_totalCaptureAmount;
            }
            else
            {
                return 0f;
            }
        }
    }

    internal float SecondNMLSectionTotalCaptureAmount
    {
        get
        {
            if (NMLExists)
            {
                return SecondNoMansLandSectionArea.m_totalCaptureAmount;
            }
            else
            {
                return 0f;
            }
        }
    }

    internal Vector3 FirstNMLSectionPosition
    {
        get
        {
            if (NMLExists)
            {
                return FirstNoMansLandSectionArea.cachedTransform.position;
            }
            else
            {
                return Vector3.zero;
            }
        }
    }

    internal Vector3 SecondNMLSectionPosition
    {
        get
        {
            if (NMLExists)
            {
                return SecondNoMansLandSectionArea.cachedTransform.position;
            }
            else
            {
                return Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Uses the first section's X extent only, taking both sections to share the same size.
    /// </summary>
    internal float NMLAreaLength
    {
        get
        {
            if (NMLExists)
            {
                return FirstNoMansLandSectionArea.CaptureAreaExtentX;
            }
            else
            {
                return 0f;
            }
        }
    }

    /// <summary>
    /// Returns 1 or 2, not the 0 and 1 capture indices. A unit standing inside a section gets that
    /// section, a unit outside both gets the nearer one, and non-Character targets or a map without
    /// sections get -1.
    /// </summary>
    internal int GetOccupiedNoMansLandSection(IHealth behaviourIHealth)
    {
        if (!NMLExists)
        {
            return -1;
        }
        Character character = behaviourIHealth as Character;
        if (character == null)
        {
            return -1;
        }
        if (FirstNoMansLandSectionArea.IsCapturing(character))
        {
            return 1;
        }
        if (SecondNoMansLandSectionArea.IsCapturing(character))
        {
            return 2;
        }
        return this.GetClosestNoMansLandSection(character.cachedTransform.position);
    }

    /// <summary>
    /// Distance test against both section centres; equal distances return 2.
    /// </summary>
    private int GetClosestNoMansLandSection(Vector3 pos)
    {
        if (MatchManager.instance == null || !MatchManager.instance.NMLExists)
        {
            return -1;
        }
        float firstDistance = Vector3.Distance(pos, MatchManager.instance.FirstNMLSectionPosition);
        float secondDistance = Vector3.Distance(pos, MatchManager.instance.SecondNMLSectionPosition);
        if (firstDistance < secondDistance)
        {
            return 1;
        }
        return 2;
    }

    /// <summary>
    /// Counts only a capture that could change ownership: standing in a section your team already
    /// owns returns false unless ignoreOwnership is set. The first section is checked first, so a
    /// unit inside it never reaches the second check.
    /// </summary>
    internal bool IsCapturingNML(Character character, bool ignoreOwnership = false)
    {
        if (!NMLExists)
        {
            return false;
        }
        if (FirstNoMansLandSectionArea.IsCapturing(character))
        {
            if (!ignoreOwnership && character.team == FirstNMLSectionCurrentOwnerTeam)
            {
                return false;
            }
            return true;
        }
        else
        {
            if (SecondNoMansLandSectionArea.IsCapturing(character))
            {
                if (!ignoreOwnership && character.team == SecondNMLSectionCurrentOwnerTeam)
                {
                    return false;
                }
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Returns the section the character stands in, first section first; ownership plays no part in
    /// the result.
    /// </summary>
    internal CaptureAreaComponent WhichCaptureNML(Character character, bool ignoreOwnership = false)
    {
        if (!NMLExists)
        {
            return null;
        }

        if (FirstNoMansLandSectionArea.IsCapturing(character))
        {
            return FirstNoMansLandSectionArea;
        }
        else if (SecondNoMansLandSectionArea.IsCapturing(character))
        {
            return SecondNoMansLandSectionArea;
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Null markers and teams other than 0 and 1 are ignored, and registering the same team again
    /// replaces its marker.
    /// </summary>
    [Server]
    internal void RegisterTeamSquadSpawnPoint(GameObject spawnPoint, int team)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MatchManager::RegisterTeamSquadSpawnPoint(UnityEngine.GameObject,System.Int32)' called on client");
            return;
        }
        if (spawnPoint == null)
        {
            return;
        }
        if (team == 0)
        {
            Team0UnitSpawnPoint = spawnPoint;
        }
        if (team == 1)
        {
            Team1UnitSpawnPoint = spawnPoint;
        }
    }

    /// <summary>
    /// Takes X and Y from the team's marker and Z from the waypoint, then snaps onto the navmesh
    /// within 50 units; if sampling fails the unsnapped point is returned. With both markers unset
    /// the result is zero. Any team other than 0 uses team 1's marker.
    /// </summary>
    [Server]
    internal Vector3 TeamSquadSpawnPosition(int team, Vector3 waypointPos)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'UnityEngine.Vector3 MatchManager::TeamSquadSpawnPosition(System.Int32,UnityEngine.Vector3)' called on client");
            return default(Vector3);
        }

        if (Team0UnitSpawnPoint == null || Team1UnitSpawnPoint == null)
        {
            return Vector3.zero;
        }

        float z = waypointPos.z;
        Vector3 spawnPosition = Vector3.zero;
        if (team == 0 && this.Team0UnitSpawnPoint != null)
        {
            // Example: marker at (-30, 0, 5) and waypoint Z of 12 give a sample point of (-30, 0,
            // 12).
            Vector3 team0Position = this.Team0UnitSpawnPoint.transform.position;
            spawnPosition = new Vector3(team0Position.x, team0Position.y, z);
        }
        else
        {
            Vector3 team1Position = this.Team1UnitSpawnPoint.transform.position;
            spawnPosition = new Vector3(team1Position.x, team1Position.y, z);
        }
        UnityEngine.AI.NavMeshHit navMeshHit;
        if (UnityEngine.AI.NavMesh.SamplePosition(spawnPosition, out navMeshHit, 50f, -1))
        {
            spawnPosition = navMeshHit.position;
        }
        return spawnPosition;
    }

    /// <summary>
    /// Bot spawn point on team 1's marker line. Z is the team 1 HQ's Z when the HQ is threatened,
    /// otherwise random.
    /// </summary>
    [Server]
    internal Vector3 BotSquadSpawnPosition(bool mustSpawnToHQ = false)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'UnityEngine.Vector3 MatchManager::BotSquadSpawnPosition(System.Boolean)' called on client");
            return default(Vector3);
        }

        if (null == Team1UnitSpawnPoint)
        {
            return Vector3.zero;
        }
        Vector3 position = this.Team1UnitSpawnPoint.transform.position;
        Vector3 spawnPosition = new Vector3(position.x, position.y, 0f);
        if (mustSpawnToHQ)
        {
            spawnPosition.z = ((Building_HQ.team1 != null) ? Building_HQ.team1.cachedTransform.position.z : 0f);
        }
        else
        {
            // Random.value lies in [0, 1], so Z lands in [-30, 30]; for example 0.75 gives (0.25)
            // times 60 = 15.
            spawnPosition.z = (UnityEngine.Random.value - 0.5f) * 60f;
        }
        UnityEngine.AI.NavMeshHit navMeshHit;
        if (UnityEngine.AI.NavMesh.SamplePosition(spawnPosition, out navMeshHit, 50f, -1))
        {
            spawnPosition = navMeshHit.position;
        }
        return spawnPosition;
    }

	/// <summary>
	/// Overwrites the stat; a missing player map is created on first use.
	/// </summary>
	internal void SetSessionStat(NetworkInstanceId team, string statName, float value)
    {
        if (!sessionStats.ContainsKey(team))
        {
            sessionStats.Add(team, new Dictionary<string, float>());
            sessionStats[team].Add(statName, value);
        }
        else
        {
            sessionStats[team][statName] = value;
        }
    }

    /// <summary>
    /// Accumulates: adding 3 then 2 to the same stat leaves 5, and a stat not yet present starts at
    /// the first value added.
    /// </summary>
    internal void AddSessionStat(NetworkInstanceId team, string statName, float value)
    {
        if (!sessionStats.ContainsKey(team))
        {
            sessionStats.Add(team, new Dictionary<string, float>());
            sessionStats[team].Add(statName, value);
        }
        else if (!sessionStats[team].ContainsKey(statName))
        {
            sessionStats[team].Add(statName, value);
        }
        else
        {
            sessionStats[team][statName] += value;
        }
    }

    /// <summary>
    /// Returns 0 for a player or stat that was never recorded.
    /// </summary>
    internal float GetSessionStat(NetworkInstanceId team, string statName)
    {
        if (sessionStats.ContainsKey(team) && sessionStats[team].ContainsKey(statName))
        {
            return sessionStats[team][statName];
        }
        return 0f;
    }

    /// <summary>
    /// Returns null for players with no stats, which RequestMatchResults uses to leave them out of
    /// players_stats.
    /// </summary>
    private Dictionary<string, float> GetSessionStats(NetworkInstanceId team)
    {
        if (sessionStats.ContainsKey(team))
        {
            return sessionStats[team];
        }
        else
        {
            return null;
        }
    }

    /// <summary>
    /// Hook for matchStarting, called with the new value from the setter on the host and from
    /// OnDeserialize on clients. In the FTUE tutorial it records the value and waits for
    /// matchStarted. Otherwise a value equal to the current one is ignored, and turning true starts
    /// the HUD wait.
    /// </summary>
    private void OnMatchStarting(bool value)
    {
        if (TutorialManager.Instance != null && TutorialManager.Instance.IsInFTUETutorial() && TutorialManager.Instance.CurrentTutorialType != TutorialManager.TutorialType.FTUEFirstAct)
        {
            NetworkmatchStarting = value;            
            base.StartCoroutine(TutorialWaitMatchStart());
            return;
        }



        if (matchStarting == value)
        {
            return;
        }
        NetworkmatchStarting = value;
        if (matchStarting)
        {
            base.StartCoroutine(ShowBattleHUD());
        }
    }

    /// <summary>
    /// Polls once per frame until the server marks the match started, then leaves the connecting
    /// screen and opens the in-game panel with the tutorial's HUD set hidden.
    /// </summary>
    IEnumerator TutorialWaitMatchStart()
    {
        while (!matchStarted)
        {
            yield return null;
        }
        GUIManager.instance.HideConnectingScreen();
        GUIManager.instance.ChangeTo(GUIManager.Panel.InGame);
        TutorialManager.Instance.TutorialUI.ShowBattleHUD(false);
    }

    /// <summary>
    /// Waits for team 0's HQ, then team 1's, to exist and be active, each with its own 10-second
    /// budget, so the worst case is 20 seconds. Assassination missions skip team 1 since there is
    /// no second HQ. A timeout asks the server to end the match.
    /// </summary>
    private IEnumerator ShowBattleHUD()
    {
        this.showBattleHudTimer = 0f;

        while (Building_HQ.team0 == null || !Building_HQ.team0.gameObject.activeInHierarchy)
        {
            this.showBattleHudTimer += Time.deltaTime;
            if (this.showBattleHudTimer > this.showBattleHudTimeOut)
            {
                this.CallCmdForceEndMatch();
                GUIManager.instance.HideConnectingScreen();
                yield break;
            }
            yield return null;
        }

        this.showBattleHudTimer = 0f;

        if (!MatchManager.IsAssassinationMission)
        {
            while (Building_HQ.team1 == null || !Building_HQ.team1.gameObject.activeInHierarchy)
            {
                this.showBattleHudTimer += Time.deltaTime;
                if (this.showBattleHudTimer > this.showBattleHudTimeOut)
                {
                    this.CallCmdForceEndMatch();
                    GUIManager.instance.HideConnectingScreen();
                    yield break;
                }
                yield return null;
            }
        }
        GUIManager.instance.HideConnectingScreen();
        GUIManager.instance.ChangeTo(GUIManager.Panel.InGame);
        yield break;
    }

    /// <summary>
    /// Registration order decides left and right: the first section seen becomes the first, the
    /// next the second, and any further section is ignored.
    /// </summary>
    internal void ClientRegisterNoMansLand(CaptureAreaComponent noMansLand)
    {
        if (this.FirstNoMansLandSectionArea == null)
        {
            this.FirstNoMansLandSectionArea = noMansLand;
        }
        else if (this.SecondNoMansLandSectionArea == null)
        {
            this.SecondNoMansLandSectionArea = noMansLand;
        }
    }

    /// <summary>
    /// Perks come from OfficerBattlePerks keyed by each team's officer index, so both indices must
    /// be valid keys by now; InitPoints copies them earlier in the start sequence.
    /// </summary>
    [Server]
    private void ServerSetTeamBattlePerks()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MatchManager::ServerSetTeamBattlePerks()' called on client");
            return;
        }
        this.Team0BattlePerks = Officer.OfficerManager.OfficerBattlePerks[(Officer.OfficerType)this.Team0Officer];
        this.Team1BattlePerks = Officer.OfficerManager.OfficerBattlePerks[(Officer.OfficerType)this.Team1Officer];
        this.CallRpcSetTeamBattlePerks(this.Team0BattlePerks, this.Team1BattlePerks);
    }

    /// <summary>
    /// Client copy of the perks so both sides read the same values.
    /// </summary>
    [ClientRpc]
    private void RpcSetTeamBattlePerks(Officer.OfficerBattlePerk team0battlePerks, Officer.OfficerBattlePerk team1BattlePerks)
    {
        this.Team0BattlePerks = team0battlePerks;
        this.Team1BattlePerks = team1BattlePerks;
    }

    /// <summary>
    /// Server start sequence: spawns sections, seeds points, waits for setup, starts the bot, flags
    /// matchStarting, sets the battle length, flags the match started, sends analytics, asks the
    /// backend for a match id and starts the manpower loop. The waits of 3, 1 and 1.5 seconds give
    /// clients time for the intro before the clock starts.
    /// </summary>
    private IEnumerator StartMatchCoroutine()
    {
        if (!MatchManager.IsAssassinationMission)
        {
            SpawnNoMansLandSections();
        }
        // Seeds the synchronized points, names, XP and officers before the first yield, so they
        // are set before anything reads them.
        InitPoints();
        yield return null;

        // The FTUE tutorial starts with the section ownership indicators hidden.
        if (this.NMLOwnerIndicators.Count > 0 && TutorialFTUEIsActive)
        {
            ShowNMLIndicators(false);
        }

        // OnDestroy removes this subscription; any HQ or boss death now ends the match.
        InterfaceInstances.onDeath += new Action<IHealth>(OnDeath);
        this.NetworkplayerAmount = Squad.allInstances.Count;
        // One human gives one bot, two or more give none.
        this.NetworkbotAmount = Mathf.Max(0, 2 - this.playerAmount);
        if (this.botAmount > 0)
        {
            // With a bot present, team 1's name and XP come from BotAI instead of the lobby.
            this.Networkteam1name = BotAI.BotName();
            this.Networkteam1xp = BotAI.BotXP();
        }
        this.resultSequence = false;
        this._supplyDoubled = false;
        yield return new WaitForSeconds(3f);

        // A lone human outside the FTUE tutorial gets the bot opponent; otherwise a dedicated
        // server marks the match as ranked.
        if (this.playerAmount <= 1 && !TutorialFTUEIsActive)
        {
            base.StartCoroutine(this.BotPlayerThink());
        }
        else if (GameServer.IsServer)
        {
            NGNetworkManager.instance._matchCategory = MatchCategory.RankedMatch;
        }

        // Turning this on makes clients start their HUD wait through the hook.
        this.NetworkmatchStarting = true;
        yield return new WaitForSeconds(1f);

        // Assassination missions set perks and spawn the boss here, one second after
        // matchStarting; other modes set perks later, once analytics are sent.
        if (MatchManager.IsAssassinationMission)
        {
            ServerSetTeamBattlePerks();
            BotSpawnBoss();
        }

        // The FTUE tutorial flags the match started at once instead of after the objective banner.
        if (TutorialFTUEIsActive)
        {
            this.NetworkmatchStarting = false;
            this.NetworkmatchStarted = true;
        }

        // Later assignments override earlier ones: ranked default, then unlimited for the FTUE
        // tutorial, then the campaign duration, then the raid mission's duration when a raid is
        // live.
        this.battleLength = GameConfig.RANKED_BATTLE_DURATION;

        if (TutorialFTUEIsActive)
        {
            this.battleLength = float.MaxValue;
        }

        if (MatchManager.m_CampaignBattleData != null)
        {
            this.battleLength = MatchManager.m_CampaignBattleData.BattleDuration;
        }
        if (NGNetworkManager.instance._matchCategory == MatchCategory.RaidEvent && LiveEventManager.IsAlive())
        {
            LiveEventRaid liveEventRaid = (LiveEventRaid)LiveEventManager.Instance.activeEvent;
            LiveEventRaid.RaidMission missionByProgress = liveEventRaid.GetMissionByProgress(-1);
            if (missionByProgress != null)
            {
                this.battleLength = missionByProgress.battle_duration;
            }
        }


        this.CallRpcShowBattleObjective();
        if (!TutorialFTUEIsActive)
        {
            yield return new WaitForSeconds(1.5f);
        }

        // The clock starts here, after the objective banner; Update derives totalTimeLeft from
        // this deadline.
        this.endTime = Time.realtimeSinceStartup + this.battleLength;
        this._startTime = Time.realtimeSinceStartup;
        if (!TutorialFTUEIsActive)
        {
            this.NetworkmatchStarting = false;
            this.NetworkmatchStarted = true;
        }


        // Builds the starting analytics snapshot from both teams' player entries; a missing HQ is
        // reported with a health of 1000. Section owners start at -1 and time remaining at the
        // full battle length.
        NetworkPlayerData teamOne = NetworkPlayerHub.GetPlayerByTeam(0);
        NetworkPlayerData teamTwo = NetworkPlayerHub.GetPlayerByTeam(1);
        this.RequiredMatchAnalyticsData = default(MatchAnalyticsData);
        this.RequiredMatchAnalyticsData.Team_0_Id = teamOne.Id;
        this.RequiredMatchAnalyticsData.Team_1_Id = teamTwo.Id;
        this.RequiredMatchAnalyticsData.Team_0_Medals = teamOne.MedalAmount;
        this.RequiredMatchAnalyticsData.Team_1_Medals = teamTwo.MedalAmount;
        this.RequiredMatchAnalyticsData.Team_0_HQHealth = Mathf.FloorToInt((Building_HQ.team0 != null) ? Building_HQ.team0.health : 1000f);
        this.RequiredMatchAnalyticsData.Team_1_HQHealth = Mathf.FloorToInt((Building_HQ.team1 != null) ? Building_HQ.team1.health : 1000f);
        this.RequiredMatchAnalyticsData.NMLLeftSectionOwnerTeam = -1;
        this.RequiredMatchAnalyticsData.NMLRightSectionOwnerTeam = -1;
        this.RequiredMatchAnalyticsData.MatchTimeRemaining = Mathf.FloorToInt(this.battleLength);
        this.CallRpcSendAnalyticEvents(this.RequiredMatchAnalyticsData);


        if (!MatchManager.IsAssassinationMission)
        {
            this.ServerSetTeamBattlePerks();
        }

        // Registers the match with the backend so matchId is ready for the results request.
        this.RequestMatchStart();

		base.StartCoroutine(BaseManPowerGain());
        yield break;
    }

    /// <summary>
    /// Posts the player ids and match type to /matchmanager/start/. There is one lookup per squad
    /// by that squad's team, and empty ids are left out. A friendly match wins over a dedicated
    /// server, which wins over the stored category. The reply's _id becomes matchId and is copied
    /// into the analytics snapshot.
    /// </summary>
    internal void RequestMatchStart()
    {		
        List<NetworkPlayerData> playerData = new List<NetworkPlayerData>();
        JSONObject bundle = new JSONObject();
        JSONObject playerIds = new JSONObject(JSONObject.Type.ARRAY);
        for (int i = 0; i < Squad.allInstances.Count; i++)
        {
            playerData.Add(NetworkPlayerHub.GetPlayerByTeam(Squad.allInstances[i].team));
            NetworkPlayerData networkPlayerData = playerData[i];
            if (!string.IsNullOrEmpty(networkPlayerData.Id))
            {
                playerIds.Add(networkPlayerData.Id);
            }
        }

        bundle.AddField("players", playerIds);

        string matchType = string.Empty;
        if (MatchManager.FriendlyPvP)
        {
            matchType = MatchCategory.FRIENDLY_PVP.ToString();
        }
        else if (GameServer.IsServer)
        {
            matchType = MatchCategory.RankedMatch.ToString();
        }
        else
        {
            matchType = NGNetworkManager.instance._matchCategory.ToString();
        }
        bundle.AddField("matchType", matchType);

        JSONObject body = new JSONObject();
        body.AddField("bundle", bundle);

        NetworkRequestManager.Instance.Request("/matchmanager/start/", body, null, delegate (string response)
        {
            Debug.Log("MatchManager OnStart " + response);
            JSONObject j = new JSONObject(response);
            this.matchId = j.GetString("_id", string.Empty);
            this.RequiredMatchAnalyticsData.MatchId = this.matchId;
        });
    }

    /// <summary>
    /// Each client reads the other team's id and medals as the opponent, taking team 0 when it has
    /// no squad. Friendly matches send an extra friendly event before the common start event.
    /// </summary>
    [ClientRpc]
    public void RpcSendAnalyticEvents(MatchAnalyticsData requiredData)
    {
        int ownTeam = (Squad.playerInstance != null) ? Squad.playerInstance.team : 0;
        string opponentId = (ownTeam == 0) ? requiredData.Team_1_Id : requiredData.Team_0_Id;
        int opponentMedals = (ownTeam == 0) ? requiredData.Team_1_Medals : requiredData.Team_0_Medals;
        if (MatchManager.FriendlyPvP)
        {
            this.SendFriendlyMatchAnalyticsEvent(opponentId);
        }
        this.SendStartMatchAnalyticEvents(ProfileManager.m_PlayerId, opponentId, ProfileManager.m_PlayerMedals, opponentMedals);
    }

    /// <summary>
    /// Mission id is "PVP" unless campaign data exists, in which case the battle index is
    /// zero-padded to six digits; for example index 42 gives "Campaign_000042". The matchmaking
    /// event reports HOST or GUEST from the network manager.
    /// </summary>
    private void SendStartMatchAnalyticEvents(string playerId, string opponentId, int playerMedals, int opponentMedals)
    {
        AnalyticsEventSender.ResetSpawnedCards();
        string missionId = "PVP";
        if (MatchManager.m_CampaignBattleData != null)
        {
            missionId = "Campaign_" + MatchManager.m_CampaignBattleData.BattleIndex.ToString("000000");
        }
        AnalyticsEventSender.MatchStartedParameters evParams = new AnalyticsEventSender.MatchStartedParameters
        {
            CurrentOfficer = ProfileManager.PlayersActiveOfficer.ToString(),
            CurrentOfficerLevel = 0,
            DeckID = "0",
            GrindCurrencyBalance = ProfileManager.m_PlayerGold,
            IsTutorial = !ProfileManager.m_TutorialCompleted,
            MissionID = missionId,
            MissionName = "N/A",
            Mmr = ProfileManager.m_PlayerMedals,
            OpponentID = opponentId,
            OpponentMMR = opponentMedals,
            PremiumCurrencyBalance = ProfileManager.m_PlayerGoldenKeys,
            UserLevel = ProfileManager.m_PlayerRank,
            UserScore = ProfileManager.m_PlayerMedals,
            UserXP = ProfileManager.m_PlayerXP,
            FuelBalance = (StaminaManager.instance != null) ? StaminaManager.instance.currentStaminaAmount : 0
        };
        AnalyticsEventSender.SendBattleStartEvent(evParams);
        AnalyticsEventSender.SendMatchmakingEvent((!NGNetworkManager.instance.IsHosting) ? "GUEST" : "HOST");
    }

    /// <summary>
    /// Reports search time, whether this side created the match, the player's company id and the
    /// opponent id.
    /// </summary>
    private void SendFriendlyMatchAnalyticsEvent(string opponentId)
    {
        AnalyticsEventSender.FriendlyMatchStartedParameters evParams = new AnalyticsEventSender.FriendlyMatchStartedParameters
        {
            CurrentOfficer = ProfileManager.PlayersActiveOfficer.ToString(),
            CurrentOfficerLevel = 0,
            SearchTime = NGNetworkManager.FriendlyMatchSearchTime,
            MatchMade = MatchManager.CreatedFriendlyMatch,
            CompanyId = ProfileManager.m_clanId,
            OpponendId = opponentId
        };
        AnalyticsEventSender.SendFriendlyMatchStartedEvent(evParams);
    }

    /// <summary>
    /// Any HQ death, or the death of a boss character, ends the match. The destroyed flag and
    /// result sequence are raised on the server, clients are told, and results follow after the
    /// one-second HUD delay.
    /// </summary>
    private void OnDeath(IHealth unit)
    {
        if (HQWasDestroyed(unit) || AssassinationTargetWasDestroyed(unit))
        {
            this.NetworkHQDestroyed = true;
            this.resultSequence = true;
            this.CallRpcHQDestroyed();
            base.StartCoroutine(this.BackDelegateDelay());
        }
    }

    /// <summary>
    /// Counts only Character units flagged as boss.
    /// </summary>
    private bool AssassinationTargetWasDestroyed(IHealth unit)
    {
        Character character = unit as Character;
        return !(character == null) && character.isBoss;
    }

    /// <summary>
    /// Any Building_HQ death counts, whichever team owned it.
    /// </summary>
    private bool HQWasDestroyed(IHealth unit)
    {
        Building_HQ hq = unit as Building_HQ;
        return !(hq == null);
    }

    private void PlayVictorySound()
    {
        if (AudioManager.instance)
        {
            AudioClip victorySoundClip = AudioManager.instance.GetVictorySoundClip();
            if (victorySoundClip)
            {
                AudioManager.instance.PlayOneShot(victorySoundClip, AudioManager.instance.audioListener.transform);
            }
        }
    }

    private void PlayDefeatSound()
    {
        if (AudioManager.instance)
        {
            AudioClip defeatSoundClip = AudioManager.instance.GetDefeatSoundClip();
            if (defeatSoundClip)
            {
                AudioManager.instance.PlayOneShot(defeatSoundClip, AudioManager.instance.audioListener.transform);
            }
        }
    }

    /// <summary>
    /// Also played on the server when supply doubling begins.
    /// </summary>
    private void PlayMinuteLeftSound()
    {
        if (AudioManager.instance && AudioManager.instance.minuteLeft)
        {
            AudioManager.instance.PlayOneShot(AudioManager.instance.minuteLeft, AudioManager.instance.audioListener.transform);
        }
    }

    /// <summary>
    /// Shows or hides every ownership indicator collected from both sections.
    /// </summary>
    public void ShowNMLIndicators(bool visible)
    {
        if (this.NMLOwnerIndicators == null)
        {
            return;
        }
        using (List<GameObject>.Enumerator enumerator = this.NMLOwnerIndicators.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                enumerator.Current.SetActive(visible);
            }
        }
    }

    /// <summary>
    /// Instantiates the section prefab twice at the left and right spawn points and tags them with
    /// capture indices 0 and 1. Fallback placement when a point is missing: first at (-7.5, 0, 20),
    /// second at (7.5, 0, -20), both turned -12 degrees. FTUE ownership is set before
    /// NetworkServer.Spawn so clients receive it as initial state; that step needs the local squad
    /// to exist.
    /// </summary>
    [Server]
    internal void SpawnNoMansLandSections()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MatchManager::SpawnNoMansLandSections()' called on client");
            return;
        }
        if (this.CaptureAreaGameObject == null)
        {
            return;
        }

        float fallbackZ = 20f;
        float fallbackX = 7.5f;
        float fallbackYaw = -12f;
        Vector3 firstPosition = Vector3.zero;
        Vector3 secondPosition = Vector3.zero;
        Vector3 firstRotation = Vector3.zero;
        Vector3 secondRotation = Vector3.zero;

        if (this.LeftNMLSpawnPoint && this.RightNMLSpawnPoint)
        {
            firstPosition = this.LeftNMLSpawnPoint.transform.position;
            secondPosition = this.RightNMLSpawnPoint.transform.position;
            firstRotation = this.LeftNMLSpawnPoint.transform.eulerAngles;
            secondRotation = this.RightNMLSpawnPoint.transform.eulerAngles;
        }
        else
        {
            Debug.LogError("Could not find NML Spawn Points!");
            firstPosition.z = fallbackZ;
            secondPosition.z = -fallbackZ;
            firstPosition.x = -fallbackX;
            secondPosition.x = fallbackX;
            firstRotation.y = fallbackYaw;
            secondRotation.y = fallbackYaw;
        }
        GameObject firstSection = UnityEngine.Object.Instantiate<GameObject>(this.CaptureAreaGameObject);
        GameObject secondSection = UnityEngine.Object.Instantiate<GameObject>(this.CaptureAreaGameObject);
        firstSection.transform.position = firstPosition;
        secondSection.transform.position = secondPosition;
        firstSection.transform.eulerAngles = firstRotation;
        secondSection.transform.eulerAngles = secondRotation;
        this.FirstNoMansLandSectionArea = firstSection.GetComponent<CaptureAreaComponent>();
        this.SecondNoMansLandSectionArea = secondSection.GetComponent<CaptureAreaComponent>();
        this.FirstNoMansLandSectionArea.NetworkCaptureAreaIndex = 0;
        this.SecondNoMansLandSectionArea.NetworkCaptureAreaIndex = 1;

        if (TutorialFTUEIsActive)
        {
            FirstNoMansLandSectionArea.TutorialSetOwnershipToTeam(Squad.playerInstance.team);
            SecondNoMansLandSectionArea.TutorialSetOwnershipToTeam(Squad.playerInstance.team);
        }

        NetworkServer.Spawn(firstSection);
        NetworkServer.Spawn(secondSection);

        // The indicator list is rebuilt from the direct children of both sections, replacing
        // anything collected before.
        NMLOwnerIndicators = new List<GameObject>();
        foreach (Transform child in firstSection.transform)
        {
            NMLOwnerIndicators.Add(child.gameObject);
        }
        foreach (Transform child in secondSection.transform)
        {
            NMLOwnerIndicators.Add(child.gameObject);
        }
    }

    /// <summary>
    /// Colours are relative to the local player: a player on team 1 has the team indices swapped,
    /// so their own team always takes colour slot 0. For example, asking for team 1 while on team 1
    /// returns slot 0. Magenta marks a missing colour manager.
    /// </summary>
    public static Color32 GetTeamColor(int team)
    {
        if (ColorManager.Instance == null)
        {
            return Color.magenta;
        }
        if (Squad.playerInstance != null && Squad.playerInstance.team == 1)
        {
            team = ((team == 1) ? 0 : 1);
        }
        return ColorManager.Instance.GetTeamColor(team);
    }

    /// <summary>
    /// resultSequence only accepts writes on the server, so on a pure client this flag stays as
    /// synchronized; on the host the flag and the delay routine take effect.
    /// </summary>
    [ClientRpc]
    public void RpcBaseCaptured()
    {
        this.resultSequence = true;
        base.StartCoroutine(this.BackDelegateDelay());
    }

    /// <summary>
    /// Shown everywhere except the tutorial, though the tutorial's first act still shows it.
    /// </summary>
    [ClientRpc]
    public void RpcBattleSupplyGainDoubledAnim()
    {
        if (!TutorialManager.Instance.IsInTutorial() || TutorialManager.Instance.CurrentTutorialType == TutorialManager.TutorialType.FTUEFirstAct)
        {
            if (BattleHUD.Instance.BattleEventAnnouncer != null)
            {
                BattleHUD.Instance.BattleEventAnnouncer.ShowGainsDoubledEvent();
            }
            PlayMinuteLeftSound();
        }
    }

    /// <summary>
    /// No objective banner during either tutorial mode; assassination missions show the campaign
    /// variant, everything else the ranked one.
    /// </summary>
    [ClientRpc]
    public void RpcShowBattleObjective()
    {
        if (TutorialFTUEIsActive || TutorialIsActive)
        {
            return;
        }

        if (BattleHUD.Instance != null)
        {
            if (BattleHUD.Instance.BattleEventAnnouncer != null)
            {
                BattleHUD.Instance.BattleEventAnnouncer.ShowBattleObjectiveEvent(BattleEventType.BATTLE_OBJECTIVE_INFO, MatchManager.IsAssassinationMission ? BattleType.CAMPAIGN : BattleType.RANKED_MATCH);
            }

        }
    }

    /// <summary>
    /// Only the server can change the result sequence, and only real changes are written, so the
    /// synchronized field is not marked dirty again with the same value.
    /// </summary>
    public bool resultSequence
    {
        get
        {
            return this._resultSequence;
        }
        set
        {
            if (!base.isServer)
            {
                return;
            }
            if (this._resultSequence != value)
            {
                this.Network_resultSequence = value;
            }
        }
    }

    /// <summary>
    /// Server tick that starts once the match has begun and stops once results are under way. A
    /// tutorial pause freezes the clock by measuring its length and moving endTime forward by that
    /// much on resume. It then updates time left, latches doubled supply once, ends the match at
    /// zero outside the FTUE tutorial, and attempts artillery.
    /// </summary>
    [ServerCallback]
    public void Update()
    {
        if (!NetworkServer.active)
        {
            return;
        }
        if (!matchStarted || instance.resultSequence)
        {
            return;
        }
        if (TutorialIsActive && TutorialManager.Instance.TutorialPaused)
        {
            // Records the pause start only once, so _timePaused grows with the pause instead of
            // resetting every frame.
            if (_gameTimeWhenPaused < 0f)
                _gameTimeWhenPaused = Time.realtimeSinceStartup;
            _timePaused = Time.realtimeSinceStartup - _gameTimeWhenPaused;
            return;
        }
        // Example: a pause from realtime 100 to 130 adds 30 to endTime, so the remaining time
        // matches the moment the pause began.
        if (_gameTimeWhenPaused > 0f)
        {
            endTime += _timePaused;
            _gameTimeWhenPaused = -1f;
        }
        // Floors the remaining seconds, so 12.9 seconds shows as 12.
        this.NetworktotalTimeLeft = Mathf.FloorToInt(this.endTime - Time.realtimeSinceStartup);
        if (this.totalTimeLeft <= GameConfig.SUPPLY_GAIN_INCREASE_TIME && !this._supplyDoubled)
        {
            this.PlayMinuteLeftSound();
            this._supplyDoubled = true;
            this.CallRpcBattleSupplyGainDoubledAnim();
        }
        // The FTUE tutorial never times out; elsewhere the clock clamps to 0 and the time-out path
        // starts.
        if (this.totalTimeLeft <= 0 && !TutorialFTUEIsActive)
        {
            this.NetworktotalTimeLeft = 0;
            this.resultSequence = true;
            this.DoTimeRanOut();
        }
        if (AllowMissileLaunches)
        {
            this.LaunchMissileTowardsNMLOwnersEnemyHQ(false);
        }
    }

    /// <summary>
    /// The FTUE tutorial needs explicit permission for HQ artillery. Otherwise launches need one
    /// team owning both sections and GameConfig.NML_HQ_DAMAGE_ACTIVE to be true.
    /// </summary>
    private bool AllowMissileLaunches
    {
        get
        {
            bool result = true;
            if (TutorialManager.Instance.IsInFTUETutorial() && !TutorialManager.Instance.AllowHQArtilleryFire)
            {
                return false;
            }
            return this.NMLOwnerTeam != -1 && GameConfig.NML_HQ_DAMAGE_ACTIVE == result;
        }
    }

    /// <summary>
    /// Tutorial trigger that only acts while a tutorial runs and the profile has not completed it.
    /// It passes ignorePause so the loading delay and pause are both bypassed; the launch is still
    /// refused while TutorialFTUEIsActive.
    /// </summary>
    [Server]
    internal void TutorialLaunchMissile()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MatchManager::TutorialLaunchMissile()' called on client");
            return;
        }
        if (TutorialManager.Instance == null || !TutorialManager.Instance.IsInTutorial())
        {
            return;
        }
        if (ProfileManager.Instance == null || ProfileManager.m_TutorialCompleted)
        {
            return;
        }
        this.LaunchMissileTowardsNMLOwnersEnemyHQ(true);
    }

    /// <summary>
    /// The HQ of the section-owning team fires at the other HQ. NMLOwnerTeam 0 fires from team 0;
    /// any other value fires from team 1. A launch waits the activator's ArtilleryLoadingTime, or 2
    /// seconds without stats, since the last launch. For example, a last launch at 50 and a call at
    /// 51.5 with a 2-second load is skipped.
    /// </summary>
    [Server]
    private void LaunchMissileTowardsNMLOwnersEnemyHQ(bool ignorePause = false)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MatchManager::LaunchMissileTowardsNMLOwnersEnemyHQ(System.Boolean)' called on client");
            return;
        }
        if (Building_HQ.team0 == null)
        {
            return;
        }
        if (Building_HQ.team1 == null)
        {
            return;
        }
        if (TutorialFTUEIsActive || (TutorialManager.Instance.TutorialPaused && !ignorePause))
        {
            return;
        }

        Building_HQ opponentTeam = null;
        Building_HQ hqActivator = null;

        if (this.NMLOwnerTeam == 0)
        {
            hqActivator = Building_HQ.team0;
            opponentTeam = Building_HQ.team1;
        }
        else
        {
            hqActivator = Building_HQ.team1;
            opponentTeam = Building_HQ.team0;
        }

        BuildingModule.BuildingStat buildingStats = hqActivator.BuildingStats;
        float loadingTime = (buildingStats == null) ? 2f : buildingStats.ArtilleryLoadingTime;
        this._damageHQInterval = Time.realtimeSinceStartup - this._intervalStartTime;
        if (this._damageHQInterval < loadingTime && !ignorePause)
        {
            return;
        }
        // The cadence restarts at the accepted launch, not at impact.
        this._intervalStartTime = Time.realtimeSinceStartup;

        if (hqActivator != null && opponentTeam != null)
        {
            hqActivator.InitiateMissileLaunch(opponentTeam.gameObject, new Action<Vector3>(this.DamageMissileHitHQ));
        }
    }

    /// <summary>
    /// Impact callback: damages whichever HQ is closer to the impact point, using the other HQ's
    /// ArtilleryDamage, with equal distances hitting team 1. The `this == null` check catches a
    /// manager destroyed before the missile lands, and hits after results start are dropped.
    /// </summary>
    [Server]
    internal void DamageMissileHitHQ(Vector3 pos)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MatchManager::DamageMissileHitHQ(UnityEngine.Vector3)' called on client");
            return;
        }
        if (this == null || this.resultSequence)
        {
            return;
        }
        if (Building_HQ.team0 == null || Building_HQ.team1 == null)
        {
            return;
        }

        if (Building_HQ.team0.BuildingStats == null || Building_HQ.team1.BuildingStats == null)
        {
            return;
        }


        float team0Distance = Vector3.Distance(Building_HQ.team0.cachedTransform.position, pos);
        float team1Distance = Vector3.Distance(Building_HQ.team1.cachedTransform.position, pos);
        if (team0Distance < team1Distance)
        {
            Building_HQ.team0.TakeDamage((float)Building_HQ.team1.BuildingStats.ArtilleryDamage, null);
        }
        else
        {
            Building_HQ.team1.TakeDamage((float)Building_HQ.team0.BuildingStats.ArtilleryDamage, null);
        }
        if (OnMissileHitOnHQ != null)
        {
            OnMissileHitOnHQ();
        }
    }

    /// <summary>
    /// A new section owner must wait a full loading time before its first launch, because the
    /// cadence restarts at the change.
    /// </summary>
    [Server]
    internal void NMLOwnershipChanged()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MatchManager::NMLOwnershipChanged()' called on client");
            return;
        }
        this._damageHQInterval = 0f;
        this._intervalStartTime = Time.realtimeSinceStartup;
        if (OnNMLOwnershipChanged != null)
        {
            OnNMLOwnershipChanged();
        }
    }

    /// <summary>
    /// Sent on channel 3, matching the channel CallRpcTimeRanOut uses. The result sequence write
    /// only takes effect on the host.
    /// </summary>
    [ClientRpc(channel = 3)]
    public void RpcTimeRanOut()
    {
        this.NetworkTimeRunOut = true;
        this.resultSequence = true;
    }

    /// <summary>
    /// Clients get the time-out flag by RPC and the server sets its own copy, then results follow
    /// after the HUD delay.
    /// </summary>
    private void DoTimeRanOut()
    {
        this.CallRpcTimeRanOut();
        this.NetworkTimeRunOut = true;
        base.StartCoroutine(this.BackDelegateDelay());
    }

    /// <summary>
    /// Server-only wrapper; on a client it logs and returns no routine.
    /// </summary>
    [Server]
    private IEnumerator BackDelegateDelay()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Collections.IEnumerator MatchManager::BackDelegateDelay()' called on client");
            return default(IEnumerator);
        }
        return BackDelegateDelayRoutine();
    }

    /// <summary>
    /// The first call hides the HUD on all clients, waits one second and asks for results. The
    /// callback clears matchStarted and releases the guard. Later calls while the guard is held do
    /// nothing.
    /// </summary>
    private IEnumerator BackDelegateDelayRoutine()
    {
        if (!this.backDelegateRunning)
        {
            this.backDelegateRunning = true;
            this.CallRpcHideBattleHUD();
            yield return new WaitForSeconds(1f);
            this.RequestMatchResults(delegate (string response)
            {
                this.NetworkmatchStarted = false;
                this.backDelegateRunning = false;
            });
        }
        yield break;
    }

    [ClientRpc]
    internal void RpcHideBattleHUD()
    {
        if (BattleHUD.Instance != null)
        {
            BattleHUD.Instance.AnimationHideBattleHUD();
        }
    }

    /// <summary>
    /// Client request to end the match; runs ForceEndMatch on the server.
    /// </summary>
    [Command]
    internal void CmdForceEndMatch()
    {
        this.ForceEndMatch();
    }

    /// <summary>
    /// Marks the result sequence (server only), disconnects non-host clients, then clears
    /// matchStarted and the delay guard.
    /// </summary>
    internal void EndMatch()
    {
        if (!this.resultSequence)
        {
            this.resultSequence = true;
        }
        this.Disconnect();
        this.NetworkmatchStarted = false;
        this.backDelegateRunning = false;
    }

    [ClientRpc]
    public void RpcHQDestroyed()
    {
        this.NetworkHQDestroyed = true;
        this.resultSequence = true;
    }

    /// <summary>
    /// Any building whose team's player has no connection, or a connection that is not ready, takes
    /// damage equal to its current health so that side loses. Results are then requested and
    /// clients are flagged that the opponent left.
    /// </summary>
    public void DoOpponentDisconnected()
    {
        for (int i = 0; i < Building.allInstances.Count; i++)
        {
            NetworkPlayerData playerByTeam = NetworkPlayerHub.GetPlayerByTeam(Building.allInstances[i].team);
            if (playerByTeam.connection == null || !playerByTeam.connection.isReady)
            {
                Building.allInstances[i].TakeDamage(Building.allInstances[i].health, null);
            }
        }
        this.RequestMatchResults(null);
        this.CallRpcOpponentDisconnected();
    }

    /// <summary>
    /// Server asks every client to abandon the match and look for another.
    /// </summary>
    [Server]
    public void InvalidateMatch()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MatchManager::InvalidateMatch()' called on client");
            return;
        }
        this.CallRpcLeaveInvalidMatch();
    }

    /// <summary>
    /// Each client ends the current match first, then starts matchmaking for a new one.
    /// </summary>
    [ClientRpc]
    public void RpcLeaveInvalidMatch()
    {
        this.EndMatch();
        this.TryFindValidMatch();
    }

    /// <summary>
    /// Resets the client to a ranked match of a chosen type (DestroyHQ when none was set), saves
    /// that type under ranked_match_type, shows the connecting screen, fades the music out and
    /// starts a dedicated battle search.
    /// </summary>
    [Client]
    internal void TryFindValidMatch()
    {
        if (!NetworkClient.active)
        {
            Debug.LogWarning("[Client] function 'System.Void MatchManager::TryFindValidMatch()' called on server");
            return;
        }

        FriendlyPvP = false;
        NGNetworkManager.instance._matchCategory = MatchCategory.RankedMatch;
        if (NGNetworkManager.instance._matchType == MatchType.NONE)
        {
            NGNetworkManager.instance._matchType = MatchType.DestroyHQ;
        }
        PlayerPrefs.SetString("ranked_match_type", NGNetworkManager.instance._matchType.ToString());
        PlayerPrefs.Save();
        GUIManager.instance.ShowConnectingScreen(MatchCategory.RankedMatch);
        base.StartCoroutine(AudioFadeOut.FadeOutMusic(AudioManager.instance.musicSource, 0.5f, AudioManager.instance.enterBattleSound, true));
        GameServer.Instance.m_MatchMaker.BeginDedicatedBattle();
    }

    [ClientRpc(channel = 3)]
    public void RpcOpponentDisconnected()
    {
        this.NetworkOpponentDisconnected = true;
    }

    /// <summary>
    /// Null outside assassination missions even if a target was stored.
    /// </summary>
    public NGNetworkBehaviour AssassinationTarget
    {
        get
        {
            if (!IsAssassinationMission)
            {
                return null;
            }
            return (!(_assassinationTarget != null)) ? null : _assassinationTarget;
        }
        private set
        {
            _assassinationTarget = value;
            _assassinationTargetIsSet = true;
        }
    }

    /// <summary>
    /// The first target wins: later calls return while one is set. The object must carry an
    /// NGNetworkBehaviour, and the field is only written when the RPC is handled.
    /// </summary>
    [Server]
    internal void TrySetAssassinationTarget(GameObject obj)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MatchManager::TrySetAssassinationTarget(UnityEngine.GameObject)' called on client");
            return;
        }
        if (null != this.AssassinationTarget)
        {
            return;
        }
        NGNetworkBehaviour targetBehaviour = obj.GetComponent<NGNetworkBehaviour>();
        if (targetBehaviour == null)
        {
            return;
        }

        CallRpcSetAssassinationTarget(obj);
    }

    [ClientRpc]
    internal void RpcSetAssassinationTarget(GameObject obj)
    {
        NGNetworkBehaviour targetBehaviour = obj.GetComponent<NGNetworkBehaviour>();
        if (targetBehaviour != null)
        {
            this.AssassinationTarget = targetBehaviour;
        }
    }

    /// <summary>
    /// Configures the bot if not done yet, asks it for the boss type, rank and level, and spawns
    /// the boss for team 1.
    /// </summary>
    [Server]
    internal void BotSpawnBoss()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MatchManager::BotSpawnBoss()' called on client");
            return;
        }

        ConfigureBotAI();
        BotAI.GetBossToSpawn(ref m_SpawnType, ref m_SpawnRank, ref m_SpawnLevel);
        instance.SpawnBoss(1, m_SpawnType, m_SpawnRank, m_SpawnLevel);
    }

    /// <summary>
    /// Idempotent: only the first call reaches BotAI.Configure.
    /// </summary>
    [Server]
    private void ConfigureBotAI()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MatchManager::ConfigureBotAI()' called on client");
            return;
        }
        if (this._botAIConfigured)
        {
            return;
        }
        this._botAIConfigured = true;
        BotAI.Configure();
    }

    /// <summary>
    /// Server-only wrapper; on a client it returns no routine.
    /// </summary>
    [ServerCallback]
    private IEnumerator BotPlayerThink()
    {
        if (!NetworkServer.active)
        {
            return null;
        }
        return BotPlayerThinkRoutine();
    }

    /// <summary>
    /// Bot brain for team 1. It exits at once on a dedicated server or once results start. After a
    /// random start delay it loops while the match runs: a pending command is deployed when command
    /// points cover its cost, otherwise the queued unit is deployed when manpower allows. A unit
    /// spawn is followed by a random cooldown, and every pass ends with a think wait.
    /// </summary>
    private IEnumerator BotPlayerThinkRoutine()
    {
        if (this.resultSequence || GameServer.IsServer)
        {
            yield break;
        }

        this.ConfigureBotAI();
        BotData currentBotData = BotAI.GetData();
        // Think waits come from bot data; for example an interval of 2 gives 2 seconds normally
        // and 1 second late in the match or under attack.
        m_ThinkWait = new WaitForSeconds(currentBotData.ThinkInterval);
        m_ThinkWaitLastMinute = new WaitForSeconds(currentBotData.ThinkInterval / 2f);

        // Holds the bot back while the tutorial disables unit spawning.
        while (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial() && TutorialManager.Instance.DisableUnitSpawn)
        {
            yield return m_ThinkWait;
        }

        yield return new WaitForSeconds(UnityEngine.Random.Range(currentBotData.BattleStartDelayMin, currentBotData.BattleStartDelayMax));
        BotAI.NextUnitToSpawn(ref m_SpawnType, ref m_SpawnRank, ref m_SpawnLevel);

        CommandManager.CommandTypes command = CommandManager.CommandTypes.NONE;
        int commandRank = -1;
        Vector3 commandPos = Vector3.zero;

        while (this.matchStarted && !MatchManager.instance.resultSequence)
        {
            if (this.TutorialIsActive)
            {
                if (TutorialManager.Instance.TutorialPaused || TutorialManager.Instance.DisableUnitSpawn)
                {
                    yield return m_ThinkWait;
                    continue;
                }
            }

            float botManPower = MatchManager.instance.GetManPower(1);
            float botCommandPoints = MatchManager.instance.GetCommandPoints(1);
            int unitCost = CharacterManager.GetDeployCost(m_SpawnType);

            // A new command is requested every pass, whether or not the last one was deployed.
            BotAI.NextCommandToSpawn(ref command, ref commandRank, ref commandPos);

            CommandStat commandStats = CommandManager.GetCommandStats(command, commandRank);
            int commandCost = commandStats == null ? 0 : commandStats.DeployCost;

            bool hqInDanger = IsBotHQInDanger();
            if (command != CommandManager.CommandTypes.NONE && botCommandPoints >= commandCost)
            {
                MatchManager.instance.SpawnBotCommandAt(command, commandRank, commandPos);
            }
            else if (botManPower >= unitCost)
            {
                Vector3 spawnPosition = BotSquadSpawnPosition(hqInDanger);

                MatchManager.instance.SpawnBotAt(1, m_SpawnType, m_SpawnRank, m_SpawnLevel, spawnPosition);
                BotAI.NextUnitToSpawn(ref m_SpawnType, ref m_SpawnRank, ref m_SpawnLevel);

                float botThinkDelay = UnityEngine.Random.Range(currentBotData.SpawnCooldownMin, currentBotData.SpawnCooldownMax);
                // Example: a cooldown range of 4 to 6 seconds becomes 2 to 3 once supply is
                // doubled.
                botThinkDelay = (this._supplyDoubled ? botThinkDelay / 2f : botThinkDelay);
                yield return new WaitForSeconds(botThinkDelay);
            }

            yield return this._supplyDoubled || hqInDanger ? m_ThinkWaitLastMinute : m_ThinkWait;
        }
    }

    /// <summary>
    /// True when the bot HQ took damage within the last 5 seconds; that switches spawns to the HQ
    /// lane and shortens the think wait.
    /// </summary>
    [Server]
    private bool IsBotHQInDanger()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Boolean MatchManager::IsBotHQInDanger()' called on client");
            return false;
        }

        if (Building_HQ.team1 == null)
        {
            return false;
        }
        return Building_HQ.team1.TimeFromLastDamage < this._dangerTimeThreshold;
    }

    /// <summary>
    /// Reciprocal of the depot factor. Dividing by it in the manpower loop multiplies the regen by
    /// that factor.
    /// </summary>
    internal float ManPowerGainRateTime { get { return 1f / SupplyDepotCalculation(); } }

    /// <summary>
    /// Seconds per unit of manpower at the base regen rate.
    /// </summary>
    internal float ManPowerInTime { get { return 1f / GameConfig.BASE_SUPPLY_REGEN; } }

    [ServerCallback]
    private IEnumerator BaseManPowerGain()
    {
        if (!NetworkServer.active)
        {
            return null;
        }
        return BaseManPowerGainRoutine();
    }

    /// <summary>
    /// Per-frame regen for both teams using unscaled time, so time scale does not change the rate.
    /// Gain per frame is BASE_SUPPLY_REGEN times frame time times the depot factor; for example 0.5
    /// times 0.02 times 1.5 gives 0.015. AddManPower then doubles it when supply is doubled. The
    /// depot count is reset to 0 when the loop starts.
    /// </summary>
    private IEnumerator BaseManPowerGainRoutine()
    {
        SupplyDepot_Building.ActiveSupplyDepots = 0;
        while (matchStarted && !instance.resultSequence)
        {
            // The FTUE tutorial holds all regen until the tutorial turns resource generation on.
            if (TutorialFTUEIsActive && !TutorialManager.Instance.generateResources)
            {
                yield return null;
                continue;
            }

            this.AddManPower(0, GameConfig.BASE_SUPPLY_REGEN * Time.unscaledDeltaTime / ManPowerGainRateTime);
            this.AddManPower(1, GameConfig.BASE_SUPPLY_REGEN * Time.unscaledDeltaTime / ManPowerGainRateTime);            
            yield return null;
        }
        yield break;
    }

    /// <summary>
    /// Factor is 1 without stats or active depots, otherwise 1 plus depots divided by RateOfFire;
    /// for example 2 depots and RateOfFire 4 give 1.5. The count is shared, so both teams get the
    /// same factor.
    /// </summary>
    private float SupplyDepotCalculation()
    {
        if (SupplyDepot_Building.SupplyDepotStats == null || SupplyDepot_Building.ActiveSupplyDepots <= 0)
        {
            return 1f;
        }
        float rateOfFire = SupplyDepot_Building.SupplyDepotStats.RateOfFire;
        float gainRate = 1f + (float)SupplyDepot_Building.ActiveSupplyDepots / rateOfFire;
        return gainRate;
    }

    /// <summary>
    /// Records the spawned card for analytics, then requests the spawn on the server.
    /// </summary>
    public void SpawnBotAt(int playerIndex, CharacterManager.SquadTypes squadType, int rank, int level, Vector3 position)
    {
        AnalyticsEventSender.CardSpawned(false);
        CallCmdSpawnBotAt(playerIndex, squadType, rank, level, position);
    }

    /// <summary>
    /// The boss spawns on team 1's marker line at that marker's own Z, so Team1UnitSpawnPoint must
    /// be registered first.
    /// </summary>
    public void SpawnBoss(int playerIndex, CharacterManager.SquadTypes bossType, int rank, int level)
    {
        Vector3 position = Vector3.zero;
        position = this.TeamSquadSpawnPosition(1, this.Team1UnitSpawnPoint.transform.position);

        CallCmdSpawnBossAt(playerIndex, bossType, rank, level, position);
        AnalyticsEventSender.CardSpawned(false);
    }

    /// <summary>
    /// Creates the boss squad from the player prefab, facing +90 degrees yaw when X is at or below
    /// 0 and -90 otherwise. It is run by an added BotAI with no client authority, and its waypoint
    /// is team 0's HQ snapped to the navmesh. The boss costs no manpower. Team and index commands
    /// follow the spawn, so the object must already be spawned.
    /// </summary>
    [Command]
    public void CmdSpawnBossAt(int playerIndex, CharacterManager.SquadTypes bossType, int rank, int level, Vector3 position)
    {
        if (!NetworkServer.active)
        {
            return;
        }
        // Constant, so only the NetworkServer.Spawn branch below ever runs.
        const bool IS_BOT = true;

        Quaternion rotation = (position.x <= 0f) ? Quaternion.Euler(0f, 90f, 0f) : Quaternion.Euler(0f, -90f, 0f);
        GameObject squadObject = (GameObject)UnityEngine.Object.Instantiate((UnityEngine.Object)NGNetworkManager.instance.playerPrefab, position, rotation);
        squadObject.name = "BossSquad_" + bossType;
        squadObject.AddComponent<BotAI>();

        NetworkIdentity networkIdentity = squadObject.GetComponent<NetworkIdentity>();
        networkIdentity.localPlayerAuthority = false;

        Squad squad = squadObject.GetComponent<Squad>();
        squad.NetworkplayerIndex = playerIndex;
        squad.Network_team = playerIndex;
        squad.NetworkisBot = IS_BOT;
        squad.NetworkisBoss = true;
        squad.NetworkType = bossType;
        squad.NetworkRank = rank;
        squad.NetworkLevel = level;
        squad.WantedSpawnWaypointPosition = this.GetBotSquadWaypointPosition(position.z, true);

        UnityEngine.AI.NavMeshHit navMeshHit;
        if (UnityEngine.AI.NavMesh.SamplePosition(squad.WantedSpawnWaypointPosition, out navMeshHit, 50f, -1))
        {
            squad.WantedSpawnWaypointPosition = navMeshHit.position;
        }

        if (IS_BOT)
        {
            NetworkServer.Spawn(squadObject);
        }
        else
        {
            NetworkServer.SpawnWithClientAuthority(squadObject, base.connectionToServer);
        }

        squad.CallCmdTeamChange(playerIndex);
        squad.CallCmdIndexChange(playerIndex);
        
    }

    /// <summary>
    /// Creates a bot unit after charging its deploy cost. Outside the FTUE tutorial a team that
    /// cannot pay gets nothing; in the tutorial the spawn goes ahead and the charge clamps manpower
    /// at 0. The waypoint is a few units ahead in Z, and each unit adds one command point when this
    /// manager has authority.
    /// </summary>
    [Command]
	public void CmdSpawnBotAt(int playerIndex, CharacterManager.SquadTypes squadType, int rank, int level, Vector3 position)
	{
		if (!NetworkServer.active)
		{
			return;
		}

        const bool IS_BOT = true;

        int deployCost = CharacterManager.GetDeployCost(squadType);
        if (GetManPower(playerIndex) < deployCost && !TutorialFTUEIsActive)
        {
            return;
        }
        RemoveManPower(playerIndex, deployCost);



		Quaternion rotation = (position.x <= 0f) ? Quaternion.Euler(0f, 90f, 0f) : Quaternion.Euler(0f, -90f, 0f);
		GameObject squadObject = (GameObject)UnityEngine.Object.Instantiate((UnityEngine.Object)NGNetworkManager.instance.playerPrefab, position, rotation);
		squadObject.name = "BotSquad_" + squadType;
        squadObject.AddComponent<BotAI>();

		NetworkIdentity networkIdentity = squadObject.GetComponent<NetworkIdentity>();
		networkIdentity.localPlayerAuthority = false;

		Squad squad = squadObject.GetComponent<Squad>();
		squad.NetworkplayerIndex = playerIndex;
		squad.Network_team = playerIndex;
		squad.NetworkisBot = IS_BOT;

        squad.NetworkType = squadType;
		squad.NetworkRank = rank;
		squad.NetworkLevel = level;
        squad.WantedSpawnWaypointPosition = this.GetBotSquadWaypointPosition(position.z);

        UnityEngine.AI.NavMeshHit navMeshHit;
        if (UnityEngine.AI.NavMesh.SamplePosition(squad.WantedSpawnWaypointPosition, out navMeshHit, 50f, -1))
        {
            squad.WantedSpawnWaypointPosition = navMeshHit.position;
        }

        if (IS_BOT)
        {
            NetworkServer.Spawn(squadObject);
        }
        else
        {
            NetworkServer.SpawnWithClientAuthority(squadObject, base.connectionToServer);
        }

        squad.CallCmdTeamChange(playerIndex);
		squad.CallCmdIndexChange(playerIndex);

        // Example: a bot at 3.5 command points goes to 4.5, and one at 4.5 is capped at 5.
        if (MatchManager.instance && MatchManager.instance.hasAuthority)
        {
            instance.AddCommandPoints(playerIndex, 1f);
        }        
    }

    /// <summary>
    /// Records the card for analytics, then asks the server to deploy the command.
    /// </summary>
    public void SpawnBotCommandAt(CommandManager.CommandTypes commandType, int level, Vector3 position)
    {
        AnalyticsEventSender.CardSpawned(false);
        CallCmdSpawnBotCommandAt(commandType, level, position);
    }

    /// <summary>
    /// Deploys a support command for team 1 only. Unknown command stats or too few command points
    /// cancel it before anything is spent. The rank is looked up from the command type, and no
    /// BotAI component is added.
    /// </summary>
    [Command]
	public void CmdSpawnBotCommandAt(CommandManager.CommandTypes commandType, int level, Vector3 position)
	{
		if (!NetworkServer.active)
		{
			return;
		}
        
        int commandCost = 0;
        int playerIndex = 1;
        CommandModule.CommandStat stats = CommandModule.CommandManager.GetCommandStats(commandType, level);
        if (stats == null)
        {
            return;
        }
        commandCost = stats.DeployCost;
        
        if (instance.GetCommandPoints(playerIndex) < commandCost)
        {
            return;
        }

        instance.RemoveCommandPoints(playerIndex, commandCost);



		Quaternion rotation = (position.x <= 0f) ? Quaternion.Euler(0f, 90f, 0f) : Quaternion.Euler(0f, -90f, 0f);
		GameObject squadObject = (GameObject)UnityEngine.Object.Instantiate((UnityEngine.Object)NGNetworkManager.instance.playerPrefab, position, rotation);
		squadObject.name = "BotCommand_" + (int)commandType;

		NetworkIdentity networkIdentity = squadObject.GetComponent<NetworkIdentity>();
		networkIdentity.localPlayerAuthority = false;

		Squad squad = squadObject.GetComponent<Squad>();
		squad.NetworkCommandType = commandType;
		squad.NetworkRank = CommandManager.GetRank(commandType);
		squad.NetworkLevel = level;
		squad.NetworkplayerIndex = playerIndex;
		squad.Network_team = playerIndex;
		squad.NetworkisBot = true;

		NetworkServer.Spawn(squadObject);

		squad.CallCmdTeamChange(playerIndex);
		squad.CallCmdIndexChange(playerIndex);
	}

	/// <summary>
	/// Bosses walk to team 0's HQ, or to the origin without one. Units get a point at X 0 with Z 0
	/// to 5 ahead of their spawn Z, snapped to the navmesh; for example spawn Z 10 and random 0.4
	/// give Z 12.
	/// </summary>
	[Server]
    private Vector3 GetBotSquadWaypointPosition(float spawnPosZ, bool isBoss = false)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'UnityEngine.Vector3 MatchManager::GetBotSquadWaypointPosition(System.Single,System.Boolean)' called on client");
            return default(Vector3);
        }
        if(isBoss)
        {
            return Building_HQ.team0 != null ? Building_HQ.team0.cachedTransform.position : Vector3.zero;
        }
		Vector3 waypoint = new Vector3(0f, 0f, UnityEngine.Random.value * 5f + spawnPosZ);
		UnityEngine.AI.NavMeshHit navMeshHit;
		if (UnityEngine.AI.NavMesh.SamplePosition(waypoint, out navMeshHit, 50f, -1))
		{
			waypoint = navMeshHit.position;
		}
		return waypoint;
	}

	private Transform GetStartPosition()
	{
		return base.transform;
	}


    /// <summary>
    /// Hook for team 0 command points. The equality check skips repeats: on the host the setter
    /// calls this before storing, and clients call it from OnDeserialize. The HUD refreshes only
    /// for a team 0 player and shows whole points, so 2.9 displays as 2.
    /// </summary>
    private void OnTeam0CommandPointsChange(float value)
    {
        if (this.team0commandPoints == value)
        {
            return;
        }
        this.Networkteam0commandPoints = value;
        if (Squad.playerInstance != null && Squad.playerInstance.team == 0 && BattleHUD.Instance != null)
        {
            BattleHUD.Instance.RefreshCurrentCommandPoints((int)this.team0commandPoints);
        }
    }

    /// <summary>
    /// Team 1 counterpart of the team 0 command point hook.
    /// </summary>
    private void OnTeam1CommandPointsChange(float value)
    {
        if (this.team1commandPoints == value)
        {
            return;
        }
        this.Networkteam1commandPoints = value;
        if (Squad.playerInstance != null && Squad.playerInstance.team == 1 && BattleHUD.Instance != null)
        {
            BattleHUD.Instance.RefreshCurrentCommandPoints((int)this.team1commandPoints);
        }
    }

    /// <summary>
    /// Hook for team 0 manpower. It stores the value, tells manPowerChanged listeners and refreshes
    /// the HUD for a team 0 player, unlike command points keeping the fractional value.
    /// </summary>
    private void OnTeam0ManPower(float value)
    {
        if (this.team0manpower == value)
        {
            return;
        }


		this.Networkteam0manpower = value;
		if (this.manPowerChanged != null)
		{
			this.manPowerChanged(0, value);
		}
        if (Squad.playerInstance != null && Squad.playerInstance.team == 0 && BattleHUD.Instance != null)
        {
            BattleHUD.Instance.RefreshCurrentManpower(this.team0manpower);
        }
    }

    /// <summary>
    /// Team 1 counterpart of the team 0 manpower hook.
    /// </summary>
    private void OnTeam1ManPower(float value)
    {
        if (this.team1manpower == value)
        {
            return;
        }
        this.Networkteam1manpower = value;
        if (this.manPowerChanged != null)
        {
            this.manPowerChanged(1, value);
        }
        if (Squad.playerInstance != null && Squad.playerInstance.team == 1 && BattleHUD.Instance != null)
        {
            BattleHUD.Instance.RefreshCurrentManpower(this.team1manpower);
        }
    }

    /// <summary>
    /// Stores the officer and picks the portrait by side: a team 0 player sees their own portrait
    /// refreshed, anyone else sees the opponent portrait of this type. It has no equality check, so
    /// repeats redraw.
    /// </summary>
    private void Team0OfficerChanged(int officerIndex)
    {
        this.NetworkTeam0Officer = officerIndex;
        if (BattleHUD.Instance != null && Squad.playerInstance != null)
        {
            if (Squad.playerInstance.team == 0)
            {
                BattleHUD.Instance.ShowPlayerOfficerPortrait();
            }
            else
            {
                BattleHUD.Instance.ShowOpponentOfficerPortrait((Officer.OfficerType)officerIndex);
            }
        }
    }

    /// <summary>
    /// Team 1 counterpart of the team 0 officer hook.
    /// </summary>
    private void Team1OfficerChanged(int officerIndex)
    {
        this.NetworkTeam1Officer = officerIndex;
        if (BattleHUD.Instance != null && Squad.playerInstance != null)
        {
            if (Squad.playerInstance.team == 1)
            {
                BattleHUD.Instance.ShowPlayerOfficerPortrait();
            }
            else
            {
                BattleHUD.Instance.ShowOpponentOfficerPortrait((Officer.OfficerType)officerIndex);
            }
        }
    }

    /// <summary>
    /// Seeds match resources on the server. Campaign data first replaces the starting scores. The
    /// FTUE tutorial uses fixed manpower 4 and 1, command points 1 and 0 and scores of 1. Otherwise
    /// both teams get the configured PVP starting supply and command points and their starting
    /// scores. Names, XP and officers always come from the static init values.
    /// </summary>
    internal void InitPoints()
    {
        if (m_CampaignBattleData != null)
        {
            m_InitialTeam0Points = m_CampaignBattleData.PlayerPoints;
            m_InitialTeam1Points = m_CampaignBattleData.EnemyPoints;
        }

        if (TutorialFTUEIsActive)
        {
            Networkteam0manpower = 4;
            Networkteam1manpower = 1;
            Networkteam0commandPoints = 1;
            Networkteam1commandPoints = 0;
            Networkteam0score = 1;
            Networkteam1score = 1;
        }
        else
        {
            this.Networkteam0manpower = this.Networkteam1manpower = GameConfig.GetConfigValue("PVP_START_SUPPLY", 4);
            this.Networkteam0commandPoints = this.Networkteam1commandPoints = GameConfig.GetConfigValue("PVP_START_COMMANDPOINTS", 1);
            this.Networkteam0score = (int)this.m_InitialTeam0Points;
            this.Networkteam1score = (int)this.m_InitialTeam1Points;
        }
        this.Networkteam0name = MatchManager.initname0;
        this.Networkteam1name = MatchManager.initname1;
        this.Networkteam0xp = MatchManager.initxp0;
        this.Networkteam1xp = MatchManager.initxp1;
        this.NetworkTeam0Officer = MatchManager.InitOfficer0;
        this.NetworkTeam1Officer = MatchManager.InitOfficer1;
    }

    /// <summary>
    /// Hook storing team 0's name, then reporting both names.
    /// </summary>
    private void Name0Changed(string str)
    {
        this.Networkteam0name = str;
		if (MatchManager.onNamesChanged != null)
		{
			MatchManager.onNamesChanged(this.team0name, this.team1name);
		}
    }

    /// <summary>
    /// Hook storing team 1's name, then reporting both names.
    /// </summary>
    private void Name1Changed(string str)
    {
        this.Networkteam1name = str;
		if (MatchManager.onNamesChanged != null)
		{
			MatchManager.onNamesChanged(this.team0name, this.team1name);
		}
    }

    /// <summary>
    /// Hook storing team 0's XP, then reporting both teams' ranks.
    /// </summary>
    private void XP0Changed(int xp)
    {
        this.Networkteam0xp = xp;
		if (MatchManager.onRanksChanged != null)
		{
			MatchManager.onRanksChanged(ProfileManager.GetRankForXP(this.team0xp), ProfileManager.GetRankForXP(this.team1xp));
		}
    }

    /// <summary>
    /// Hook storing team 1's XP, then reporting both teams' ranks.
    /// </summary>
    private void XP1Changed(int xp)
    {
        this.Networkteam1xp = xp;
		if (MatchManager.onRanksChanged != null)
		{
			MatchManager.onRanksChanged(ProfileManager.GetRankForXP(this.team0xp), ProfileManager.GetRankForXP(this.team1xp));
		}
    }

    /// <summary>
    /// Any team other than 0 reads team 1's name.
    /// </summary>
    internal string GetTeamName(int team)
    {
        return (team != 0) ? this.team1name : this.team0name;
    }

    /// <summary>
    /// Empty names are ignored; any team other than 0 writes team 1's name.
    /// </summary>
    [Command]
    internal void CmdSetTeamName(int team, string name)
    {
        if (!(name == string.Empty))
        {
            if (team == 0)
            {
                this.Networkteam0name = name;
            }
            else
            {
                this.Networkteam1name = name;
            }
        }
    }

    /// <summary>
    /// XP of zero or less is ignored; any team other than 0 writes team 1's XP.
    /// </summary>
    [Command]
    internal void CmdSetTeamXP(int team, int xp)
    {
        if (xp <= 0)
        {
            return;
        }

        if (team == 0)
        {
            this.Networkteam0xp = xp;
        }
        else
        {
            this.Networkteam1xp = xp;
        }
    }

    internal int GetTeamPoints(int team)
    {
        return (team != 0) ? this.team1score : this.team0score;
    }

    internal void AddTeamPoints(int team, int amount)
    {
    }

    /// <summary>
    /// The score side goes through AddTeamPoints, which leaves scores unchanged here, so the
    /// visible effect is the same team gaining CAPTURE_POINT_GENERATION manpower.
    /// </summary>
    internal void RemoveTeamPoints(int team, int amount)
    {
        this.AddTeamPoints(team, -amount);
        this.AddManPower(team, GameConfig.CAPTURE_POINT_GENERATION);
    }

    /// <summary>
    /// Any team other than 0 reads team 1's manpower.
    /// </summary>
    internal float GetManPower(int team)
    {
        return (team != 0) ? this.team1manpower : this.team0manpower;
    }

    /// <summary>
    /// Positive amounts double while supply is doubled, negative amounts never do. The result is
    /// clamped to 0 through BASE_SUPPLY_CAP. In the FTUE tutorial nothing changes while paused or
    /// before resource generation is on, deploy charges included. Example: 3 plus 1.5 doubled gives
    /// 6; 3 minus 4 clamps to 0.
    /// </summary>
    [Server]
    internal void AddManPower(int team, float amount)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MatchManager::AddManPower(System.Int32,System.Single)' called on client");
            return;
        }

        if (TutorialFTUEIsActive)
        {
            if (TutorialManager.Instance.TutorialPaused)
            {
                return;
            }

            if (TutorialManager.Instance.generateResources)
            {
                if (team == 0)
                {
                    this.Networkteam0manpower = this.team0manpower + ((amount >= 0f) ? (this._supplyDoubled ? (amount * 2f) : amount) : amount);
                    this.Networkteam0manpower = Mathf.Clamp(this.team0manpower, 0f, GameConfig.BASE_SUPPLY_CAP);
                    this.Networkteam0manpower = Mathf.Max(0f, this.team0manpower);
                }
                else
                {
                    this.Networkteam1manpower = this.team1manpower + ((amount >= 0f) ? (this._supplyDoubled ? (amount * 2f) : amount) : amount);
                    this.Networkteam1manpower = Mathf.Clamp(this.team1manpower, 0f, GameConfig.BASE_SUPPLY_CAP);
                    this.Networkteam1manpower = Mathf.Max(0f, this.team1manpower);
                }
            }
        }
        else
        {
            if (team == 0)
            {
                this.Networkteam0manpower = this.team0manpower + ((amount >= 0f) ? (this._supplyDoubled ? (amount * 2f) : amount) : amount);
                this.Networkteam0manpower = Mathf.Clamp(this.team0manpower, 0f, GameConfig.BASE_SUPPLY_CAP);
                this.Networkteam0manpower = Mathf.Max(0f, this.team0manpower);
            }
            else
            {
                this.Networkteam1manpower = this.team1manpower + ((amount >= 0f) ? (this._supplyDoubled ? (amount * 2f) : amount) : amount);
                this.Networkteam1manpower = Mathf.Clamp(this.team1manpower, 0f, GameConfig.BASE_SUPPLY_CAP);
                this.Networkteam1manpower = Mathf.Max(0f, this.team1manpower);
            }
        }
    }

    /// <summary>
    /// Spends manpower as a negative gain, so it is never doubled and cannot go below 0.
    /// </summary>
    [Server]
    internal void RemoveManPower(int team, int amount)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MatchManager::RemoveManPower(System.Int32,System.Int32)' called on client");
            return;
        }
        this.AddManPower(team, (float)(-(float)amount));
    }

    /// <summary>
    /// Any team other than 0 reads team 1's command points.
    /// </summary>
    internal float GetCommandPoints(int team)
    {
        return (team != 0) ? this.team1commandPoints : this.team0commandPoints;
    }

    /// <summary>
    /// Keeps command points between 0 and 5; for example 4.5 plus 1 gives 5.
    /// </summary>
    [Server]
    internal void AddCommandPoints(int team, float amount)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MatchManager::AddCommandPoints(System.Int32,System.Single)' called on client");
            return;
        }
        if (team == 0)
        {
            this.Networkteam0commandPoints = this.team0commandPoints + amount;
            this.Networkteam0commandPoints = Mathf.Clamp(this.team0commandPoints, 0f, 5f);
        }
        else
        {
            this.Networkteam1commandPoints = this.team1commandPoints + amount;
            this.Networkteam1commandPoints = Mathf.Clamp(this.team1commandPoints, 0f, 5f);
        }
    }

    /// <summary>
    /// Spends command points as a negative add, clamped at 0.
    /// </summary>
    [Server]
    internal void RemoveCommandPoints(int team, int amount)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MatchManager::RemoveCommandPoints(System.Int32,System.Int32)' called on client");
            return;
        }
        this.AddCommandPoints(team, (float)(-(float)amount));
    }

    /// <summary>
    /// Starts the result sequence and the delayed results request.
    /// </summary>
    internal void ForceEndMatch()
    {
        this.resultSequence = true;
        base.StartCoroutine(this.BackDelegateDelay());
    }

    /// <summary>
    /// Zeroes the score of the team opposite the local player: a team 0 player zeroes team 1, and
    /// any other case, including no local squad, zeroes team 0.
    /// </summary>
    internal void WinMatch()
    {
        if (Squad.playerInstance != null && Squad.playerInstance.team == 0)
        {
            this.Networkteam1score = 0;
        }
        else
        {
            this.Networkteam0score = 0;
        }
        this.ForceEndMatch();
    }

    /// <summary>
    /// Zeroes the local player's own score by the same team rule, then ends the match.
    /// </summary>
    internal void LoseMatch()
    {
        if (Squad.playerInstance != null && Squad.playerInstance.team == 0)
        {
            this.Networkteam0score = 0;
        }
        else
        {
            this.Networkteam1score = 0;
        }
        this.ForceEndMatch();
    }

    /// <summary>
    /// The host keeps its server running; only pure clients disconnect.
    /// </summary>
    public void Disconnect()
    {
        if (base.isServer)
            return;

        Debug.Log("Disconnecting from host");
        NGNetworkManager.instance.DisconnectClientClbk();
    }

    /// <summary>
    /// With compare true, returns the first entry whose player_id equals the id; with compare
    /// false, the first entry whose id differs, which is the opponent in a two-player list. Returns
    /// null when the array is missing or has no match.
    /// </summary>
    private JSONObject GetMyStatsFromJson(string _myId, JSONObject json, bool compare)
    {
        if (json != null && !json.IsNull && json.IsArray)
        {
            for (int i = 0; i < json.Count; i++)
            {
                string strid = json[i].GetString("player_id", string.Empty);
                // Reads as (CompareTo == 0) == compare, so one loop serves both the match and
                // non-match search.
                if (strid.CompareTo(_myId) == 0 == compare)
                {
                    return json[i];
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Client handler for the backend's results. It works out whether the local player won, applies
    /// the reward amounts to the profile, shows the battle-over screen, sends analytics, updates
    /// daily operations, achievements and social actions, and finally ends the match. Tutorial
    /// matches stop right after the battle-over screen.
    /// </summary>
    [ClientRpc]
    public void RpcDoAfterBattle(NetworkInstanceId winnerInstanceId, string json, MatchAnalyticsData requiredData)
    {
        JSONObject battleData = new JSONObject(json);
        if(battleData == null)
        {
            Debug.LogError("*** MatchManager.RpcDoAfterBattle: battleData Is Null");
        }

        JSONObject winnerResult = battleData.GetField("winner");
        JSONObject loserResult = battleData.GetField("loser");
        JSONObject loserStats = battleData.GetField("loserStats");
        JSONObject winnerStats = battleData.GetField("winnerStats");
        JSONObject playersStats = battleData.GetField("players_stats");
        // Live event data in the reply goes to the event manager as the whole JSON string.
        if (battleData.HasField("eventData") && LiveEventManager.IsAlive())
        {
            LiveEventManager.Instance.OnActiveEventReceived(json);
        }

        NetworkInstanceId myInstanceId = NetworkInstanceId.Invalid;
        if (Squad.playerInstance != null)
        {
            myInstanceId = Squad.playerInstance.netId;
        }
        else
        {
            Debug.LogError("*** MatchManager.RpcDoAfterBattle: Squad.playerInstance Is Null");
        }
        // The local player wins only when the winner id is valid and equals the local squad's
        // network id; a tie or a missing squad counts as not winning.
        bool isWinner = winnerInstanceId != NetworkInstanceId.Invalid && myInstanceId == winnerInstanceId;

        int winnerTeam = 0;
        JSONObject myStatsFromJson = this.GetMyStatsFromJson(ProfileManager.m_PlayerId, playersStats, true);
        JSONObject opponentStatsFromJson = this.GetMyStatsFromJson(ProfileManager.m_PlayerId, playersStats, false);
        bool rankedGame = (NGNetworkManager.instance._matchCategory == MatchCategory.RankedMatch || NGNetworkManager.instance._matchCategory == MatchCategory.RankedBotMatch);
        // Winner path: ranked non-friendly winners in a company refresh the company chest
        // progress, then rewards are applied.
        if (isWinner)
        {
            winnerTeam = Squad.playerInstance.team;
            if (!MatchManager.FriendlyPvP)
            {
                if (rankedGame && !string.IsNullOrEmpty(ProfileManager.m_clanId) && CompanyModule.CompanyMenu.Instance != null && CompanyModule.CompanyMenu.Instance.CompanyInfoPanel != null)
                {
                    CompanyMenu.Instance.CompanyInfoPanel.UpdateCompanyChestProgress();
                }
            }
            // Stores this match's gold, keys, XP and medals and adds them to the profile totals.
            // Bot rank keeps its current value when the reply omits it.
            if (winnerResult != null && !winnerResult.IsNull)
            {
                ProfileManager.m_LastResultGold = winnerResult.GetInt("gold", 0);
                ProfileManager.m_LastResultSilverKeys = winnerResult.GetInt("silver_keys", 0);
                ProfileManager.m_LastResultGoldenKeys = winnerResult.GetInt("golden_keys", 0);
                ProfileManager.m_LastResultXP = winnerResult.GetInt("xp", 0);
                ProfileManager.m_LastResultMedals = winnerResult.GetInt("Medals", 0);
                ProfileManager.m_PlayerGold += winnerResult.GetInt("gold", 0);
                ProfileManager.m_PlayerGoldenKeys += winnerResult.GetInt("golden_keys", 0);
                ProfileManager.m_PlayerSilverKeys += winnerResult.GetInt("silver_keys", 0);
                ProfileManager.m_PlayerMedals += winnerResult.GetInt("Medals", 0);
                ProfileManager.m_PlayerXP += winnerResult.GetInt("xp", 0);
                ProfileManager.BotRank = winnerResult.GetInt("bot_rank", ProfileManager.BotRank);
                if (winnerResult.HasField("DemotionCounter"))
                {
                    ProfileManager.m_DemotionFailSafeCounter = winnerResult.GetInt("DemotionCounter", 0);
                }
                // Progress going up counts toward an achievement; two specific progress values
                // also send tutorial step events while the tutorial is unfinished.
                if (winnerResult.HasField("campaign_progress"))
                {
                    int previousCampaignProgress = ProfileManager.m_CampaignProgress;
                    ProfileManager.m_CampaignProgress = winnerResult.GetInt("campaign_progress", 0);
                    if (ProfileManager.m_CampaignProgress > previousCampaignProgress)
                    {
                        ProfileManager.Instance.UpdateAchievementProgress(ProfileManager.ACHIEVEMENT_ID.DISTINGUISHED, 1f);
                        if (!ProfileManager.m_TutorialCompleted)
                        {
                            if (ProfileManager.m_CampaignProgress == 1010)
                            {
                                AnalyticsEventSender.SendTutorialStepEvent("Third battle victory", 18, 13);
                            }
                            else if (ProfileManager.m_CampaignProgress == 1020)
                            {
                                AnalyticsEventSender.SendTutorialStepEvent("Fourth battle victory", 18, 21);
                            }
                        }
                    }
                }
            }
            if (myStatsFromJson)
            {
                float hqHealth = myStatsFromJson.GetFloat("HQ_Health", 0f);
                float hqMaxHealth = myStatsFromJson.GetFloat("HQ_Maxhealth", 0f);
                // Win with the own HQ below 10% of its maximum; for example 90 of 1000 qualifies.
                if (hqHealth < hqMaxHealth * 0.1f)
                {
                    ProfileManager.Instance.UpdateAchievementProgress(ProfileManager.ACHIEVEMENT_ID.CLOSE_CALL, 1f);
                }
            }
        }
        else
        {
            // Loser path picks the winning team for the screen. Both HQs alive uses the section
            // owner, which is -1 when the sections are split. Otherwise it uses the team 0 HQ when
            // it belongs to the other side, then team 1's HQ when no assassination target is set,
            // and finally the assassination target's squad team.
            if (Building_HQ.team0 && Building_HQ.team1 && Building_HQ.team0.isAlive && Building_HQ.team1.isAlive)
            {
                winnerTeam = this.NMLOwnerTeam;
            }
            else if (Building_HQ.team0 && Building_HQ.team0.team != Squad.playerInstance.team)
            {
                winnerTeam = Building_HQ.team0.team;
            }
            else if (null == MatchManager.instance.AssassinationTarget && Building_HQ.team1 && Building_HQ.team1.team != Squad.playerInstance.team)
            {
                winnerTeam = Building_HQ.team1.team;
            }
            else if (MatchManager.instance.AssassinationTarget != null)
            {
                Character targetCharacter = MatchManager.instance.AssassinationTarget.GetComponent<Character>();
                if (targetCharacter != null)
                {
                    winnerTeam = targetCharacter.squad.team;
                }
            }
            // Same reward application as the winner path, with no achievement for campaign
            // progress.
            if (loserResult != null && !loserResult.IsNull)
            {
                ProfileManager.m_LastResultGold = loserResult.GetInt("gold", 0);
                ProfileManager.m_LastResultSilverKeys = loserResult.GetInt("silver_keys", 0);
                ProfileManager.m_LastResultGoldenKeys = loserResult.GetInt("golden_keys", 0);
                ProfileManager.m_LastResultXP = loserResult.GetInt("xp", 0);
                ProfileManager.m_LastResultMedals = loserResult.GetInt("Medals", 0);
                ProfileManager.m_PlayerGold += loserResult.GetInt("gold", 0);
                ProfileManager.m_PlayerGoldenKeys += loserResult.GetInt("golden_keys", 0);
                ProfileManager.m_PlayerSilverKeys += loserResult.GetInt("silver_keys", 0);
                ProfileManager.m_PlayerMedals += loserResult.GetInt("Medals", 0);
                ProfileManager.m_PlayerXP += loserResult.GetInt("xp", 0);
                ProfileManager.BotRank = loserResult.GetInt("bot_rank", ProfileManager.BotRank);
                if (loserResult.HasField("DemotionCounter"))
                {
                    ProfileManager.m_DemotionFailSafeCounter = loserResult.GetInt("DemotionCounter", 0);
                }
                if (loserResult.HasField("campaign_progress"))
                {
                    ProfileManager.m_CampaignProgress = loserResult.GetInt("campaign_progress", 0);
                }
            }
        }
        DragDropRoot.instance.ClearAll();
        // The battle-over screen names the opposing team and shows its officer only when both
        // officers are set.
        int team = (Squad.playerInstance ==null) ? 0 : Squad.playerInstance.team;
        string teamName = (team == 0) ? this.team1name : this.team0name;
        Officer.OfficerType officerType = Officer.OfficerType.NONE;
        if (Team1Officer != -1 && Team0Officer != -1)
        {
            officerType = (Officer.OfficerType)((team == 0) ? this.Team1Officer : this.Team0Officer);
        }
        // Tutorial matches finish here, which also skips the analytics, daily operations, BotAI
        // reset and EndMatch below.
        if (NGNetworkManager.instance._matchCategory == MatchCategory.Tutorial)
        {
            if (TutorialFTUEIsActive && TutorialManager.Instance.CurrentTutorial != null)
            {
                TutorialManager.Instance.CurrentTutorial.ForceEndTutorial();
            }
            ProfileManager.m_TutorialFirstBattleCompleted = true;
            GUIManager.instance.ShowBattleOver(winnerTeam, teamName, officerType);
            return;
        }
        GUIManager.instance.ShowBattleOver(winnerTeam, teamName, officerType);
        // Non-friendly matches recompute rank from the new XP, count the win or loss and send a
        // level-up event when the rank rose.
        if (!MatchManager.FriendlyPvP)
        {
            int playerRank = ProfileManager.m_PlayerRank;
            int rankForXP = ProfileManager.GetRankForXP(ProfileManager.m_PlayerXP);
            ProfileManager.m_PlayerRank = rankForXP;
            ProfileManager.MatchesLost += ((!isWinner) ? 1 : 0);
            ProfileManager.MatchesWon += ((!isWinner) ? 0 : 1);
            if (rankForXP > playerRank)
            {
                ProfileManager.SendLevelUpEvent(rankForXP);
            }
            ProfileManager.m_PromotionResult = ProfileManager.PROMOTION_RESULT.NONE;

            string orderId = (NGNetworkManager.instance._matchCategory != MatchCategory.CampaignMatch) ? "Match reward" : "Campaign reward";
            AnalyticsEventSender.SendIAPEvent(orderId, "TRADE", string.Empty, string.Empty, new IAPProductCurrency("GRIND", "Gold", ProfileManager.m_LastResultGold, 0.0), new IAPProductCurrency("PREMIUM", "Gold key", ProfileManager.m_LastResultGoldenKeys, 0.0), new IAPProductCurrency("PREMIUM_GRIND", "Silver key", ProfileManager.m_LastResultSilverKeys, 0.0), null, null, null, null, null, null, null);
            string matchId = requiredData.MatchId;
            bool firstCampaignPlay = false;
            string missionId = "PVP";
            if (MatchManager.m_CampaignBattleData != null)
            {
                // A campaign battle counts as a first play until its Campaign key exists in
                // PlayerPrefs; the key is written only after the summary event.
                firstCampaignPlay = (PlayerPrefs.HasKey("Campaign" + MatchManager.m_CampaignBattleData.BattleIndex) == false);
                missionId = "Campaign_" + MatchManager.m_CampaignBattleData.BattleIndex.ToString("000000");
            }
            int playerIndex = Squad.playerInstance.team;
            int summaryFriendlyBaseHP = 0;
            if (playerIndex == 0)
            {
                summaryFriendlyBaseHP = ((Building_HQ.team0 != null) ? ((int)Building_HQ.team0.health) : 0);
            }
            else if (playerIndex == 1)
            {
                summaryFriendlyBaseHP = ((Building_HQ.team1 != null) ? ((int)Building_HQ.team1.health) : 0);
            }
            string opponentId = (playerIndex != 0) ? requiredData.Team_0_Id : requiredData.Team_1_Id;
            int opponentMedals = (playerIndex != 0) ? requiredData.Team_0_Medals : requiredData.Team_1_Medals;
            int opponentBaseHP = (playerIndex != 0) ? requiredData.Team_0_HQHealth : requiredData.Team_1_HQHealth;
            int nmlcurrentLeftSectionOwner = requiredData.NMLLeftSectionOwnerTeam;
            int nmlcurrentRightSectionOwner = requiredData.NMLRightSectionOwnerTeam;
            string summaryLeftSectionStatus = "NEUTRAL";
            string summaryRightSectionStatus = "NEUTRAL";
            // A team 1 player sees the sections from the other side, so left and right swap. For
            // example, a team 1 player with the left section owned by 1 and the right by 0 reports
            // left OPPONENT and right PLAYER.
            if (playerIndex == 0)
            {
                summaryLeftSectionStatus = ((nmlcurrentLeftSectionOwner != -1) ? ((nmlcurrentLeftSectionOwner != 0) ? "OPPONENT" : "PLAYER") : "NEUTRAL");
                summaryRightSectionStatus = ((nmlcurrentRightSectionOwner != -1) ? ((nmlcurrentRightSectionOwner != 0) ? "OPPONENT" : "PLAYER") : "NEUTRAL");
            }
            else if (playerIndex == 1)
            {
                summaryLeftSectionStatus = ((nmlcurrentRightSectionOwner != -1) ? ((nmlcurrentRightSectionOwner != 1) ? "OPPONENT" : "PLAYER") : "NEUTRAL");
                summaryRightSectionStatus = ((nmlcurrentLeftSectionOwner != -1) ? ((nmlcurrentLeftSectionOwner != 1) ? "OPPONENT" : "PLAYER") : "NEUTRAL");
            }
            // Outcome is DRAW when the winning team is -1, otherwise WON or LOST from this
            // client's view.
            AnalyticsEventSender.MatchSummaryParameters evParams = new AnalyticsEventSender.MatchSummaryParameters
            {
                CurrentOfficer = "NONE",
                CurrentOfficerLevel = 0,
                DeckID = "0",
                FinalHeroHealth = summaryFriendlyBaseHP,
                GrindCurrencyBalance = ProfileManager.m_PlayerGold,
                GrindCurrencyEarned = ProfileManager.m_LastResultGold,
                GroupName = (string.IsNullOrEmpty(ProfileManager.m_clanId) ? "NONE" : ProfileManager.m_clanId),
                IsTutorial = (NGNetworkManager.instance._matchCategory == MatchCategory.Tutorial),
                ItemsEarned = ProfileManager.m_LastResultSilverKeys + ProfileManager.m_LastResultGoldenKeys,
                MatchID = matchId,
                MissionID = missionId,
                MissionName = "N/A",
                MissionType = NGNetworkManager.instance._matchCategory.ToString(),
                Mmr = ProfileManager.m_PlayerMedals,
                OpponentID = opponentId,
                OpponentMMR = opponentMedals,
                Outcome = (winnerTeam != -1) ? ((!isWinner) ? "LOST" : "WON") : "DRAW",
                PremiumCurrencyBalance = ProfileManager.m_PlayerGoldenKeys,
                PremiumCurrencyEarned = ProfileManager.m_LastResultGoldenKeys,
                Score = ProfileManager.m_LastResultMedals,
                UserLevel = ProfileManager.m_PlayerRank,
                UserScore = ProfileManager.m_PlayerMedals,
                UserXP = ProfileManager.m_PlayerXP,
                FuelBalance = (StaminaManager.instance != null) ? StaminaManager.instance.currentStaminaAmount : 0,
                SilverKeyBalance = ProfileManager.m_PlayerSilverKeys,
                GoldKeyBalance = ProfileManager.m_PlayerGoldenKeys,
                SilverKeysEarned = ProfileManager.m_LastResultSilverKeys,
                GoldKeysEarned = ProfileManager.m_LastResultGoldenKeys,
                NMLLeftStatus = summaryLeftSectionStatus,
                NMLRightStatus = summaryRightSectionStatus,
                EnemyHQHealth = opponentBaseHP,
                TimeRemaining = requiredData.MatchTimeRemaining
            };
            AnalyticsEventSender.SendBattleEndEvent(evParams);
            if (firstCampaignPlay)
            {
                PlayerPrefs.SetInt("Campaign" + MatchManager.m_CampaignBattleData.BattleIndex, 1);
            }            
            // A loss cancels a pending rating prompt.
            if (ProfileManager.AskToRate && !isWinner)
            {
                ProfileManager.AskToRate = false;
            }
            // Ranked wins count toward the victor achievement. Other modes can grant the campaign
            // battle's own achievement, three of which are also reported to the platform's social
            // achievements at 100 percent.
            if (NGNetworkManager.instance._matchCategory == MatchCategory.RankedMatch || NGNetworkManager.instance._matchCategory == MatchCategory.RankedBotMatch)
            {
                if (isWinner)
                {
                    ProfileManager.Instance.UpdateAchievementProgress(ProfileManager.ACHIEVEMENT_ID.CROSS_OF_THE_VICTOR, 1f);
                }
            }
            else if (isWinner && MatchManager.m_CampaignBattleData != null && MatchManager.m_CampaignBattleData.achievementId != ProfileManager.ACHIEVEMENT_ID.NONE)
            {
                ProfileManager.Instance.UpdateAchievementProgress(MatchManager.m_CampaignBattleData.achievementId, 1f);
                if (SocialManager.Instance.IsSocialAuthenticated)
                {
                    string achievementId = string.Empty;
                    if (MatchManager.m_CampaignBattleData.achievementId == ProfileManager.ACHIEVEMENT_ID.SAPPER)
                    {
                        achievementId = ProfileManager.GOOGLEPLAYGAMES_ACHIEVEMENT_IDS["SAPPER"];
                    }
                    else if (MatchManager.m_CampaignBattleData.achievementId == ProfileManager.ACHIEVEMENT_ID.HUNTER)
                    {
                        achievementId = ProfileManager.GOOGLEPLAYGAMES_ACHIEVEMENT_IDS["HUNTER"];
                    }
                    else if (MatchManager.m_CampaignBattleData.achievementId == ProfileManager.ACHIEVEMENT_ID.PIPER)
                    {
                        achievementId = ProfileManager.GOOGLEPLAYGAMES_ACHIEVEMENT_IDS["PIPER"];
                    }
                    if (achievementId != string.Empty)
                    {
                        UnityEngine.Social.ReportProgress(achievementId, 100.0, delegate (bool success)
                        {
                        });
                    }
                }
            }
        }
        // The match type field is present only for campaign and ranked matches; every match counts
        // as a battle played.
        JSONObject operationData = new JSONObject();
        if (MatchManager.m_CampaignBattleData != null && NGNetworkManager.instance._matchCategory == MatchCategory.CampaignMatch)
        {
            operationData.AddField("MATCH_TYPE", MatchCategory.CampaignMatch.ToString());
        }
        else if ((NGNetworkManager.instance._matchCategory == MatchCategory.RankedBotMatch || NGNetworkManager.instance._matchCategory == MatchCategory.RankedMatch))
        {
            operationData.AddField("MATCH_TYPE", MatchCategory.RankedMatch.ToString());
        }
        operationData.AddField("OFFICER_TYPE", ProfileManager.PlayersActiveOfficer.ToString());
        ProfileManager.Instance.UpdateDailyOperations(RequirementType.PLAY_BATTLE, operationData);
        // Win-only checks, which need the local player's stats from the reply; the achievement
        // checks below apply only to ranked games.
        if (isWinner && myStatsFromJson)
        {
            ProfileManager.Instance.UpdateDailyOperations(RequirementType.WIN, operationData);
            EventManager.Instance.UpdateLiveEventOperations(RequirementType.WIN, operationData);
            if (rankedGame)
            {
                float statValue;
                if (myStatsFromJson.HasField("Session_Length"))
                {
                    statValue = myStatsFromJson.GetFloat("Session_Length", 0f);
                    // Session length under 45 seconds earns TOO_EASY.
                    if (statValue < 45f)
                    {
                        ProfileManager.Instance.UpdateAchievementProgress(ProfileManager.ACHIEVEMENT_ID.TOO_EASY, 1f);
                    }
                }
                if (myStatsFromJson.HasField("Timeleft"))
                {
                    TimeSpan timeSpan = TimeSpan.FromSeconds((double)myStatsFromJson.GetFloat("Timeleft", 0f));
                    float opponentHQHealth = 100f;
                    if (!AssassinationTarget)
                    {
                        if (opponentStatsFromJson != null)
                        {
                            opponentHQHealth = opponentStatsFromJson.GetFloat("HQ_Health", 0f);
                        }
                        else
                        {
                            Building_HQ opponent = Building_HQ.GetOpponent(Squad.playerInstance.team);
                            if (opponent)
                            {
                                opponentHQHealth = (float)opponent.health;
                            }
                        }
                    }
                    // NICK_OF_TIME needs under 15 seconds left and the opponent HQ at 0 health;
                    // for example Timeleft 12 is 0 minutes 12 seconds. With an assassination
                    // target the health stays at 100, so it never qualifies.
                    if (timeSpan.Minutes <= 0 && timeSpan.Seconds < 15 && opponentHQHealth <= 0f)
                    {
                        ProfileManager.Instance.UpdateAchievementProgress(ProfileManager.ACHIEVEMENT_ID.NICK_OF_TIME, 1f);
                        if (SocialManager.Instance.IsSocialAuthenticated)
                        {
                            UnityEngine.Social.ReportProgress(ProfileManager.GOOGLEPLAYGAMES_ACHIEVEMENT_IDS["NICK_OF_TIME"], 100.0, delegate (bool success)
                            {
                            });
                        }
                    }
                }
                // FRUGAL needs fewer than 8 deployed commands, and a missing stat counts as none.
                if (myStatsFromJson.HasField("Spawn_Command"))
                {
                    statValue = myStatsFromJson.GetFloat("Spawn_Command", 0f);
                    if (statValue < 8f)
                    {
                        ProfileManager.Instance.UpdateAchievementProgress(ProfileManager.ACHIEVEMENT_ID.FRUGAL, 1f);
                    }
                }
                else
                {
                    ProfileManager.Instance.UpdateAchievementProgress(ProfileManager.ACHIEVEMENT_ID.FRUGAL, 1f);
                }
                // NO_SUPPORT needs zero deployed commands, and a missing stat counts as zero.
                if (myStatsFromJson.HasField("Spawn_Command"))
                {
                    statValue = myStatsFromJson.GetFloat("Spawn_Command", 0f);
                    if (statValue == 0)
                    {
                        ProfileManager.Instance.UpdateAchievementProgress(ProfileManager.ACHIEVEMENT_ID.NO_SUPPORT, 1f);
                    }
                }
                else
                {
                    ProfileManager.Instance.UpdateAchievementProgress(ProfileManager.ACHIEVEMENT_ID.NO_SUPPORT, 1f);
                }
                // MASSACRE takes the highest kill count of any single command entry; 6 or more
                // qualifies.
                JSONObject commandKills = myStatsFromJson.GetField("Command_Kills");
                if (commandKills != null && !commandKills.IsNull && commandKills.IsArray)
                {
                    int mostKills = 0;
                    Dictionary<string, float> dictionary = null;
                    for (int i = 0; i < commandKills.Count; i++)
                    {
                        dictionary = commandKills[i].ToFloatDictionary();
                        foreach (KeyValuePair<string, float> current in dictionary)
                        {
                            int kills = (int)current.Value;
                            if (kills > mostKills)
                            {
                                mostKills = kills;
                            }
                        }
                    }
                    if (mostKills >= 6)
                    {
                        ProfileManager.Instance.UpdateAchievementProgress(ProfileManager.ACHIEVEMENT_ID.MASSACRE, 1f);
                    }
                }
            }
        }
        if (rankedGame)
        {
            SocialManager.Instance.SendTellevikAction(Tellevik.ACTION.RANKED_MATCH_COMPLETED);
            if (isWinner)
            {
                SocialManager.Instance.SendTellevikAction(Tellevik.ACTION.RANKED_MATCH_WON);
            }
        }
        else if (NGNetworkManager.instance._matchCategory == MatchCategory.CampaignMatch)
        {
            SocialManager.Instance.SendTellevikAction(Tellevik.ACTION.STORY_MISSION_COMPLETED);
        }
        // Clears bot data and result flags so the next match starts clean, then leaves the match.
        BotAI.InvalidateData();
        this.ResetMatchResultBooleans();
        this.EndMatch();
    }

    /// <summary>
    /// Server-side winner choice. Assassination: if team 0's HQ is dead the boss's team wins, an
    /// alive target means its team wins, a dead one means the other team wins. Otherwise both HQs
    /// alive give the section owner's player, and a dead HQ gives its opponent. No decision returns
    /// an empty entry with no identity.
    /// </summary>
    [Server]
    internal NetworkPlayerData GetWinningPlayer()
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'NetworkPlayerData MatchManager::GetWinningPlayer()' called on client");
            return default(NetworkPlayerData);
        }

        if(IsAssassinationMission)
        {
            if (Building_HQ.team0 != null && !Building_HQ.team0.isAlive)
            {
                Character targetCharacter = (this.AssassinationTarget != null) ? this.AssassinationTarget.GetComponent<Character>() : null;
                if (targetCharacter != null)
                {
                    return NetworkPlayerHub.GetPlayerByTeam(targetCharacter.squad.team);
                }
            }

            // A target without health is resolved through its Character as a loss for the target's
            // team.
            IHealth assassinationTarget = AssassinationTarget as IHealth;
            if(assassinationTarget == null)
            {
                Character targetCharacter = (this.AssassinationTarget != null) ? this.AssassinationTarget.GetComponent<Character>() : null;
                if (targetCharacter)
                {
                    return NetworkPlayerHub.GetOpponentByTeam(targetCharacter.squad.team);
                }
                return default(NetworkPlayerData);
            }

            if (assassinationTarget.isAlive)
            {
                Squad targetSquad = this.AssassinationTarget.GetComponent<Squad>();
                if (targetSquad)
                {
                    return NetworkPlayerHub.GetPlayerByTeam(targetSquad.team);
                }
            }
            else
            {
                Character targetCharacter = this.AssassinationTarget.GetComponent<Character>();
                if (targetCharacter != null)
                {
                    return NetworkPlayerHub.GetOpponentByTeam(targetCharacter.squad.team);
                }
                Squad targetSquad = this.AssassinationTarget.GetComponent<Squad>();
                if (targetSquad != null)
                {
                    return NetworkPlayerHub.GetOpponentByTeam(targetSquad.team);
                }
            }
        }
        else
        {
            // Both HQs standing means time ran out, so the holder of both sections wins; split
            // sections look up team -1.
            if (Building_HQ.team0 && Building_HQ.team1 && Building_HQ.team1.health > 0f && Building_HQ.team0.health > 0f)
            {
                return NetworkPlayerHub.GetPlayerByTeam(this.NMLOwnerTeam);
            }
            if (Building_HQ.team0 && Building_HQ.team0 && Building_HQ.team0.health <= 0f)
            {
                return NetworkPlayerHub.GetOpponentByTeam(Building_HQ.team0.team);
            }
            if (Building_HQ.team1 && Building_HQ.team1 && Building_HQ.team1.health <= 0f)
            {
                return NetworkPlayerHub.GetOpponentByTeam(Building_HQ.team1.team);
            }
        }
        return default(NetworkPlayerData);
    }

    /// <summary>
    /// Posts results once per match. The winner is the winning player's id; without one it is TIE
    /// when every building still has health and no assassination target exists, or the bot's name
    /// when a bot played. Each player's final HQ or target health, time left and session length go
    /// into their stats. The reply is broadcast to clients with the winner's network id.
    /// </summary>
    [Server]
    internal void RequestMatchResults(Action<string> onResponse)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void MatchManager::RequestMatchResults(System.Action`1<System.String>)' called on client");
            return;
        }

        if (this.sendingMatchResult)
        {
            return;
        }

        this.sendingMatchResult = true;

        JSONObject bundle = new JSONObject();
        NetworkPlayerData WinnerData = GetWinningPlayer();
        List<NetworkPlayerData> players = NetworkPlayerHub.GetPlayers;

        if (WinnerData.NetIdentity != null)
        {
            bundle.AddField("winner", WinnerData.Id);
        }
        else
        {
            bool allHqsAlive = true;
            if (AssassinationTarget)
            {
                allHqsAlive = false;
            }
            else
            {
                for (int i = 0; i < Building.allInstances.Count; i++)
                {
                    if (Building.allInstances[i] != null)
                    {
                        if(Building.allInstances[i].health <= 0f)
                        {
                            allHqsAlive = false;
                            break;
                        }
                    }
                }
            }
            if (allHqsAlive)
            {
                bundle.AddField("winner", "TIE");
            }
            else if (botAmount > 0)
            {
                bundle.AddField("winner", BotAI.BotName());
            }
        }

        if (NGNetworkManager.instance._matchCategory == MatchCategory.CampaignMatch)
        {
            bundle.AddField("battle_index", m_CampaignBattleData.BattleIndex);
        }

        // Example: a 300-second battle with 45 seconds left gives a session length of 255.
        float sessionLength = this.battleLength - (float)this.totalTimeLeft;
        for (int i = 0; i < players.Count; i++)
        {
            NetworkPlayerData netPlayer = players[i];
            if (netPlayer.NetIdentity != null)
            {
                // Players whose team has no HQ are in an assassination mission, so the target's
                // health is recorded instead; this needs an assassination target to be set.
                Building_HQ team = Building_HQ.GetTeam(netPlayer.Team);
                if (team != null)
                {
                    this.AddSessionStat(netPlayer.NetIdentity.netId, "HQ_Health", team.health);
                    this.AddSessionStat(netPlayer.NetIdentity.netId, "HQ_Maxhealth", (float)team.maxHealth);
                }
                else
                {
                    Character targetCharacter = AssassinationTarget.GetComponent<Character>();
                    this.AddSessionStat(netPlayer.NetIdentity.netId, "ASSASANATION_HEALTH", targetCharacter.health);
                    this.AddSessionStat(netPlayer.NetIdentity.netId, "ASSASANATION_MAX_HEALTH", targetCharacter.maxHealth);
                }
                // Added rather than set, so each stat must be recorded only once; the
                // sendingMatchResult guard keeps this method from running twice.
                this.AddSessionStat(netPlayer.NetIdentity.netId, "Timeleft", totalTimeLeft);
                this.AddSessionStat(netPlayer.NetIdentity.netId, "Session_Length", sessionLength);
            }
        }

        JSONObject playersStats = new JSONObject(JSONObject.Type.ARRAY);
        for (int j = 0; j < players.Count; j++)
        {
            NetworkPlayerData player = players[j];
            if (player.NetIdentity == null)
            {
                continue;
            }

            if (player.NetIdentity != null)
            {
                JSONObject playerStats = new JSONObject(JSONObject.Type.OBJECT);
                JSONObject commandKills = new JSONObject(JSONObject.Type.ARRAY);
                Dictionary<string, float> sessionStats;
                sessionStats = this.GetSessionStats(player.NetIdentity.netId);
                if (sessionStats == null)
                {
                    continue;
                }

                playerStats.AddField("player_id", player.Id);
                foreach (KeyValuePair<string, float> sessionStat in sessionStats)
                {
                    // A key made of the marker plus a suffix becomes an object {suffix: value}
                    // inside Command_Kills; every other stat is a plain field.
                    if (sessionStat.Key.Contains("Command_Kill_Count"))
                    {
                        JSONObject commandKill = new JSONObject();
                        string commandName = sessionStat.Key.Replace("Command_Kill_Count", string.Empty);
                        commandKill.AddField(commandName, sessionStat.Value);
                        commandKills.Add(commandKill);
                    }
                    else
                    {
                        playerStats.AddField(sessionStat.Key, sessionStat.Value);
                    }
                }
                if (commandKills.Count > 0)
                {
                    playerStats.AddField("Command_Kills", commandKills);
                }
                playersStats.Add(playerStats);
            }
        }
        bundle.AddField("players_stats", playersStats);
        JSONObject body = new JSONObject();
        body.AddField("bundle", bundle);

        // Refreshes the analytics snapshot with final HQ health, current section owners and time
        // left; a missing HQ now counts as 0.
        RequiredMatchAnalyticsData.Team_0_HQHealth = Mathf.FloorToInt((Building_HQ.team0 != null) ? Building_HQ.team0.health : 0f);
        RequiredMatchAnalyticsData.Team_1_HQHealth = Mathf.FloorToInt((Building_HQ.team1 != null) ? Building_HQ.team1.health : 0f);
        RequiredMatchAnalyticsData.NMLLeftSectionOwnerTeam = FirstNMLSectionCurrentOwnerTeam;
        RequiredMatchAnalyticsData.NMLRightSectionOwnerTeam = SecondNMLSectionCurrentOwnerTeam;
        RequiredMatchAnalyticsData.MatchTimeRemaining = totalTimeLeft;

        NetworkRequestManager.Instance.Request("/matchmanager/end/" + this.matchId, body, null, delegate (string response)
        {
            Debug.Log("Match End Response : " + response);
            NetworkInstanceId winnerInstanceId;

            if (WinnerData.NetIdentity != null)
            {
                winnerInstanceId = WinnerData.NetIdentity.netId;
            }
            else
            {
                winnerInstanceId = default(NetworkInstanceId);
            }
            CallRpcDoAfterBattle(winnerInstanceId, response, RequiredMatchAnalyticsData);
            if (onResponse != null)
            {
                onResponse(response);
            }

        });
    }

    /// <summary>
    /// Reset for a match being thrown away: ends the result sequence, drops bot data and clears the
    /// result flags.
    /// </summary>
    internal void ClearInvalidMatch()
    {
        this.resultSequence = false;
        BotAI.InvalidateData();
        ResetMatchResultBooleans();
    }

    private void ResetMatchResultBooleans()
    {
        this.NetworkTimeRunOut = false;
        this.NetworkHQDestroyed = false;
        this.NetworkOpponentDisconnected = false;
    }

    #region Network_Channel
    /// <summary>
    /// Sets the static defaults and registers each command and RPC id with its static invoke
    /// handler for this type, so incoming messages reach the right method.
    /// </summary>
    static MatchManager()
    {
        initname0 = "Player 0";
        initname1 = "Player 1";
        InitOfficer0 = -1;
        InitOfficer1 = -1;
        kCmdCmdForceEndMatch = 1894773517;
        NetworkBehaviour.RegisterCommandDelegate(typeof(MatchManager), kCmdCmdForceEndMatch, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdForceEndMatch));
        kCmdCmdSpawnBossAt = 1300961075;
        NetworkBehaviour.RegisterCommandDelegate(typeof(MatchManager), kCmdCmdSpawnBossAt, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSpawnBossAt));
        kCmdCmdSpawnBotAt = -1620602041;
        NetworkBehaviour.RegisterCommandDelegate(typeof(MatchManager), kCmdCmdSpawnBotAt, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSpawnBotAt));
        kCmdCmdSpawnBotCommandAt = 296049482;
        NetworkBehaviour.RegisterCommandDelegate(typeof(MatchManager), kCmdCmdSpawnBotCommandAt, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSpawnBotCommandAt));
        kCmdCmdSetTeamName = -196133790;
        NetworkBehaviour.RegisterCommandDelegate(typeof(MatchManager), kCmdCmdSetTeamName, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSetTeamName));
        kCmdCmdSetTeamXP = -1291822481;
        NetworkBehaviour.RegisterCommandDelegate(typeof(MatchManager), kCmdCmdSetTeamXP, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdSetTeamXP));
        kRpcRpcSetTeamBattlePerks = 701187596;
        NetworkBehaviour.RegisterRpcDelegate(typeof(MatchManager), kRpcRpcSetTeamBattlePerks, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSetTeamBattlePerks));
        kRpcRpcSendAnalyticEvents = 1213806508;
        NetworkBehaviour.RegisterRpcDelegate(typeof(MatchManager), kRpcRpcSendAnalyticEvents, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSendAnalyticEvents));
        kRpcRpcBaseCaptured = -473184691;
        NetworkBehaviour.RegisterRpcDelegate(typeof(MatchManager), kRpcRpcBaseCaptured, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcBaseCaptured));
        kRpcRpcBattleSupplyGainDoubledAnim = -466298528;
        NetworkBehaviour.RegisterRpcDelegate(typeof(MatchManager), kRpcRpcBattleSupplyGainDoubledAnim, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcBattleSupplyGainDoubledAnim));
        kRpcRpcShowBattleObjective = 592115302;
        NetworkBehaviour.RegisterRpcDelegate(typeof(MatchManager), kRpcRpcShowBattleObjective, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcShowBattleObjective));
        kRpcRpcTimeRanOut = -20452902;
        NetworkBehaviour.RegisterRpcDelegate(typeof(MatchManager), kRpcRpcTimeRanOut, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcTimeRanOut));
        kRpcRpcHideBattleHUD = -273338561;
        NetworkBehaviour.RegisterRpcDelegate(typeof(MatchManager), kRpcRpcHideBattleHUD, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcHideBattleHUD));
        kRpcRpcHQDestroyed = 738540786;
        NetworkBehaviour.RegisterRpcDelegate(typeof(MatchManager), kRpcRpcHQDestroyed, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcHQDestroyed));
        kRpcRpcLeaveInvalidMatch = 136914599;
        NetworkBehaviour.RegisterRpcDelegate(typeof(MatchManager), kRpcRpcLeaveInvalidMatch, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcLeaveInvalidMatch));
        kRpcRpcOpponentDisconnected = 960887990;
        NetworkBehaviour.RegisterRpcDelegate(typeof(MatchManager), kRpcRpcOpponentDisconnected, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcOpponentDisconnected));
        kRpcRpcSetAssassinationTarget = -604901507;
        NetworkBehaviour.RegisterRpcDelegate(typeof(MatchManager), kRpcRpcSetAssassinationTarget, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcSetAssassinationTarget));
        kRpcRpcDoAfterBattle = -771225237;
        NetworkBehaviour.RegisterRpcDelegate(typeof(MatchManager), kRpcRpcDoAfterBattle, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcDoAfterBattle));
        NetworkCRC.RegisterBehaviour("MatchManager", 0);
    }

    private void UNetVersion()
    {
    }

    /// <summary>
    /// Setter wrapper for each synchronized field: SetSyncVar stores the value and marks that
    /// field's dirty bit. The bits run from 1 to 1048576 in the order OnSerialize writes the
    /// fields.
    /// </summary>
    public bool NetworkHQDestroyed
    {
        get
        {
            return this.HQDestroyed;
        }
        [param: In]
        set
        {
            base.SetSyncVar<bool>(value, ref HQDestroyed, 1u);
        }
    }

    public bool NetworkTimeRunOut
    {
        get
        {
            return this.TimeRunOut;
        }
        [param: In]
        set
        {
            base.SetSyncVar<bool>(value, ref TimeRunOut, 2u);
        }
    }

    public bool NetworkOpponentDisconnected
    {
        get
        {
            return this.OpponentDisconnected;
        }
        [param: In]
        set
        {
            base.SetSyncVar<bool>(value, ref OpponentDisconnected, 4u);
        }
    }

    /// <summary>
    /// On a host with a local client, the hook runs before the store and under syncVarHookGuard, so
    /// it sees the old value and its own write back through this setter does not recurse. The other
    /// hooked setters follow the same pattern.
    /// </summary>
    public bool NetworkmatchStarting
    {
        get
        {
            return this.matchStarting;
        }
        [param: In]
        set
        {
            bool flag = value;
            ref bool ptr = ref this.matchStarting;
            int dirtyBit = 8;
            if (NetworkServer.localClientActive && !this.syncVarHookGuard)
            {
                this.syncVarHookGuard = true;
                this.OnMatchStarting(value);
                this.syncVarHookGuard = false;
            }
            base.SetSyncVar<bool>(flag, ref ptr, (uint)dirtyBit);
        }
    }

    public int NetworkplayerAmount
    {
        get
        {
            return this.playerAmount;
        }
        [param: In]
        set
        {
            base.SetSyncVar<int>(value, ref playerAmount, 16u);
        }
    }

    public int NetworkbotAmount
    {
        get
        {
            return this.botAmount;
        }
        [param: In]
        set
        {
            base.SetSyncVar<int>(value, ref botAmount, 32u);
        }
    }

    public bool NetworkmatchStarted
    {
        get
        {
            return this.matchStarted;
        }
        [param: In]
        set
        {
            base.SetSyncVar<bool>(value, ref matchStarted, 64u);
        }
    }

    public int NetworktotalTimeLeft
    {
        get
        {
            return this.totalTimeLeft;
        }
        [param: In]
        set
        {
            base.SetSyncVar<int>(value, ref totalTimeLeft, 128u);
        }
    }

    /// <summary>
    /// Raw synchronized write behind resultSequence, without its server-only and change checks.
    /// </summary>
    public bool Network_resultSequence
    {
        get
        {
            return this._resultSequence;
        }
        [param: In]
        set
        {
            base.SetSyncVar<bool>(value, ref _resultSequence, 256u);
        }
    }

    public int Networkteam0score
    {
        get
        {
            return this.team0score;
        }
        [param: In]
        set
        {
            base.SetSyncVar<int>(value, ref team0score, 512u);
        }
    }

    public int Networkteam1score
    {
        get
        {
            return this.team1score;
        }
        [param: In]
        set
        {
            base.SetSyncVar<int>(value, ref team1score, 1024u);
        }
    }

    public float Networkteam0manpower
    {
        get
        {
            return this.team0manpower;
        }
        [param: In]
        set
        {
            float flag = value;
            ref float ptr = ref this.team0manpower;
            int dirtyBit = 2048;
            if (NetworkServer.localClientActive && !this.syncVarHookGuard)
            {
                this.syncVarHookGuard = true;
                this.OnTeam0ManPower(value);
                this.syncVarHookGuard = false;
            }
            base.SetSyncVar<float>(flag, ref ptr, (uint)dirtyBit);
        }
    }

    public float Networkteam1manpower
    {
        get
        {
            return this.team1manpower;
        }
        [param: In]
        set
        {
            float flag = value;
            ref float ptr = ref this.team1manpower;
            int dirtyBit = 4096;
            if (NetworkServer.localClientActive && !this.syncVarHookGuard)
            {
                this.syncVarHookGuard = true;
                this.OnTeam1ManPower(value);
                this.syncVarHookGuard = false;
            }
            base.SetSyncVar<float>(flag, ref ptr, (uint)dirtyBit);
        }
    }

    public float Networkteam0commandPoints
    {
        get
        {
            return this.team0commandPoints;
        }
        [param: In]
        set
        {
            float flag = value;
            ref float ptr = ref this.team0commandPoints;
            int dirtyBit = 8192;
            if (NetworkServer.localClientActive && !this.syncVarHookGuard)
            {
                this.syncVarHookGuard = true;
                this.OnTeam0CommandPointsChange(value);
                this.syncVarHookGuard = false;
            }
            base.SetSyncVar<float>(flag, ref ptr, (uint)dirtyBit);
        }
    }

    public float Networkteam1commandPoints
    {
        get
        {
            return this.team1commandPoints;
        }
        [param: In]
        set
        {
            float flag = value;
            ref float ptr = ref this.team1commandPoints;
            int dirtyBit = 16384;
            if (NetworkServer.localClientActive && !this.syncVarHookGuard)
            {
                this.syncVarHookGuard = true;
                this.OnTeam1CommandPointsChange(value);
                this.syncVarHookGuard = false;
            }
            base.SetSyncVar<float>(flag, ref ptr, (uint)dirtyBit);
        }
    }

    public string Networkteam0name
    {
        get
        {
            return this.team0name;
        }
        [param: In]
        set
        {
            string flag = value;
            ref string ptr = ref this.team0name;
            int dirtyBit = 32768;
            if (NetworkServer.localClientActive && !this.syncVarHookGuard)
            {
                this.syncVarHookGuard = true;
                this.Name0Changed(value);
                this.syncVarHookGuard = false;
            }
            base.SetSyncVar<string>(flag, ref ptr, (uint)dirtyBit);
        }
    }

    public string Networkteam1name
    {
        get
        {
            return this.team1name;
        }
        [param: In]
        set
        {
            string flag = value;
            ref string ptr = ref this.team1name;
            int dirtyBit = 65536;
            if (NetworkServer.localClientActive && !this.syncVarHookGuard)
            {
                this.syncVarHookGuard = true;
                this.Name1Changed(value);
                this.syncVarHookGuard = false;
            }
            base.SetSyncVar<string>(flag, ref ptr, (uint)dirtyBit);
        }
    }

    public int Networkteam0xp
    {
        get
        {
            return this.team0xp;
        }
        [param: In]
        set
        {
            int flag = value;
            ref int ptr = ref this.team0xp;
            int dirtyBit = 131072;
            if (NetworkServer.localClientActive && !this.syncVarHookGuard)
            {
                this.syncVarHookGuard = true;
                this.XP0Changed(value);
                this.syncVarHookGuard = false;
            }
            base.SetSyncVar<int>(flag, ref ptr, (uint)dirtyBit);
        }
    }

    public int Networkteam1xp
    {
        get
        {
            return this.team1xp;
        }
        [param: In]
        set
        {
            int flag = value;
            ref int ptr = ref this.team1xp;
            int dirtyBit = 262144;
            if (NetworkServer.localClientActive && !this.syncVarHookGuard)
            {
                this.syncVarHookGuard = true;
                this.XP1Changed(value);
                this.syncVarHookGuard = false;
            }
            base.SetSyncVar<int>(flag, ref ptr, (uint)dirtyBit);
        }
    }

    public int NetworkTeam0Officer
    {
        get
        {
            return this.Team0Officer;
        }
        [param: In]
        set
        {
            int flag = value;
            ref int ptr = ref this.Team0Officer;
            int dirtyBit = 524288;
            if (NetworkServer.localClientActive && !this.syncVarHookGuard)
            {
                this.syncVarHookGuard = true;
                this.Team0OfficerChanged(value);
                this.syncVarHookGuard = false;
            }
            base.SetSyncVar<int>(flag, ref ptr, (uint)dirtyBit);
        }
    }

    public int NetworkTeam1Officer
    {
        get
        {
            return this.Team1Officer;
        }
        [param: In]
        set
        {
            int flag = value;
            ref int ptr = ref this.Team1Officer;
            int dirtyBit = 1048576;
            if (NetworkServer.localClientActive && !this.syncVarHookGuard)
            {
                this.syncVarHookGuard = true;
                this.Team1OfficerChanged(value);
                this.syncVarHookGuard = false;
            }
            base.SetSyncVar<int>(flag, ref ptr, (uint)dirtyBit);
        }
    }

    /// <summary>
    /// Server-side entry for an incoming command; it refuses to run on a client, then reads
    /// arguments in the order the Call method wrote them.
    /// </summary>
    protected static void InvokeCmdCmdForceEndMatch(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdForceEndMatch called on client.");
            return;
        }
        ((MatchManager)obj).CmdForceEndMatch();
    }

    /// <summary>
    /// Integers arrive as packed unsigned values and enums as 32-bit ints, matching
    /// CallCmdSpawnBossAt.
    /// </summary>
    protected static void InvokeCmdCmdSpawnBossAt(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSpawnBossAt called on client.");
            return;
        }
        ((MatchManager)obj).CmdSpawnBossAt((int)reader.ReadPackedUInt32(), (CharacterManager.SquadTypes)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadVector3());
    }


    protected static void InvokeCmdCmdSpawnBotAt(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSpawnBotAt called on client.");
            return;
        }
        ((MatchManager)obj).CmdSpawnBotAt((int)reader.ReadPackedUInt32(), (CharacterManager.SquadTypes)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32(), reader.ReadVector3());
    }

    protected static void InvokeCmdCmdSpawnBotCommandAt(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSpawnBotCommandAt called on client.");
            return;
        }
        ((MatchManager)obj).CmdSpawnBotCommandAt((CommandManager.CommandTypes)reader.ReadInt32(), (int)reader.ReadPackedUInt32(), reader.ReadVector3());
    }

    protected static void InvokeCmdCmdSetTeamName(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSetTeamName called on client.");
            return;
        }
        ((MatchManager)obj).CmdSetTeamName((int)reader.ReadPackedUInt32(), reader.ReadString());
    }

    protected static void InvokeCmdCmdSetTeamXP(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdSetTeamXP called on client.");
            return;
        }
        ((MatchManager)obj).CmdSetTeamXP((int)reader.ReadPackedUInt32(), (int)reader.ReadPackedUInt32());
    }

    /// <summary>
    /// On the server the command runs directly. A client builds a message with the fixed header,
    /// the command id, this object's network id and the arguments, and sends it on channel 0.
    /// </summary>
    public void CallCmdForceEndMatch()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdForceEndMatch called on server.");
            return;
        }
        if (base.isServer)
        {
            this.CmdForceEndMatch();
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)MatchManager.kCmdCmdForceEndMatch);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        base.SendCommandInternal(networkWriter, 0, "CmdForceEndMatch");
    }

    /// <summary>
    /// The write order here must stay in step with InvokeCmdCmdSpawnBossAt.
    /// </summary>
    public void CallCmdSpawnBossAt(int playerIndex, CharacterManager.SquadTypes bossType, int rank, int level, Vector3 position)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSpawnBossAt called on server.");
            return;
        }
        if (base.isServer)
        {
            this.CmdSpawnBossAt(playerIndex, bossType, rank, level, position);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)MatchManager.kCmdCmdSpawnBossAt);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerIndex);
        networkWriter.Write((int)bossType);
        networkWriter.WritePackedUInt32((uint)rank);
        networkWriter.WritePackedUInt32((uint)level);
        networkWriter.Write(position);
        base.SendCommandInternal(networkWriter, 0, "CmdSpawnBossAt");
    }


    /// <summary>
    /// The write order here must stay in step with InvokeCmdCmdSpawnBotAt.
    /// </summary>
    public void CallCmdSpawnBotAt(int playerIndex, CharacterManager.SquadTypes squadType, int rank, int level, Vector3 position)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSpawnBotAt called on server.");
            return;
        }
        if (base.isServer)
        {
            this.CmdSpawnBotAt(playerIndex, squadType, rank, level, position);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();

        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)MatchManager.kCmdCmdSpawnBotAt);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)playerIndex);
        networkWriter.Write((int)squadType);
        networkWriter.WritePackedUInt32((uint)rank);
        networkWriter.WritePackedUInt32((uint)level);
        networkWriter.Write(position);
        base.SendCommandInternal(networkWriter, 0, "CmdSpawnBotAt");
    }

    /// <summary>
    /// The write order here must stay in step with InvokeCmdCmdSpawnBotCommandAt.
    /// </summary>
    public void CallCmdSpawnBotCommandAt(CommandManager.CommandTypes commandType, int level, Vector3 position)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSpawnBotCommandAt called on server.");
            return;
        }
        if (base.isServer)
        {
            this.CmdSpawnBotCommandAt(commandType, level, position);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();

        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)MatchManager.kCmdCmdSpawnBotCommandAt);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.Write((int)commandType);
        networkWriter.WritePackedUInt32((uint)level);
        networkWriter.Write(position);
        base.SendCommandInternal(networkWriter, 0, "CmdSpawnBotCommandAt");
    }

    /// <summary>
    /// The write order here must stay in step with InvokeCmdCmdSetTeamName.
    /// </summary>
    public void CallCmdSetTeamName(int team, string name)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetTeamName called on server.");
            return;
        }
        if (base.isServer)
        {
            this.CmdSetTeamName(team, name);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)MatchManager.kCmdCmdSetTeamName);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)team);
        networkWriter.Write(name);
        base.SendCommandInternal(networkWriter, 0, "CmdSetTeamName");
    }

    /// <summary>
    /// The write order here must stay in step with InvokeCmdCmdSetTeamXP.
    /// </summary>
    public void CallCmdSetTeamXP(int team, int xp)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdSetTeamXP called on server.");
            return;
        }
        if (base.isServer)
        {
            this.CmdSetTeamXP(team, xp);
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)MatchManager.kCmdCmdSetTeamXP);
        networkWriter.Write(base.GetComponent<NetworkIdentity>().netId);
        networkWriter.WritePackedUInt32((uint)team);
        networkWriter.WritePackedUInt32((uint)xp);
        base.SendCommandInternal(networkWriter, 0, "CmdSetTeamXP");
    }

    /// <summary>
    /// Client-side RPC entry; it refuses to run without an active client and reads arguments in the
    /// order the matching CallRpc wrote them.
    /// </summary>
    protected static void InvokeRpcRpcSetTeamBattlePerks(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcSetTeamBattlePerks called on server.");
            return;
        }
        ((MatchManager)obj).RpcSetTeamBattlePerks(GeneratedNetworkCode._ReadOfficerBattlePerk_None(reader), GeneratedNetworkCode._ReadOfficerBattlePerk_None(reader));
    }

    protected static void InvokeRpcRpcSendAnalyticEvents(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcSendAnalyticEvents called on server.");
            return;
        }
        ((MatchManager)obj).RpcSendAnalyticEvents(GeneratedNetworkCode._ReadMatchAnalyticsData_None(reader));
    }

    protected static void InvokeRpcRpcBaseCaptured(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcBaseCaptured called on server.");
            return;
        }
        ((MatchManager)obj).RpcBaseCaptured();
    }

    protected static void InvokeRpcRpcBattleSupplyGainDoubledAnim(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcBattleSupplyGainDoubledAnim called on server.");
            return;
        }
        ((MatchManager)obj).RpcBattleSupplyGainDoubledAnim();
    }

    protected static void InvokeRpcRpcShowBattleObjective(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcShowBattleObjective called on server.");
            return;
        }
        ((MatchManager)obj).RpcShowBattleObjective();
    }

    protected static void InvokeRpcRpcTimeRanOut(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcTimeRanOut called on server.");
            return;
        }
        ((MatchManager)obj).RpcTimeRanOut();
    }

    protected static void InvokeRpcRpcHideBattleHUD(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcHideBattleHUD called on server.");
            return;
        }
        ((MatchManager)obj).RpcHideBattleHUD();
    }

    protected static void InvokeRpcRpcHQDestroyed(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcHQDestroyed called on server.");
            return;
        }
        ((MatchManager)obj).RpcHQDestroyed();
    }

    protected static void InvokeRpcRpcLeaveInvalidMatch(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcLeaveInvalidMatch called on server.");
            return;
        }
        ((MatchManager)obj).RpcLeaveInvalidMatch();
    }

    protected static void InvokeRpcRpcOpponentDisconnected(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcOpponentDisconnected called on server.");
            return;
        }
        ((MatchManager)obj).RpcOpponentDisconnected();
    }

    protected static void InvokeRpcRpcSetAssassinationTarget(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcSetAssassinationTarget called on server.");
            return;
        }
        ((MatchManager)obj).RpcSetAssassinationTarget(reader.ReadGameObject());
    }

    protected static void InvokeRpcRpcDoAfterBattle(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcDoAfterBattle called on server.");
            return;
        }
        ((MatchManager)obj).RpcDoAfterBattle(reader.ReadNetworkId(), reader.ReadString(), GeneratedNetworkCode._ReadMatchAnalyticsData_None(reader));
    }

    /// <summary>
    /// Server-only sender, like every CallRpc method. It writes the header, RPC id, this object's
    /// network id and both perk structures, then sends on channel 0.
    /// </summary>
    public void CallRpcSetTeamBattlePerks(Officer.OfficerBattlePerk team0battlePerks, Officer.OfficerBattlePerk team1BattlePerks)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcSetTeamBattlePerks called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)MatchManager.kRpcRpcSetTeamBattlePerks);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        GeneratedNetworkCode._WriteOfficerBattlePerk_None(networkWriter, team0battlePerks);
        GeneratedNetworkCode._WriteOfficerBattlePerk_None(networkWriter, team1BattlePerks);
        base.SendRPCInternal(networkWriter, 0, "RpcSetTeamBattlePerks");
    }

    public void CallRpcSendAnalyticEvents(MatchAnalyticsData requiredData)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcSendAnalyticEvents called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)MatchManager.kRpcRpcSendAnalyticEvents);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        GeneratedNetworkCode._WriteMatchAnalyticsData_None(networkWriter, requiredData);
        base.SendRPCInternal(networkWriter, 0, "RpcSendAnalyticEvents");
    }

    public void CallRpcBaseCaptured()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcBaseCaptured called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)MatchManager.kRpcRpcBaseCaptured);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        base.SendRPCInternal(networkWriter, 0, "RpcBaseCaptured");
    }

    public void CallRpcBattleSupplyGainDoubledAnim()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcBattleSupplyGainDoubledAnim called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)MatchManager.kRpcRpcBattleSupplyGainDoubledAnim);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        base.SendRPCInternal(networkWriter, 0, "RpcBattleSupplyGainDoubledAnim");
    }

    public void CallRpcShowBattleObjective()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcShowBattleObjective called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)MatchManager.kRpcRpcShowBattleObjective);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        base.SendRPCInternal(networkWriter, 0, "RpcShowBattleObjective");
    }

    /// <summary>
    /// Sent on channel 3, as is the opponent-disconnected RPC; every other RPC here uses channel 0.
    /// </summary>
    public void CallRpcTimeRanOut()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcTimeRanOut called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)MatchManager.kRpcRpcTimeRanOut);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        base.SendRPCInternal(networkWriter, 3, "RpcTimeRanOut");
    }

    public void CallRpcHideBattleHUD()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcHideBattleHUD called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)MatchManager.kRpcRpcHideBattleHUD);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        base.SendRPCInternal(networkWriter, 0, "RpcHideBattleHUD");
    }

    public void CallRpcHQDestroyed()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcHQDestroyed called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)MatchManager.kRpcRpcHQDestroyed);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        base.SendRPCInternal(networkWriter, 0, "RpcHQDestroyed");
    }

    public void CallRpcLeaveInvalidMatch()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcLeaveInvalidMatch called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)MatchManager.kRpcRpcLeaveInvalidMatch);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        base.SendRPCInternal(networkWriter, 0, "RpcLeaveInvalidMatch");
    }

    public void CallRpcOpponentDisconnected()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcOpponentDisconnected called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)MatchManager.kRpcRpcOpponentDisconnected);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        base.SendRPCInternal(networkWriter, 3, "RpcOpponentDisconnected");
    }

    public void CallRpcSetAssassinationTarget(GameObject obj)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcSetAssassinationTarget called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)MatchManager.kRpcRpcSetAssassinationTarget);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(obj);
        base.SendRPCInternal(networkWriter, 0, "RpcSetAssassinationTarget");
    }

    /// <summary>
    /// The winner id is written before the JSON text and the analytics data, the order
    /// InvokeRpcRpcDoAfterBattle reads them.
    /// </summary>
    public void CallRpcDoAfterBattle(NetworkInstanceId winnerInstanceId, string json, MatchAnalyticsData requiredData)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcDoAfterBattle called on client.");
            return;
        }
        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)MatchManager.kRpcRpcDoAfterBattle);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(winnerInstanceId);
        networkWriter.Write(json);
        GeneratedNetworkCode._WriteMatchAnalyticsData_None(networkWriter, requiredData);
        base.SendRPCInternal(networkWriter, 0, "RpcDoAfterBattle");
    }

    /// <summary>
    /// Full sync writes every synchronized field in a fixed order and returns true. Delta sync
    /// writes the dirty mask once, just before the first dirty field, then each dirty field in bit
    /// order. If nothing is dirty the mask is still written, so the reader always finds one.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool result = base.OnSerialize(writer, forceAll);
        if (forceAll)
        {
            writer.Write(HQDestroyed);
            writer.Write(TimeRunOut);
            writer.Write(OpponentDisconnected);
            writer.Write(matchStarting);
            writer.WritePackedUInt32((uint)playerAmount);
            writer.WritePackedUInt32((uint)botAmount);
            writer.Write(matchStarted);
            writer.WritePackedUInt32((uint)totalTimeLeft);
            writer.Write(_resultSequence);
            writer.WritePackedUInt32((uint)team0score);
            writer.WritePackedUInt32((uint)team1score);
            writer.Write(team0manpower);
            writer.Write(team1manpower);
            writer.Write(team0commandPoints);
            writer.Write(team1commandPoints);
            writer.Write(team0name);
            writer.Write(team1name);
            writer.WritePackedUInt32((uint)team0xp);
            writer.WritePackedUInt32((uint)team1xp);
            writer.WritePackedUInt32((uint)Team0Officer);
            writer.WritePackedUInt32((uint)Team1Officer);
            return true;
        }
        bool maskWritten = false;
        if ((base.syncVarDirtyBits & 1u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(HQDestroyed);
        }
        if ((base.syncVarDirtyBits & 2u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(TimeRunOut);
        }
        if ((base.syncVarDirtyBits & 4u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(OpponentDisconnected);
        }
        if ((base.syncVarDirtyBits & 8u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(matchStarting);
        }
        if ((base.syncVarDirtyBits & 16u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.WritePackedUInt32((uint)playerAmount);
        }
        if ((base.syncVarDirtyBits & 32u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.WritePackedUInt32((uint)botAmount);
        }
        if ((base.syncVarDirtyBits & 64u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(matchStarted);
        }
        if ((base.syncVarDirtyBits & 128u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.WritePackedUInt32((uint)totalTimeLeft);
        }
        if ((base.syncVarDirtyBits & 256u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(_resultSequence);
        }
        if ((base.syncVarDirtyBits & 512u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.WritePackedUInt32((uint)team0score);
        }
        if ((base.syncVarDirtyBits & 1024u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.WritePackedUInt32((uint)team1score);
        }
        if ((base.syncVarDirtyBits & 2048u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(team0manpower);
        }
        if ((base.syncVarDirtyBits & 4096u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(team1manpower);
        }
        if ((base.syncVarDirtyBits & 8192u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(team0commandPoints);
        }
        if ((base.syncVarDirtyBits & 16384u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(team1commandPoints);
        }
        if ((base.syncVarDirtyBits & 32768u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(team0name);
        }
        if ((base.syncVarDirtyBits & 65536u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(team1name);
        }
        if ((base.syncVarDirtyBits & 131072u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.WritePackedUInt32((uint)team0xp);
        }
        if ((base.syncVarDirtyBits & 262144u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.WritePackedUInt32((uint)team1xp);
        }
        if ((base.syncVarDirtyBits & 524288u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.WritePackedUInt32((uint)Team0Officer);
        }
        if ((base.syncVarDirtyBits & 1048576u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
                maskWritten = true;
            }
            writer.WritePackedUInt32((uint)Team1Officer);
        }
        if (!maskWritten)
        {
            writer.WritePackedUInt32(base.syncVarDirtyBits);
        }
        return maskWritten | result;
    }

    /// <summary>
    /// Mirrors OnSerialize. The initial state assigns fields directly without hooks. A delta reads
    /// the mask, then each flagged field in bit order, passing hooked fields through their hooks so
    /// HUD and listeners update. Integers round-trip through packed unsigned values, so an officer
    /// index of -1 comes back as -1.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
        if (initialState)
        {
            HQDestroyed = reader.ReadBoolean();
            TimeRunOut = reader.ReadBoolean();
            OpponentDisconnected = reader.ReadBoolean();
            matchStarting = reader.ReadBoolean();
            playerAmount = (int)reader.ReadPackedUInt32();
            botAmount = (int)reader.ReadPackedUInt32();
            matchStarted = reader.ReadBoolean();
            totalTimeLeft = (int)reader.ReadPackedUInt32();
            _resultSequence = reader.ReadBoolean();
            team0score = (int)reader.ReadPackedUInt32();
            team1score = (int)reader.ReadPackedUInt32();
            team0manpower = reader.ReadSingle();
            team1manpower = reader.ReadSingle();
            team0commandPoints = reader.ReadSingle();
            team1commandPoints = reader.ReadSingle();
            team0name = reader.ReadString();
            team1name = reader.ReadString();
            team0xp = (int)reader.ReadPackedUInt32();
            team1xp = (int)reader.ReadPackedUInt32();
            Team0Officer = (int)reader.ReadPackedUInt32();
            Team1Officer = (int)reader.ReadPackedUInt32();
            return;
        }
        int dirtyMask = (int)reader.ReadPackedUInt32();
        if ((dirtyMask & 1) != 0)
        {
            HQDestroyed = reader.ReadBoolean();
        }
        if ((dirtyMask & 2) != 0)
        {
            TimeRunOut = reader.ReadBoolean();
        }
        if ((dirtyMask & 4) != 0)
        {
            OpponentDisconnected = reader.ReadBoolean();
        }
        if ((dirtyMask & 8) != 0)
        {
            OnMatchStarting(reader.ReadBoolean());
        }
        if ((dirtyMask & 16) != 0)
        {
            playerAmount = (int)reader.ReadPackedUInt32();
        }
        if ((dirtyMask & 32) != 0)
        {
            botAmount = (int)reader.ReadPackedUInt32();
        }
        if ((dirtyMask & 64) != 0)
        {
            matchStarted = reader.ReadBoolean();
        }
        if ((dirtyMask & 128) != 0)
        {
            totalTimeLeft = (int)reader.ReadPackedUInt32();
        }
        if ((dirtyMask & 256) != 0)
        {
            _resultSequence = reader.ReadBoolean();
        }
        if ((dirtyMask & 512) != 0)
        {
            team0score = (int)reader.ReadPackedUInt32();
        }
        if ((dirtyMask & 1024) != 0)
        {
            team1score = (int)reader.ReadPackedUInt32();
        }
        if ((dirtyMask & 2048) != 0)
        {
            OnTeam0ManPower(reader.ReadSingle());
        }
        if ((dirtyMask & 4096) != 0)
        {
            OnTeam1ManPower(reader.ReadSingle());
        }
        if ((dirtyMask & 8192) != 0)
        {
            OnTeam0CommandPointsChange(reader.ReadSingle());
        }
        if ((dirtyMask & 16384) != 0)
        {
            OnTeam1CommandPointsChange(reader.ReadSingle());
        }
        if ((dirtyMask & 32768) != 0)
        {
            Name0Changed(reader.ReadString());
        }
        if ((dirtyMask & 65536) != 0)
        {
            Name1Changed(reader.ReadString());
        }
        if ((dirtyMask & 131072) != 0)
        {
            XP0Changed((int)reader.ReadPackedUInt32());
        }
        if ((dirtyMask & 262144) != 0)
        {
            XP1Changed((int)reader.ReadPackedUInt32());
        }
        if ((dirtyMask & 524288) != 0)
        {
            Team0OfficerChanged((int)reader.ReadPackedUInt32());
        }
        if ((dirtyMask & 1048576) != 0)
        {
            Team1OfficerChanged((int)reader.ReadPackedUInt32());
        }
    }
    #endregion
}
