/*
 * The Lobby scene's menu hub. Each Panel value names one root object; ChangeTo shows that root,
 * hides the other panel roots and remembers the current and previous panel. It also shows and hides
 * the top and bottom menus, the company sub-menu, the dialogs (connecting, loading, network error,
 * server message, update, purchase result, banned), the NPC dialogue, tutorial highlights and the
 * on-screen indicators of the battle.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;

/// <summary>
/// Maps each Panel value to one scene root through GetPanel, and each Dialog value to one overlay
/// root through GetDialog. ChangeTo resolves a panel to its root and passes it to Show, which
/// records the previous panel, hides every other mapped root, the battle results and the news
/// article, then activates the target. Dialogs, the NPC dialogue and the connecting and banned
/// screens are switched on their own and leave the panels untouched. Tutorial arrows are tracked
/// per target in a dictionary, while indicators and range circles belong to their callers. The
/// static helpers act through the instance that Awake registers and do nothing while it is null.
/// </summary>
public class GUIManager : MonoBehaviour
{
	/// <summary>
	/// None has no root in GetPanel. A new value also needs a case there, or it gets a null root
	/// and Show's hiding loop never hides its root.
	/// </summary>
	public enum Panel
	{
		None,
		MainMenu,
		ArmyPanel,
		ShopPanel,
		ChestMenu,
		LeaderBoards,
		CampaignMenu,
		RankedMenu,
		Lobby,
		InGame,
		VictoryScreen,
		DefeatScreen,
		DrawScreen,
		ErrorPanel,
		CardInfoUpgrade,
		CardStatsPanel,
		HQPanel,
		OfficerInfoPanel,
		InsigniaPanel,
		PlayerProfilePanel,
		LevelUpPanel,
		PromotionDemotionPanel,
		AchievementListPanel,
		AchievementRewardPanel,
		DailyOperationDaily,
		DailyOperationCompleted,
		NewsPanel,
		RateGamePanel,
		OutOfFuelPanel,
		CompanyInfoPanel,
		CompanySearchPanel,
		CompanyCreatePanel,
		CompanyChatPanel,
		CompanyFriendsPanel,
		RaidEntryPanel,
		RaidProgressPanel,
		RaidBoughPanel,
		LiveEventRewardPanel
	}

	/// <summary>
	/// A value with no case in GetDialog gets a null root, so ShowDialog and HideDialog have
	/// nothing to switch.
	/// </summary>
	public enum Dialog
	{
		LoadingScreen,
		BuyCardDialog,
		CollectDialog,
		EagerDialog,
		FriendInviteDialog,
		IAPDialog,
		PurchaseConnectingDialog,
		PurchaseResultDialog,
		RaidRewardDialog,
		RaidRewardTopDialog,
		ServerMessageDialog,
		StoryCompleteDialog,
		SwapConfirmationDialog
	}

	/// <summary>
	/// Set by Awake. OnDestroy clears it only if it still points here, and every static helper
	/// below returns early while it is null.
	/// </summary>
	public static GUIManager instance;

	/// <summary>
	/// Static, so it keeps its value between instances. Only Show writes it. It reads None while
	/// the battle results are open, because that root has no Panel value.
	/// </summary>
	public static Panel CurrentPanel = Panel.None;
	public static Panel PreviousPanel = Panel.None;

	[Header("Panels")]
	public GameObject mainMenuPanel;
	public GameObject armyPanel;
	public GameObject shopPanel;
	public GameObject chestPanel;
	public GameObject leaderboardPanel;
	public GameObject campaignMenuPanel;
	public GameObject rankedMenuPanel;
	public GameObject lobbyPanel;
	public GameObject ingamePanel;
	public GameObject victoryScreen;
	public GameObject defeatScreen;
	public GameObject drawScreen;
	public GameObject _errorPanel;
	public GameObject cardInfoUpgradePanel;
	public GameObject cardStatsPanel;
	public GameObject hqPanel;
	public GameObject officerInfoPanel;
	public GameObject insigniaPanel;
	public GameObject PlayerProfilePanel;
	public GameObject levelUpPanel;
	public GameObject promotionDemotionPanel;
	public GameObject achievementListPanel;
	public GameObject achievementReceivedPanel;
	public GameObject OperationsPanel;
	public GameObject dailyOperationCompleted;
	public GameObject newsPanel;
	public GameObject rateGamePanel;
	public GameObject OutOfFuelPanel;
	public GameObject _companyInfoPanel;
	public GameObject _companySearchPanel;
	public GameObject _companyCreatePanel;
	public GameObject _companyChatPanel;
	public GameObject _companyFriendsPanel;
	public GameObject raidEntryPanel;
	public GameObject raidProgressPanel;
	public GameObject raidBoughtPanel;
	public GameObject liveEventReceivedPanel;
	/// <summary>
	/// Has no Panel value, so Show hides it on its own instead of through the enum loop.
	/// </summary>
	public GameObject BattleResultsPanel;

	[Header("Menus")]
	public GameObject topMenu;
	public GameObject bottomMenu;
	public GameObject companySubMenu;
	/// <summary>
	/// Parent for tutorial arrows and indicators. When it is unassigned they go under this object's
	/// transform.
	/// </summary>
	public Canvas UICanvas;
	public Camera lobbyCamera;

	[Header("Dialogs")]
	public GenericDialog dialog;
	public GameObject loadingScreen;
	public GameObject connectingScreen;
	public GameObject CardBuyDialog;
	public GameObject collectDialog;
	public GameObject eagerDialog;
	public GameObject friendInviteDialog;
	public GameObject IAPDialog;
	public GameObject purchaseConnectingDialog;
	public GameObject purchaseResultDialog;
	public GameObject raidRewardDialog;
	public GameObject raidRewardTopDialog;
	public GameObject serverMessageDialog;
	public GameObject storyCompleteDialog;
	public GameObject SwapConfirmationDialog;
	public GameObject bannedScreen;
	public GameObject newsArticle;
	public GameObject npcDialogue;

	[Header("Battle")]
	public HealthBar[] playerHealth = new HealthBar[2];
	public GameObject tutorialHighlightPrefab;

	/// <summary>
	/// The root objects that match CurrentPanel and PreviousPanel. They differ from the enum when a
	/// root has no Panel value, such as the battle results: there CurrentPanel is None but
	/// currentPanel holds the results root.
	/// </summary>
	[NonSerialized] public GameObject currentPanel;
	[NonSerialized] public GameObject previousPanel;
	[NonSerialized] public bool AllowedToGoToDifferentMenu = true;

	/// <summary>
	/// Matches text written only in ASCII (Latin letters, digits, punctuation), which needs no
	/// right-to-left handling.
	/// </summary>
	[NonSerialized] public Regex regex = new Regex(@"^[\x00-\x7F]*$");

	/// <summary>
	/// Keyed by the target's instance id, so each target has at most one arrow.
	/// </summary>
	private readonly Dictionary<int, GameObject> _tutorialHighlights = new Dictionary<int, GameObject>();

	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
		// A panel opened before this Start runs is kept; the main menu is only the fallback when
		// nothing has been shown yet.
		if (currentPanel == null)
		{
			ChangeTo(Panel.MainMenu);
		}
	}

	private void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	#region Panels

	public GameObject GetPanel(Panel panel)
	{
		// Panel.None and any value without a case fall through to null.
		switch (panel)
		{
			case Panel.MainMenu: return mainMenuPanel;
			case Panel.ArmyPanel: return armyPanel;
			case Panel.ShopPanel: return shopPanel;
			case Panel.ChestMenu: return chestPanel;
			case Panel.LeaderBoards: return leaderboardPanel;
			case Panel.CampaignMenu: return campaignMenuPanel;
			case Panel.RankedMenu: return rankedMenuPanel;
			case Panel.Lobby: return lobbyPanel;
			case Panel.InGame: return ingamePanel;
			case Panel.VictoryScreen: return victoryScreen;
			case Panel.DefeatScreen: return defeatScreen;
			case Panel.DrawScreen: return drawScreen;
			case Panel.ErrorPanel: return _errorPanel;
			case Panel.CardInfoUpgrade: return cardInfoUpgradePanel;
			case Panel.CardStatsPanel: return cardStatsPanel;
			case Panel.HQPanel: return hqPanel;
			case Panel.OfficerInfoPanel: return officerInfoPanel;
			case Panel.InsigniaPanel: return insigniaPanel;
			case Panel.PlayerProfilePanel: return PlayerProfilePanel;
			case Panel.LevelUpPanel: return levelUpPanel;
			case Panel.PromotionDemotionPanel: return promotionDemotionPanel;
			case Panel.AchievementListPanel: return achievementListPanel;
			case Panel.AchievementRewardPanel: return achievementReceivedPanel;
			case Panel.DailyOperationDaily: return OperationsPanel;
			case Panel.DailyOperationCompleted: return dailyOperationCompleted;
			case Panel.NewsPanel: return newsPanel;
			case Panel.RateGamePanel: return rateGamePanel;
			case Panel.OutOfFuelPanel: return OutOfFuelPanel;
			case Panel.CompanyInfoPanel: return _companyInfoPanel;
			case Panel.CompanySearchPanel: return _companySearchPanel;
			case Panel.CompanyCreatePanel: return _companyCreatePanel;
			case Panel.CompanyChatPanel: return _companyChatPanel;
			case Panel.CompanyFriendsPanel: return _companyFriendsPanel;
			case Panel.RaidEntryPanel: return raidEntryPanel;
			case Panel.RaidProgressPanel: return raidProgressPanel;
			case Panel.RaidBoughPanel: return raidBoughtPanel;
			case Panel.LiveEventRewardPanel: return liveEventReceivedPanel;
		}
		return null;
	}

	/// <summary>
	/// Shows the panel's root and hides every other panel root and an open news article. None
	/// hides them all. The battle panels (lobby, in game, results) hide the top and bottom menus;
	/// the main menu shows them.
	/// </summary>
	public void ChangeTo(Panel panel)
	{
		// The panel is shown first, then the menus change. Panels other than the six named below
		// leave the top and bottom menus as they were; for example, going from MainMenu to
		// ShopPanel keeps both visible.
		Show(panel, GetPanel(panel));

		if (panel == Panel.InGame || panel == Panel.Lobby || panel == Panel.VictoryScreen || panel == Panel.DefeatScreen || panel == Panel.DrawScreen)
		{
			ShowTopMenu(false);
			ShowBottomMenu(false);
		}
		else if (panel == Panel.MainMenu)
		{
			ShowTopMenu(true);
			ShowBottomMenu(true);
		}
	}

	/// <summary>
	/// A root that belongs to a Panel value goes through ChangeTo(Panel); any other root (the
	/// battle results) becomes the current panel as Panel.None.
	/// </summary>
	public void ChangeTo(GameObject panelRoot)
	{
		// A null root would otherwise reach Show and hide every panel.
		if (panelRoot == null)
		{
			return;
		}
		// A linear scan in enum order. If two values share one root, the first value in the enum
		// wins.
		foreach (Panel panel in Enum.GetValues(typeof(Panel)))
		{
			if (panel != Panel.None && GetPanel(panel) == panelRoot)
			{
				ChangeTo(panel);
				return;
			}
		}
		// Taking this path skips the menu handling in ChangeTo(Panel), so the top and bottom menus
		// stay as they were.
		Show(Panel.None, panelRoot);
	}

	private void Show(Panel panel, GameObject root)
	{
		if (root != currentPanel)   // a root shown again over itself is not its own previous panel
		{
			// Example: MainMenu, then ShopPanel, then ShopPanel again leaves PreviousPanel at
			// MainMenu, because the second call shows the same root.
			PreviousPanel = CurrentPanel;
			previousPanel = currentPanel;
		}
		CurrentPanel = panel;
		currentPanel = root;

		// This makes panels exclusive. ChangeTo(Panel.None) passes a null root, so every mapped
		// root is hidden and currentPanel becomes null.
		foreach (Panel other in Enum.GetValues(typeof(Panel)))
		{
			GameObject otherRoot = GetPanel(other);
			if (otherRoot != null && otherRoot != root)
			{
				ToolKit.SetActive(otherRoot, false);
			}
		}
		if (BattleResultsPanel != root)
		{
			ToolKit.SetActive(BattleResultsPanel, false);
		}
		// The news article closes on every change, even when the same panel is shown again.
		ToolKit.SetActive(newsArticle, false);
		// The target is activated only after all the other roots have been hidden.
		ToolKit.SetActive(root, true);
	}

	/// <summary>
	/// Turns the top and bottom menu buttons on or off, leaving the button of the given panel as
	/// it is.
	/// </summary>
	public void SetSubMenuButtonsState(bool state, Panel exception = Panel.None)
	{
		// The components are looked up on every call. A menu without its component is skipped.
		BottomMenuPanel bottom = bottomMenu != null ? bottomMenu.GetComponent<BottomMenuPanel>() : null;
		if (bottom != null)
		{
			// Only the bottom menu receives the exception panel; the top menu gets the state
			// alone.
			bottom.SetButtonInteractibilites(state, exception);
		}
		TopMenu top = topMenu != null ? topMenu.GetComponent<TopMenu>() : null;
		if (top != null)
		{
			top.SetButtonInteractibilites(state);
		}
	}

	public void ShowTopMenu(bool visible)
	{
		ToolKit.SetActive(topMenu, visible);
	}

	public void ShowBottomMenu(bool visible)
	{
		ToolKit.SetActive(bottomMenu, visible);
	}

	public void ShowCompanySubMenu()
	{
		ToolKit.SetActive(companySubMenu, true);
	}

	public void HideCompanySubMenu()
	{
		ToolKit.SetActive(companySubMenu, false);
	}

	/// <summary>
	/// The chest menu turns the lobby's 3D camera on while it is open.
	/// </summary>
	public static void SetLobbyCamera(bool enabled)
	{
		if (instance != null && instance.lobbyCamera != null)
		{
			// This switches the camera's GameObject, not only the Camera component.
			instance.lobbyCamera.gameObject.SetActive(enabled);
		}
	}

	#endregion

	#region Dialogs

	public GameObject GetDialog(Dialog dialogType)
	{
		switch (dialogType)
		{
			case Dialog.LoadingScreen: return loadingScreen;
			case Dialog.BuyCardDialog: return CardBuyDialog;
			case Dialog.CollectDialog: return collectDialog;
			case Dialog.EagerDialog: return eagerDialog;
			case Dialog.FriendInviteDialog: return friendInviteDialog;
			case Dialog.IAPDialog: return IAPDialog;
			case Dialog.PurchaseConnectingDialog: return purchaseConnectingDialog;
			case Dialog.PurchaseResultDialog: return purchaseResultDialog;
			case Dialog.RaidRewardDialog: return raidRewardDialog;
			case Dialog.RaidRewardTopDialog: return raidRewardTopDialog;
			case Dialog.ServerMessageDialog: return serverMessageDialog;
			case Dialog.StoryCompleteDialog: return storyCompleteDialog;
			case Dialog.SwapConfirmationDialog: return SwapConfirmationDialog;
		}
		return null;
	}

	/// <summary>
	/// Dialogs sit over the current panel; showing one leaves the panels as they are.
	/// </summary>
	public void ShowDialog(Dialog dialogType, bool visible = true)
	{
		// Passing false does the same as HideDialog(dialogType).
		ToolKit.SetActive(GetDialog(dialogType), visible);
	}

	public void HideDialog(Dialog dialogType)
	{
		ToolKit.SetActive(GetDialog(dialogType), false);
	}

	public void HideDialog(GameObject dialogRoot)
	{
		ToolKit.SetActive(dialogRoot, false);
	}

	public void ShowLoadingScreen()
	{
		ShowDialog(Dialog.LoadingScreen, true);
	}

	public void HideLoadingScreen()
	{
		ShowDialog(Dialog.LoadingScreen, false);
	}

	/// <summary>
	/// The connecting screen reads its labels from NGNetworkManager's match category when shown.
	/// </summary>
	public void ShowConnectingScreen(MatchCategory category)
	{
		ToolKit.SetActive(connectingScreen, true);
	}

	public void HideConnectingScreen()
	{
		ToolKit.SetActive(connectingScreen, false);
	}

	public void ShowCancelMatchMakingContent(bool visible)
	{
		// Does nothing if the connecting screen is unassigned or has no ConnectingDialog.
		ConnectingDialog connecting = connectingScreen != null ? connectingScreen.GetComponent<ConnectingDialog>() : null;
		if (connecting != null)
		{
			connecting.ShowCancelMatchMakingButton(visible);
		}
	}

	public static void ShowNetworkErrorDialog(string message)
	{
		if (instance != null && instance.dialog != null)
		{
			// Uses the shared generic dialog with an empty title and the message as its body.
			instance.dialog.Show(string.Empty, message);
		}
	}

	public static void ShowNoDiscountCardsDialog(string message)
	{
		if (instance != null && instance.dialog != null)
		{
			// Same behaviour as ShowNetworkErrorDialog; the two differ only in name.
			instance.dialog.Show(string.Empty, message);
		}
	}

	/// <summary>
	/// Closes the purchase connecting dialog and shows the result dialog with the outcome.
	/// </summary>
	public static void ShowPurchaseResultsDialog(bool success)
	{
		if (instance == null)
		{
			return;
		}
		// The connecting dialog is closed before the result appears, so the two never show
		// together.
		instance.HideDialog(Dialog.PurchaseConnectingDialog);
		instance.ShowDialog(Dialog.PurchaseResultDialog, true);
		// GetComponentInChildren without arguments skips inactive objects, so the label is looked
		// up after the dialog has been shown. The first text component found is the one that is
		// set.
		TextMeshProUGUI label = instance.purchaseResultDialog != null ? instance.purchaseResultDialog.GetComponentInChildren<TextMeshProUGUI>() : null;
		if (label != null)
		{
			label.text = I2.Loc.ScriptLocalization.Get(success ? "MoW/PURCHASE_SUCCESSFUL" : "MoW/PURCHASE_FAILED");
		}
	}

	public static void ShowServerMessage(string message, string url)
	{
		if (instance == null || instance.serverMessageDialog == null)
		{
			return;
		}
		// The dialog is activated before its component is filled. ShowUpdateDialog uses the same
		// object and differs only in the init call it makes.
		instance.ShowDialog(Dialog.ServerMessageDialog, true);
		ServerMessageDialog messageDialog = instance.serverMessageDialog.GetComponent<ServerMessageDialog>();
		if (messageDialog != null)
		{
			messageDialog.ShowServerMessage(message, url, false);
		}
	}

	public static void ShowUpdateDialog(string storeUrl)
	{
		if (instance == null || instance.serverMessageDialog == null)
		{
			return;
		}
		instance.ShowDialog(Dialog.ServerMessageDialog, true);
		ServerMessageDialog messageDialog = instance.serverMessageDialog.GetComponent<ServerMessageDialog>();
		if (messageDialog != null)
		{
			messageDialog.InitUpdateAvailable(storeUrl);
		}
	}

	public static void ShowNewsArticle(int index, NewsData data)
	{
		if (instance == null || instance.newsArticle == null)
		{
			return;
		}
		// The next Show hides this article again, whichever panel it opens.
		instance.newsArticle.SetActive(true);
		NewsArticle article = instance.newsArticle.GetComponent<NewsArticle>();
		if (article != null)
		{
			article.ShowArticle(index, data);
		}
	}

	public void ShowBannedScreen(string until, string reason)
	{
		ToolKit.SetActive(bannedScreen, true);
		BannedScreenScript banned = bannedScreen != null ? bannedScreen.GetComponent<BannedScreenScript>() : null;
		if (banned != null)
		{
			banned.UpdateBannedScreen(until, reason);
		}
	}

	/// <summary>
	/// Opens the battle results for the winning team (-1 for a draw) against the named opponent.
	/// </summary>
	public void ShowBattleOver(int winnerTeam, string opponentName, Officer.OfficerType opponentOfficer)
	{
		// No Panel value maps to this root, so CurrentPanel becomes None and the top and bottom
		// menus stay as they were. With the root unassigned, nothing happens at all.
		ChangeTo(BattleResultsPanel);
		BattleResultsPanel results = BattleResultsPanel != null ? BattleResultsPanel.GetComponent<BattleResultsPanel>() : null;
		if (results != null)
		{
			results.Setup(winnerTeam, opponentName, opponentOfficer);
		}
	}

	/// <summary>
	/// Counts the top menu's currency label from oldAmount to newAmount after the spent highlight.
	/// </summary>
	public void ShowCurrencySpentHighlight(InGameCurrency currency, int oldAmount = 0, int newAmount = 0)
	{
		TopMenu top = topMenu != null ? topMenu.GetComponent<TopMenu>() : null;
		if (top == null)
		{
			return;
		}
		top.ShowSpentCurrencyHighlight(currency);
		// The count runs only when the amounts differ and the top menu is active in the hierarchy.
		// For example, 500 to 350 animates, while the default 0 and 0 gives the highlight alone.
		if (oldAmount != newAmount && top.gameObject.activeInHierarchy)
		{
			top.ShowSpentAmountRoutine(currency, oldAmount, newAmount);
		}
	}

	#endregion

	#region NPC dialogue

	private NPCDialoguePanel NPCDialogue
	{
		// Fetched fresh on every access, so a missing component simply makes the NPC methods do
		// nothing.
		get { return npcDialogue != null ? npcDialogue.GetComponent<NPCDialoguePanel>() : null; }
	}

	public void ShowNPCDialogue(bool visible, string prompt)
	{
		ToolKit.SetActive(npcDialogue, visible);
		// The prompt changes only when the dialogue is shown and a non-empty prompt is given;
		// hiding it leaves the old text in place.
		if (visible && NPCDialogue != null && !string.IsNullOrEmpty(prompt))
		{
			NPCDialogue.ShowPrompt(prompt);
		}
	}

	public void ShowNPCDialogueMemo(bool visible)
	{
		if (NPCDialogue != null)
		{
			NPCDialogue.ShowMemo(visible);
		}
	}

	public void ShowNPCDialogueThoughBubble(bool visible)
	{
		if (NPCDialogue != null)
		{
			NPCDialogue.ShowThoughBubble(visible);
		}
	}

	public void HighlightNPCDialogueCurrency(InGameCurrency currency)
	{
		if (NPCDialogue != null)
		{
			NPCDialogue.HighlightCurrency(currency);
		}
	}

	#endregion

	#region Tutorial highlights and indicators

	public void AddTutorialHighlight(GameObject target, bool destroyOnDisable, eHighlightType hlType, int numToClick)
	{
		// Passes no source and an empty sprite name, so no extra sprite is set.
		AddTutorialHighlight(target, null, destroyOnDisable, hlType, numToClick, string.Empty);
	}

	/// <summary>
	/// One arrow per target, kept under the target's instance id until RemoveTutorialHighlight;
	/// adding again replaces the old arrow.
	/// </summary>
	public void AddTutorialHighlight(GameObject target, GameObject source, bool destroyOnDisable, eHighlightType hlType, int numToClick, string spriteName = null)
	{
		if (target == null || tutorialHighlightPrefab == null)
		{
			return;
		}
		int id = target.GetInstanceID();
		// Destroys any arrow the target already has, which gives the replace-on-add rule.
		RemoveTutorialHighlight(id);

		GameObject arrowObject = Instantiate(tutorialHighlightPrefab, UICanvas != null ? UICanvas.transform : transform);
		arrowObject.SetActive(true);
		// The arrow is recorded before the component check, so an arrow without TutorialHLArrow
		// can still be removed by id.
		_tutorialHighlights[id] = arrowObject;

		TutorialHLArrow arrow = arrowObject.GetComponent<TutorialHLArrow>();
		if (arrow == null)
		{
			return;
		}
		arrow.DestroyOnDisable = destroyOnDisable;
		arrow.hlType = hlType;
		arrow.SetHighlight(target, source);
		arrow.SetClickAmount(numToClick);
		if (!string.IsNullOrEmpty(spriteName))
		{
			arrow.SetExtraSprite(spriteName);
		}
	}

	public void RemoveTutorialHighlight(int instanceId)
	{
		GameObject arrowObject;
		// An unknown id does nothing. The entry is dropped even when its arrow has already been
		// destroyed, because a destroyed object compares equal to null.
		if (_tutorialHighlights.TryGetValue(instanceId, out arrowObject))
		{
			_tutorialHighlights.Remove(instanceId);
			if (arrowObject != null)
			{
				Destroy(arrowObject);
			}
		}
	}

	/// <summary>
	/// A screen-space button that follows a world object (e.g. the remove button of a cover).
	/// </summary>
	public Indicator AddIndicator(Transform target, Vector3 offset, GameObject prefab)
	{
		if (prefab == null)
		{
			return null;
		}
		// GUIManager keeps no reference to the indicator, so only the caller that holds the
		// returned one can remove it.
		GameObject indicatorObject = Instantiate(prefab, UICanvas != null ? UICanvas.transform : transform);
		indicatorObject.SetActive(true);
		Indicator indicator = indicatorObject.GetComponent<Indicator>();
		if (indicator == null)
		{
			// Adds the component when the prefab lacks it, so the caller always gets an Indicator
			// back.
			indicator = indicatorObject.AddComponent<Indicator>();
		}
		indicator.target = target;
		indicator.offset = offset;
		return indicator;
	}

	public RangeIndicator3D AddUnitRangeIndicator3D(Transform widget, Vector3 offset, GameObject prefab)
	{
		// Both range methods forward to the same helper and differ only in name.
		return AddRangeIndicator3D(widget, offset, prefab);
	}

	public RangeIndicator3D AddCommandRangeIndicator3D(Transform widget, Vector3 offset, GameObject prefab)
	{
		return AddRangeIndicator3D(widget, offset, prefab);
	}

	/// <summary>
	/// The ground circle follows the dragged widget (the touch point) until it is destroyed.
	/// </summary>
	private RangeIndicator3D AddRangeIndicator3D(Transform widget, Vector3 offset, GameObject prefab)
	{
		if (prefab == null)
		{
			return null;
		}
		// Parented under the range container from RangeIndicator3D rather than the UI canvas,
		// because the circle lies in the world and not on the screen.
		GameObject rangeObject = Instantiate(prefab, RangeIndicator3D.GetRangeContainer());
		rangeObject.SetActive(true);
		RangeIndicator3D range = rangeObject.GetComponent<RangeIndicator3D>();
		if (range == null)
		{
			range = rangeObject.AddComponent<RangeIndicator3D>();
		}
		range.targetWidget = widget;
		range.targetOffset = offset;
		return range;
	}

	#endregion
}
