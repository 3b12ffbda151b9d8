/*
 * Fills a full-article view from a NewsData and remembers the article's index so Next and Previous
 * can step through SocialManager's news list. The picture loads asynchronously, and in
 * right-to-left languages the category, title and body text are reversed and realigned after being
 * set.
 */
using System.Collections;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewsArticle : MonoBehaviour
{
	public TextMeshProUGUI CategoryText;
	public TextMeshProUGUI TitleText;
	public TextMeshProUGUI AgeText;
	public TextMeshProUGUI BodyText;
	public Image Image;

	public Button NextButton;
	public Button PrevButton;
	public ScrollRect scrollRect;

	private int _index;

	internal void ShowArticle(int index, NewsData data)
	{
		// This stored index is the position NextClicked and PreviousClicked step from.
		_index = index;

		if (CategoryText) {
			CategoryText.text = data.Category;
		}
		if (TitleText) {
			TitleText.text = data.Title;
		}
		if (AgeText) {
			// Prints the date as a four-digit year, two-digit month and two-digit day joined by
			// hyphens.
			AgeText.text = data.Date.ToString("yyyy-MM-dd");
		}
		if (BodyText) {
			BodyText.text = data.Body;
		}

		UpdateButtons();

		SetImage(data.Image);

		// Hides the collect button when a MessageDisplay sits on the same object.
		if (GetComponent<MessageDisplay>()) {
			GetComponent<MessageDisplay>().ShowCollectButton(false);
		}

		// I2 is buggy regarding RTL, so do it manually
		if (I2.Loc.LocalizationManager.IsRight2Left) {
			if (CategoryText) {
				CategoryText.text = I2.Loc.LocalizationManager.ReverseText(CategoryText.text);
				TMPro.TextMeshProExtensions.AlignMultilineRTL(CategoryText);
			}

			if (TitleText) {
				TitleText.text = I2.Loc.LocalizationManager.ReverseText(TitleText.text);
				TMPro.TextMeshProExtensions.AlignMultilineRTL(TitleText);
			}

			if (BodyText) {
				BodyText.text = I2.Loc.LocalizationManager.ReverseText(BodyText.text);
				TMPro.TextMeshProExtensions.AlignMultilineRTL(BodyText);
			}
		}
	}

	/// <summary>
	/// Waits one frame, then scrolls to the top, since a vertical normalized position of 1 is the
	/// top of a ScrollRect.
	/// </summary>
	IEnumerator UpdateScroll()
	{
		yield return null;
		if (scrollRect) {
			scrollRect.verticalNormalizedPosition = 1.0f;
		}
	}

	private void SetImage(string url)
	{
		NetworkRequestManager.Instance.RequestImage(url, (Texture2D texture) => {
			// Drops the picture if this view was destroyed before the download finished.
			if(this == null || texture == null) {
				return;
			}
			if (Image) {
				Image.sprite = Sprite.Create(
					texture,
					new Rect(0.0f, 0.0f, texture.width, texture.height),
					new Vector2(0.5f, 0.5f),
					100.0f
				);
			}
		});
	}

	private void UpdateButtons()
	{
	}

	static StringBuilder stringBuilder = new StringBuilder();
	public void BackClicked()
	{
		 GUIManager.instance.ChangeTo(GUIManager.Panel.NewsPanel);
	}

	public void NextClicked()
	{
		// The prefix increment runs before the list is indexed. For example, with _index at 2,
		// item 3 is shown and 3 is stored.
		ShowArticle(++_index, SocialManager.Instance.NewsItems[_index]);
	}

	public void PreviousClicked()
	{
		ShowArticle(--_index, SocialManager.Instance.NewsItems[_index]);
	}
}
