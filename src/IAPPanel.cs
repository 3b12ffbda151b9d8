/*
 * Scrolls the store window to the section for one in-game currency, shows a loading overlay on
 * request and closes the window. Each click handler passes its currency to ShowMenu. ShowMenu
 * picks that currency's panel and derives a vertical scroll position from the panel's local
 * position and height against the content height. It then activates all four panels. BackClicked
 * hides the dialog unless a purchase is running, and it refreshes the card collection when the
 * army panel is showing.
 */
using System.Collections; using System.Collections.Generic; using UnityEngine; using UnityEngine.Networking; using UnityEngine.UI; using UnityEngine.Events; using UnityEngine.EventSystems; using System; public class IAPPanel : BaseWindow{


	internal bool previousPanelHasBottomMenu;


	public ScrollRect scrollArea;
	public GameObject goldPanel, silverKeyPanel, goldKeyPanel, energyPanel, loadingOverlay;

	 

	#region BaseWindow Functions
	
	public void GoldClick()
	{
		ShowMenu(InGameCurrency.GOLD);
	}

	public void SilverKeyClick()
	{
	ShowMenu(InGameCurrency.SILVER_KEYS);
	}

	public void GoldKeyClick()
	{
		ShowMenu(InGameCurrency.GOLDEN_KEYS);
	}

	public void EnergyClick()
	{
		ShowMenu(InGameCurrency.ENERGY);
	}
	
	public void ShowLoading( bool b)
	{
		// The overlay is optional, so an unassigned reference is skipped.
		if (loadingOverlay) 
		{
			loadingOverlay.SetActive(b);
		}
	}

	internal void ShowMenu(InGameCurrency menu)
	{
		RectTransform toMove = null;
		switch (menu)
		{
			case InGameCurrency.GOLD:
				if (goldPanel != null)
				{
					toMove = goldPanel.GetComponent<RectTransform>();
				}
				break;
			case InGameCurrency.SILVER_KEYS:
				if (silverKeyPanel!= null)
				{
					toMove = silverKeyPanel.GetComponent<RectTransform>();
				}
				break;
			case InGameCurrency.GOLDEN_KEYS:
				if (goldKeyPanel != null)
				{
					toMove = goldKeyPanel.GetComponent<RectTransform>();
				}
				break;
			case InGameCurrency.ENERGY:
				if (energyPanel != null)
				{
					toMove = energyPanel.GetComponent<RectTransform>();
				}
				break;

		}

		// A currency with no assigned panel, or one outside these four cases, leaves the scroll
		// where it is.
		if (toMove == null)
			return;

		Vector3 position = toMove.localPosition;
		Vector3 contentSize = scrollArea.content.sizeDelta;
		Debug.Log("LOCAL POSITION " + position);
		Debug.Log("CONTENT SIZE " + contentSize);
		float normalizedPosition = Mathf.Abs(position.y + toMove.sizeDelta.y / 2f) / contentSize.y;
		Debug.Log(" APPROX POSITION "+ normalizedPosition);
		{

			// Vertical normalized position 1 is the top, so the panel centre's distance from the
			// top is inverted. A panel at y -300 with height 200 in content 1000 gives (300 + 100)
			// / 1000 = 0.4, so the target is 0.6. The Min caps the ratio at 1, so the target never
			// drops below 0.
			float target = 1f - Mathf.Min((Mathf.Abs(position.y) + (toMove.sizeDelta.y / 2f)) / contentSize.y, 1f);
			Debug.Log("Scroll POsition " + target);
			scrollArea.normalizedPosition = new Vector2(0, target);
			if (goldPanel != null) goldPanel.SetActive(true);
			if (silverKeyPanel != null) silverKeyPanel.SetActive(true);
			if (goldKeyPanel != null) goldKeyPanel.SetActive(true);
			if (energyPanel != null) energyPanel.SetActive(true);
		}


	}


	public void BackClicked()
	{
		// While a purchase is in progress the dialog stays open.
		if (GUIManager.instance == null || PurchaseManager.purchaseInProgress)
			return;

		GUIManager.instance.HideDialog(GUIManager.Dialog.IAPDialog);
		// The refresh runs only when the army panel is visible and has a CardCollectionMenu.
		if (GUIManager.instance.armyPanel != null && GUIManager.instance.armyPanel.activeInHierarchy)
		{
			var cards = GUIManager.instance.armyPanel.GetComponent<CardCollectionMenu>();
			if (cards == null)
				return;

			cards.RefreshCardCollection();
		}
	}
	

	/// <summary>
	/// Unlike BackClicked, this goes to the main menu without checking for a purchase in progress.
	/// </summary>
	public override void SendBackButtonClick()
	{
		GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
	}
	#endregion
}
