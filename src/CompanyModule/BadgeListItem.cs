/*
 * Badge picker entry. A click marks this entry as the selected badge in its parent panel and then
 * runs that panel's select action, so one tap both picks and confirms.
 */
using UnityEngine;
using TMPro;

namespace CompanyModule
{
    public class BadgeListItem : MonoBehaviour
    {
        public UnityEngine.UI.Image SelectedSprite;
        public UnityEngine.UI.Image BadgeSprite;
        public SelectBadgePanel ParentPanel;

        #region UserInput Functions
        public void Clicked()
        {
            if (ParentPanel != null)
            {
                ParentPanel.SetSelectedBadge(this);
            }

            if (ParentPanel != null)
            {
                ParentPanel.OnSelectButtonClicked();
            }
        }
        #endregion

        #region Internal Functions
        /// <summary>
        /// Shows or hides the selection highlight, and does nothing when no highlight image is set.
        /// </summary>
        internal void SetSelected(bool selected)
        {
            if (SelectedSprite != null)
                SelectedSprite.gameObject.SetActive(selected);
        }
        #endregion

    }

}
