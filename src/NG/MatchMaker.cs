/*
 * Drives one matchmaking attempt at a time against a Barebones master server, for ranked play, for
 * hosting a friendly match, or for joining one. The public Begin/Join methods stop any running
 * attempt and start the BeginBattleRoutine coroutine. That coroutine connects to the master, then
 * either searches rooms or requests a spawned server. Callbacks from FindOrCreateMatch,
 * OnRoomListReceived, CreateMatch, WaitForServerToBeFinalized and GetRoomAccess only write
 * DedicatedStatus and reset _statusTimer. The coroutine polls that shared status every frame,
 * applies the timeout and turns failures into cleanup or, for ranked play, a bot match.
 */
using Barebones.MasterServer;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace NG
{
    public class MatchMaker : MonoBehaviour
    {
        /// <summary>
        /// Status values are written by the network callbacks and read each frame by
        /// BeginBattleRoutine. Failed and Cancel trigger cleanup, RetryJoin restarts the ranked
        /// search, and Finalized ends the loop.
        /// </summary>
        internal enum MatchMakerStatus
        {
            Failed = -1,
            None = 0,
            FindMatches,
            CreatingMatch,
            Connecting,
            ConnectingToMaster,
            WaitingMatchStart,
            RetryJoin,
            Finalized,
            Cancel
        }

        /// <summary>
        /// Chooses both the setup path (search versus spawn a private room) and how failures are
        /// handled: ranked failures fall back to a bot match, while friendly failures finish
        /// without one.
        /// </summary>
        internal enum MatchMakerType
        {
            Ranked = 0,
            FriendHost,
            FriendJoin
        }

        private string m_MapName;
        private string m_Message;
        /// <summary>
        /// Upper bound on ranked search retries before a room is spawned instead. This default is
        /// replaced from JOIN_RETRY_COUNT each time the routine starts.
        /// </summary>
        private int m_JoinTries = 3;
        /// <summary>
        /// Room id of the friendly match to join. It is sent as the FriendlyRoomId filter and is
        /// the only private room OnRoomListReceived will accept.
        /// </summary>
        private int m_JoinId;
        /// <summary>
        /// Set by CancelFriendBattle and polled by the battle loop, which only acts on it while
        /// hosting. BeginFriendBattle clears it.
        /// </summary>
        private bool m_CancelFriendlyBattle = false;

        internal MatchMakerStatus DedicatedStatus { get; private set; }

        internal MatchMakerType DedicatedType { get; private set; }

        /// <summary>
        /// True only while a ranked attempt's coroutine handle is held. Every exit path of the
        /// routine, and StopBattleRoutine, nulls that handle.
        /// </summary>
        internal bool IsSearchingForRankedBattle
        {
            get { return (DedicatedType == MatchMakerType.Ranked && (currentBattleRoutine != null)); }
        }

        public void BeginDedicatedBattle()
        {
            // Fallback map name, used when no network manager exists to pick a random DestroyHQ
            // scene.
            m_MapName = "01_Summer_HQ";

            if (NGNetworkManager.instance != null)
            {
                m_MapName = NGNetworkManager.instance.GetRandomSceneForMatchType(MatchType.DestroyHQ);
            }

            // Ranked retries restart the coroutine without passing through here, so the retry
            // counter survives those restarts and is zeroed only for a fresh request.
            m_JoinTriesCounter = 0;

            // Runs before the type is changed, so StopBattleRoutine's FriendJoin check sees the
            // previous attempt's type.
            StopBattleRoutine();

            DedicatedType = MatchMakerType.Ranked;

            currentBattleRoutine = StartCoroutine(BeginBattleRoutine());
        }

        /// <summary>
        /// Resets the status, stops the running coroutine and drops the game connection. The master
        /// connection is dropped only if it is still connecting or if the attempt being stopped was
        /// a friendly join.
        /// </summary>
        public void StopBattleRoutine()
        {
            DedicatedStatus = MatchMakerStatus.None;
            if (currentBattleRoutine != null)
            {
                StopCoroutine(currentBattleRoutine);
                currentBattleRoutine = null;
            }


            // DedicatedType still holds the old attempt's type here, because every caller sets the
            // new type only after this call.
            if( Msf.Connection.IsConnecting || DedicatedType == MatchMakerType.FriendJoin)
            {
                DisconnectMaster();
            }

            //Add this line for making sure that the wait screen is disappeared after the invite someone to play challenge is ended.
            Disconnect();
        }

        //mapname and message are for hosting a friendly match
        public void BeginFriendBattle(string mapname, string message)
        {
            m_MapName = mapname;

            m_Message = message;

            // Cleared before the new routine starts so a cancel from an earlier hosting attempt
            // does not fail this one at once.
            m_CancelFriendlyBattle = false;

            StopBattleRoutine();

            DedicatedType = MatchMakerType.FriendHost;

            currentBattleRoutine = StartCoroutine(BeginBattleRoutine());
        }

        public void CancelFriendBattle()
        {
            m_CancelFriendlyBattle = true;
        }

        /// <summary>
        /// An empty or null masterServer keeps the currently chosen master. Otherwise the master is
        /// chosen before the routine starts, so the routine's ConnectToMaster uses it when no
        /// master connection is open.
        /// </summary>
        public void JoinFriendBattle(string masterServer, int joinId)
        {
            m_JoinId = joinId;

            StopBattleRoutine();

            DedicatedType = MatchMakerType.FriendJoin;

            if( !string.IsNullOrEmpty( masterServer ) )
            {
                GameServer.ChooseMaster ( masterServer );
            }

            currentBattleRoutine = StartCoroutine(BeginBattleRoutine());
        }

        /// <summary>
        /// Handle of the one running battle coroutine. The Begin and Join methods and
        /// CancelMatchMaking stop it through this handle, and IsSearchingForRankedBattle tests it.
        /// </summary>
        Coroutine currentBattleRoutine;
        /// <summary>
        /// Main state loop. It waits for player, deck, character, building and config data,
        /// connects and logs in to the master if needed, and starts the search or spawn for the
        /// current type. Then it polls DedicatedStatus each frame until Finalized.
        /// </summary>
        IEnumerator BeginBattleRoutine()
        {
            DedicatedStatus = MatchMakerStatus.None;

            // Tracks the last status the loop has handled. A difference from DedicatedStatus is
            // how the loop notices a change made by a callback.
            MatchMakerStatus previousStatus = DedicatedStatus;

            if (GUIManager.instance != null && DedicatedType == MatchMakerType.Ranked)
            {
                GUIManager.instance.ShowCancelMatchMakingContent(true);
            }

            Disconnect();

            if (Msf.Connection.IsConnecting)
            {
                DisconnectMaster();
            }

            // Yields one frame after the disconnects before the request starts.
            yield return null;

            m_JoinTries = ServerConfig.GetConfigValue("JOIN_RETRY_COUNT", 3);
            NGNetworkManager.instance._matchType = MatchType.DestroyHQ;
            NGNetworkManager.instance._matchCategory = MatchCategory.RankedMatch;
            MatchManager.m_CampaignBattleData = null;
            Debug.Log ( "*** BeginDedicatedBattle()" );

            while (!PlayerUnitsModule.PlayerUnitsManager.playerUnitsLoaded)
            {
                yield return null;
            }

            while (!PlayerUnitsModule.PlayerUnitsManager.playerBattleDeckLoaded)
            {
                yield return null;
            }

            while (!CharacterModule.CharacterManager.characterStatsLoaded)
            {
                yield return null;
            }

            while (!BuildingModule.BuildingManager.buildingStatsLoaded)
            {
                yield return null;
            }

            while (!ConfigData.ConfigsLoaded())
            {
                yield return null;
            }

            AnalyticsEventSender.MatchmakingStarted();
            _statusTimer = Time.time;

            // The WaitConnection callback only sets the two flags, and the loop below polls them.
            // The flags are captured locals, so a later attempt's callback cannot touch them.
            if (!Msf.Connection.IsConnected)
            {
                DedicatedStatus = MatchMakerStatus.ConnectingToMaster;
                Debug.Log ( "CONNECTING TO MASTER SERVER" );

                GameServer.Instance.ConnectToMaster();
                float timeout = ServerConfig.GetConfigValue ( "TIMEOUT_CONNECT_TO_MASTER",  60.0f );
                bool connected = false;
                bool failure = false;
                Msf.Connection.WaitConnection( ( socket ) =>
                   {
                    if (socket == null || !socket.IsConnected)
                    {
                        failure = true;
                    } else
                    {
                        connected = true;
                    }
                   }, timeout );

                while( !connected && !failure )
                {
                    yield return null;
                }

                // On failure the attempt is abandoned entirely: for ranked play there is no bot
                // fallback here, and the cancel UI is hidden.
                DedicatedStatus = MatchMakerStatus.None;
                if (failure)
                {
                    DisconnectMaster();
                    Disconnect();
                    if (GUIManager.instance != null && DedicatedType == MatchMakerType.Ranked)
                    {
                        GUIManager.instance.ShowCancelMatchMakingContent(false);
                    }
                    currentBattleRoutine = null;
                    yield break;
                }

                // Waits for the login that follows the connection, because FindOrCreateMatch and
                // CreateFriendMatch fail at once when not logged in.
                while (GameServer.IsLogginIn)
                {
                    yield return null;
                }
            }

            yield return null;

            // Both calls may set Failed synchronously. The loop below picks that up on its first
            // frame.
            if (DedicatedType == MatchMakerType.FriendHost)
            {
                CreateFriendMatch();
            }
            else
            {
                FindOrCreateMatch();
            }

            _statusTimer = Time.time;
            // Seconds without a status change before the attempt is marked Failed. The window
            // restarts whenever the status or the network manager's _playerNumber changes.
            float timeOut = GetTimeout(DedicatedType);
            float matchNumber = NGNetworkManager.instance._playerNumber;

            yield return null;

            while (!(DedicatedStatus == MatchMakerStatus.Finalized))
            {
                yield return null;

                // A hosting cancel is turned into Failed so that it goes through the same cleanup
                // as a timeout.
                if (DedicatedType == MatchMakerType.FriendHost)
                {
                    if (m_CancelFriendlyBattle)
                    {
                        DedicatedStatus = MatchMakerStatus.Failed;
                    }
                }
                // WaitingMatchStart only finalizes once a MatchManager instance exists, so the
                // loop keeps running (and timing) until the match scene has created one.
                if (DedicatedStatus == MatchMakerStatus.WaitingMatchStart)
                {
                    if (MatchManager.instance != null)
                    {
                        //Add this line for resume to connect after resgin the network connect is lost
                        NGNetworkManager.instance.backDelegate = NGNetworkManager.instance.StopClientClbk;

                        DedicatedStatus = MatchMakerStatus.Finalized;
                    }
                }

                // Connecting is set by GetRoomAccess. Stamina is charged only for ranked play and
                // only once the game client has actually connected.
                if (DedicatedStatus == MatchMakerStatus.Connecting)
                {
                    if (NGNetworkManager.instance.IsClientConnected())
                    {
                        if (GUIManager.instance != null)
                        {
                            GUIManager.instance.ShowCancelMatchMakingContent(false);
                        }
                        if (StaminaManager.instance != null && DedicatedType == MatchMakerType.Ranked)
                        {
                            StaminaManager.instance.UsePlayerEnergy("PvP", string.Empty);
                            StaminaManager.instance.currentStaminaAmount -= StaminaManager.instance.pvpCost;
                        }

                        DedicatedStatus = MatchMakerStatus.WaitingMatchStart;
                    }
                }

                if (matchNumber != NGNetworkManager.instance._playerNumber)
                {
                    _statusTimer = Time.time;
                    matchNumber = NGNetworkManager.instance._playerNumber;
                }

                // Example: with a ranked timeout of 10, a status change at time 5 resets the timer
                // to 5. If nothing changes by time 15.1, then 10.1 > 10 and the attempt fails.
                if (DedicatedStatus != MatchMakerStatus.Finalized)
                {
                    if (Time.time - _statusTimer > timeOut)
                    {
                        DedicatedStatus = MatchMakerStatus.Failed;
                    }
                }

                // Runs once per observed change, because previousStatus is updated at once.
                // Resetting the timer here gives every new status its own full timeout window.
                if (previousStatus != DedicatedStatus)
                {
                    Debug.Log ( "BeginDedicatedBattle() Status changed to: " + DedicatedStatus );
                    previousStatus = DedicatedStatus;
                    _statusTimer = Time.time;

                    if (previousStatus == MatchMakerStatus.Failed || previousStatus == MatchMakerStatus.Cancel)
                    {
                        Debug.Log ( "BeginDedicatedBattle() " + previousStatus + ". Disconnecting." );
                        Disconnect();

                        // Friendly attempts end here without a bot match. Setting Finalized makes
                        // the loop condition exit on its next check.
                        if (DedicatedType == MatchMakerType.FriendHost)
                        {
                            if (GUIManager.instance != null )
                            {
                                if (GUIManager.instance._companyChatPanel != null)
                                {
                                    CompanyModule.CompanyChatPanel panel = GUIManager.instance._companyChatPanel.GetComponent<CompanyModule.CompanyChatPanel>();
                                    if (panel != null)
                                    {
                                        panel.CancelChallenge();
                                    }
                                }
                                GUIManager.instance.ShowBottomMenu(true);
                                GUIManager.instance.HideConnectingScreen();
                            }

                            DedicatedStatus = MatchMakerStatus.Finalized;

                            if(ChatModule.ChatView.Instance != null && ChatModule.ChatView.Instance.CompanyPanel != null)
                            {
                                ToolKit.SetActive(ChatModule.ChatView.Instance.CompanyPanel._waitFriendlyMatch, false);
                            }

                            NGNetworkManager.instance.IsFriendlyMatchHosting = false;
                            MatchManager.FriendlyPvP = false;
                            MatchManager.CreatedFriendlyMatch = false;
                            NGNetworkManager.FriendlyMatchSearchTime = 0;
                        }
                        else if(DedicatedType == MatchMakerType.FriendJoin)
                        {
                            GUIManager.instance.HideConnectingScreen();
                            MatchManager.FriendlyPvP = false;
                            DedicatedStatus = MatchMakerStatus.Finalized;
                        }

                        yield return null;

                        // Ranked failures wait one second and then fall back to a bot match.
                        // previousStatus is set too, so the change block does not run again.
                        if (DedicatedType == MatchMakerType.Ranked)
                        {
                            yield return new WaitForSeconds ( 1.0f );
                            previousStatus = DedicatedStatus = MatchMakerStatus.Finalized;
                            CreateBotMatch();
                        }
                    }
                    else
                    {
                        // A ranked retry starts a fresh coroutine and ends this one. The new
                        // routine keeps m_JoinTriesCounter, which is how OnRoomListReceived
                        // eventually switches to creating a room.
                        if (previousStatus == MatchMakerStatus.RetryJoin)
                        {
                            if (DedicatedType == MatchMakerType.Ranked)
                            {
                                m_JoinTriesCounter++;
                                float retryTimeout = ServerConfig.GetConfigValue( "FIND_MATCH_RETRY_WAIT", 0.2f );

                                yield return new WaitForSeconds ( retryTimeout );
                                DedicatedType = MatchMakerType.Ranked;
                                DedicatedStatus = MatchMakerStatus.Connecting;
                                currentBattleRoutine = StartCoroutine( BeginBattleRoutine() );
                                yield break;
                            }
                        }
                    }
                }
            }

            // Stores the hosting search time in whole seconds. For example, a start of 100.0 and
            // an end of 142.7 floor to 42.
            if (DedicatedType == MatchMakerType.FriendHost)
            {
                if(ChatModule.ChatView.Instance != null && ChatModule.ChatView.Instance.CompanyPanel != null)
                {
                    ToolKit.SetActive(ChatModule.ChatView.Instance.CompanyPanel._waitFriendlyMatch, false);
                }

                NGNetworkManager.FriendlyMatchSearchTime =
                    Mathf.FloorToInt(Time.realtimeSinceStartup - NGNetworkManager.FriendlyMatchSearchStartTime);
            }

            currentBattleRoutine = null;

            Debug.Log ( "*** BeginDedicatedBattle() END" );
        }

        /// <summary>
        /// Setting Cancel before aborting the spawn makes WaitForServerToBeFinalized and its
        /// finalization callback bail out. The final Finalized status has the same effect on them.
        /// </summary>
        internal void CancelMatchMaking()
        {
            if (currentBattleRoutine != null)
            {
                StopCoroutine(currentBattleRoutine);
                currentBattleRoutine = null;
            }
            DedicatedStatus = MatchMakerStatus.Cancel;
            if (ActiveSpawnRequest != null)
            {
                ActiveSpawnRequest.Abort();
                ActiveSpawnRequest = null;
            }
            Disconnect();
            DedicatedStatus = MatchMakerStatus.Finalized;
            Debug.Log ( "*** MatchMaker.CancelMatchMaking() CALLED" );

            GUIManager.instance.HideConnectingScreen();
        }

        /// <summary>
        /// Guarded so it only calls Disconnect when a master connection exists or is being made.
        /// </summary>
        public void DisconnectMaster()
        {
            if (Msf.Connection.IsConnected || Msf.Connection.IsConnecting)
            {
                Debug.Log ( "BeginDedicatedBattle() Msf.Connection.Disconnect();" );
                Msf.Connection.Disconnect();
            }
        }

        /// <summary>
        /// Closes the game-side connection through the network manager, if one exists. The master
        /// server connection is left alone.
        /// </summary>
        public void Disconnect()
        {
            if (NGNetworkManager.instance)
            {
                NGNetworkManager.instance.Disconnect();
            }
        }

        void CreateBotMatch()
        {
            NGNetworkManager.instance.SetupRankedBotMatch();
        }

        /// <summary>
        /// Counts ranked retries across coroutine restarts. It is compared with m_JoinTries in
        /// OnRoomListReceived and reset on a successful room access.
        /// </summary>
        int m_JoinTriesCounter;
        /// <summary>
        /// Checks the master connection and login, marking Failed otherwise. Then it asks the
        /// master for games filtered by the player's medals and rank, the friendly flag and the
        /// friendly room id, and hands the result to OnRoomListReceived.
        /// </summary>
        void FindOrCreateMatch()
        {
            if (!Msf.Connection.IsConnected)
            {
                DedicatedStatus = MatchMakerStatus.Failed;
                return;
            }

            if (!Msf.Client.Auth.IsLoggedIn)
            {
                DedicatedStatus = MatchMakerStatus.Failed;
                return;
            }

            DedicatedStatus = MatchMakerStatus.FindMatches;
            EventsChannel.Promise loadingPromise = Msf.Events.FireWithPromise(Msf.EventNames.ShowLoading, "Retrieving Rooms list...");

            Msf.Client.Matchmaker.FindGames(
                new Dictionary<string, string>() {
                {MsfDictKeys.ScoreRequirement, ProfileManager.m_PlayerMedals.ToString () },
                {MsfDictKeys.RankRequirement, ProfileManager.m_CurrentMedalRank.ToString () },
                {MsfDictKeys.IsFriendlyBattle, DedicatedType == MatchMakerType.FriendJoin || DedicatedType == MatchMakerType.FriendHost ? "TRUE" : "FALSE" },
                {MsfDictKeys.FriendlyRoomId, m_JoinId.ToString() } },
                (games) =>
                {
                    // Closes the loading indicator opened above before the list is processed,
                    // whatever the list contains.
                    loadingPromise.Finish();
                    OnRoomListReceived(games);
                });
        }

        /// <summary>
        /// Name marker for private friendly rooms. CreateFriendMatch adds it, and the room filter
        /// below hides such rooms from everyone except the matching joiner.
        /// </summary>
        const string PRIVATEROOMPREFIX = "friendly_pvp_";

        /// <summary>
        /// Expects the sequence to be a List at runtime, because the cast throws otherwise. It
        /// picks the first usable room and requests access to it. Otherwise it sets RetryJoin or
        /// Failed.
        /// </summary>
        void OnRoomListReceived(IEnumerable<GameInfoPacket> data)
        {
            var rooms = (List<GameInfoPacket>)data;
            // With the default of 3 tries, this branch is taken once the counter reaches 4. For
            // ranked play that means four empty or failed searches before a server is spawned.
            if (m_JoinTriesCounter > m_JoinTries)
            {
                //If Ranked mode, go back to create a new match
                if (DedicatedType == MatchMakerType.Ranked)
                {
                    m_JoinTriesCounter = 0;
                    CreateMatch();
                }
                else
                {
                    CreateBotMatch();
                }
                return;
            }

            // Full and password-protected rooms are skipped, along with entries that are not
            // rooms. Private rooms count only for a friendly join whose id matches m_JoinId.
            if (rooms.Count > 0)
            {
                foreach (GameInfoPacket gameOnfo in data)
                {
                    //Since Master server is a shared resource, filtro out anything that might be a Room in the Game View (not Room server entry)
                    if (gameOnfo.Type != GameInfoType.Room)
                        continue;

                    if (gameOnfo.OnlinePlayers >= gameOnfo.MaxPlayers)
                        continue;

                    if (gameOnfo.IsPasswordProtected)
                        continue;

                    if (gameOnfo.Name.Contains(PRIVATEROOMPREFIX))
                    {
                        if (DedicatedType == MatchMakerType.FriendJoin && gameOnfo.Id == m_JoinId)
                        {
                            GetRoomAccess(gameOnfo.Id);
                            return;
                        }
                 
                        continue;
                    }

                    GetRoomAccess(gameOnfo.Id);
                    return;
                }

                //if joining friend battle and no rooms then could not find, otherwise just retry joining
                if (DedicatedType == MatchMakerType.FriendJoin)
                {
                    // A friendly join that finds rooms but not its own fails at once instead of
                    // retrying, provided no other status has been set meanwhile.
                    if (DedicatedStatus == MatchMakerStatus.FindMatches)
                    {
                        DedicatedStatus = MatchMakerStatus.Failed;
                        return;
                    }
                }

                DedicatedStatus = MatchMakerStatus.RetryJoin;
                return;
            }
            else if (DedicatedType == MatchMakerType.FriendHost || DedicatedType == MatchMakerType.FriendJoin)
            {
                DedicatedStatus = MatchMakerStatus.Failed;
                return;
            }

            DedicatedStatus = MatchMakerStatus.RetryJoin;
        }


        /// <summary>
        /// Requests a spawned two-player public room on the current map, tagged with the player's
        /// medals and rank. A failed spawn request marks Failed. Otherwise it waits for the server
        /// and joins it.
        /// </summary>
        void CreateMatch()
        {
            DedicatedStatus = MatchMakerStatus.CreatingMatch;
            Dictionary<string, string> options = new Dictionary<string, string>() {
                { MsfDictKeys.MaxPlayers,"2"},
                {MsfDictKeys.RoomName,"MoW_PvP_"+ProfileManager.m_PlayerId},
                {MsfDictKeys.MapName,m_MapName },
                { MsfDictKeys.SceneName, m_MapName},
                { MsfDictKeys.ScoreRequirement, ProfileManager.m_PlayerMedals.ToString ()},
                {MsfDictKeys.RankRequirement, ProfileManager.m_CurrentMedalRank.ToString ()}};

            string 	autoSpawnConfig = string.Empty;

            Msf.Client.Spawners.RequestSpawn(options, autoSpawnConfig, (controller, error) =>{
                if (controller == null) {
                    Debug.LogError("Failed: " + error);
                    DedicatedStatus = MatchMakerStatus.Failed;
                    return;
                }

                StartCoroutine(WaitForServerToBeFinalized(controller));
            });
        }

        /// <summary>
        /// Like CreateMatch, but it checks the master connection and login first. It gives the room
        /// the private prefix and the friendly flag, so other players' searches skip it.
        /// </summary>
        void CreateFriendMatch()
        {


            Debug.Log ( "CreateFriendMatch()" );
            if (!Msf.Connection.IsConnected)
            {
                DedicatedStatus = MatchMakerStatus.Failed;
                return;
            }

            if (!Msf.Client.Auth.IsLoggedIn)
            {
                DedicatedStatus = MatchMakerStatus.Failed;
                return;
            }

            DedicatedStatus = MatchMakerStatus.CreatingMatch;
            Dictionary<string, string> options = new Dictionary<string, string>() {
                { MsfDictKeys.MaxPlayers,"2"},
                {MsfDictKeys.RoomName,PRIVATEROOMPREFIX+"MoW_PvP_"+ProfileManager.m_PlayerId },
                {MsfDictKeys.MapName,m_MapName},
                { MsfDictKeys.SceneName, m_MapName},
                {MsfDictKeys.IsFriendlyBattle, "TRUE"}
            };

            string 	autoSpawnConfig = string.Empty;

            Msf.Client.Spawners.RequestSpawn(options, autoSpawnConfig, (controller, error) =>{
                if (controller == null) {
                    Debug.LogError("Failed: " + error);
                    DedicatedStatus = MatchMakerStatus.Failed;
                    return;
                }
                
                StartCoroutine(WaitForServerToBeFinalized(controller));
            });

            Debug.Log ( "CreateFriendMatch() END" );
        }

        /// <summary>
        /// Pending spawn request, kept so that CancelMatchMaking can abort it. It is cleared when
        /// the wait ends or the finalization data arrives.
        /// </summary>
        internal SpawnRequestController ActiveSpawnRequest
        {
            get; private set;
        }
        float _statusTimer;

        /// <summary>
        /// Polls the spawn request each frame until the spawned server finalizes. It stops early if
        /// matchmaking was cancelled or finalized. It then reads the room id from the finalization
        /// data and requests access to that room.
        /// </summary>
        IEnumerator WaitForServerToBeFinalized(SpawnRequestController request) 
        {
            Debug.Log ( "*** WaitForServerToBeFinalized() START" );
            _statusTimer = Time.time;
            SpawnStatus currentStatus = request.Status;
            ActiveSpawnRequest = request;
            // The status check runs before each yield, so a cancel is noticed within one frame.
            while (request.Status != SpawnStatus.Finalized)
            {
                if (DedicatedStatus == MatchMakerStatus.Cancel || DedicatedStatus == MatchMakerStatus.Finalized)
                {
                    Debug.Log ( "*** MatchMaker.WaitForServerToBeFinalized: Match Making Canceled or Finalized Already" );
                    ActiveSpawnRequest = null;
                    yield break;
                }
                yield return null;
                if (currentStatus != request.Status)
                {
                    currentStatus = request.Status;
                }
            }

            _statusTimer = Time.time;

            request.GetFinalizationData ((data, error) => {
                ActiveSpawnRequest = null;

                // Re-checked because the cancel may happen while the finalization data is in
                // flight.
                if (DedicatedStatus == MatchMakerStatus.Cancel || DedicatedStatus == MatchMakerStatus.Finalized)
                {
                    Debug.Log ( "*** MatchMaker.WaitForServerToBeFinalized.GetFinalizationData: Match Making Canceled or Finalized Already" );
                    return;
                }

                if (data == null) {
                    Debug.LogError("Failed to get finalization data: " + error);
                    DedicatedStatus = MatchMakerStatus.Failed;
                    return;
                }

                if (!data.ContainsKey(MsfDictKeys.RoomId)) {
                    Debug.LogError("Spawned server didn't add a room ID to finalization data");
                    DedicatedStatus = MatchMakerStatus.Failed;
                    return;
                }

                // The room id comes as a string in the finalization dictionary and is parsed
                // before access is requested.
                int roomId = int.Parse(data[MsfDictKeys.RoomId]);
                Debug.Log ( "WaitForServerToBeFinalized() Room ID is: " + roomId );
                GetRoomAccess(roomId);
            });
        }

        /// <summary>
        /// Asks the master for access to a room. Success moves the status to Connecting. Failure
        /// retries for ranked play and hosting, but fails a friendly join.
        /// </summary>
        void GetRoomAccess(int roomId)
        {
            // Restarts the timeout so that the access request gets a full window.
            _statusTimer = Time.time;
            Msf.Client.Rooms.GetAccess(roomId, 
                (access, error) =>{
                    if (access == null) {
                        if (DedicatedType == MatchMakerType.FriendJoin)
                        {
                            Debug.LogError("GetRoomAccess Friendly Match Join returns error: " + error);
                            DedicatedStatus = MatchMakerStatus.Failed;
                            return;
                        }

                        Debug.LogError("GetRoomAccess returns error: " + error);
                        DedicatedStatus = MatchMakerStatus.RetryJoin;
                        return;
                    }

                    if (GUIManager.instance != null && DedicatedType == MatchMakerType.Ranked)
                    {
                        GUIManager.instance.ShowCancelMatchMakingContent(false);
                    }

                    // A successful access ends the retry series, so a later ranked search starts
                    // counting from zero.
                    m_JoinTriesCounter = 0;
                    if (DedicatedType == MatchMakerType.FriendHost)
                    {
                        string masterServerName = string.Empty;
                        MasterServerItem masterServerItem = GameServer.CurrentMasterServer;
                        if (masterServerItem != null)
                        {
                            masterServerItem.DebugPrint();
                            masterServerName = masterServerItem.m_Name;
                        }
                        // Sends the master name, room id and message through chat. These are the
                        // same kind of values that JoinFriendBattle takes. The master name stays
                        // empty if no master item is set.
                        ChatModule.ChatView.Instance.SendChallenge(masterServerName, roomId, m_Message);
                    }

                    DedicatedStatus = MatchMakerStatus.Connecting;
                    _statusTimer = Time.time;
                });
        }

        /// <summary>
        /// Per-type timeout in seconds from server config. With no config the values are 100 for
        /// hosting and 10 otherwise, and any unlisted type uses the ranked setting.
        /// </summary>
        float GetTimeout(MatchMakerType t)
        {
            float timeout = 10.0f;
            switch (t)
            {
                case MatchMakerType.FriendHost: timeout = ServerConfig.GetConfigValue ( "TIMEOUT_FRIEND_HOST", 100.0f ); break;
                case MatchMakerType.FriendJoin: timeout = ServerConfig.GetConfigValue ( "TIMEOUT_FRIEND_JOIN", 10 ); break;
                default:
                case MatchMakerType.Ranked: timeout = ServerConfig.GetConfigValue ( "TIMEOUT_RANKED", 10.0f ); break;
            }

            return timeout;
        }

        /// <summary>
        /// Stops matchmaking and closes both the game and master connections on quit.
        /// </summary>
        void OnApplicationQuit()
        {
            StopBattleRoutine();
            Debug.Log ( "Application quit: Disconnecting matchmaker..." );
            Disconnect();
            DisconnectMaster();
        }

        /// <summary>
        /// Does nothing while a match is starting or running. Otherwise a pause ends the
        /// matchmaking attempt and drops both connections, and resuming does not restart it.
        /// </summary>
        void OnApplicationPause(bool pause)
        {
            if (MatchManager.instance != null)
            {
                if (MatchManager.instance.matchStarting ||
                    MatchManager.instance.matchStarted)
                {
                    return;
                }
            }

            if (pause)
            {
                StopBattleRoutine();
                Debug.Log ( "Application paused: Disconnecting matchmaker..." );
                Disconnect();
                DisconnectMaster();
            }
        }
    }
}
