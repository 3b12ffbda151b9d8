/*
 * Keeps three leaderboard filter buttons in step with CompanyInfoPanel's active filter. The panel
 * calls SetButtonInterattacbles when it is enabled and whenever its filter changes, so the active
 * filter's button cannot be pressed again.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

namespace CompanyModule
{
    public class CompanyInfoPanelFilter : MonoBehaviour
    {
        public FilterButton _rankFilterButton;
        public FilterButton _chestFilterButton;
        public FilterButton _donationFilterButton;

        /// <summary>
        /// Disables the button for the active filter and enables the others. The donation button is
        /// disabled only for the donation filter.
        /// </summary>
        public void SetButtonInterattacbles(CompanyInfoPanel.LeaderboardFilter filter)
        {
            // For the Test filter no branch matches, so the rank and chest buttons keep their
            // previous state and only the donation button is set, to enabled.
            if (filter == CompanyInfoPanel.LeaderboardFilter.CompanyChestContribution)
            {
                _rankFilterButton.SetInteractable(true);
                _chestFilterButton.SetInteractable(false);
            }
            else if(filter == CompanyInfoPanel.LeaderboardFilter.DonatedMaterials)
            {
                _rankFilterButton.SetInteractable(true);
                _chestFilterButton.SetInteractable(true);
                _donationFilterButton.SetInteractable(false);
            }
            else if (filter == CompanyInfoPanel.LeaderboardFilter.Score)
            {
                _rankFilterButton.SetInteractable(false);
                _chestFilterButton.SetInteractable(true);
            }
            _donationFilterButton.SetInteractable(filter != CompanyInfoPanel.LeaderboardFilter.DonatedMaterials);
        }
    }
}
