/*
 * Forwards its OnClick to the info panel's join handler, and ignores the click when no parent
 * panel is linked.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CompanyJoinButton : MonoBehaviour
    {
        public CompanyInfoPanel _parent;

        #region Input
        void OnClick()
        {
            if (_parent)
            {
                _parent.OnJoinClicked();
            }
        }
        #endregion        
    }
}
