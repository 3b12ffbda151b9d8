/*
 * Shows a grid of company search results and routes back navigation by whether the player already
 * belongs to a company. Start sets the header and subscribes DisplayFoundCompanies to
 * CompanyManager.OnSearchLoaded, and OnDestroy removes it. OnCompanySearchClicked only sends the
 * request with CompanyManager.OnCompanySearched as the callback, so the grid redraws through that
 * event. DisplayFoundCompanies reuses existing row objects, instantiates more as needed and
 * destroys extras, then sizes and offsets the grid by its child count.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CompanyModule
{
    public partial class CompanySearchPanel : BaseWindow
    {
        /// <summary>
        /// Height of one result row; both the grid height and its vertical offset are this value
        /// times the number of grid children.
        /// </summary>
        private const float SearchItemHeight = 183f;

        public List<CompanySearchItem> _searchItems;
        public GridLayoutGroup _grid;
        public Scrollbar _scrollView;
        public TextMeshProUGUI _topLabel;
        public GameObject _searchItemRes;

        public override void SendBackButtonClick()
        {
            if (GUIManager.instance != null)
            {
                // An empty clan id means the player has no company, so back leads to the creation
                // panel instead of chat.
                if (string.IsNullOrEmpty(ProfileManager.m_clanId))
                {
                    GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyCreatePanel);
                }
                else
                {
                    GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyChatPanel);
                }
            }
        }

        private void Start()
        {
            if (_topLabel != null)
            {
                if (string.IsNullOrEmpty(ProfileManager.m_clanId))
                {
                    _topLabel.text = "SUGGESTED COMPANIES";
                }
                else
                {
                    _topLabel.text = string.Empty;
                }
            }

            // Subscribed in Start and removed only in OnDestroy, so results that arrive while the
            // panel is disabled still rebuild the rows.
            CompanyManager.OnSearchLoaded += DisplayFoundCompanies;
        }

        private void OnDestroy()
        {
            CompanyManager.OnSearchLoaded -= DisplayFoundCompanies;
        }

        private void OnEnable()
        {
            CompanyMenu.Instance.MenuBar.SetButton(GUIManager.Panel.CompanySearchPanel);
            if (string.IsNullOrEmpty(ProfileManager.m_clanId))
            {
                // Only players without a company get a redraw on enable, from whatever result list
                // CompanyManager already holds.
                DisplayFoundCompanies();
            }
        }

        internal void OnCompanySearchClicked(string searchString)
        {
            if (_topLabel)
            {
                _topLabel.text = "SEARCH RESULT";
            }

            CompanyModuleRequests.SearchCompany(NetworkRequestManager.Instance, searchString,
                CompanyManager.OnCompanySearched);
        }

        private void DisplayFoundCompanies()
        {
            for (var i = 0; i < CompanyManager._companySearchResult.Count; i++)
            {
                if (i < _searchItems.Count)
                {
                    _searchItems[i].SetData(CompanyManager._companySearchResult[i]);
                    continue;
                }

                var itemObj = Instantiate(_searchItemRes);
                if (!itemObj) continue;
                var item = itemObj.GetComponent<CompanySearchItem>();
                item.transform.SetParent(_grid.transform, false);
                item.transform.localScale = Vector3.one;
                item.SetData(CompanyManager._companySearchResult[i]);

                _searchItems.Add(item);
            }

            // Rows beyond the result count are destroyed. Removing at the same index shifts the
            // list down, so cdd stays fixed until the list shrinks; with 3 results and 5 rows,
            // index 3 is removed twice.
            var cdd = CompanyManager._companySearchResult.Count;
            while (cdd < _searchItems.Count)
            {
                DestroyImmediate(_searchItems[cdd].gameObject);
                _searchItems.RemoveAt(cdd);
            }

            var rt = _grid.transform.GetComponent<RectTransform>();
            // Height comes from the grid's child count, not the list, e.g. 4 rows give 4 × 183 =
            // 732 units.
            rt.sizeDelta = new Vector2(rt.sizeDelta.x, SearchItemHeight * _grid.transform.childCount);

            if (_scrollView)
                _scrollView.value = 0;

            if (_grid)
            {
                var pos = _grid.transform.localPosition;
                // Moves the grid down by half its content height, e.g. -366 for 4 rows.
                pos.y = -(SearchItemHeight * _grid.transform.childCount / 2);
                _grid.transform.localPosition = pos;
            }
        }
    }
}
