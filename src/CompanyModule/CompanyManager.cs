/*
 * Static holder of the player's company state. Init waits for the game config, builds the rank
 * definitions and the creation price from it, and only then requests the player's own company from
 * the server. The reply fills _myCompany, syncs the profile's clan id and name, and picks the
 * player's rank and its permissions. A player without a company instead triggers a search; its
 * results land in _companySearchResult and fire OnSearchLoaded. UI code reads these static fields
 * directly, so they hold whatever the last reply left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CompanyModule
{
    public class CompanyManager
    {
        /// <summary>
        /// Defaults for the medal requirement and creation cost; of these, only the creation cost
        /// is replaced from game config in this class.
        /// </summary>
        [HideInInspector]
        public static int _minimumMedalReq = 0;
        [HideInInspector]
        public static int _defaultMedalReq = 1000;
        [HideInInspector]
        public static int _maximumMedalReq = 3500;
        [HideInInspector]
        public static int _medalReqStep = 100;
        [HideInInspector]
        public static int _companyCreationCost = 1000;

        /// <summary>
        /// The player's company, which starts empty and is replaced by each loaded clan;
        /// CompanyModuleRequests also reads it as the data to send when creating, updating or
        /// leaving a company.
        /// </summary>
        [HideInInspector]
        internal static Company _myCompany = new Company();

        [HideInInspector]
        internal static CompanyRank _myRankInfo = new CompanyRank();

        [HideInInspector]
        internal static List<Company> _companySearchResult = new List<Company>();

        [HideInInspector]
        internal static List<CompanyRank> _allPossibleRanks = new List<CompanyRank>();

        /// <summary>
        /// The player's rank number in their company; it keeps its starting value of 6 until a
        /// loaded company lists the player.
        /// </summary>
        [HideInInspector]
        internal static int _playerRank = 6;

        /// <summary>
        /// Raised after a search reply with data, once _companySearchResult has been refilled.
        /// </summary>
        [HideInInspector]
        internal static Action OnSearchLoaded;

        /// <summary>
        /// Company data arrives later through OnCompanyLoaded, so it is not ready when this
        /// returns.
        /// </summary>
        internal static void Init()
        {
            LoadRanksInfo();
        }

        /// <summary>
        /// If the config is already loaded, ranks are read at once; otherwise loading waits for the
        /// config-loaded event.
        /// </summary>
        private static void LoadRanksInfo()
        {
            if (GameConfig._gameConfigLoaded)
            {
                LoadCompanyRanksInfo();
            }
            else
            {
                GameConfig.OnGameConfigLoaded += LoadCompanyRanksInfo;
            }
        }

        private static void LoadCompanyRanksInfo()
        {
            // Unsubscribes first because ranks are appended without clearing; a repeated config
            // event would otherwise add a second copy of every rank.
            GameConfig.OnGameConfigLoaded -= LoadCompanyRanksInfo;

            _companyCreationCost = GameConfig.GetConfigValue("COMPANY_CREATE_PRICE", _companyCreationCost);

            // Each array entry becomes one CompanyRank. Missing keys keep the CompanyRank
            // defaults, and a rank without a permission object has every permission false.
            JSONObject ranks = GameConfig.GetConfigValue("COMPANY_RANKS", new JSONObject());

            for (int i = 0; i < ranks.Count; i++)
            {
                JSONObject rank = ranks[i];

                CompanyRank newRank = new CompanyRank();

                newRank._name = rank.GetString("name", newRank._name);
                newRank._rank = rank.GetInt("rank", newRank._rank);

                JSONObject permission = rank.GetField("permission");
                if (permission)
                {
                    newRank._canInvite = permission.GetBool("invite", newRank._canInvite);
                    newRank._canKick = permission.GetBool("kick", newRank._canKick);
                    newRank._canPromote = permission.GetBool("promote", newRank._canPromote);
                    newRank._canDemote = permission.GetBool("demote", newRank._canDemote);
                    newRank._canChangeSettings = permission.GetBool("settings", newRank._canChangeSettings);
                    newRank._canAcceptInvite = permission.GetBool("accept_invite", newRank._canAcceptInvite);
                }

                _allPossibleRanks.Add(newRank);
            }

            // The company is requested only after the ranks exist, so the reply can be matched to
            // the player's rank permissions.
            LoadCompanyInfo();
        }

        /// <summary>
        /// Linear search of the configured ranks that returns the first name whose number matches,
        /// or an empty string when none does, for example before the config has loaded.
        /// </summary>
        internal static string GetCompanyRankName(int rank)
        {
            for (int i = 0; i < _allPossibleRanks.Count; i++)
            {
                if (_allPossibleRanks[i]._rank == rank)
                {
                    return _allPossibleRanks[i]._name;
                }
            }

            return string.Empty;
        }

        private static void LoadCompanyInfo()
        {
            // Without a network manager instance, no request is sent and the company data stays as
            // it was.
            if (NetworkRequestManager.Instance)
            {
                CompanyModuleRequests.GetCompanyInformation(NetworkRequestManager.Instance, OnCompanyLoaded);
            }
        }

        private static void LoadSuggestedCompanies(string companyID)
        {
            if (NetworkRequestManager.Instance)
            {
                CompanyModuleRequests.SearchCompany(NetworkRequestManager.Instance, companyID, OnCompanySearched);
            }
        }

        /// <summary>
        /// Callback for the company request. Null or empty data, which the request sends when the
        /// profile has no clan id, means no company, so a search with an empty term starts instead.
        /// </summary>
        internal static void OnCompanyLoaded(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                LoadSuggestedCompanies(string.Empty);
                return;
            }
            JSONObject json = new JSONObject(data);
            // Only a reply carrying a clan object changes state; any other reply leaves every
            // field unchanged.
            if (json != null && json.keys != null && json.keys.Contains("clan"))
            {
                JSONObject companyData = json["clan"];
                if (companyData)
                {
                    _myCompany = CreateCompanyFromJson(companyData);

                    // An empty profile clan id is filled from the loaded company; the name and
                    // lobby label are updated only when the ids then agree.
                    if (ProfileManager.m_clanId == string.Empty)
                    {
                        ProfileManager.m_clanId = _myCompany._id;
                    }

                    if (ProfileManager.m_clanId == _myCompany._id)
                    {
                        ProfileManager.m_clanName = _myCompany._name;

                        if (LobbyMainMenu.instance != null)
                        {
                            LobbyMainMenu.instance.UpdateClanNameLabel(ProfileManager.m_clanName);
                        }
                    }

                    // Scans all members without stopping: a duplicate player id means the last
                    // entry's rank wins, and a missing id leaves _playerRank at its previous
                    // value.
                    for (int i = 0; i < _myCompany._members.Count; i++)
                    {
                        if (_myCompany._members[i]._id == ProfileManager.m_PlayerId)
                        {
                            _playerRank = _myCompany._members[i]._rank;
                        }
                    }

                    // Matches by rank number, so a rank missing from the config leaves _myRankInfo
                    // at its previous value.
                    for (int i = 0; i < _allPossibleRanks.Count; i++)
                    {
                        if (_allPossibleRanks[i]._rank == _playerRank)
                        {
                            _myRankInfo = _allPossibleRanks[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears old results first. An empty reply leaves the list empty and returns without
        /// raising OnSearchLoaded; a reply that is not an array also leaves the list empty but
        /// still raises it.
        /// </summary>
        internal static void OnCompanySearched(string data)
        {
            _companySearchResult.Clear();

            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            JSONObject list = new JSONObject(data);
            if (list.IsArray)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    _companySearchResult.Add(CreateCompanyFromJson(list[i]));
                }
            }

            if (OnSearchLoaded != null)
            {
                OnSearchLoaded();
            }
        }

        /// <summary>
        /// Builds a Company from one server JSON object, and absent keys keep the Company defaults.
        /// Each member links back to the new company, and the list is sorted by
        /// CompanyMember.CompareTo with the highest score first.
        /// </summary>
        internal static Company CreateCompanyFromJson(JSONObject company)
        {
            Company newCompany = new Company();

            newCompany._name = company.GetString("name", newCompany._name);
            newCompany._icon = company.GetString("badge", newCompany._icon);
            newCompany._description = company.GetString("description", newCompany._description);
            newCompany._score = company.GetInt("score", newCompany._score);
            newCompany._scoreReq = company.GetInt("score_requirement", newCompany._scoreReq);
            newCompany._type = company.GetString("type", newCompany._type);
            newCompany._id = company.GetString("_id", newCompany._id);

            JSONObject members = company.GetField("members");
            if (members)
            {
                JSONObject member = null;
                for (int i = 0; i < members.Count; i++)
                {
                    member = members[i];

                    CompanyMember newMember = new CompanyMember();
                    newMember._id = member.GetString("player_id", newMember._id);
                    newMember._name = member.GetString("name", newMember._name);
                    newMember._experience = member.GetInt("xp", newMember._experience);
                    newMember._rank = member.GetInt("rank", newMember._rank);
                    newMember._score = member.GetInt("score", newMember._score);
                    newMember._donatedAmount = member.GetInt("donatedAmount", newMember._donatedAmount);
                    newMember._company = newCompany;

                    newCompany._members.Add(newMember);
                }

                newCompany._members.Sort();
            }

            return newCompany;
        }

        /// <summary>
        /// Requests the player's company again; OnCompanyLoaded handles the reply as it does at
        /// startup.
        /// </summary>
        internal static void UpdateCompanyInformation()
        {
            LoadCompanyInfo();
        }

    }
}
