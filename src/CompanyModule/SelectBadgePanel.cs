/*
 * Grid of selectable company badges opened by CreateCompanyPanel, which sets _createCompanyPanel
 * before activating it. Start builds one list item per sprite from SpriteManager, and items report
 * clicks through SetSelectedBadge. OnSelectButtonClicked passes the chosen sprite name back to the
 * create panel and closes; closing hides this panel and reactivates the create panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;
#pragma warning disable 649

namespace CompanyModule
{
    public partial class SelectBadgePanel : MonoBehaviour
    {
        public GridLayoutGroup _grid;
        public CreateCompanyPanel _createCompanyPanel;

        public List<BadgeListItem> _itemList;

        private BadgeListItem _selectedBadge;
        public GameObject _badgeListItemRes;

        private void Start()
        {
            var sprites = SpriteManager.Instance.GetAllBadgeSprites();
            if (_badgeListItemRes != null && _grid != null)
            {
                // Replaces any list set in the inspector; an item with no badge image, or whose
                // sprite is null, is still parented to the grid but not added to the list.
                _itemList = new List<BadgeListItem>();
                for (var i = 0; i < sprites.Length; i++)
                {
                    var itemGO = Instantiate(_badgeListItemRes);
                    var badge = itemGO.GetComponent<BadgeListItem>();
                    var trans = itemGO.transform;
                    trans.transform.SetParent(_grid.transform, false);
                    if (badge != null && badge.BadgeSprite != null)
                    {
                        var s = sprites[i];
                        if (s == null) continue;
                        badge.BadgeSprite.sprite = s;
                        badge.BadgeSprite.sprite.name = s.name;
                        badge.ParentPanel = this;
                        _itemList.Add(badge);
                    }
                }
            }
            // The bottom menu stays hidden while badges are picked; CloseBadgePanel shows it
            // again.
            GUIManager.instance.ShowBottomMenu(false);
        }

        /// <summary>
        /// Null selections are ignored and a repeat selection is highlighted again; only one badge
        /// is highlighted at a time.
        /// </summary>
        internal void SetSelectedBadge(BadgeListItem badge)
        {
            if (badge == null)
            {
                return;
            }
            if (badge == _selectedBadge)
            {
                badge.SetSelected(true);
                return;
            }
            if (_selectedBadge != null)
            {
                _selectedBadge.SetSelected(false);
            }
            badge.SetSelected(true);
            _selectedBadge = badge;
        }

        internal void OnSelectButtonClicked()
        {
            if (_selectedBadge == null)
            {
                return;
            }
            if (_createCompanyPanel)
            {
                _createCompanyPanel.SetBadge(_selectedBadge.BadgeSprite.sprite.name);
                // OnNameChange reruns the button checks now that the badge name is set.
                _createCompanyPanel.OnNameChange();
                CloseBadgePanel();
            }
        }

        public void OnBackClicked()
        {
            CloseBadgePanel();
        }

        private void CloseBadgePanel()
        {
            // Clears the highlight but keeps _selectedBadge, so the previous choice can still be
            // confirmed after reopening.
            if (_selectedBadge != null)
            {
                _selectedBadge.SetSelected(false);
            }
            GUIManager.instance.ShowBottomMenu(true);
            _createCompanyPanel.gameObject.SetActive(true);
            gameObject.SetActive(false);
        }
    }
}
