/*
 * Button handler that forwards a click to the company info panel's leave action, and does nothing
 * when no panel is linked.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CompanyLeaveButton : MonoBehaviour
    {
        public CompanyInfoPanel _parent;

        #region Input
        public void Clicked()
        {
            if (_parent)
            {
                _parent.OnLeaveClicked();
            }
        }
        #endregion        
    }
}
