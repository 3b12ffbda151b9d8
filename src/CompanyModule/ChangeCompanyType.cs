/*
 * Button handler that asks the company creation panel to switch company type, and does nothing
 * when no panel is linked.
 */
using UnityEngine;

namespace CompanyModule
{
    public class ChangeCompanyType : MonoBehaviour
    {
        public CreateCompanyPanel _parent;

        public void Next()
        {
            if (_parent)
            {
                _parent.ChangeCompanyType();
            }
        }
    }
}
