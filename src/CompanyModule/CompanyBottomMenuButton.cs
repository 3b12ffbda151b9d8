/*
 * Tab look for the company bottom menu. Activate swaps the label to the bold font and shows the
 * highlight line, and Deactivate restores the normal font and hides the line. Each part is skipped
 * when its reference is unset.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CompanyModule
{
    public partial class CompanyBottomMenuButton : MonoBehaviour
    {
        public Text _label;
        public Font _boldFont;
        public Font _normalFont;
        public GameObject _highlightLine;

        public void Activate()
        {
            if (_label && _boldFont)
            {
                _label.font = _boldFont;
            }

            if (_highlightLine)
            {
                _highlightLine.SetActive(true);
            }
        }

        public void Deactivate()
        {
            if (_label && _normalFont)
            {
                _label.font = _normalFont;
            }

            if (_highlightLine)
            {
                _highlightLine.SetActive(false);
            }
        }
    }
}
