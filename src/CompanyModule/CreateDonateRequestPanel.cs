/*
 * Enabling the panel hides the company menu bar, the chat bottom bar, the bottom menu and the gold
 * display. It then sets the request size from the player's medals and writes it to every label.
 * Both buttons only deactivate the object, so OnDisable undoes each of those toggles.
 */
using resources.scripts.User;
using UnityEngine;
using UnityEngine.UI;

namespace CompanyModule
{
    public partial class CreateDonateRequestPanel : MonoBehaviour
    {
        public CompanyChatPanel _companyChatPanel;
        public Text[] RequestAmountTexts;
        /// <summary>
        /// Start value only; OnEnable overwrites it every time the panel opens.
        /// </summary>
        public int RequestAmount = 10;
        public GameObject CompanyMenuBar;
        private void OnEnable()
        {
            CompanyMenuBar.SetActive(false);
            _companyChatPanel.ToggleChatBottomBar(false);
            GUIManager.instance.ShowBottomMenu(false);
            GUIManager.instance.ShowTopMenu(true);
            GUIManager.instance.topMenu.GetComponent<TopMenu>().GoldContainer.SetActive(false);
            // Recomputed on each open, so medals gained since the last open count.
            RequestAmount = CharacterModule.CharacterManager.DonationRankAmount(ProfileManager.m_PlayerMedals);
            SetRequestAmountTexts(RequestAmount);
        }
        private void OnDisable()
        {
            _companyChatPanel.ToggleChatBottomBar(true);
            CompanyMenuBar.SetActive(true);
            GUIManager.instance.ShowBottomMenu(true);
            GUIManager.instance.ShowTopMenu(false);
            GUIManager.instance.topMenu.GetComponent<TopMenu>().GoldContainer.SetActive(true);            
        }
        public void OnItemClick(string material)
        {
            // Deactivating fires OnDisable, which restores the hidden bars.
            this.gameObject.SetActive(false);
        }
        public void OnCancelClick()
        {
            this.gameObject.SetActive(false);
        }
        void SetRequestAmountTexts(int amount) {
            // Every label gets the same amount; an empty array leaves nothing to update.
            for (int i = 0; i < RequestAmountTexts.Length; i++)
            {                
                RequestAmountTexts[i].text = RequestAmount.ToString();
            }
        }
    }
}
