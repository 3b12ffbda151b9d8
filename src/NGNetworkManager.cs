/*
 * Acts as the game's single lobby manager: it hosts single-player campaign, raid, ranked bot and
 * tutorial matches locally, and also runs as a dedicated game server. A Setup method records the
 * match category and calls StartHost. When every lobby slot is ready, a countdown coroutine picks
 * the play scene and calls ServerChangeScene. OnServerSceneChanged then waits in BeginMatch until
 * enough players have loaded, and spawns and starts the MatchManager. On clients, Scene messages
 * go through OnNetworkSceneChange, which drops a request for the scene already active. Both
 * disconnect paths end or invalidate the match and route the UI through backDelegate. Connection
 * settings are overridden from server config whenever it loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using NextGen;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.Match;
using UnityEngine.SceneManagement;

public class NGNetworkManager : NetworkLobbyManager
{
/// <summary>
/// Assigned in Start, so it is null until this component's Start has run; SimpleBackClbk reads
/// backDelegate through it rather than through this.
/// </summary>
　　public static NGNetworkManager instance;

/// <summary>
/// Registered on each connection in OnClientConnect and unregistered in both disconnect handlers;
/// receiving it makes the client drop its own connection.
/// </summary>
　　const short MsgKicked = MsgType.Highest + 1; // we can use this for anything we want, as long as the value doesnt clash with unitys own internal messages
/// <summary>
/// Changed only by OnPlayersNumberModified, which adds a signed delta, and reported in the
/// OnServerDisconnect log.
/// </summary>
　　[HideInInspector] public int _playerNumber = 0;
　　[HideInInspector] public bool _isMatchmaking = false;
　　protected bool _disconnectServer = false;
/// <summary>
/// Exposed through CurrentMatchID and reset to 0 with _currentNodeID when the connection drops.
/// </summary>
　　protected ulong _currentMatchID;
/// <summary>
/// When true, OnNetworkSceneChange shows the connecting screen before it handles an incoming scene
/// change.
/// </summary>
　　bool _isFriendlyMatchHosting;
/// <summary>
/// Decides whether Disconnect calls StopHost or StopClient; Disconnect always sets it back to
/// false.
/// </summary>
　　protected bool _isHosting = false;
　　protected int _currentNodeID;
　　protected LobbyHook _lobbyHooks;

/// <summary>
/// Read by IsSinglePlayer and SetPlayScene after the host starts, so it must be set before
/// StartHost; the stop callbacks reset it to RankedMatch.
/// </summary>
　　internal MatchCategory _matchCategory;
　　internal MatchType _matchType;

　　internal static float FriendlyMatchSearchStartTime = 0;
　　internal static int FriendlyMatchSearchTime;

　　public List<string> scenes = null;
/// <summary>
/// Counts per-player game scene loads on the server; BeginMatch waits for it to reach 1 or 2, and
/// it is reset before each local host starts.
/// </summary>
　　int gameSceneLoadedCount = 0;

　　public delegate void BackButtonDelegate();

/// <summary>
/// Called by the back button, SimpleBackClbk and the error disconnect paths. It is set to
/// StopHostClbk for local hosting and to StopClientClbk after DisconnectClientClbk, and cleared
/// once a stop callback has run.
/// </summary>
　　public BackButtonDelegate backDelegate;

　　public Action<int> OnJoined;

     public Action onClientEnteredLobby;

     /// <summary>
     /// Non-null while a countdown is pending or has run, which stops OnLobbyServerPlayersReady
     /// from starting a second one; only StopHostClbk and StopServerClbk clear it.
     /// </summary>
     Coroutine serverCountdownCoroutine;

     /// <summary>
     /// Holds the Scene message handler that was registered before OnNetworkSceneChange replaced
     /// it; a non-null value means the override is already installed.
     /// </summary>
     NetworkMessageDelegate savedSceneDelegate;

     [TooltipAttribute("Time in second between all players ready & match start")]
     [HeaderAttribute("Unity UI Lobby")]
     public float prematchCountdown = 5.0f;

     /// <summary>
     /// Maps connection ids to names; OnLobbyServerDisconnect passes to the base only those
     /// connections that have an entry here.
     /// </summary>
     private Dictionary<int, string> playerNames = new Dictionary<int, string>();

     public ulong CurrentMatchID => _currentMatchID;


        public bool IsFriendlyMatchHosting
        {
            get
            {
                return _isFriendlyMatchHosting;
            }
            set
            {
                _isFriendlyMatchHosting = value;
            }
        }

        public bool IsHosting
        {
            get
            {
                return _isHosting;
            }
        }

        internal static DateTime Now
        {
            get
            {
                return DateTime.UtcNow;
            }
        }

        public bool _invalidMatch = false;

        /// <summary>
        /// True for every category except RankedMatch, and only off the dedicated game server. For
        /// example, RankedBotMatch on a device needs one ready player and one loaded scene, while
        /// RankedMatch needs two of each.
        /// </summary>
        internal bool IsSinglePlayer()
        {
            return _matchCategory != MatchCategory.RankedMatch
                   && !NG.GameServer.IsServer;
        }

        // Use this for initialization
        void Start()
        {
            instance = this;

            // Setting offlineScene to the lobby makes stopping the network return to the lobby
            // scene; the stop callbacks set it again before each disconnect.
            offlineScene = lobbyScene;

            _lobbyHooks = GetComponent<LobbyHook>();

            SetDefaultPlayerName();

            // The build version and the static number are joined with a dot, so build version 1.4
            // and number 2 give "1.4.2".
            serverVersion = Application.version + "." + serverVersionNumber;
            Debug.Log( "Server version: " + serverVersion );

            gameSceneLoadedCount = 0;
            // Millisecond is in the range 0 to 999, so the seed takes one of at most 1000 values.
            UnityEngine.Random.seed = DateTime.Now.Millisecond;

            if ( NG.GameServer.IsServer )
            {
                Debug.Log( "Starting up as a game server." );
            }

            // Subscribing before checking the loaded flag means the config is applied whether it
            // arrives before or after Start.
            ServerConfig.OnServerConfigLoaded += OnServerConfigLoaded;
            if ( ServerConfig._serverConfigLoaded )
                OnServerConfigLoaded();
        }

        private void OnDestroy()
        {
            // The event is static, so without unsubscribing it would keep calling into this
            // destroyed manager.
            ServerConfig.OnServerConfigLoaded -= OnServerConfigLoaded;
        }

        /// <summary>
        /// Each setting is read with its current value as the default, so a key missing from the
        /// JSON leaves that setting unchanged. The casts narrow an int, so an out-of-range value
        /// wraps; for example 300 for a byte field becomes 44.
        /// </summary>
        private void OnServerConfigLoaded()
        {
            JSONObject connectionConfigJSON = ServerConfig.GetConfigValue( "CONNECTION_CONFIG", null );
            // When no CONNECTION_CONFIG object comes back, the current connection settings stay as
            // they are.
            if ( connectionConfigJSON )
            {
                connectionConfig.AcksType = connectionConfigJSON.GetEnum( "AcksType", connectionConfig.AcksType );
                connectionConfig.MaxSentMessageQueueSize =
                    ( ushort ) connectionConfigJSON.GetInt( "MaxSentMessageQueueSize",
                        connectionConfig.MaxSentMessageQueueSize );
                connectionConfig.MaxConnectionAttempt = ( byte ) connectionConfigJSON.GetInt( "MaxConnectionAttempt",
                    connectionConfig.MaxConnectionAttempt );
                connectionConfig.ConnectTimeout =
                    ( uint ) connectionConfigJSON.GetInt( "ConnectTimeout", ( int ) connectionConfig.ConnectTimeout );
                connectionConfig.DisconnectTimeout = ( uint ) connectionConfigJSON.GetInt( "DisconnectTimeout",
                    ( int ) connectionConfig.DisconnectTimeout );
                connectionConfig.PingTimeout =
                    ( uint ) connectionConfigJSON.GetInt( "PingTimeout", ( int ) connectionConfig.PingTimeout );
                connectionConfig.ReducedPingTimeout = ( uint ) connectionConfigJSON.GetInt( "ReducedPingTimeout",
                    ( int ) connectionConfig.ReducedPingTimeout );
                connectionConfig.NetworkDropThreshold = ( byte ) connectionConfigJSON.GetInt( "NetworkDropThreshold",
                    connectionConfig.NetworkDropThreshold );
                connectionConfig.OverflowDropThreshold = ( byte ) connectionConfigJSON.GetInt( "OverflowDropThreshold",
                    connectionConfig.OverflowDropThreshold );
                connectionConfig.ResendTimeout =
                    ( uint ) connectionConfigJSON.GetInt( "ResendTimeout", ( int ) connectionConfig.ResendTimeout );
                connectionConfig.FragmentSize =
                    ( ushort ) connectionConfigJSON.GetInt( "FragmentSize", connectionConfig.FragmentSize );
                connectionConfig.PacketSize =
                    ( ushort ) connectionConfigJSON.GetInt( "PacketSize", connectionConfig.PacketSize );
            }
        }

        public static bool HasInternetConnection()
        {
            return (Application.internetReachability != NetworkReachability.NotReachable);
        }

        /// <summary>
        /// Chooses playScene from _matchCategory. The default is the first listed scene. Campaign
        /// uses the selected item's scene, and its match type falls back to DestroyHQ when the item
        /// has no data. Raid uses the mission at progress -1, ranked and ranked-bot pick a random
        /// map of _matchType, and tutorial forces DestroyHQ with the first scene. An empty or null
        /// list leaves playScene untouched.
        /// </summary>
        void SetPlayScene()
        {
            if ((scenes == null) || (scenes.Count == 0))
            {
                return;
            }

            playScene = scenes[0];

            if (_matchCategory == MatchCategory.CampaignMatch && CampaignItem.m_SelectedItem != null)
            {
                playScene = CampaignItem.m_SelectedItem.GetSceneName();
                _matchType = CampaignItem.m_SelectedItem.m_Data == null
                    ? MatchType.DestroyHQ
                    : CampaignItem.m_SelectedItem.m_Data.Type;
            }
            else if (_matchCategory == MatchCategory.RaidEvent)
            {
                // The exact type comparison is false for a subclass of LiveEventRaid, which then
                // keeps the default first scene.
                if (LiveEventManager.Instance.activeEvent.GetType() == typeof(LiveEventRaid))
                {
                    LiveEventRaid raidMission = (LiveEventRaid) LiveEventManager.Instance.activeEvent;
                    playScene = raidMission.GetMissionByProgress(-1).scene;
                }
            }
            else if (_matchCategory == MatchCategory.RankedMatch
                             || _matchCategory == MatchCategory.RankedBotMatch)
            {
                playScene = GetRandomSceneForMatchType(_matchType);
            }
            else if (_matchCategory == MatchCategory.Tutorial)
            {
                _matchType = MatchType.DestroyHQ;
                playScene = scenes[0];
            }
        }

        /// <summary>
        /// Only names longer than two characters that end in an uppercase "HQ" count as DestroyHQ.
        /// For example "Desert_HQ" gives DestroyHQ, while "HQ" alone or "Desert_hq" gives
        /// VictoryPointControl.
        /// </summary>
        MatchType GetMatchTypeFromScene(string sceneName)
        {
            if (sceneName.Length > 2 && sceneName[sceneName.Length - 2] == 'H' &&
                sceneName[sceneName.Length - 1] == 'Q')
            {
                return MatchType.DestroyHQ;
            }

            return MatchType.VictoryPointControl;
        }

        /// <summary>
        /// Collects every scene whose suffix-derived type matches and picks one at random. It
        /// expects scenes to hold at least one entry.
        /// </summary>
        internal string GetRandomSceneForMatchType(MatchType type)
        {
            // Only logs the error and carries on; Invalid matches no scene, so the first scene is
            // returned.
            if (type == MatchType.Invalid)
            {
                Debug.LogError("Invalid match type provided");
            }

            List<string> maps = new List<string>();

            for (int i = 0; i < scenes.Count; i++)
            {
                string sceneName = scenes[i];
                MatchType mapType = GetMatchTypeFromScene(sceneName);
                if (mapType == type)
                {
                    maps.Add(sceneName);
                }
            }

            if (maps.Count == 0)
            {
                return scenes[0];
            }

            // The int overload of Range excludes the upper bound, so with three maps the index is
            // 0, 1 or 2.
            return maps[UnityEngine.Random.Range(0, maps.Count)];
        }

        /// <summary>
        /// Plain membership test against the configured play scenes; the lobby scene gives false
        /// unless it is also listed.
        /// </summary>
        bool IsPlayScene(string sceneName)
        {
            if ((scenes == null) || (scenes.Count == 0))
            {
                return (false);
            }

            for (int i = 0; i < scenes.Count; i++)
            {
                if ((scenes[i] != null) && (scenes[i] == sceneName))
                {
                    return (true);
                }
            }

            return (false);
        }

        public override void OnLobbyClientSceneChanged(NetworkConnection conn)
        {
            // Reads the first loaded scene rather than the active one to decide whether the client
            // has arrived in a play scene.
            string sceneName = SceneManager.GetSceneAt(0).name;

            if (sceneName == lobbyScene)
            {
            }
            else if (IsPlayScene(sceneName))
            {
                if (MatchManager.instance)
                {
                    if (MatchManager.instance.matchStarting || MatchManager.instance.matchStarted)
                    {
                        // Switches to the in-game panel only once the match is starting or
                        // started, and only if that panel is not already shown.
                        if (GUIManager.CurrentPanel != GUIManager.Panel.InGame)
                        {
                            GUIManager.instance.HideConnectingScreen();
                            GUIManager.instance.ChangeTo(GUIManager.Panel.InGame);
                        }
                    }
                }
            }

            base.OnLobbyClientSceneChanged(conn);
        }

        /// <summary>
        /// Runs once for each lobby player whose game scene has loaded. Returning true lets the
        /// lobby manager go on replacing the lobby player with the game player.
        /// </summary>
        public override bool OnLobbyServerSceneLoadedForPlayer(GameObject lobbyPlayer, GameObject gamePlayer)
        {
            if (_lobbyHooks)
            {
                _lobbyHooks.OnLobbyServerSceneLoadedForPlayer(this, lobbyPlayer, gamePlayer);
            }

            gameSceneLoadedCount++;

            return (true);
        }

        public override void OnLobbyServerSceneChanged(string sceneName)
        {
            base.OnLobbyServerSceneChanged(sceneName);
        }

        public override void OnLobbyClientEnter()
        {
            if (onClientEnteredLobby != null)
            {
                onClientEnteredLobby();
            }

            base.OnLobbyClientEnter();
        }

        public override void OnServerSceneChanged(string sceneName)
        {
            base.OnServerSceneChanged(sceneName);

            // Only play scenes start BeginMatch, so a return to the lobby scene does not spawn a
            // MatchManager.
            if (IsPlayScene(sceneName))
            {
                StartCoroutine(BeginMatch());
            }
        }

        /// <summary>
        /// Polls every frame, with no time limit, until enough players have loaded. It then
        /// instantiates the MatchManager prefab from Resources and spawns it to clients. After a
        /// tenth of a second it starts the match, but only if MatchManager.instance exists by then.
        /// </summary>
        IEnumerator BeginMatch()
        {
            while (gameSceneLoadedCount < (IsSinglePlayer() ? 1 : 2))
            {
                yield return null;
            }

            GameObject obj = Instantiate(Resources.Load("MatchManager")) as GameObject;

            NetworkServer.Spawn(obj);

            yield return new WaitForSeconds(0.1f);

            if (MatchManager.instance)
            {
                MatchManager.instance.StartMatch();
            }
        }

        public override void OnClientSceneChanged(NetworkConnection conn)
        {
            base.OnClientSceneChanged(conn);
        }

        public void GoBackButton()
        {
            // Back is ignored while an unfinished tutorial is running.
            if ((TutorialManager.Instance.IsInTutorial() && !TutorialManager.Instance.IsCurrentTutorialCompleted()))
            {
                return;
            }

            if (MatchManager.instance)
            {
                // Leaving a running match with a local squad counts as a loss, recorded before
                // backDelegate tears the session down.
                if (MatchManager.instance.matchStarted || MatchManager.instance.matchStarting)
                {
                    if (Squad.playerInstance)
                    {
                        MatchManager.instance.LoseMatch();
                    }
                }
            }

            if (backDelegate != null)
            {
                backDelegate();
            }
        }

        public void AddLocalPlayer()
        {
            TryToAddPlayer();
        }

        public void RemovePlayer(LobbyPlayer player)
        {
            player.RemovePlayer();
        }

        public void SimpleBackClbk(bool hasLeveled = false)
        {
            // this fix an issue where sometimes if player back to menu from a match that have finish during the disconnection process, playerController is null at LobbyPlayer disconnection, causing the lobby player to be still there
            if (instance.backDelegate != null)
            {
                instance.backDelegate();
            }

            // Panel priority: the rate prompt after a played non-tutorial game, then level-up,
            // then the main menu.
            if ((ResultsScreen.playedGame) && (ProfileManager.AskToRate) && (_matchCategory != MatchCategory.Tutorial))
            {
                GUIManager.instance.ChangeTo(GUIManager.Panel.RateGamePanel);
            }
            else if (hasLeveled)
            {
                GUIManager.instance.ChangeTo(GUIManager.Panel.LevelUpPanel);
            }
            else
            {
                GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
            }
        }

        /// <summary>
        /// Disconnects, stops any pending countdown and clears backDelegate, so a second back press
        /// after this does nothing.
        /// </summary>
        public void StopHostClbk()
        {
            Debug.Log("Stop host callback");
            offlineScene = lobbyScene;
            Disconnect();
            if (serverCountdownCoroutine != null)
                StopCoroutine(serverCountdownCoroutine);
            serverCountdownCoroutine = null;
            _invalidMatch = false;
            backDelegate = null;
        }

        /// <summary>
        /// Stops in this order: the client side first, then a server that is still running, and
        /// finally a forced shutdown of all clients if one is still active. Then it frees unused
        /// assets and forces a garbage collection.
        /// </summary>
        public void Disconnect()
        {
            if (NetworkClient.active)
            {
                if (IsHosting)
                {
                    Debug.Log("Stopping host");
                    StopHost();
                    NetworkServer.Reset();
                }
                else
                {
                    Debug.Log("Stopping client");
                    StopClient();
                }
            }

            if (NetworkServer.active)
            {
                Debug.Log("Stopping server");
                StopServer();
                NetworkServer.Reset();
            }

            if (NetworkClient.active)
            {
                // StopServer doesn't kill the client, so finally! kill it
                UnityEngine.Debug.LogError("Client still active. Shutdown all.");
                NetworkClient.ShutdownAll();
            }

            _isHosting = false;
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        public void DisconnectClientClbk()
        {
            Debug.Log("Disconnect client callback");
            // Clearing the saved handler lets the next connection's DisableNetworkSceneChange
            // capture a fresh one.
            savedSceneDelegate = null;
            offlineScene = lobbyScene;
            Disconnect();
            _invalidMatch = false;
            // The next back press then runs StopClientClbk, which disconnects again and resets the
            // category.
            backDelegate = StopClientClbk;
        }

        public void StopClientClbk()
        {
            Debug.Log("Stop client callback");
            offlineScene = lobbyScene;
            Disconnect();
            _invalidMatch = false;
            _matchCategory = MatchCategory.RankedMatch;
            backDelegate = null;
        }

        public override void OnDropConnection(bool success, string extendedInfo)
        {
            base.OnDropConnection(success, extendedInfo);
            Debug.Log("Client dropped");
            // Match and node ids go back to 0 whenever the base reports a dropped connection,
            // whether or not the drop succeeded.
            _currentMatchID = 0;
            _currentNodeID = 0;
        }

        /// <summary>
        /// Drops the countdown reference and resets the category; unlike StopHostClbk, it leaves
        /// backDelegate and _invalidMatch as they are.
        /// </summary>
        public void StopServerClbk()
        {
            Debug.Log("Stop server callback");
            offlineScene = lobbyScene;
            Disconnect();
            serverCountdownCoroutine = null;
            _matchCategory = MatchCategory.RankedMatch;
        }

        public void KickPlayer(NetworkConnection conn)
        {
            // Sends an empty message whose id alone is the instruction; it has effect only on
            // clients that registered KickedMessageHandler in OnClientConnect.
            conn.Send(MsgKicked, new KickMsg());
        }

        public void KickedMessageHandler(NetworkMessage netMsg)
        {
            netMsg.conn.Disconnect();
        }

        /// <summary>
        /// Each Setup method sets the back action to StopHostClbk, shows the lobby panel and starts
        /// local hosting for its category.
        /// </summary>
        internal void SetupCampaignMatch()
        {
            backDelegate = StopHostClbk;
            GUIManager.instance.ChangeTo(GUIManager.Panel.Lobby);
            StartCoroutine(CreateNewSinglePlayerMatch(MatchCategory.CampaignMatch));
        }
        
        internal void SetupRaidMatch()
        {
            backDelegate = StopHostClbk;
            GUIManager.instance.ChangeTo(GUIManager.Panel.Lobby);
            // No host is started unless an active event exists, is still active and is exactly a
            // LiveEventRaid; backDelegate and the lobby panel stay as set above.
            if ((LiveEventManager.Instance != null) && (LiveEventManager.Instance.activeEvent != null))
            {
                if (!LiveEventManager.Instance.activeEvent.IsActive())
                {
                    return;
                }

                if (LiveEventManager.Instance.activeEvent.GetType() == typeof(LiveEventRaid))
                {
                    StartCoroutine(CreateNewSinglePlayerMatch(MatchCategory.RaidEvent));
                }
            }
        }

        internal void SetupRankedBotMatch()
        {
            backDelegate = StopHostClbk;
            GUIManager.instance.ChangeTo(GUIManager.Panel.Lobby);
            StartCoroutine(CreateNewSinglePlayerMatch(MatchCategory.RankedBotMatch));
        }

        internal void SetupTutorialMatch()
        {
            backDelegate = StopHostClbk;
            GUIManager.instance.ChangeTo(GUIManager.Panel.Lobby);
            StartCoroutine(CreateNewSinglePlayerMatch(MatchCategory.Tutorial));
        }

        /// <summary>
        /// The category and load counter are set before StartHost because IsSinglePlayer,
        /// SetPlayScene and BeginMatch read them later. StartHost itself is deferred by one frame.
        /// </summary>
        IEnumerator CreateNewSinglePlayerMatch(MatchCategory category)
        {
            _matchCategory = category;
            gameSceneLoadedCount = 0;
            yield return null;
            StartHost();
        }

        // NOTIFICATION CALLBACKS

        public override void OnStartHost()
        {
            base.OnStartHost();

            _isHosting = true;

            // Set again here so that any host start, not only the Setup methods, gets StopHostClbk
            // as its back action.
            backDelegate = new BackButtonDelegate( StopHostClbk );
        }

        public override void OnStopClient()
        {
            base.OnStopClient();
        }

        public override void OnStopHost()
        {
            base.OnStopHost();
        }

        public override void OnStartServer()
        {
            base.OnStartServer();
        }

        public override void OnStopServer()
        {
            base.OnStopServer();
        }

        public void OnPlayersNumberModified(int count) 
        {
            // count is a signed delta, so a negative value lowers the total.
            _playerNumber += count;
            int localPlayerCount = 0;
            foreach (var p in ClientScene.localPlayers)
                localPlayerCount += (p == null || p.playerControllerId == -1) ? 0 : 1;
        }

        /// <summary>
        /// Every occupied slot must be ready, and empty slots are skipped. The ready count must
        /// also reach 1 for single player or 2 otherwise. For example, in a ranked match with one
        /// of two players ready, statusCheck is false and nothing starts.
        /// </summary>
        public override void OnLobbyServerPlayersReady()
        {
            bool statusCheck = true;
            int readyToBeginPlayers = 0;

            for (int i = 0; i < lobbySlots.Length; ++i)
            {
                if (lobbySlots[i] != null)
                {
                    var player = lobbySlots[i];

                    statusCheck &= player.readyToBegin;

                    if (player.readyToBegin)
                    {
                        readyToBeginPlayers++;
                    }
                }
            }

            if (statusCheck)
            {
                if (readyToBeginPlayers >= (IsSinglePlayer() ? 1 : 2))
                {
                    if (serverCountdownCoroutine == null)
                        serverCountdownCoroutine = StartCoroutine(ServerCountdownCoroutine());
                }
            }
        }

        public IEnumerator ServerCountdownCoroutine()
        {
            // wait one frame to be sure to set the correct play scene using GetRandomSceneForMatchType()
            yield return null;

            // On the dedicated server the map comes from the active game room; everywhere else
            // SetPlayScene derives it from the category.
            if (NG.GameServer.IsServer && UnetGameRoom.ActiveUnetGameRoom != null)
            {
                playScene = UnetGameRoom.ActiveUnetGameRoom.MapName;
            }
            else
            {
                SetPlayScene();
            }

            // This scene change leads to OnServerSceneChanged on the server, which starts
            // BeginMatch for a play scene.
            this.ServerChangeScene(playScene);
        }

        public override void OnClientConnect(NetworkConnection conn)
        {
            // The kick handler goes on every client connection, and the scene override is
            // installed before the base call runs.
            conn.RegisterHandler(MsgKicked, KickedMessageHandler);

            DisableNetworkSceneChange(conn);

            base.OnClientConnect(conn);
        }

        /// <summary>
        /// Skipped when the override is already installed, when this process runs the server, or
        /// when there is no client. Otherwise it saves the client's existing Scene handler and
        /// routes Scene messages on this connection to OnNetworkSceneChange.
        /// </summary>
        void DisableNetworkSceneChange(NetworkConnection conn) // PREVENT SCENE CHANGE
        {
            if (savedSceneDelegate != null)
            {
                return;
            }

            if (NetworkServer.active)
            {
                return;
            }

            if (client != null)
            {
                Debug.Log("Registering scene handler override");

                if (!client.handlers.TryGetValue((short) MsgType.Scene, out savedSceneDelegate))
                {
                    // With no prior handler the saved delegate stays null, and
                    // OnNetworkSceneChange then forwards nothing.
                    savedSceneDelegate = null;
                }

                conn.UnregisterHandler(MsgType.Scene);

                conn.RegisterHandler(MsgType.Scene, OnNetworkSceneChange);
            }
        }

        /// <summary>
        /// Undoes DisableNetworkSceneChange on a pure client by putting the saved Scene handler
        /// back on the connection, if one was saved.
        /// </summary>
        void EnableNetworkSceneChange(NetworkConnection conn)
        {
            if (NetworkServer.active)
            {
                return;
            }

            if (client == null)
            {
                return;
            }

            Debug.Log("Unregistering scene handler override");

            conn.UnregisterHandler(MsgType.Scene);

            if (savedSceneDelegate != null)
            {
                conn.RegisterHandler(MsgType.Scene, savedSceneDelegate);
            }
        }

        /// <summary>
        /// Filters server scene requests on a pure client before passing them to the saved handler.
        /// </summary>
        internal void OnNetworkSceneChange(NetworkMessage netMsg) // PREVENT SCENE CHANGE
        {
            Debug.Log("OnNetworkSceneChange");

            if (_isFriendlyMatchHosting)
            {
                GUIManager.instance.ShowConnectingScreen(MatchCategory.RankedMatch);
            }

            if (!IsClientConnected() || NetworkServer.active)
            {
                return;
            }

            string scene = netMsg.reader.ReadString();

            // The name was read to compare scenes, so the reader is rewound for the forwarded
            // handler to read the message from its start.
            netMsg.reader.SeekZero();

            // A request for the scene that is already active is dropped, so the client does not
            // reload it.
            if (SceneManager.GetActiveScene().name == scene)
            {
                return;
            }

            if (savedSceneDelegate != null)
            {
                savedSceneDelegate(netMsg);
            }
        }

        public override void OnClientDisconnect(NetworkConnection conn)
        {
            Debug.LogError("OnClientDisconnect: Client disconnected " + conn.connectionId);

            conn.UnregisterHandler(MsgKicked);

            // Only error disconnects are handled; a clean disconnect does nothing here and does
            // not call the base.
            if (conn.lastError != NetworkError.Ok)
            {
                offlineScene = lobbyScene;

                // Outside the results sequence, a started match is ended, and any match, started
                // or not, is cleared and flagged invalid.
                if (MatchManager.instance != null && !MatchManager.instance.resultSequence)
                {
                    if (MatchManager.instance.matchStarted)
                    {
                        Debug.Log ("OnClientDisconnect: WinMatch");

                        MatchManager.instance.EndMatch ();
                    }

                    Debug.Log ("OnClientDisconnect: Mark match as invalid.");
                    MatchManager.instance.ClearInvalidMatch ();
                    _invalidMatch = true;
                }

                Debug.LogError ("*** OnClientDisconnect Connection Error:" + conn.lastError);
                base.OnClientDisconnect (conn);
                GUIManager.instance.ChangeTo (GUIManager.Panel.MainMenu);
                if (backDelegate != null) {
                    backDelegate ();
                }

                Debug.Log ("Set lobby scene");
                // Set again after backDelegate runs, so whatever the callback did, the offline
                // scene is the lobby.
                offlineScene = lobbyScene;
            }
        }

        public override void OnServerDisconnect(NetworkConnection conn)
        {
            Debug.LogError("OnServerDisconnect: Client disconnected " + conn.connectionId);

            conn.UnregisterHandler(MsgKicked);

            // On the dedicated game server every disconnect removes the player, notifies the game
            // room and reaches the base call. The error checks below apply only when this process
            // is not that server.
            if (NG.GameServer.IsServer)
            {
                // Just remove the player.
                NetworkPlayerHub.RemovePlayer(conn);
                
                if (NG.GameServer.Instance.GameRoom != null)
                {
                    // Ensure the client is properly removed from the match server.
                    NG.GameServer.Instance.GameRoom.ClientDisconnected(conn);
                }
                else
                {
                    // Falls back to the first UnetGameRoom in the scene when the server has no
                    // room of its own.
                    var activeRoom = FindObjectOfType<UnetGameRoom>();
                    if(activeRoom) activeRoom.ClientDisconnected(conn);
                }

                
                bool matchIsRunning = MatchManager.instance != null &&
                                      !MatchManager.instance.resultSequence &&
                                      (MatchManager.instance.matchStarted || MatchManager.instance.matchStarting);
                if (matchIsRunning)
                {
                    // File bug log for stupid cases where someone who didn't have a local player in the match is involved in a match...
                    if (conn.connectionId > 2)
                    {
                        Debug.LogError( "OnServerDisconnect: Match is running but player was NOT involved" );
                    }
                    else
                    {
                        Debug.LogError( "OnServerDisconnect: Match is running and player was involved -> Ending the match. Players: " + _playerNumber + " Connections: " +  NetworkServer.connections.Count );
                        MatchManager.instance.DoOpponentDisconnected();
                    }
                }
                else
                {
                    Debug.LogError( "OnServerDisconnect: Match is NOT running" );
                }

                base.OnServerDisconnect(conn);
            }
            else
            {
                if (conn.lastError != NetworkError.Ok)
                {
                    Debug.Log("Set no scene");
                    offlineScene = lobbyScene;

                    if (MatchManager.instance != null)
                    {
                        if (!MatchManager.instance.resultSequence)
                        {
                            // If the match started, the remaining side wins, and the early return
                            // skips the base call, the main-menu switch and backDelegate.
                            if (MatchManager.instance.matchStarted)
                            {
                                MatchManager.instance.WinMatch();
                                return;
                            }
                            else
                            {
                                MatchManager.instance.ClearInvalidMatch();
                                _invalidMatch = true;
                            }
                        }
                    }

                    base.OnServerDisconnect(conn);
                    GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
                    if (backDelegate != null)
                    {
                        backDelegate();
                    }

                    Debug.Log("Set lobby scene");
                    offlineScene = lobbyScene;
                }
            }
        }

        // *** Matchmaking

        public void SetPlayerName(int connectionID, string name)
        {
            // Upsert: a second name for the same connection id replaces the first.
            if (playerNames.ContainsKey(connectionID))
            {
                playerNames[connectionID] = name;
            }
            else
            {
                playerNames.Add(connectionID, name);
            }
        }

        void SetDefaultPlayerName()
        {
            // The int Range excludes 10000, so names run from Player#1 to Player#9999; the
            // trailing space is trimmed before display.
            string defaultName = "Player#" + UnityEngine.Random.Range(1, 10000) + " ";

            // The name is only applied if the main menu and its input field already exist when
            // Start runs.
            if (LobbyMainMenu.instance != null)
            {
                if (LobbyMainMenu.instance.playerNameInput != null)
                {
                    LobbyMainMenu.instance.playerNameInput.text = defaultName.Trim();
                }
            }
        }

        public override void OnLobbyServerDisconnect(NetworkConnection conn)
        {
            string playerName;

            // Connections without a recorded name return here without the base lobby disconnect
            // handling.
            if (!playerNames.TryGetValue(conn.connectionId, out playerName))
            {
                return;
            }

            base.OnLobbyServerDisconnect(conn);
        }

        /// <summary>
        /// Carries no fields; the MsgKicked id alone tells the client to disconnect.
        /// </summary>
        private class KickMsg : MessageBase
        {
        }

        public static int server_domain = 100;
		/// <summary>
		/// Appended to Application.version in Start to build serverVersion.
		/// </summary>
		public static int serverVersionNumber = 2;
		/// <summary>
		/// Holds only until Start overwrites it with the built version string.
		/// </summary>
		public static string serverVersion = "0.5.1";
}
