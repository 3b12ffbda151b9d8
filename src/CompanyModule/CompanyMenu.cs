/*
 * Opens and closes parts of a company window built on BaseWindow by setting the active state of
 * the menu bar, chat and info panel objects and the shared Content object. Callers reach it
 * through a cached scene lookup.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CompanyMenu : BaseWindow
    {
        /// <summary>
        /// Closes at most one panel per call, chat before info, then asks GUIManager for the main
        /// menu.
        /// </summary>
        public override void SendBackButtonClick()
        {
            if (CompanyChatPanel && CompanyChatPanel.gameObject.activeSelf)
            {
                ToggleChatPanel(false);
            }
            else if (CompanyInfoPanel && CompanyInfoPanel.gameObject.activeSelf)
            {
                ToggleInfoPanel(false);
            }

            if (GUIManager.instance != null)
            {
                GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
            }
        }

        private static CompanyMenu _instance;

        public static CompanyMenu Instance
        {
            get
            {
                // If no CompanyMenu exists, the cache stays null and later reads search the scene
                // again.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<CompanyMenu>();
                }
                return _instance;
            }
        }

        public CompanyMenuBar MenuBar;

        public CompanyChatPanel CompanyChatPanel;

        public CompanyInfoPanel CompanyInfoPanel;
        public GameObject Content;
        public void ToggleMenuBar(bool open)
        {
            if (MenuBar != null)
            {
                MenuBar.gameObject.SetActive(open);
            }
        }

        /// <summary>
        /// Content is shared by both panel toggles, so closing either panel hides Content even
        /// while the other panel is active.
        /// </summary>
        public void ToggleChatPanel(bool open)
        {
            if (Content != null)
            {
                Content.SetActive(open);
            }
            if (CompanyChatPanel != null)
            {
                CompanyChatPanel.gameObject.SetActive(open);
            }
        }

        public void ToggleInfoPanel(bool open)
        {
            if (Content != null)
            {
                Content.SetActive(open);
            }
            if (CompanyInfoPanel != null)
            {
                CompanyInfoPanel.gameObject.SetActive(open);
            }
        }
    }
}
