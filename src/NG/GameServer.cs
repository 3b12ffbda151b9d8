/*
 * The client's link with the servers. At boot it loads the configuration and the static game data
 * from the game server; for matchmaking it connects to a master server (the ones the server config
 * lists) and logs in as a guest. Holds the match maker. A process started with -batchmode is a
 * dedicated game server and hosts a game room.
 */
using System;
using System.Collections;
using System.Linq;
using Barebones.MasterServer;
using UnityEngine;

namespace NG
{
    public class GameServer : MonoBehaviour
    {
        public static GameServer Instance;
        public static readonly bool IsServer = Environment.GetCommandLineArgs().Contains("-batchmode");
        public static bool IsLogginIn;
        public static MasterServerItem CurrentMasterServer;

        public MatchMaker m_MatchMaker;

        public UnetGameRoom GameRoom { get; private set; }

        void Awake()
        {
            Instance = this;
            if (m_MatchMaker == null)
                m_MatchMaker = GetComponent<MatchMaker>();
            if (IsServer)
                GameRoom = GetComponentInChildren<UnetGameRoom>();
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        IEnumerator Start()
        {
            while (NetworkRequestManager.Instance == null)
                yield return null;

            CharacterModule.CharacterManager.LoadUnitStats();
            CharacterModule.CharacterManager.LoadUpgradeConfig();
            CommandModule.CommandManager.LoadCommandStats();
            CommandModule.SkillManager.LoadSkillStats();
            Officer.OfficerManager.LoadOfficerStats();
            BuildingModule.BuildingManager.LoadBuildingStats();
            CompanyModule.CompanyManager.Init();
            yield return StartCoroutine(ConfigData.LoadConfigs());
        }

        /// <summary>
        /// Picks the master server of that name from the server config; an unknown name keeps the
        /// current one.
        /// </summary>
        public static void ChooseMaster(string masterName)
        {
            JSONObject masters = ServerConfig.GetConfigValue("MASTER_SERVERS", (JSONObject)null);
            for (int i = 0; masters != null && i < masters.Count; i++)
            {
                if (masters[i].GetString("name", string.Empty) == masterName)
                {
                    CurrentMasterServer = new MasterServerItem(masters[i]);
                    return;
                }
            }
        }

        /// <summary>
        /// Connects to the current master server (the first listed when none was chosen) and logs
        /// in as a guest once connected; IsLogginIn stays true until the login answers.
        /// </summary>
        public void ConnectToMaster()
        {
            if (CurrentMasterServer == null)
            {
                JSONObject masters = ServerConfig.GetConfigValue("MASTER_SERVERS", (JSONObject)null);
                if (masters == null || masters.Count == 0) return;
                CurrentMasterServer = new MasterServerItem(masters[0]);
            }

            IsLogginIn = true;
            Msf.Connection.Connect(CurrentMasterServer.m_Ip, CurrentMasterServer.m_Port);
            Msf.Connection.WaitConnection(socket =>
            {
                if (socket == null || !socket.IsConnected)
                {
                    IsLogginIn = false;
                    return;
                }
                Msf.Client.Auth.LogInAsGuest((accountInfo, error) =>
                {
                    if (error != null)
                        Debug.LogError("Master server login failed: " + error);
                    IsLogginIn = false;
                });
            }, ServerConfig.GetConfigValue("TIMEOUT_CONNECT_TO_MASTER", 60f));
        }
    }
}
