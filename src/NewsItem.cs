/*
 * One grid cell that previews a news article. Init fills the texts only when the article Id
 * changes and stores the index every time. A click opens the article's URL, or the in-app article
 * view when no URL is set.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewsItem : MonoBehaviour
{
	public TextMeshProUGUI CategoryText;
	public TextMeshProUGUI TitleText;
	public TextMeshProUGUI AgeText;
	public TextMeshProUGUI ShortDesc;
	public Image Image;

	private NewsData _data;
	private int _index;

	public string ID { get; private set; }

	public void Init(int index, NewsData data)
	{
		// Re-initialising with the same article id changes nothing but the stored index.
		if (_data != null && _data.Id == data.Id) {
			_index = index;
			return;
		}
		_data = data;
		_index = index;

		if (CategoryText) {
			CategoryText.text = data.Category;
		}
		if (TitleText) {
			TitleText.text = data.Title;
		}

		// Bodies longer than 49 characters are cut to their first 50, and "..." is always added.
		// For example, a 120-character body becomes 50 characters plus "...", and a 10-character
		// body stays whole but still gets "...".
		string s = data.Body;
		string displayString = string.Empty;

		if(s.Length > 49) {
			displayString = s.Substring(0, 50);
		}
		else {
			displayString = s;
		}
		displayString += "...";

		if (ShortDesc) {
			ShortDesc.text = displayString;
		}
		if (AgeText) {
			AgeText.text = data.Date.ToString("yyyy-MM-dd");
		}

		ID = data.Id;
	}

	static StringBuilder stringBuilder = new StringBuilder();
	public void OnClicked()
	{
		// Uses the same routing as the featured article: an empty URL opens the article view at
		// the stored index.
		if (string.IsNullOrEmpty(_data.FeaturedUrl)) {
			GUIManager.ShowNewsArticle(_index, _data);
		} else {
            Application.OpenURL(_data.FeaturedUrl);
        }
	}
}
