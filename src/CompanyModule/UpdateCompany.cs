/*
 * Forwards its OnClick to the creation panel's UpdateCompany action, and ignores it when no panel
 * is linked.
 */
using UnityEngine;

namespace CompanyModule
{
    public class UpdateCompany : MonoBehaviour
    {
        public CreateCompanyPanel _parent;

        #region Input
        void OnClick()
        {
            if (_parent)
            {
                _parent.UpdateCompany();
            }
        }
        #endregion        
    }
}
