/*
 * Click handler that opens the badge picker through the creation panel; nothing happens without a
 * parent.
 */
using UnityEngine;

namespace CompanyModule
{
    public class SelectCompanyBadge : MonoBehaviour
    {
        public CreateCompanyPanel _parent;

        public void Clicked()
        {
            if(_parent)
            {
                _parent.OpenBadgeSelection();
            }
        }
    }
}
