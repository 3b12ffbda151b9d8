/*
 * Fetches a ranking list of players or of companies from the game server and builds one row object
 * per entry in two grids: the top list and the user's own position. Enabling the object requests
 * whichever list was last selected, and the two public list methods clear the grids, switch the
 * tab buttons and request the other type. IsLoadingToplist is set before a request and cleared
 * once a response is handled, and Refresh and both list methods return early while it is set. A
 * response is parsed into the player or company lists, rows are instantiated from those lists, and
 * OnLeaderboardUpdated fires for any listener.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Derives from BaseWindow and overrides SendBackButtonClick, so the back action returns to the
/// main menu.
/// </summary>
public class Leaderboard : BaseWindow
{
    // Unity Inspector Editable Fields
    #region Inspector Editable Fields

    [Header("Loading Indicators")]
    public TextMeshProUGUI LoadingLabel;
    public Image LoadingIndicator;
    
    [Header("Grids")]
    public GridLayoutGroup TopPlayersGrid;
    /// <summary>
    /// Holds the user's own rows. ActivateButton hides it, and each response shows it again, except
    /// on the company list when the profile has no company id.
    /// </summary>
    public GridLayoutGroup PersonalPlayerGrid;

    [Header("Labels")]
    public TextMeshProUGUI LeaderboardHeaderLabel;
    
    [Header("Players")]
    public LeaderboardButton _playersListButton;
    
    [Header("Companies")]
    public LeaderboardButton _companiesListButton;
    
    /// <summary>
    /// RankedUnlocksLabel is shown in place of the personal grid only when that grid is hidden. Its
    /// text is set for the list type on every response, even while it stays hidden.
    /// </summary>
    [Header("Other")]
    public TextMeshProUGUI RankedUnlocksLabel;
    public TextMeshProUGUI LeaderboardTitleText;

    #endregion
    // ~~

    // Events
    internal static Action OnLeaderboardUpdated;

    // Other Fields
    #region Private Fields

    private int _companiesInToplist = 0;
    /// <summary>
    /// Both counts are zeroed at each response and set after the top list is built. The personal
    /// list adds them to its loop index so its rows continue after the top rows.
    /// </summary>
    private int _playersInToplist = 0;
    /// <summary>
    /// Overwritten from the TOPLIST_PLAYERS_LIMIT config value on every request. It sets the count
    /// asked of the server, caps the number of company rows built and sizes the top grid; the
    /// player loop is not capped by it here.
    /// </summary>
    private int _topListLimit = 25;
    private List<LeaderboardPlayer> _playerTopList = new List<LeaderboardPlayer>();
    private List<LeaderboardCompany> _companyTopList = new List<LeaderboardCompany>();
    /// <summary>
    /// Kept in step with _companyTopList: every company entry adds exactly one Company, an empty
    /// one for entries without id, so index n in both lists is the same entry. Row methods index
    /// this list with their row index.
    /// </summary>
    private List<CompanyModule.Company> _companyDataList = new List<CompanyModule.Company>();

    /// <summary>
    /// Vertical spacing between rows: row n is placed at y = 74 * n, so row 3 sits at 222. Also
    /// multiplied by _topListLimit to size the top grid.
    /// </summary>
    private int _leaderboardItemOffset = 74;
    /// <summary>
    /// Survives disable and enable, so reopening the screen requests the same list. Only
    /// ActivateButton changes it.
    /// </summary>
    private RequestType _lastRequestType = RequestType.PLAYER;
    private int _requestSerial = 0;
    public GameObject LeaderboardItemPrefab;

    public bool IsLoadingToplist { get; private set; }

    #endregion 
    // ~~

    #region Unity Monos

    void OnDestroy()
    {
        // The event is static, so setting it to null drops every subscriber, including any added
        // for another instance of this class.
        OnLeaderboardUpdated = null;
    }

    /// <summary>
    /// The grids were emptied in OnDisable, so each opening rebuilds the remembered list from a
    /// fresh response.
    /// </summary>
    void OnEnable()
    {
        RankedUnlocksLabel.gameObject.SetActive(false);
        ActivateButton(_lastRequestType);
        Refresh();
    }

    void OnDisable()
    {
        // Destroys every row in both grids. Clearing the flag lets the next OnEnable send a
        // request even if an earlier response has not arrived; a response that arrives while the
        // object is inactive is dropped in OnLeaderboardResponse.
        foreach (Transform child in TopPlayersGrid.gameObject.transform)
        {
            Destroy(child.gameObject);
        }


        foreach (Transform child in PersonalPlayerGrid.gameObject.transform)
        {
            Destroy(child.gameObject);
        }

        IsLoadingToplist = false;
        ResetScrollViewPosition();
    }

    #endregion
    // ~~

    void Refresh()
    {
        // A pending request blocks a second one; otherwise the last selected list is requested
        // again.
        if (IsLoadingToplist) 
            return;

        RequestLeaderboard(_lastRequestType);
    }
    public void GetPlayerList()
    {
        // Ignores the tap while a request is pending or when the player list is already selected.
        // The flag is set before Reset and the request, so a repeated tap returns here.
        if (IsLoadingToplist || _lastRequestType == RequestType.PLAYER)
            return;

        IsLoadingToplist = true;

        // Old rows are destroyed before the request goes out. Unity's Destroy takes effect at the
        // end of the frame, so the new rows are always built later, in the response handler.
        Reset();

        ActivateButton(RequestType.PLAYER);
        RequestLeaderboard(RequestType.PLAYER);

        SetLeaderboardTitleByType(RequestType.PLAYER);
    }

    public override void SendBackButtonClick()
    {
        // Does nothing when no GUIManager instance exists.
        if (GUIManager.instance != null)
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
    }

    public void GetCompaniesList()
    {
        // Follows the same sequence as GetPlayerList, for the company list.
        if (IsLoadingToplist || _lastRequestType == RequestType.COMPANIES)
            return;

        IsLoadingToplist = true;

        Reset();

        ActivateButton(RequestType.COMPANIES);
        RequestLeaderboard(RequestType.COMPANIES);

        SetLeaderboardTitleByType(RequestType.COMPANIES);
    }

    /// <summary>
    /// Skipped when no title text is assigned, through Unity's object-to-bool check. Any type other
    /// than the two cases clears the title.
    /// </summary>
    private void SetLeaderboardTitleByType(RequestType requestType)
    {
        if (!LeaderboardTitleText)
            return;

        switch (requestType)
        {
            case RequestType.PLAYER:
                LeaderboardTitleText.text = ScriptLocalization.Get("MoW/PLAYERS");
                break;
            case RequestType.COMPANIES:
                LeaderboardTitleText.text = ScriptLocalization.Get("MoW/COMPANIES");
                break;
            default:
                LeaderboardTitleText.text = string.Empty;
                break;
        }
    }

    internal void Reset()
    {
        // Does nothing unless both grids are assigned. Unlike OnDisable, it leaves
        // IsLoadingToplist as it is.
        if (TopPlayersGrid == null || PersonalPlayerGrid == null) 
            return;

        foreach (Transform child in TopPlayersGrid.gameObject.transform)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in PersonalPlayerGrid.gameObject.transform)
        {
            Destroy(child.gameObject);
        }

        ResetScrollViewPosition();
    }

    /// <summary>
    /// Highlights one tab, stores the type and hides the unlock label and the personal grid until a
    /// response decides what to show. Any other value changes nothing.
    /// </summary>
    public void ActivateButton(RequestType type)
    {
        switch (type)
        {
            case RequestType.PLAYER:
                _playersListButton.Activate();
                _companiesListButton.Deactivate();
                _lastRequestType = type;
                
                ToolKit.SetActive(RankedUnlocksLabel, false);
                ToolKit.SetActive(PersonalPlayerGrid, false);
                break;
            case RequestType.COMPANIES:
                _playersListButton.Deactivate();
                _companiesListButton.Activate();
                _lastRequestType = type;
                
                ToolKit.SetActive(RankedUnlocksLabel, false);
                ToolKit.SetActive(PersonalPlayerGrid, false);
                break;
        }
    }

    /// <summary>
    /// Builds the route and sends it with the profile headers, choosing the response callback by
    /// type. With a limit of 25, players go to /toplist/25/&lt;player id&gt; and companies go to
    /// /clantoplist/25/&lt;clan id&gt;/&lt;player id&gt;.
    /// </summary>
    private void RequestLeaderboard(RequestType type)
    {
        IsLoadingToplist = true;
        int serial = ++_requestSerial;

        // Shows the spinner and hides both grids until HideLoadingUI runs.
        ShowLoadingUI(true, false);
        Dictionary<string, string> wwwHeader = ProfileManager.GetWWWHeader();
        // The config value is a float, and the cast drops the fraction, so 25.9 becomes 25.
        _topListLimit = (int)GameConfig.GetConfigValue("TOPLIST_PLAYERS_LIMIT", 25f);

        if (type == RequestType.PLAYER)
        {
            if (LeaderboardHeaderLabel != null)
            {
                LeaderboardHeaderLabel.text = ScriptLocalization.Get("MoW/PLAYERS");
            }

            NetworkRequestManager.Instance.Request(("/toplist/" + _topListLimit.ToString() + "/" + ProfileManager.m_PlayerId), null, wwwHeader, r => { if (serial == _requestSerial) OnPlayerLeaderboardResponse(r); });
        }
        else if (type == RequestType.COMPANIES && !string.IsNullOrEmpty(ProfileManager.m_clanId))
        {
            if (LeaderboardHeaderLabel != null)
            {
                LeaderboardHeaderLabel.text = ScriptLocalization.Get("MoW/COMPANIES");
            }

            NetworkRequestManager.Instance.Request(("/clantoplist/" + _topListLimit.ToString() + "/" + ProfileManager.m_clanId + "/" + ProfileManager.m_PlayerId), null, wwwHeader, r => { if (serial == _requestSerial) OnCompanyLeaderboardResponse(r); });
        }
        else
        {
            if (LeaderboardHeaderLabel != null)
            {
                LeaderboardHeaderLabel.text = ScriptLocalization.Get("MoW/COMPANIES");
            }
            
            // Reached for a company request without a company id, and also for any type other than
            // PLAYER or COMPANIES. The route then has only the limit and the player id.
            NetworkRequestManager.Instance.Request(("/clantoplist/" + _topListLimit.ToString() + "/" + ProfileManager.m_PlayerId), null, wwwHeader, r => { if (serial == _requestSerial) OnCompanyLeaderboardResponse(r); });
        }
    }
    /// <summary>
    /// These fix the type for the shared handler, because the request callback receives only the
    /// response string.
    /// </summary>
    private void OnPlayerLeaderboardResponse(string response)
    {
        OnLeaderboardResponse(response, RequestType.PLAYER);
    }

    private void OnCompanyLeaderboardResponse(string response)
    {
        OnLeaderboardResponse(response, RequestType.COMPANIES);
    }

    private void OnLeaderboardResponse(string response, RequestType type)
    {
        // If the window was closed while waiting, only the loading flag is cleared and the
        // response is dropped.
        if (!gameObject.activeInHierarchy)
        {
            IsLoadingToplist = false;
            return;
        }

        // Zeroed before parsing so the personal rows are never offset by the previous response's
        // count.
        _companiesInToplist = 0;
        _playersInToplist = 0;
        OnDataReceived(response, type);

        // For players the personal grid is always shown. For companies it is shown only with a
        // company id; otherwise the label appears with its no-company text.
        bool active = true;

        if (type == RequestType.PLAYER)
        {
            this.PersonalPlayerGrid.gameObject.SetActive(active);
            this.RankedUnlocksLabel.gameObject.SetActive(!active);
            this.RankedUnlocksLabel.text = ScriptLocalization.Get("MoW/RANKED_PLAY_LEVEL_UNLOCK");
        }
        else if (type == RequestType.COMPANIES)
        {
            active = !string.IsNullOrEmpty(ProfileManager.m_clanId);
            this.PersonalPlayerGrid.gameObject.SetActive(active);
            this.RankedUnlocksLabel.gameObject.SetActive(!active);
            this.RankedUnlocksLabel.text = ScriptLocalization.Get("MoW/NO_COMPANY");
        }

        IsLoadingToplist = false;

        // Passes the same visibility on, because ShowLoadingUI sets the personal grid too and
        // would otherwise override the choice above.
        HideLoadingUI(active);

        // Forces the canvas layout to update now, so the new rows and grid size are applied before
        // the next frame renders.
        Canvas.ForceUpdateCanvases();
    }

    internal void OnDataReceived(string data, RequestType type)
    {
        // Unity's overloaded equality makes this true once the component has been destroyed.
        if (this == null)
            return;

        JSONObject leaderboard = new JSONObject(data);
        if (leaderboard == null)
            return;

        // All three lists are cleared, so the getters only see the latest response. The personal
        // entries are appended after the top entries in these same lists.
        _companyTopList.Clear();
        _playerTopList.Clear();
        _companyDataList.Clear();

        switch (type)
        {            
            case RequestType.PLAYER:
                // TOP-LIST
                PopulatePlayerToplist(leaderboard["toplist"]);
                break;
            case RequestType.COMPANIES:
                // TOP-LIST
                PopulateCompanyToplist(leaderboard["toplist"]);
                break;
        }

        ResetScrollViewPosition();
        // Sizes the top grid from _topListLimit, not from the number of rows built.
        UpdateToplistScrollCollider();

        // The top list has to be built first, because the personal methods use its count for row
        // placement and for indexing _companyDataList.
        switch (type)
        {
            case RequestType.PLAYER:
                // PERSONAL LIST
                PopulateClientPersonalToplist(leaderboard["position"]);
                break;
            case RequestType.COMPANIES:
                // PERSONAL COMPANY LIST
                PopulateClientCompanyToplist(leaderboard["position"]);
                break;
        }

        // Fires after every processed response of either type.
        if (OnLeaderboardUpdated != null)
        {
            OnLeaderboardUpdated();
        }
    }


    // PLAYER
    private void PopulatePlayerToplist(JSONObject dataList)
    {
        // An entry without id becomes a blank placeholder, so list indices keep the server's
        // order, but no row is created for it. Rows are placed by loop index, and the server's
        // position only names the row. With three entries where the second lacks an id, the list
        // holds 3 and rows sit at indices 0 and 2.
        if (dataList == null)
            return;

        for (int i = 0; i < dataList.Count; i++)
        {
            var id = dataList[i].GetString("id", string.Empty);
            var name = dataList[i].GetString("name", string.Empty);
            int position = dataList[i].GetInt("position", -1);
            int score = dataList[i].GetInt("score", -1);
            int experience = dataList[i].GetInt("xp", -1);

            if (string.IsNullOrEmpty(id))
            {
                _playerTopList.Add(new LeaderboardPlayer(string.Empty, -1, string.Empty, -1, -1));
            }
            else
            {
                var player = new LeaderboardPlayer(id, position, name, score, experience);
                _playerTopList.Add(player);

                AddPlayerToplistItem(position, i, player);
            }
        }

        _playersInToplist = _playerTopList.Count;
    }
    private void PopulateClientPersonalToplist(JSONObject dataList)
    {
        if (dataList == null)
            return;

        for (int i = 0; i < dataList.Count; i++)
        {
            var id = dataList[i].GetString("id", string.Empty);
            var name = dataList[i].GetString("name", string.Empty);
            int position = dataList[i].GetInt("position", -1);
            int score = dataList[i].GetInt("score", -1);
            int experience = dataList[i].GetInt("xp", -1);

            if (string.IsNullOrEmpty(id))
            {
                _playerTopList.Add(new LeaderboardPlayer(string.Empty, -1, string.Empty, -1,-1));
            }
            else
            {
                var player = new LeaderboardPlayer(id, position, name, score, experience);
                _playerTopList.Add(player);

                // Continues after the top list, capped by the limit. With 25 top entries, the
                // first personal row gets index 25, so y = 74 * 25 = 1850 in the personal grid.
                int personalListIndex = i + Mathf.Min(_playersInToplist, _topListLimit);

                AddClientPositionItem(position, personalListIndex, player);
            }
        }
    }

    // COMPANY
    private void PopulateClientCompanyToplist(JSONObject dataList)
    {
        // Each entry gets a Company, an empty one for entries without id, so _companyDataList
        // stays aligned with _companyTopList. Members are read directly, because
        // PopulateCompanyMembers returns early on null.
        if (dataList == null)
            return;

        for (int i = 0; i < dataList.Count; i++)
        {
            var id = dataList[i].GetString("id", string.Empty);
            var name = dataList[i].GetString("name", string.Empty);
            var icon = dataList[i].GetString("badge", string.Empty);
            var description = dataList[i].GetString("description", string.Empty);
            var type = dataList[i].GetString("type", string.Empty);
            int position = dataList[i].GetInt("position", -1);
            int score = dataList[i].GetInt("score", -1);
            int scoreReq = dataList[i].GetInt("score_requirement", -1);

            if (string.IsNullOrEmpty(id))
            {
                // The id-less entry is still appended with its parsed values, but no row is
                // created for it.
                _companyTopList.Add(new LeaderboardCompany(id, position, name, score, icon));
                _companyDataList.Add(new CompanyModule.Company());
            }
            else
            {
                var company = new LeaderboardCompany(id, position, name, score, icon);
                _companyTopList.Add(company);
                
                // for popup requests
                CompanyModule.Company c = new CompanyModule.Company();
                c._id = id;
                c._name = name;
                c._score = score;
                c._scoreReq = scoreReq;
                c._description = description;
                c._icon = icon;
                c._type = type;

                PopulateCompanyMembers(c, dataList[i]["members"]);

                _companyDataList.Add(c);

                // The top list never holds more than _topListLimit entries, so this index equals
                // the entry's place in _companyDataList. With 25 top entries, personal entry 0 was
                // just appended at index 25, and 0 + min(25, 25) = 25.
                int personalListIndex = i + Mathf.Min(_companiesInToplist, _topListLimit);
                AddClientCompanyPositionItem(position, personalListIndex, company);
            }
        }
    }
    /// <summary>
    /// Builds at most _topListLimit entries even if the server sends more, which keeps
    /// _companiesInToplist within the limit.
    /// </summary>
    private void PopulateCompanyToplist(JSONObject dataList)
    {
        if (dataList == null)
            return;

        int count = Mathf.Min(dataList.Count, _topListLimit);

        for (int i = 0; i < count; i++)
        {
            var id = dataList[i].GetString("id", string.Empty);
            var name = dataList[i].GetString("name", string.Empty);
            var icon = dataList[i].GetString("badge", string.Empty);
            var description = dataList[i].GetString("description", string.Empty);
            var type = dataList[i].GetString("type", string.Empty);
            int position = dataList[i].GetInt("position", -1);
            int score = dataList[i].GetInt("score", -1);
            int scoreReq = dataList[i].GetInt("score_requirement", -1);


            List<CompanyModule.CompanyMember> membersDataList = new List<CompanyModule.CompanyMember>();

            if (string.IsNullOrEmpty(id))
            {
                _companyTopList.Add(new LeaderboardCompany(id, position, name, score, icon));
                _companyDataList.Add(new CompanyModule.Company());
            }
            else
            {
                var company = new LeaderboardCompany(id, position, name, score, icon);
                _companyTopList.Add(company);
                
                CompanyModule.Company c = new CompanyModule.Company();
                c._id = id;
                c._name = name;
                c._score = score;
                c._scoreReq = scoreReq;
                c._description = description;
                c._icon = icon;
                c._type = type;
                
                JSONObject members = null;
                // Members are read only when the field is a JSON array. Otherwise the Company
                // keeps whatever members its constructor gives it.
                if (dataList[i]["members"] != null && dataList[i]["members"].IsArray)
                {                   
                    members = dataList[i]["members"];
                }

                if (members != null)
                {
                    PopulateCompanyMembers(c, members);
                }

                _companyDataList.Add(c);

                // Every loop pass adds exactly one Company, so index i points at the Company just
                // added.
                AddCompanyToplistItem(position, i, company);
            }
        }

        _companiesInToplist = _companyTopList.Count;
    }
    /// <summary>
    /// Missing fields default to an empty string or 0, and each member points back to its company.
    /// Sort uses the member type's default comparer, so that type decides the order.
    /// </summary>
    private void PopulateCompanyMembers(CompanyModule.Company company, JSONObject membersDataList)
    {
        if (company == null || membersDataList == null)
            return;

        for (int i = 0; i < membersDataList.Count; i++)
        {
            CompanyModule.CompanyMember m = new CompanyModule.CompanyMember();
            m._id = membersDataList[i].GetString("player_id", string.Empty);
            m._name = membersDataList[i].GetString("name", string.Empty);
            m._rank = membersDataList[i].GetInt("rank", 0);
            m._score = membersDataList[i].GetInt("score", 0);
            m._experience = membersDataList[i].GetInt("xp", 0);
            m._donatedAmount = membersDataList[i].GetInt("donatedAmount", 0);
            m._company = company;

            company._members.Add(m);
        }

        company._members.Sort();
    }

    /// <summary>
    /// With the default values the height is 74 * 25 = 1850, and the local y becomes -925, so the
    /// grid's centre sits half its height lower.
    /// </summary>
    private void UpdateToplistScrollCollider()
    {
        RectTransform rect = TopPlayersGrid.gameObject.GetComponent<RectTransform>();
        if (rect == null)
            return;

        float totalHeight = _leaderboardItemOffset * _topListLimit;
        rect.sizeDelta = new Vector2(rect.sizeDelta.x, totalHeight);
        rect.localPosition = new Vector3(rect.localPosition.x, -totalHeight / 2, rect.localPosition.z);
    }

    private void ResetScrollViewPosition()
    {
        if (TopPlayersGrid == null)
            return;
    }

    /// <summary>
    /// Instantiates a row under the top grid, resets its scale, places it by index and names it
    /// after the server position. A row without a LeaderboardItem keeps the prefab's content.
    /// </summary>
    private void AddPlayerToplistItem(int position, int index, LeaderboardPlayer playerData)
    {
        var item = GameObject.Instantiate(LeaderboardItemPrefab, TopPlayersGrid.transform) as GameObject;
        item.transform.localScale = new Vector3(1f, 1f, 1f);
        
        item.transform.localPosition = new Vector3(0, this._leaderboardItemOffset * index, 0);
        item.name = "Item_" + position.ToString();

        LeaderboardItem leaderboardItemScript = item.GetComponent<LeaderboardItem>();

        if(leaderboardItemScript == null)
            return;

        leaderboardItemScript.m_Position = index;
        // Clearing the info button makes SetCompanyData a no-op for player rows.
        leaderboardItemScript._companyInfoButton = null;
        leaderboardItemScript.PopulateFromPlayerData(playerData);
    }
    /// <summary>
    /// _companyDataList[index] works only while the row index equals the entry's place in that
    /// list.
    /// </summary>
    private void AddCompanyToplistItem(int position, int index, LeaderboardCompany companyData)
    {
        var item = GameObject.Instantiate(LeaderboardItemPrefab, TopPlayersGrid.transform) as GameObject;
        item.transform.localScale = new Vector3(1f, 1f, 1f);
        
        item.transform.localPosition = new Vector3(0, this._leaderboardItemOffset * index, 0);
        item.name = "Item_" + position.ToString();

        LeaderboardItem leaderboardItemScript = item.GetComponent<LeaderboardItem>();

        if(leaderboardItemScript == null)
            return;

        leaderboardItemScript.m_Position = index;
        leaderboardItemScript.SetCompanyData(_companyDataList[index]);
        leaderboardItemScript.PopulateFromCompanyData(companyData);
    }

    /// <summary>
    /// Same as AddPlayerToplistItem, but the row goes under the personal grid.
    /// </summary>
    private void AddClientPositionItem(int position, int index, LeaderboardPlayer player)
    {
        var item = GameObject.Instantiate(LeaderboardItemPrefab, PersonalPlayerGrid.transform) as GameObject;
        item.transform.localScale = new Vector3(1f, 1f, 1f);
        
        item.transform.localPosition = new Vector3(0, this._leaderboardItemOffset * index, 0);
        item.name = "Item_" + position.ToString();

        LeaderboardItem leaderboardItemScript = item.GetComponent<LeaderboardItem>();

        if(leaderboardItemScript == null)
            return;

        leaderboardItemScript.m_Position = index;
        leaderboardItemScript._companyInfoButton = null;
        leaderboardItemScript.PopulateFromPlayerData(player);
    }
    /// <summary>
    /// Same as AddCompanyToplistItem, but under the personal grid, with an index that continues
    /// after the top list.
    /// </summary>
    private void AddClientCompanyPositionItem(int position, int index, LeaderboardCompany company)
    {
        var item = GameObject.Instantiate(LeaderboardItemPrefab, PersonalPlayerGrid.transform) as GameObject;
        item.transform.localScale = new Vector3(1f, 1f, 1f);
        
        item.transform.localPosition = new Vector3(0, this._leaderboardItemOffset * index, 0);
        item.name = "Item_" + position.ToString();

        LeaderboardItem leaderboardItemScript = item.GetComponent<LeaderboardItem>();

        if(leaderboardItemScript == null)
            return;

        leaderboardItemScript.m_Position = index;
        leaderboardItemScript.SetCompanyData(_companyDataList[index]);
        leaderboardItemScript.PopulateFromCompanyData(company);
    }

    /// <summary>
    /// Sorts row transforms in ascending order of m_Position, which is the row index. Both
    /// transforms must carry a LeaderboardItem.
    /// </summary>
    public static int LeaderboardSortByPosition(Transform a, Transform b)
    {
        var leftLBItem = a.GetComponent<LeaderboardItem>();
        var rightLBItem = b.GetComponent<LeaderboardItem>();

        if (leftLBItem.m_Position < rightLBItem.m_Position)
        {
            return -1;
        }
        if (leftLBItem.m_Position > rightLBItem.m_Position)
        {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Indexes the combined list: top entries first, then personal entries, with placeholders
    /// included. Out of range returns null.
    /// </summary>
    internal LeaderboardPlayer GetLeaderboardPlayerAt(int idx)
    {
        if (_playerTopList == null || idx < 0 || idx >= _playerTopList.Count)
            return null;

        return _playerTopList[idx];
    }

    internal LeaderboardCompany GetLeaderboardCompanyAt(int idx)
    {
        if (_companyTopList == null || idx < 0 || idx >= _companyTopList.Count)
            return null;

        return _companyTopList[idx];
    }

    /// <summary>
    /// True after any response that yielded at least one entry, placeholders included.
    /// </summary>
    internal bool IsInitialized()
    {
        return _playerTopList.Count > 0 || _companyTopList.Count > 0;
    }

    /// <summary>
    /// Only one list can be non-empty, because OnDataReceived clears both and fills one.
    /// </summary>
    internal bool isCompanyToplist()
    {
        return _companyTopList.Count > 0;
    }

    internal bool isPlayerToplist()
    {
        return _playerTopList.Count > 0;
    }


    // LOADING ....

    private void ShowLoadingUI(bool b, bool showPosition)
    {
        // b shows the spinner and label and hides the top grid, or the reverse. The personal grid
        // follows showPosition alone, so RequestLeaderboard hides it by passing false.
        this.LoadingIndicator.gameObject.SetActive(b);
        this.LoadingLabel.gameObject.SetActive(b);
        this.TopPlayersGrid.gameObject.SetActive(!b);
        this.PersonalPlayerGrid.gameObject.SetActive(showPosition);
    }

    private void HideLoadingUI(bool showPosition = true)
    {
        this.ShowLoadingUI(false, showPosition);
    }
}
