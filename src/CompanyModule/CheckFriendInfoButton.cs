/*
 * Opens a friend's player profile. A click loads the profile panel with the linked friend item's
 * Facebook id and then triggers the sibling menu-change button.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CheckFriendInfoButton : MonoBehaviour
    {
        public Company _company;

        ChangeMenuButton changeMenuButtonScript;
        PlayerProfilePanel playerProfilePanelScript;
        public FriendListItem friendListItemScript;

        /// <summary>
        /// Both scripts are cached once here, so a profile panel that is missing at Awake leaves
        /// every later click without effect.
        /// </summary>
        private void Awake()
        {
            changeMenuButtonScript = GetComponent<ChangeMenuButton>();

            if (GUIManager.instance.PlayerProfilePanel != null)
                playerProfilePanelScript = GUIManager.instance.PlayerProfilePanel.GetComponent<PlayerProfilePanel>();
        }

        public void Clicked()
        {
            // Needs the profile script, a linked friend item and an id other than the empty
            // string; the menu switch runs only after the profile has been set.
            if (playerProfilePanelScript != null && friendListItemScript != null && friendListItemScript.friendFacebookId != string.Empty)
            {
                playerProfilePanelScript.SetPlayerProfileUserByFacebookId(friendListItemScript.friendFacebookId);
                if (changeMenuButtonScript != null)
                    changeMenuButtonScript.ChangeMenuButtonClicked();
            }
        }
    }
}
