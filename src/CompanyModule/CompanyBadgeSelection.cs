/*
 * Button handler that asks the badge selection panel to confirm the current choice, and does
 * nothing without a parent.
 */
using UnityEngine;

namespace CompanyModule
{
    public class CompanyBadgeSelection : MonoBehaviour
    {
        public SelectBadgePanel _parent;

        public void Clicked()
        {
            if (_parent)
            {
                _parent.OnSelectButtonClicked();
            }
        }
    }
}
