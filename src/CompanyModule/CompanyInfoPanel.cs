/*
 * Fills a company detail panel from a Company object, or from JSON that holds a "clan" entry. It
 * sets the header texts and badge, the join, leave and settings buttons, and a list of member rows
 * built from a prefab. The rows are tracked in _visualItems; the leaderboard filters re-sort them,
 * and DrawItemList positions them by hand, opening extra space under a selected row. Filter
 * changes go through the CurrentLbFilter property, which re-sorts the rows and updates the filter
 * buttons. OnEnable records the sizes and positions of the list and its two parents, and OnDisable
 * writes them back, undoing the shifts made by row selection and the chest contribution view.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CompanyModule
{
    public partial class CompanyInfoPanel : MonoBehaviour
    {
        public Image				_companyIcon;
        public TMPro.TextMeshProUGUI		_companyName;
        public TMPro.TextMeshProUGUI		_companyDescription;
        public TMPro.TextMeshProUGUI		_companyScore;
        public TMPro.TextMeshProUGUI		_companyMembers;
        public TMPro.TextMeshProUGUI		_joinLabel;
        public TMPro.TextMeshProUGUI		_leaderboardTotalValue;
        public TMPro.TextMeshProUGUI		_leaderboardTotalTitle;

        public CompanyChestProgressPanel _companyChestProgress;

        private Company                 _company;
        public CompanyInfoPanelFilter   _filterButtonScript;

        /// <summary>
        /// Row pitch used by DrawItemList: each row sits 183 units below the one above it, and a
        /// selected row pushes every later row down by a further 190.
        /// </summary>
        private int _unselectedHeight = 183;
        private int _selectedHeight   = 190;

        /// <summary>
        /// Running downward offset that DrawItemList rebuilds on every pass; it is reset to zero
        /// there and in SetUpCompany.
        /// </summary>
        private int _itemHeight;
        /// <summary>
        /// Passed as the second format argument of the members label, after the current member
        /// count.
        /// </summary>
        private readonly short maxMemberCount    = Company.MAX_MEMBERS; //fixed total of members per Clan

        //new list for gameobjects
        private List<VisualMemberInfoItem> _visualItems;

        private bool    _loading;
        private string  _lastClanId;

        /// <summary>
        /// Captured in OnEnable and written back in OnDisable; the P and PP variants belong to the
        /// list's parent and grandparent, which the chest view handlers resize as the scroll view
        /// and the backdrop.
        /// </summary>
        private Vector2 OriginalsizePP;
        private Vector2 OriginalsizeP;
        private Vector2 Originalsize;
        public GameObject _loadingIcon, _list, _joinButton, _leaveButton, _filterButtons, _settingsButton, _memberItemRes;
        private Vector3 Originalpos, OriginalposP, OriginalposPP;

        public enum LeaderboardFilter
        {
            /// <summary>
            /// Test does not sort; it only reverses the current row order.
            /// </summary>
            Score,
            CompanyChestContribution,
            DonatedMaterials,
            Test
        }
        private LeaderboardFilter _currentLbFilter;
        /// <summary>
        /// Assigning a new value re-sorts the rows and refreshes the filter buttons. Assigning the
        /// value already held does nothing, so callers that must re-sort call FilterLeaderboard
        /// directly.
        /// </summary>
        private LeaderboardFilter CurrentLbFilter {
            get 
            { 
                return _currentLbFilter; 
            }
            set 
            { 
                if (value != _currentLbFilter)
                {
                    _currentLbFilter = value;
                    FilterLeaderboard(value);
                    _filterButtonScript.SetButtonInterattacbles(_currentLbFilter);
                }
            }
        }

        private const string _spriteResourcePath = "CompanyBadges/";

        void OnEnable()
        {
            // Hides a loading icon left on by an earlier join, apply or leave request, since the
            // request callbacks switch panels without hiding it.
            if (_loadingIcon) {_loadingIcon.SetActive(false);}            
            _filterButtonScript.SetButtonInterattacbles(_currentLbFilter);
            // The snapshot is taken on every enable, so layout shifts must be undone by OnDisable
            // before the panel is enabled again; otherwise they become the new baseline.
            Originalpos   = _list.GetComponent<RectTransform>().transform.localPosition; //<= VisualItemList
            OriginalposP  = _list.transform.parent.GetComponent<RectTransform>().transform.localPosition;
            OriginalposPP = _list.transform.parent.parent.GetComponent<RectTransform>().transform.localPosition;
            Originalsize  = _list.GetComponent<RectTransform>().sizeDelta;
            OriginalsizeP = _list.transform.parent.GetComponent<RectTransform>().sizeDelta;
            OriginalsizePP= _list.transform.parent.parent.GetComponent<RectTransform>().sizeDelta;
        }

        void OnDisable()
        {
            // Hiding the chest panel together with restoring the unshifted layout below means the
            // next enable starts with the chest view closed and the list at full height.
            if (_companyChestProgress) _companyChestProgress.gameObject.SetActive(false);

            _list.GetComponent<RectTransform>().transform.localPosition              = Originalpos;
            _list.transform.parent.GetComponent<RectTransform>().transform.localPosition = OriginalposP;
            _list.transform.parent.parent.GetComponent<RectTransform>().transform.localPosition = OriginalposPP;
            _list.GetComponent<RectTransform>().sizeDelta = Originalsize;
            _list.transform.parent.GetComponent<RectTransform>().sizeDelta = OriginalsizeP;
            _list.transform.parent.parent.GetComponent<RectTransform>().sizeDelta = OriginalsizePP;
        }

        void Awake ()
        {
            _visualItems            = new List<VisualMemberInfoItem>();
        }

        internal void SetUpCompany(string data)
        {
            // Expects JSON text that holds a "clan" object; empty input or a payload without that
            // key leaves the panel unchanged.
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            JSONObject json = new JSONObject(data);
            if (json.keys.Contains("clan"))
            {
                SetUpCompany(CompanyManager.CreateCompanyFromJson(json["clan"]));
            }
        }

        internal void SetUpCompany(Company company)
        {
            if (company == null)
            {
                return;
            }

            // Rebuilds the whole panel, so calling this again for the same or another company
            // discards all previous rows first.
            _company = company;

            _itemHeight = 0;
            //Clears list from previous elements//
            for(int itemCount = 0; itemCount < _visualItems.Count;)
            {
                // DestroyImmediate removes the old rows from _list at once, which matters because
                // the height calculation below counts _list.transform.childCount in this same
                // frame and Destroy would still count them there. The index stays at 0 because
                // RemoveAt shifts the next row into it.
                DestroyImmediate(_visualItems[itemCount].gameObject);
                _visualItems.RemoveAt(itemCount);
            }
            //--------------------------------//

            if (ProfileManager.m_clanId == company._id && !String.IsNullOrEmpty(ProfileManager.m_clanId))
            {
                // Only members of this company (a non-empty clan id equal to its _id) see the
                // leave and filter buttons; everyone else sees join.
                _joinButton.SetActive(false);
                _leaveButton.SetActive(true);
                if(_filterButtons) _filterButtons.SetActive(true);
            }
            else
            {
                _joinButton.SetActive(true);
                _leaveButton.SetActive(false);
                if (_filterButtons) _filterButtons.SetActive(false);
            }

            if (_settingsButton)
            {
                // The settings button, when assigned, shows only for the player's own company and
                // only if their rank may change settings; when it shows, it takes the place of the
                // leave button.
                if (ProfileManager.m_clanId != company._id)
                {
                    _settingsButton.SetActive(false);
                }
                else
                {
                    _settingsButton.SetActive(CompanyManager._myRankInfo._canChangeSettings);
                    if (_settingsButton.gameObject.activeSelf)
                    {
                        _leaveButton.SetActive(false);
                    }
                }
            }

            //Name(Text + TextMesh)
            if (_companyName)        _companyName.text           = LocalizationManager.TreatAsName(company._name);
            //Icon
            if (_companyIcon)        _companyIcon.sprite         = SpriteManager.Instance.GetBadgeSprite(company._icon);
            if (_companyDescription) _companyDescription.text    = company._description;

            if (LocalizationManager.CurrentLanguageCode == "fa" || LocalizationManager.CurrentLanguageCode == "ar")
            {
                // For the two language codes checked above, a description that the GUIManager
                // regex does not match gets undoMultilineRTL applied; a null description is
                // skipped.
                if (company._description != null && !GUIManager.instance.regex.IsMatch(company._description))
                {
                    _companyDescription.undoMultilineRTL();
                }
            }

            if (_companyScore)       _companyScore.text          = company._score.ToString();
            if (_companyMembers)     _companyMembers.text        = string.Format(ScriptLocalization.Get("MoW/MEMBERS"), company._members.Count, maxMemberCount);

            if (_memberItemRes)
            {
                // The grid lays out the freshly added rows; OnItemSelected later turns it off so
                // the manual positions from DrawItemList are kept.
                _list.GetComponent<GridLayoutGroup>().enabled = true;

                for (int i = 0; i < company._members.Count; i++)
                {
                    // One row per member, in the company's list order; the position text i + 1 set
                    // here is rewritten when FilterLeaderboard sorts.
                    GameObject tempObj = Instantiate(_memberItemRes);
                    if (tempObj)
                    {
                        // Passing false keeps the prefab's local values under the list instead of
                        // preserving its world position.
                        tempObj.transform.SetParent(_list.transform, false);//ItemList//
                        tempObj.transform.localScale = Vector3.one;

                        VisualMemberInfoItem item = tempObj.GetComponent<VisualMemberInfoItem>();
                        // A prefab instance without VisualMemberInfoItem stays under _list but is
                        // not tracked, so no filter or selection touches it, though it still
                        // counts in childCount below.
                        if (item)
                        {
                            if (item._memberName)
                            {
                                item._memberName.text    = LocalizationManager.TreatAsName(company._members[i]._name);
                            }

                            if (item._memberRank)
                            {
                                item._memberRank.text    = ScriptLocalization.Get("MoW/COMPANY_RANK_" + company._members[i]._rank.ToString());
                            }

                            if (item._memberScore)
                            {
                                item._memberScore.text   = company._members[i]._score.ToString();
                            }

                            if (item._memberPosition)
                            {
                                item._memberPosition.text = (i + 1) + ".";
                            }

                            if (item._rankIcon)
                            {
                                // The member's score is read as a medal count to pick the
                                // insignia; when no rank matches, the icon keeps the prefab's
                                // sprite.
                                GameConfig.MedalRank rank = GameConfig.GetRankFromMedals(company._members[i]._score);
                                if (rank != null)
                                {
                                    item._rankIcon.sprite = SpriteManager.Instance.GetRankInsignia(rank.rankLevel);
                                }
                            }

                            // These back references let the row report clicks to OnItemSelected
                            // and let the filters read the member's score, chest wins and
                            // donations.
                            item._parent = this;
                            item._member = company._members[i];

                            _visualItems.Add(item);
                        }
                    }
                }

                //Resizing the Item_List(Vertical Layout)
                RectTransform dockRt = _list.transform.GetComponent<RectTransform>(); //_list set in Object

                // Height is 183 per child with a floor of 1218. For example, 5 rows give 915, so
                // 1218 is used; 10 rows give 1830.
                float totalHeight = (_unselectedHeight * _list.transform.childCount >= 1218) ? (_unselectedHeight * _list.transform.childCount) : 1218;//every time the visual info items are destroyed and added again

                dockRt.sizeDelta = new Vector2(dockRt.sizeDelta.x, totalHeight);
                // Example: a height of 1830 places the list at y -915.
                dockRt.localPosition = new Vector3(dockRt.localPosition.x, - totalHeight / 2, dockRt.localPosition.z);//keeps the transform at the top of the box

            }

            // The explicit call after the assignment keeps the rows sorted by score even when the
            // filter was already Score, because the setter skips an unchanged value.
            CurrentLbFilter = LeaderboardFilter.Score;
            FilterLeaderboard(CurrentLbFilter);

            if(_joinLabel == null)
            {
                return;
            }

            // FULL wins over every other state. A qualifying player gets JOIN or APPLY depending
            // on the company type, and a non-qualifying one gets NOT ENOUGH MEDALS. For a
            // qualifying player and a type other than OPEN or CLOSED, the label keeps its previous
            // text.
            bool qualifies = company.Qualifies(ProfileManager.m_PlayerMedals);
            if (company.IsFull)
            {
                _joinLabel.text = "FULL";
            }
            else if (company._type == "OPEN" && qualifies)
            {
                _joinLabel.text = "JOIN";
            }
            else if (company._type == "CLOSED" && qualifies)
            {
                _joinLabel.text = "APPLY";
            }
            else if (!qualifies)
            {
                _joinLabel.text = "NOT ENOUGH MEDALS";
            }
        }

        internal void OnItemSelected(VisualMemberInfoItem select)
        {
            // Toggles the clicked row and keeps at most one row selected. The list grows by 100
            // when a selection appears and shrinks by 100 when the selected row is clicked again;
            // moving the selection from one row to another leaves the height unchanged.
            if (select == null)
            {
                return;
            }

            // The row's new state: true when it was not selected before this click.
            bool toggleSelected = !(select.Selected);
            bool otherSelected = _visualItems.Exists(v => v.Selected && v != select);
            if (toggleSelected && !otherSelected)
            {
                RectTransform dockRt = _list.transform.GetComponent<RectTransform>();
                dockRt.sizeDelta = new Vector2(dockRt.sizeDelta.x, dockRt.sizeDelta.y + 100f);
            }
            else if (!toggleSelected)
            {
                RectTransform dockRt = _list.transform.GetComponent<RectTransform>();
                dockRt.sizeDelta = new Vector2(dockRt.sizeDelta.x, dockRt.sizeDelta.y - 100f);
            }

            //Reset all other info items
            for (int i = 0; i < _visualItems.Count; i++)
            {
                _visualItems[i].Selected = false;
            }

            if (toggleSelected)
            {
                select.Selected = true;
            }

            //Ugly hack to force a repaint
            _list.GetComponent<GridLayoutGroup>().enabled = true;
            // The grid is left disabled so it no longer overrides the positions DrawItemList sets
            // next.
            _list.GetComponent<GridLayoutGroup>().enabled = false;

            DrawItemList();
        }

        /// <summary>
        /// Does nothing when there are no rows, because _visualItems[0] is read before the loop.
        /// The first row's current y is used as the anchor for all other rows.
        /// </summary>
        void DrawItemList()
        {
            if (_visualItems.Count == 0) return;
            float verticalPos = _visualItems[0].transform.localPosition.y;//item[0]
            //this adjusts items by offsetting the top item position
            for (int i = 0; i < _visualItems.Count; i++)
            {
                // First pass: rows spaced evenly 183 units apart below the first row's y.
                _visualItems[i].transform.localPosition = new Vector3(_visualItems[i].transform.localPosition.x,    
                                                                    verticalPos - (_unselectedHeight*i), 
                                                                    _visualItems[i].transform.localPosition.z);
            }


            // Second pass: pushes each row down by the space opened above it. Example with four
            // rows, row 1 selected and row 0 at y 0: the first pass gives 0, -183, -366 and -549.
            // Here rows 0 and 1 keep their y and row 1 adds 190. Row 2 moves to -556 and, because
            // it follows a selected row, adds 17 more, so row 3 moves to -756.
            _itemHeight = 0;
            bool wasSelected = false;
            for (int i = 0; i < _visualItems.Count; i++)//for all visualItems, from the first to the last
            {
                _visualItems[i].transform.localPosition = new Vector3(_visualItems[i].transform.localPosition.x, 
                                                                    _visualItems[i].transform.localPosition.y -_itemHeight, 
                                                                    _visualItems[i].transform.localPosition.z);
                if (_visualItems[i].Selected)
                {
                    _itemHeight += _selectedHeight;
                    wasSelected = true;
                }

                //adjust for spacing as there is spacing after an element if the next element is selected
                else if (wasSelected)
                {
                    _itemHeight += 17;
                    wasSelected = false;
                }
            }
        }

        public void OnLeaveClicked()
        {
            //Clicking leave will set CompanyManager._myCompany to null
            if (NetworkRequestManager.Instance)
            {
                // The request is sent only when a NetworkRequestManager exists, but chat updates
                // stop and the loading icon shows either way; the leave button is hidden only when
                // a loading icon is assigned.
                CompanyModuleRequests.LeaveCompany(NetworkRequestManager.Instance, OnLeaveExecuted);
            }

            GUIManager.instance.bottomMenu.GetComponent<BottomMenuPanel>().StopChatUpdate();

            if (_loadingIcon)
            {
                _loadingIcon.SetActive(true);
                _leaveButton.SetActive(false);
            }
        }

        /// <summary>
        /// The reply body is not read; any reply clears the cached company and the profile's clan
        /// id and name. The name is cleared before UpdateClanNameLabel so the menu header receives
        /// the empty value, and then the panel switches to company creation.
        /// </summary>
        void OnLeaveExecuted(string data)
        {
            //Clicking leave will set CompanyManager._myCompany to null
            CompanyManager._myCompany = null;

            //Make Create Company show up again
            ProfileManager.m_clanId = String.Empty;
            ProfileManager.m_clanName = String.Empty;
            //MENU: This seems a bit hacky but was the only way i figured out to make the
            //      header 'new company' in the menu work as expected when leaving a clan
            LobbyMainMenu.instance.UpdateClanNameLabel(ProfileManager.m_clanName);
            CompanyMenu.Instance.MenuBar.SetButton(GUIManager.Panel.CompanyCreatePanel);
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyCreatePanel);
        }


        public void OnJoinClicked()
        {               
            // When joining is not allowed, both checks below can fire, and the second error text
            // then replaces the first. If neither applies, the method returns without showing any
            // message.
            if (!_company.CanJoin)
            {
                if (!(_company.Qualifies(ProfileManager.m_PlayerMedals)))
                {
                    GUIManager.instance._errorPanel.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = ScriptLocalization.Get("MoW/CLAN_CANT_JOIN_MEDALS");
                    GUIManager.instance.ChangeTo(GUIManager.Panel.ErrorPanel);
                    GUIManager.instance.previousPanel = GUIManager.instance._companyInfoPanel;
                    _joinButton.SetActive(true);
                }
                if (!String.IsNullOrEmpty(ProfileManager.m_clanId))
                {
                    GUIManager.instance._errorPanel.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = ScriptLocalization.Get("MoW/ALREADY_IN_A_COMPANY");
                    GUIManager.instance.ChangeTo(GUIManager.Panel.ErrorPanel);
                    GUIManager.instance.previousPanel = GUIManager.instance._companyInfoPanel;
                    _joinButton.SetActive(true);
                }
                return;
            }

            // Only OPEN and CLOSED companies send a request; for any other type the loading icon
            // still shows and the join button is hidden.
            if (_company._type == "CLOSED" && NetworkRequestManager.Instance)
            {
                CompanyModuleRequests.ApplyForCompany(NetworkRequestManager.Instance, _company, OnApplyExecuted);
            }

            if (_company._type == "OPEN" && NetworkRequestManager.Instance)
            {
                CompanyModuleRequests.JoinForCompany(NetworkRequestManager.Instance, _company, OnJoinExecuted);
            }

            if (_loadingIcon)
            {
                _loadingIcon.SetActive(true);
                _joinButton.SetActive(false);
            }
        }


        /// <summary>
        /// The reply is not read; after applying, the player is taken back to the search panel.
        /// </summary>
        void OnApplyExecuted(string data)
        {
            //Success!
            CompanyMenu.Instance.MenuBar.SetButton(GUIManager.Panel.CompanySearchPanel);
            GUIManager.instance.ChangeTo(GUIManager.Panel.CompanySearchPanel);
        }


        /// <summary>
        /// Only the exact message "Clan is full" counts as a failure; a missing msg reads as empty.
        /// Any other reply is handed to CompanyManager.OnCompanyLoaded as company data and opens
        /// the chat with chat updates started.
        /// </summary>
        void OnJoinExecuted(string data)
        {
            var rv = new JSONObject(data);
            var msg = rv.GetString("msg", string.Empty);
            if (0 == msg.CompareTo("Clan is full"))
            {
                GUIManager.instance._errorPanel.GetComponentInChildren<TMPro.TextMeshProUGUI>(true).text = ScriptLocalization.Get("COMPANY_CANT_JOIN_FULL");
                GUIManager.instance.ChangeTo(GUIManager.Panel.ErrorPanel);
                _joinButton.SetActive(true);
            }
            else
            {            
                CompanyManager.OnCompanyLoaded(data);
                CompanyMenu.Instance.MenuBar.SetButton(GUIManager.Panel.CompanyChatPanel);
                GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyChatPanel);
                GUIManager.instance.bottomMenu.GetComponent<BottomMenuPanel>().StartChatUpdate();
            }
        }
        #region [Leaderboard Filter]
        /// <summary>
        /// Shrinks the backdrop and scroll view by 210 and moves them and the item list down by 120
        /// to make room for the chest progress panel. OnRankFilterClicked and
        /// OnDonationFilterClicked undo these same amounts, and OnDisable restores the saved
        /// layout.
        /// </summary>
        public void OnCompanyChestContributionClicked()
        {
            CurrentLbFilter = LeaderboardFilter.CompanyChestContribution;
            _companyChestProgress.gameObject.SetActive(true);

            if (_companyChestProgress.gameObject.activeSelf)
            {
                RectTransform ItemContainerRT = _list.transform.parent.parent.GetComponent<RectTransform>();/*Backdrop*/
                ItemContainerRT.sizeDelta = new Vector2(ItemContainerRT.sizeDelta.x, ItemContainerRT.sizeDelta.y-210f);
                ItemContainerRT.localPosition = new Vector3(ItemContainerRT.localPosition.x, ItemContainerRT.localPosition.y - 120f, ItemContainerRT.localPosition.z);

                RectTransform ItemListRT = _list.transform.parent.GetComponent<RectTransform>();/*Scroll view*/
                ItemListRT.sizeDelta = new Vector2(ItemListRT.sizeDelta.x, ItemListRT.sizeDelta.y-210f);
                ItemListRT.localPosition = new Vector3(ItemListRT.localPosition.x, ItemListRT.localPosition.y - 120f, ItemListRT.localPosition.z);
                
                RectTransform VisualItemListRT = _list.GetComponent<RectTransform>();/*ItemList*/
                VisualItemListRT.localPosition = new Vector3(VisualItemListRT.localPosition.x, VisualItemListRT.localPosition.y - 120f, VisualItemListRT.localPosition.z);
            }
        }

        /// <summary>
        /// Re-runs the current filter, for example after chest contributors change, without going
        /// through the setter, which would skip an unchanged value.
        /// </summary>
        public void RefreshCompanyChestContribution()
        {
            FilterLeaderboard(CurrentLbFilter);
        }

        public void OnFilterTestClicked()
        {
            CurrentLbFilter = LeaderboardFilter.Test;
            _companyChestProgress.gameObject.SetActive(false);
        }

        public void OnRankFilterClicked()
        {
            CurrentLbFilter = LeaderboardFilter.Score;
            // Reverses the chest layout shift, but only when the chest panel was shown before
            // this click.
            bool chestWasShown = _companyChestProgress.gameObject.activeSelf;
            _companyChestProgress.gameObject.SetActive(false);

            if (chestWasShown)
            {
                RectTransform ItemContainerRT = _list.transform.parent.parent.GetComponent<RectTransform>();/*Backdrop*/
                ItemContainerRT.sizeDelta = new Vector2(ItemContainerRT.sizeDelta.x, ItemContainerRT.sizeDelta.y+210f);
                ItemContainerRT.localPosition = new Vector3(ItemContainerRT.localPosition.x, ItemContainerRT.localPosition.y + 120f, ItemContainerRT.localPosition.z);

                RectTransform ItemListRT = _list.transform.parent.GetComponent<RectTransform>();/*Scroll view*/
                ItemListRT.sizeDelta = new Vector2(ItemListRT.sizeDelta.x, ItemListRT.sizeDelta.y+210f);
                ItemListRT.localPosition = new Vector3(ItemListRT.localPosition.x, ItemListRT.localPosition.y + 120f, ItemListRT.localPosition.z);

                RectTransform VisualItemListRT = _list.GetComponent<RectTransform>();/*ItemList*/
                VisualItemListRT.localPosition = new Vector3(VisualItemListRT.localPosition.x, VisualItemListRT.localPosition.y + 120f, VisualItemListRT.localPosition.z);
            }

        }

        public void OnDonationFilterClicked()
        {
            // Applies the same reverse shift as OnRankFilterClicked, and only when the chest panel
            // was showing before the click.
            CurrentLbFilter = LeaderboardFilter.DonatedMaterials;
            bool chestWasShown = _companyChestProgress.gameObject.activeSelf;
            _companyChestProgress.gameObject.SetActive(false);

            if (chestWasShown)
            {
                RectTransform ItemContainerRT = _list.transform.parent.parent.GetComponent<RectTransform>();/*Backdrop*/
                ItemContainerRT.sizeDelta = new Vector2(ItemContainerRT.sizeDelta.x, ItemContainerRT.sizeDelta.y + 210f);
                ItemContainerRT.localPosition = new Vector3(ItemContainerRT.localPosition.x, ItemContainerRT.localPosition.y + 120f, ItemContainerRT.localPosition.z);

                RectTransform ItemListRT = _list.transform.parent.GetComponent<RectTransform>();/*Scroll view*/
                ItemListRT.sizeDelta = new Vector2(ItemListRT.sizeDelta.x, ItemListRT.sizeDelta.y + 210f);
                ItemListRT.localPosition = new Vector3(ItemListRT.localPosition.x, ItemListRT.localPosition.y + 120f, ItemListRT.localPosition.z);

                RectTransform VisualItemListRT = _list.GetComponent<RectTransform>();/*ItemList*/
                VisualItemListRT.localPosition = new Vector3(VisualItemListRT.localPosition.x, VisualItemListRT.localPosition.y + 120f, VisualItemListRT.localPosition.z);
            }
        }


        /// <summary>
        /// Re-sorts the tracked rows and rewrites their texts for the given filter, then
        /// repositions them with DrawItemList. Ties have no guaranteed order, since List.Sort is
        /// not stable.
        /// </summary>
        void FilterLeaderboard(LeaderboardFilter newFilter)
        {
            // Divider rows belong only to the chest view, so every other filter first drops them
            // from _visualItems. The loop runs backwards so removals do not skip entries, and the
            // objects are destroyed afterwards.
            if(newFilter != LeaderboardFilter.CompanyChestContribution)
            {
                List<GameObject> toRemove = new List<GameObject>();
                for(int i=_visualItems.Count-1;i>=0;i--)
                {
                    if(_visualItems[i].Divider)
                    {
                        toRemove.Add(_visualItems[i].gameObject);
                        _visualItems.Remove(_visualItems[i]);
                    }
                }
                // Remove Divider
                for (int i=0; i<toRemove.Count; i++)
                {
                    Destroy(toRemove[i]);
                }
                toRemove.Clear();
            }

            int total = 0;
            if (_visualItems != null && _visualItems.Count > 0)
            {
                switch(newFilter)
                {
                    case LeaderboardFilter.Score:
                        // Sorts members by score, highest first.
                        _visualItems.Sort((x, y) => y._member._score.CompareTo(x._member._score));
                        for(int i = 0; i < _visualItems.Count; i++)
                        {
                            _visualItems[i]._memberName.text  = LocalizationManager.TreatAsName(_visualItems[i]._member._name);
                            _visualItems[i]._memberScore.text = _visualItems[i]._member._score.ToString();
                            _visualItems[i]._memberPosition.text = (i+1).ToString()+".";

                            _visualItems[i]._memberScoreIcon.SetActive(true);

                            total += _visualItems[i]._member._score;

                            // Moving every row to the parent and then back in sorted order makes
                            // the sibling order match the list, because SetParent appends a child
                            // as the last sibling.
                            _visualItems[i].transform.SetParent(_list.transform.parent);
                        }

                        for (int i = 0; i < _visualItems.Count; i++)
                        {
                            _visualItems[i].transform.SetParent(_list.transform);
                        }

                        break;
                    case LeaderboardFilter.CompanyChestContribution:
                        // Contributor ids that match no row are ignored, and rows without an entry
                        // keep whatever _companyChestWins they held before. Example: contributors
                        // {a: 3, b: 5} put b's row first showing 5, then a's showing 3.
                        Dictionary<string, int> chestContribution = CompanyChestManager.Instance.Contributors;
                        foreach(KeyValuePair<string, int> kvp in chestContribution)
                        {
                            for (int i = 0; i < _visualItems.Count; i++)
                            {
                                if(_visualItems[i]._member._id.CompareTo(kvp.Key) == 0)
                                {
                                    _visualItems[i]._member._companyChestWins = kvp.Value;
                                    total += kvp.Value;
                                    break;
                                }
                            }
                        }

                        _visualItems.Sort((x, y) => y._member._companyChestWins.CompareTo(x._member._companyChestWins));
                        Transform parentTransform = null;
                        for (int i=0;i< _visualItems.Count;i++)
                        {
                            _visualItems[i]._memberScore.text    = _visualItems[i]._member._companyChestWins.ToString();
                            _visualItems[i]._memberPosition.text = (i + 1).ToString() + ".";

                            ToolKit.SetActive(_visualItems[i]._memberScoreIcon, false);

                            parentTransform = _visualItems[i].transform;

                            /* Реализованные функции распределения списка согласно фильтра*/
                            parentTransform.SetParent(_list.transform);
                            // Here the order is set directly with SetSiblingIndex(i) instead of
                            // the double reparenting used by the score and donation filters.
                            parentTransform.SetSiblingIndex(i);
                        }
                        break;

                    case LeaderboardFilter.DonatedMaterials:
                        // Sorts by donated amount, highest first; the rows show the amount without
                        // the score icon.
                        _visualItems.Sort((x, y) => y._member._donatedAmount.CompareTo(x._member._donatedAmount));
                        for (int i = 0; i < _visualItems.Count; i++)
                        {
                            _visualItems[i]._memberName.text = LocalizationManager.TreatAsName(_visualItems[i]._member._name);
                            _visualItems[i]._memberScore.text = _visualItems[i]._member._donatedAmount.ToString();
                            _visualItems[i]._memberPosition.text = (i + 1).ToString() + ".";

                            _visualItems[i]._memberScoreIcon.SetActive(false);

                            total += _visualItems[i]._member._donatedAmount;

                            _visualItems[i].transform.SetParent(_list.transform.parent);
                        }

                        for (int i = 0; i < _visualItems.Count; i++)
                        {
                            _visualItems[i].transform.SetParent(_list.transform);
                        }

                        break;

                    case LeaderboardFilter.Test:
                        if((_visualItems != null && _visualItems.Count > 0))
                        {
                            // Only reverses the order; names, scores and position labels keep the
                            // text from the previous filter.
                            _visualItems.Reverse();
                        }
                        break;

                    default:
                        break;
                }
            }

            // Runs even when there are no rows, in which case DrawItemList returns at once.
            DrawItemList();
        }
        #endregion

        public void UpdateCompanyChestProgress()
        {
            // Sends a company chest update request through the chat module's request helper.
            ChatModule.ChatModuleRequests.SendCompanyChestUpdate(NetworkRequestManager.Instance, CompanyChestUpdateCallback);
        }

        void CompanyChestUpdateCallback(string data)
        {
        }
    }
}
