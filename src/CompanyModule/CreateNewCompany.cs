/*
 * Forwards its OnClick to the creation panel's CreateNewCompany, and does nothing when no panel is
 * linked.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CreateNewCompany : MonoBehaviour
    {
        public CreateCompanyPanel _parent;

        #region Input
        void OnClick()
        {
            if (_parent)
            {
                _parent.CreateNewCompany();
            }
        }
        #endregion        
    }
}
