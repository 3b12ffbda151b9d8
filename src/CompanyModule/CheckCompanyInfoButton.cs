/*
 * Opens the company info panel and fills it with the linked company, or with the player's own
 * company when none is linked.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CheckCompanyInfoButton : MonoBehaviour
    {
        public Company _company;

        public void Clicked()
        {
            // Looked up on every click, so if the info panel object lacks a CompanyInfoPanel
            // component, the click does nothing.
            CompanyInfoPanel info = GUIManager.instance._companyInfoPanel.GetComponent<CompanyInfoPanel>();
            if (info)
            {
                GUIManager.instance.ChangeTo(GUIManager.Panel.CompanyInfoPanel);
                if(_company != null)
                {
                    info.SetUpCompany(_company);
                }
                else
                {
                    info.SetUpCompany(CompanyManager._myCompany);
                }
            }
        }
    }
}
