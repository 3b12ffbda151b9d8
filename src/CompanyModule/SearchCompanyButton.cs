/*
 * Reads the search field, trims surrounding whitespace and hands the text to the search panel; an
 * unset field sends an empty search.
 */
using UnityEngine;
using TMPro;

namespace CompanyModule
{
    public class SearchCompanyButton : MonoBehaviour
    {
        public CompanySearchPanel _parent;
        public TextMeshProUGUI _input;

        public void Clicked()
        {
            string search = string.Empty;
            if (_input)
            {
                search = _input.text.Trim();
            }

            if (_parent)
            {
                _parent.OnCompanySearchClicked(search);
            }
        }
    }
}
