/*
 * Shows the news window: the featured article at the top and a grid of article previews, with tabs
 * that switch to a messages panel. Enabling the window stamps the last-viewed news time, then a
 * coroutine waits for SocialManager to finish loading before the grid is built. Grid items are
 * kept in a dictionary keyed by article Id, so reopening the window reuses them and destroys any
 * whose article has left the list. Each new item's image request raises a pending counter, and the
 * loading indicators hide once that counter drops back to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using GameObject = UnityEngine.GameObject;

public class News : BaseWindow
{
	public GridLayoutGroup NewsGrid;
	public TextMeshProUGUI FeaturedArticleTitle;
	public Image FeaturedArticlePicture;

	[Header("Buttons")]
	public NewsButton newsButton;
	public InboxButton inboxButton;

	private NewsData _featuredData;

	// for 'odd' case where we may need to know how many requests there are...
	private int numRequests;

	/// <summary>
	/// Keyed by NewsData.Id and kept across enables, so an article already in the grid is
	/// re-initialised rather than duplicated.
	/// </summary>
	private Dictionary<string, NewsItem> itemsInGrid = new Dictionary<string, NewsItem>();
	public GameObject LoadingBackground, LoadingIndicator, FeaturedArticleContainer, watchButton, NewsItemPrefab, MessagesContainer, NewsContainer;

	private void OnEnable ()
	{
		// Records the current network time as the last news view and saves it straight away,
		// before the news has even loaded.
		ProfileManager.LatestNewsDate = NGNetworkManager.Now;
		ProfileManager.Instance.SavePlayer();
		StartCoroutine(WaitForNews());
	}

	private void OnDisable()
	{
		
	}

	public override void SendBackButtonClick()
	{
		BackClicked();
	}

	internal void HideLoadingIndicators()
	{
		if (LoadingBackground != null) {
			LoadingBackground.SetActive(false);
		}
		if (LoadingIndicator) {
			LoadingIndicator.SetActive(false);
		}
	}

	/// <summary>
	/// The featured container stays hidden until NewsLoaded becomes true, which is checked once per
	/// frame.
	/// </summary>
	private IEnumerator WaitForNews() {
		if (LoadingBackground != null) {
			LoadingBackground.SetActive(true);
		}
		if (LoadingIndicator) {
			LoadingIndicator.SetActive(true);
		}
		if (FeaturedArticleContainer) {
			FeaturedArticleContainer.SetActive(false);
		}

		while (!SocialManager.Instance.NewsLoaded) {
			yield return null;
		}

		if (FeaturedArticleContainer) {
			FeaturedArticleContainer.SetActive(true);
		}
		SetupNews();
	}

	private void SetupNews()
	{
		numRequests = 0;
		// Passes each article's position in NewsItems so the grid item can later open the full
		// article at that index.
		for (int i = 0; i < SocialManager.Instance.NewsAmount; i++) {
			AddNewsItem(i, SocialManager.Instance.NewsItems[i]);
		}

		// remove extras
		var e = itemsInGrid.GetEnumerator();
		bool destroythisone = false;
		List<string> itemsToDestory = new List<string>();
		while (e.MoveNext()) {
			// we have one to destroy
			destroythisone = true;
			// now check if entry is still valid
			for (int j = 0; j < SocialManager.Instance.NewsAmount; j++) {
				var nd = SocialManager.Instance.NewsItems [j];
				if (nd.Id == e.Current.Key) {
					destroythisone = false;
				}
			}
			if (destroythisone) {
				itemsToDestory.Add (e.Current.Key);
			}
		}

		for (int i = 0; i < itemsToDestory.Count; i++) {
			NewsItem staleItem = itemsInGrid[itemsToDestory[i]];
			if (staleItem) {
				// DestroyImmediate removes the object at once instead of at the end of the frame,
				// and the key is dropped even when the item was already destroyed.
				DestroyImmediate(staleItem.gameObject);
			}
			itemsInGrid.Remove(itemsToDestory[i]);
		}

		// When GetFeaturedNews returns null, _featuredData keeps whatever value it had before.
		NewsData data = SocialManager.Instance.GetFeaturedNews();
		if (data != null) {
			SetupFeaturedNews(data);
		}

		SetupFeaturedArticleArea();

		// If every item was reused, numRequests is 0, and the coroutine hides the indicators as
		// soon as it starts.
		StartCoroutine(WaitRequests());
	}

	private IEnumerator WaitRequests() {
		while (numRequests > 0) {
			yield return null;
		}
		HideLoadingIndicators();
	}

	private void SetupFeaturedNews(NewsData data) {
		// The same featured Id returns early, so reopening the window does not request the picture
		// again.
		if (_featuredData != null && _featuredData.Id == data.Id) {
			return;
		}
		_featuredData = data;
		if (FeaturedArticleTitle) {
			FeaturedArticleTitle.text = data.Title;
		}
		if (FeaturedArticlePicture) {
			NetworkRequestManager.Instance.RequestImage(data.Image, (Texture2D texture) => {
				// Unity's == null is true for a destroyed object, so a picture that arrives after
				// the window is gone is ignored.
				if(this == null || texture == null) {
					return;
				}
				if (FeaturedArticlePicture) {
					FeaturedArticlePicture.sprite = Sprite.Create(
						texture,
						new Rect(0.0f, 0.0f, texture.width, texture.height),
						new Vector2(0.5f, 0.5f),
						100.0f
					);
				}
			});
		}
	}

	private void SetupFeaturedArticleArea()
	{
		// The watch button is hidden when there is no featured data.
		if (_featuredData == null) {
			ToolKit.SetActive(watchButton, false);
			return;
		}

		// An empty FeaturedUrl counts as not a link: the watch button is hidden, the title is
		// shown and the container stays clickable.
		bool isLink = !string.IsNullOrEmpty(_featuredData.FeaturedUrl);

		ToolKit.SetActive(watchButton, isLink);

		// we don't want title on webpages
		ToolKit.SetActive(FeaturedArticleTitle.gameObject, !isLink);

		FeaturedArticleContainer.GetComponent<Button>().interactable = !isLink;
	}

	private void AddNewsItem(int index, NewsData newsData)
	{
		// Do not create new data if we already have a news item with the same ID in our grid
		NewsItem existingItem;
		if (itemsInGrid.TryGetValue(newsData.Id, out existingItem)) {
			if (existingItem) {
				existingItem.Init(index, newsData);
			}
			return;
		}
		// Each new item is parented under the grid with its scale and position reset, so the
		// layout group alone decides where it goes.
		GameObject go = Instantiate(NewsItemPrefab, NewsGrid.transform);
		go.transform.localScale = Vector3.one;
		go.transform.localPosition = Vector3.zero;

		NewsItem newsItem = go.GetComponent<NewsItem>();
		if (newsItem) {
			// Only newly created items add a pending request; reused items never touch the
			// counter.
			numRequests++;
			NetworkRequestManager.Instance.RequestImage(newsData.Image, (Texture2D texture) => {
				// Every callback counts down, so the indicators hide even when an image is missing.
				numRequests--;
				if (numRequests == 0 && this != null) {
					HideLoadingIndicators();
				}
				if(this == null || texture == null || newsItem == null) {
					return;
				}
				newsItem.Image.sprite = Sprite.Create(
					texture,
					new Rect(0.0f, 0.0f, texture.width, texture.height),
					new Vector2(0.5f, 0.5f),
					100.0f
				);
			});
		}

		newsItem.Init(index, newsData);

		itemsInGrid.Add(newsData.Id, newsItem);
	}

	public void BackClicked()
	{
		 GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
	}

	/// <summary>
	/// The tabs are exclusive: one button is marked active and the other inactive, and exactly one
	/// container is shown.
	/// </summary>
	public void ShowNewsContainer() {
		inboxButton.Deactivate();
		newsButton.Activate ();
		MessagesContainer.SetActive (false);
		NewsContainer.SetActive (true);
	}

	public void ShowMessagesContainer() {
		newsButton.Deactivate();
		inboxButton.Activate ();
		NewsContainer.SetActive (false);
		MessagesContainer.SetActive (true);
	}

	public void FeaturedClicked() {
		if (_featuredData == null) {
			return;
		}
		// Without a URL the article opens in the in-app view at its position in NewsItems;
		// otherwise the URL opens through Application.OpenURL.
		if (string.IsNullOrEmpty(_featuredData.FeaturedUrl)) {
			int index = SocialManager.Instance.NewsItems.IndexOf(_featuredData);
			GUIManager.ShowNewsArticle(index, _featuredData);
		} else {
            Application.OpenURL(_featuredData.FeaturedUrl);
        }
	}

}
