/*
 * Button handler that asks the creation panel to raise the required medals, and ignores clicks
 * when no panel is linked.
 */
using UnityEngine;

namespace CompanyModule
{
    public class IncreaseRequiredMedals : MonoBehaviour
    {
        public CreateCompanyPanel _parent;

        #region Input
        public void Next()
        {
            if (_parent)
            {
                _parent.IncreaseRequiredMedals();
            }
        }
        #endregion
    }
}
