/*
 * Builds and maintains the card collection screen: the battle deck slots, a grid of owned cards
 * that are not in the deck, and a grid of previews for card types the player has none of.
 * RefreshCardCollection is the single rebuild path. It runs from Start, from OnEnable after the
 * first start, and from static events raised by the unit and command managers; it destroys the old
 * card objects, fills deck, owned and unowned in that order while collecting owned types, then
 * updates the count labels, average costs and scroll limits. Selecting a card creates a detail
 * view parented to the card, which is moved under a layout node at the next LateUpdate through the
 * OnNextFrame delegate. Choosing to use a card opens the slot selection dialogue, which hides the
 * collection and the top and bottom menus until OnSlotAssignmentCompleted closes it. Static flags
 * carry first-entry and officer-change state from one instance to the next.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using PlayerUnitsModule;
using PlayerCommandsModule;

/// <summary>
/// Pointer-down on the window itself is treated as a background tap, which dismisses the open card
/// detail.
/// </summary>
public class CardCollectionMenu : BaseWindow, IPointerDownHandler
{
	[Header("View Specific")]
	public ScrollRect MenuScrollRect;
	public RectTransform BottomFooter;

	[Header("Menu Buttons")]
	public Button CancelSelectionButton;
	public List<Button> ChangeDeckButtons;

	[Header("Card Grids")]
	public GridLayoutGroup OwnedCardsGrid;
	public GridLayoutGroup UnownedCardsGrid;

	[Header("Collection Record")]
	public TextMeshProUGUI CollectedCardsLabel;
	public TextMeshProUGUI NotCollectedCardsLabel;

	[Header("Average Cost Labels")]
	public TextMeshProUGUI AvgUnitCostLabel;
	public TextMeshProUGUI AvgCommandCostLabel;

	/// <summary>
	/// Deck slots are matched to cards by comparing each slot's CardSlotIndex with each card's
	/// BattleDeckPosition. A deck card whose position matches no slot is not shown.
	/// </summary>
	public List<CardSelectionSlot> UnitCardSelectionSlots;
	public List<CardSelectionSlot> CommandCardSelectionSlots;

	[Header("Misc")]
	public RectTransform CollectionContent;
	public RectTransform DynamicContentDivider;
	public VerticalLayoutGroup CollectionVerticalLayoutGroup;

	internal PlayerCard CurrentlySelectedUnitCard { get; set; }
	internal PlayerCommand CurrentlySelectedCommandCard { get; set; }
	/// <summary>
	/// False while RefreshCardCollection is rebuilding and true once it finishes. Scrolling is
	/// switched on from this value.
	/// </summary>
	internal bool HasRefreshed { get; private set; }
	private RectTransform _rectTransform;
	/// <summary>
	/// Captured in Awake from the authored layout. Scrolling above it snaps back to this position.
	/// </summary>
	private Vector2 _allowedContentTopAnchoredPosition = Vector2.zero;
	/// <summary>
	/// Only y is ever set, in PopulateUnownedCards, so x stays zero. RestrictContentPosition uses
	/// this as the lowest allowed scroll position.
	/// </summary>
	private Vector2 _allowedContentBottomAnchoredPosition = Vector2.zero;

	private float _staticContentHeight = 0f;
	/// <summary>
	/// Set after Start's first refresh. On first activation OnEnable runs before Start, so checking
	/// this flag there prevents a double rebuild.
	/// </summary>
	private bool _isInitailized = false;

	/// <summary>
	/// Distinct unit types the player holds, from both the deck and the collection. ClearCards
	/// empties it and every refresh rebuilds it; PopulateUnownedCards subtracts it from the full
	/// type list.
	/// </summary>
	private List<CharacterModule.CharacterManager.SquadTypes> _ownedUnitCardTypes = new List<CharacterModule.CharacterManager.SquadTypes>();
	/// <summary>
	/// Static, so it outlives this instance. It is false only until the first completed refresh,
	/// and while it is false deck slots are populated with their last flag set.
	/// </summary>
	internal static bool SessionFirstTimeEnterCompleted = false;

	private List<CommandModule.CommandManager.CommandTypes> _ownedCommandCardTypes = new List<CommandModule.CommandManager.CommandTypes>();

	/// <summary>
	/// One counter shared by owned units and commands. It names the grid objects and sets the row
	/// count used for the layout spacing.
	/// </summary>
	private int _ownedCardsCount = 0;

	private List<CharacterModule.CharacterManager.SquadTypes> _unownedUnitCardTypes = new List<CharacterModule.CharacterManager.SquadTypes>();
	private List<CommandModule.CommandManager.CommandTypes> _unownedCommandCardTypes = new List<CommandModule.CommandManager.CommandTypes>();

	/// <summary>
	/// Counts every unowned preview, units and commands together. It feeds the object names and the
	/// bottom scroll limit.
	/// </summary>
	private int _unownedCardsCount = 0;

	/// <summary>
	/// Static flag that is set outside this class. While it is true, the next deck population
	/// passes the same flag as on first entry; PopulateBattleDeckCards then clears it.
	/// </summary>
	internal static bool OfficerHasChanged = false;

	[Header("Officers")]
	public Button OfficerMenuButton;

	/// <summary>
	/// Raised when a card has been placed in a slot. InitializeMenu hooks HideSelectSlotDialogue to
	/// it.
	/// </summary>
	public Action OnSlotAssignmentCompleted;
	/// <summary>
	/// One-shot callbacks run in LateUpdate. Each handler added here removes itself when it runs.
	/// </summary>
	public Action OnNextFrame;
	public GameObject UnitCardPrefab, CommandCardPrefab, SelectedUnitCardPrefab, SelectedCommandCardPrefab, UnownedUnitCardPrefab, UnownedCommandCardPrefab, CardDeckSection, SelectSlotSection, SelectUnitLabel, SelectCommandLabel, SelectedCardStagingPoint, MaverickContent, KrugerContent, TincanContent;
	/// <summary>
	/// Covers for deck slots, shown while the slot dialogue is open; see ShowCardOverlays.
	/// </summary>
	public List<GameObject> UnitSlotOverlays = new List<GameObject>(), CommandSlotOverlays = new List<GameObject>();
	/// <summary>
	/// The officer content object currently shown, switched by ValidateActiveOfficer.
	/// </summary>
	private GameObject _currentContent;

	private void Awake()
	{
		_rectTransform = GetComponent<RectTransform>();
		// Read before any refresh moves the content, so it records the authored top position.
		_allowedContentTopAnchoredPosition = MenuScrollRect.content.anchoredPosition;
	}

	private void OnDisable()
	{
		// Clearing here means a detail view never survives the window being hidden.
		CardCollectionSelectedItem.ClearCurrentSelection();
	}

	private void OnEnable()
	{
		ValidateActiveOfficer();

		SetScrollingAvailability(false);

		// This is false on the first activation, and Start performs the first refresh instead.
		if (_isInitailized)
		{
			RefreshCardCollection();
		}
	}

	private void Start()
	{
		InitializeMenu();
	}

	private void LateUpdate()
	{
		// Checked every frame. Handlers unsubscribe during their own call, so this is empty on
		// most frames.
		if (OnNextFrame != null)
		{
			OnNextFrame();
		}
	}

	private void InitializeMenu()
	{
		// The first build happens before subscribing, so the events only drive later refreshes.
		// OnDestroy removes the handlers again.
		RefreshCardCollection();

		PlayerUnitsManager.RefreshNewUnitsIndicator += RefreshCardCollection;
		PlayerCommandsManager.RefreshNewCommandsIndicator += RefreshCardCollection;
		PlayerUnitsManager.OnBattleDeckLoaded += RefreshCardCollection;

		_isInitailized = true;

		OnSlotAssignmentCompleted += HideSelectSlotDialogue;
	}

	private void OnDestroy()
	{
		OnSlotAssignmentCompleted -= HideSelectSlotDialogue;

		PlayerUnitsManager.RefreshNewUnitsIndicator -= RefreshCardCollection;
		PlayerCommandsManager.RefreshNewCommandsIndicator -= RefreshCardCollection;
		PlayerUnitsManager.OnBattleDeckLoaded -= RefreshCardCollection;
	}

	public void OnPointerDown (PointerEventData eventData)
	{
		OnBackgroundTap();
	}

	private float GetScreenHeight()
	{
		// Falls back to pixel height when there is no canvas. Otherwise it returns the canvas rect
		// height in canvas units, which differs from pixels when the canvas scales.
		float screenHeight = (float)Screen.height;

		if (GUIManager.instance == null || GUIManager.instance.UICanvas == null)
		{
			return screenHeight;
		}

		RectTransform canvasRectTransform = GUIManager.instance.UICanvas.transform as RectTransform;
		screenHeight = canvasRectTransform.rect.height;

		return screenHeight;
	}

	public override void SendBackButtonClick()
	{
		if (GUIManager.instance != null)
		{
			GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
		}
	}

	public void RefreshCardCollection()
	{
		// Events that arrive while the window is hidden are dropped here; OnEnable refreshes when
		// the window returns.
		if (!gameObject.activeInHierarchy)
		{
			return;
		}

		// No rebuild happens while the purchase dialog is showing.
		if (GUIManager.instance != null && GUIManager.instance.IAPDialog != null && GUIManager.instance.IAPDialog.activeInHierarchy)
		{
			return;
		}

		HasRefreshed = false;

		// Closes any open slot dialogue first, which also scrolls to the top and shows the menus
		// again.
		ShowSelectSlotDialogue(false);

		ClearCards();

		// Order matters here. Deck and owned population fill the owned type lists, and
		// PopulateUnownedCards removes those types from all types; running it first would list
		// owned types as unowned.
		PopulateBattleDeckCards();
		PopulateOwnedCards();
		PopulateUnownedCards();

		// This counts distinct owned types, not card instances, so two cards of one squad type
		// count once.
		SetCollectionRecordLabel(_ownedUnitCardTypes.Count + _ownedCommandCardTypes.Count);

		CalculateAverageDeckCost();

		HasRefreshed = true;
		SetScrollingAvailability(HasRefreshed);

		if (TutorialManager.Instance != null)
		{
			// The officer button is disabled during the card collection first-time tutorial.
			SetOfficerMenuButtonInteractibilityState(TutorialManager.Instance.CurrentTutorialType != TutorialManager.TutorialType.FTUECardCollectionMenu);
		}

		// From here on, deck slots get a false last flag unless the officer has changed.
		if (!SessionFirstTimeEnterCompleted)
		{
			SessionFirstTimeEnterCompleted = true;
		}
	}

	/// <summary>
	/// Shows the detail view for a card sitting in a deck slot. It clears any previous detail and
	/// instantiates the unit or command detail prefab, depending on which card the item holds. It
	/// registers the view as the current selection and hides the use button, since the card is
	/// already in the deck. It then queues a reparent under CardDeckSection for the next
	/// LateUpdate. If the item holds neither kind of card, nothing is shown.
	/// </summary>
	internal void ShowBattleDeckSelectedCard(CardCollectionItem selectedCardCollectionItem)
	{
		if (selectedCardCollectionItem == null)
		{
			return;
		}

		if (SelectedUnitCardPrefab == null || SelectedCommandCardPrefab == null)
		{
			return;
		}

		CardCollectionSelectedItem.ClearCurrentSelection();

		GameObject go = null;

		if (selectedCardCollectionItem.CurrentPlayerCard != null)
		{
			go = (GameObject)Instantiate(SelectedUnitCardPrefab);
		}
		else if (selectedCardCollectionItem.CurrentPlayerCommand != null)
		{
			go = (GameObject)Instantiate(SelectedCommandCardPrefab);
		}

		if (go == null)
		{
			return;
		}

		// With worldPositionStays false the view takes the card's local placement; the later
		// reparent keeps that world position.
		go.transform.SetParent (selectedCardCollectionItem.transform, false);

		CardCollectionSelectedItem cardCollectionSelectedItem = go.GetComponent<CardCollectionSelectedItem>();

		CardCollectionSelectedItem.CurrentActiveSelectItem = cardCollectionSelectedItem;
		CardCollectionSelectedItem.SelectedCardCollectionItem = selectedCardCollectionItem;

		cardCollectionSelectedItem.ShowUseButton(false);

		if (selectedCardCollectionItem.CurrentPlayerCard != null)
		{
			cardCollectionSelectedItem.ShowUnit(selectedCardCollectionItem.CurrentPlayerCard, this);
		}
		else if (selectedCardCollectionItem.CurrentPlayerCommand != null)
		{
			cardCollectionSelectedItem.ShowCommand(selectedCardCollectionItem.CurrentPlayerCommand, this);
		}

		// Deferred, so the view first takes its position from the card and is then moved under the
		// deck section without moving on screen.
		OnNextFrame += SetSelectedCardAsChildToSelectionSlot;
	}

	/// <summary>
	/// Works like ShowBattleDeckSelectedCard for a card in the collection grid, with two
	/// differences. It looks up the officer the card type requires and shows the use button only
	/// when none is required or that officer is the active one. Its deferred reparent goes under
	/// DynamicContentDivider.
	/// </summary>
	internal void ShowCollectionSelectedCard(CardCollectionItem selectedCardCollectionItem)
	{
		if (selectedCardCollectionItem == null)
		{
			return;
		}

		if (SelectedUnitCardPrefab == null || SelectedCommandCardPrefab == null)
		{
			return;
		}

		CardCollectionSelectedItem.ClearCurrentSelection();

		GameObject go = null;

		Officer.OfficerType preconditionOfficer = Officer.OfficerType.NONE;

		if (selectedCardCollectionItem.CurrentPlayerCard != null)
		{
			preconditionOfficer = CharacterModule.CharacterManager.GetPreconditionOfficer(selectedCardCollectionItem.CurrentPlayerCard.Type);
			go = (GameObject)Instantiate(SelectedUnitCardPrefab);
		}
		else if (selectedCardCollectionItem.CurrentPlayerCommand != null)
		{
			preconditionOfficer = CommandModule.CommandManager.GetPreconditionOfficer(selectedCardCollectionItem.CurrentPlayerCommand.Type);
			go = (GameObject)Instantiate(SelectedCommandCardPrefab);
		}

		if (go == null)
		{
			return;
		}

		go.transform.SetParent (selectedCardCollectionItem.transform, false);

		CardCollectionSelectedItem cardCollectionSelectedItem = go.GetComponent<CardCollectionSelectedItem>();

		CardCollectionSelectedItem.CurrentActiveSelectItem = cardCollectionSelectedItem;
		CardCollectionSelectedItem.SelectedCardCollectionItem = selectedCardCollectionItem;

		// For example, a card requiring KRUGER while TINCAN is active gets no use button, while a
		// card requiring NONE always gets one.
		cardCollectionSelectedItem.ShowUseButton(preconditionOfficer == Officer.OfficerType.NONE || preconditionOfficer == ProfileManager.PlayersActiveOfficer);

		if (selectedCardCollectionItem.CurrentPlayerCard != null)
		{
			cardCollectionSelectedItem.ShowUnit(selectedCardCollectionItem.CurrentPlayerCard, this);
		}
		else if (selectedCardCollectionItem.CurrentPlayerCommand != null)
		{
			cardCollectionSelectedItem.ShowCommand(selectedCardCollectionItem.CurrentPlayerCommand, this);
		}

		OnNextFrame += SetSelectedCardAsChildToDynamicContent;
	}

	internal void SetSelectedCardAsChildToDynamicContent()
	{
		if (CardCollectionSelectedItem.CurrentActiveSelectItem != null && DynamicContentDivider != null)
		{
			// Single-argument SetParent keeps the world position, so the view stays where it was
			// drawn.
			CardCollectionSelectedItem.CurrentActiveSelectItem.transform.SetParent(DynamicContentDivider.transform);
		}

		// Removes itself so that it runs only once.
		OnNextFrame -= SetSelectedCardAsChildToDynamicContent;
	}

	internal void SetSelectedCardAsChildToSelectionSlot()
	{
		if (CardCollectionSelectedItem.CurrentActiveSelectItem != null && CardDeckSection != null)
		{
			// Single-argument SetParent keeps the world position of the view.
			CardCollectionSelectedItem.CurrentActiveSelectItem.transform.SetParent(CardDeckSection.transform);
		}

		OnNextFrame -= SetSelectedCardAsChildToSelectionSlot;

		// When the tutorial is waiting for this step, it is advanced once the view is in place.
		if (TutorialManager.Instance != null && TutorialManager.Instance.IsWaitingForInfoUpgradePress)
		{
			TutorialManager.Instance.AdvanceCurrentTutorial();

			return;
		}
	}

	internal CardCollectionItem TutorialCardItem
	{
		get;
		private set;
	}

	internal CardSelectionSlot TutorialTapCardSelectionSlot
	{
		get;
		private set;
	}

	/// <summary>
	/// Clears the references only while a tutorial is running; outside a tutorial they are left as
	/// they are.
	/// </summary>
	internal void TutorialClearTutorialItems()
	{
		if (TutorialManager.Instance == null || !TutorialManager.Instance.IsInTutorial())
		{
			return;
		}

		TutorialCardItem = null;
		TutorialTapCardSelectionSlot = null;
	}

	/// <summary>
	/// Finds the first deck slot, in list order, that holds a unit of the given type and returns
	/// that card's RectTransform. It also records the slot in TutorialTapCardSelectionSlot, which
	/// TutorialDisableNonTutorialCards reads to leave that one slot uncovered. When no slot matches
	/// it returns null and leaves any previously recorded slot in place.
	/// </summary>
	internal RectTransform GetUnitCardRectTransform(CharacterModule.CharacterManager.SquadTypes squadType)
	{
		if (UnitCardSelectionSlots == null)
		{
			return null;
		}

		for (int i = 0; i < UnitCardSelectionSlots.Count; ++i)
		{
			CardSelectionSlot cardSelectionSlot = UnitCardSelectionSlots[i];

			if (cardSelectionSlot == null)
			{
				continue;
			}

			CardCollectionItem cardCollectionItem = cardSelectionSlot.TutorialGetCardCollectionItem();

			if (cardCollectionItem == null)
			{
				continue;
			}

			PlayerCard playerCard = cardCollectionItem.CurrentPlayerCard;

			if (playerCard == null)
			{
				continue;
			}

			if (playerCard.Type == squadType)
			{
				TutorialTapCardSelectionSlot = cardSelectionSlot;

				return cardCollectionItem.transform as RectTransform;
			}
		}

		return null;
	}

	/// <summary>
	/// Covers and disables every card in the owned grid, then covers every deck slot except
	/// TutorialTapCardSelectionSlot. If no slot has been recorded, all slots are covered.
	/// </summary>
	internal void TutorialDisableNonTutorialCards()
	{
		if (OwnedCardsGrid == null)
		{
			return;
		}

		if (UnitCardSelectionSlots == null || CommandCardSelectionSlots == null)
		{
			return;
		}

		for (int i = 0; i < OwnedCardsGrid.transform.childCount; ++i)
		{
			CardCollectionItem cardCollectionItem = OwnedCardsGrid.transform.GetChild(i).GetComponent<CardCollectionItem>();

			if (cardCollectionItem == null)
			{
				continue;
			}

			cardCollectionItem.ShowAllOverlays(true);

			cardCollectionItem.SetCardButtonEnabledState(false);
		}

		for (int i = 0; i < UnitCardSelectionSlots.Count; ++i)
		{
			CardSelectionSlot cardSelectionSlot = UnitCardSelectionSlots[i];

			if (cardSelectionSlot == null)
			{
				continue;
			}

			cardSelectionSlot.ShowCardOverlays(TutorialTapCardSelectionSlot != cardSelectionSlot);
		}

		for (int i = 0; i < CommandCardSelectionSlots.Count; ++i)
		{
			CardSelectionSlot cardSelectionSlot = CommandCardSelectionSlots[i];

			if (cardSelectionSlot == null)
			{
				continue;
			}

			cardSelectionSlot.ShowCardOverlays(TutorialTapCardSelectionSlot != cardSelectionSlot);
		}
	}

	/// <summary>
	/// Drops the selected collection card, then closes the dialogue.
	/// </summary>
	public void OnPressCancel()
	{
		CardCollectionItem.CurrentlySelectedCollectionCardItem = null;

		ShowSelectSlotDialogue (false);
	}

	/// <summary>
	/// Switches between the collection view and the slot selection dialogue. Passing true hides the
	/// collection content and the top and bottom menus, locks scrolling, stages a copy of the
	/// selected card and covers the slots of the other card kind; false reverses this. Either way
	/// the content scrolls to the top and the cancel button is made interactable. Opening requires
	/// CardCollectionItem.CurrentlySelectedCollectionCardItem to be set, because ShowSelectedCard
	/// reads it.
	/// </summary>
	internal void ShowSelectSlotDialogue(bool visible)
	{
		CardCollectionItem cardCollectionItem = CardCollectionItem.CurrentlySelectedCollectionCardItem;

		ScrollContentToTop();
		SetScrollingAvailability(!visible);

		SetCancelButtonInteractibilityState(true);

		if (CollectionContent != null)
		{
			ToolKit.SetActive(CollectionContent.gameObject, !visible);
		}

		GUIManager.instance.ShowBottomMenu(!visible);
		GUIManager.instance.ShowTopMenu(!visible);
			
		ToolKit.SetActive (SelectSlotSection,  visible);

		if (visible)
		{
			ShowSelectedCard();
		}

		ShowCardOverlays(visible);
	}

	internal void SetCancelButtonInteractibilityState(bool state)
	{
		if (CancelSelectionButton != null && CancelSelectionButton.interactable != state)
		{
			CancelSelectionButton.interactable = state;
		}
	}

	internal void HideSelectSlotDialogue()
	{
		// The casts test whether the Unity objects exist, so the sound plays only when both the
		// manager and the clip are present.
		if ((bool)AudioManager.instance && (bool)AudioManager.instance.cardUsed)
			AudioManager.instance.PlayOneShot(AudioManager.instance.cardUsed);
		ShowSelectSlotDialogue(false);
	}

	/// <summary>
	/// Uses activeInHierarchy, so this is false whenever a parent of the section is inactive.
	/// </summary>
	bool SelectSlotDialogueIsOpen(){
		if (SelectSlotSection == null)
			return false;
		return SelectSlotSection.activeInHierarchy;
	}

	/// <summary>
	/// Replaces whatever is staged with a fresh non-interactive card for the current selection and
	/// shows the label for its kind. If the item holds both a unit and a command, the unit is
	/// shown.
	/// </summary>
	void ShowSelectedCard()
	{
		if (SelectedCardStagingPoint == null)
		{
			return;
		}

		// Destroy takes effect at the end of the frame, so the old card stays beside the new one
		// until then.
		DestroyExistingCardInSelectSlotDialogue();

		PlayerUnitsModule.PlayerCard playerCard = CardCollectionItem.CurrentlySelectedCollectionCardItem.CurrentPlayerCard;
		PlayerCommandsModule.PlayerCommand playerCommand = CardCollectionItem.CurrentlySelectedCollectionCardItem.CurrentPlayerCommand;

		ToolKit.SetActive(SelectUnitLabel, playerCard != null);
		ToolKit.SetActive(SelectCommandLabel, playerCommand != null);

		if (playerCard != null)
		{
			GameObject go = (GameObject)Instantiate (UnitCardPrefab);
			CardCollectionItem cardCollectionItem = go.GetComponent<CardCollectionItem>();

			if (cardCollectionItem != null)
			{
				cardCollectionItem.ShowUnit (playerCard.Id, this);
				cardCollectionItem.SetCardButtonEnabledState(false);
			}

			go.name = "Selected_Unit";

			go.transform.SetParent (SelectedCardStagingPoint.transform, false);
		}
		else
		if (playerCommand != null)
		{
			GameObject go = (GameObject)Instantiate (CommandCardPrefab);
			CardCollectionItem cardCollectionItem = go.GetComponent<CardCollectionItem>();

			if (cardCollectionItem != null)
			{
				cardCollectionItem.SetCardButtonEnabledState(false);
				cardCollectionItem.ShowCommand (playerCommand.Id, this);
			}

			go.name = "Selected_Command";

			go.transform.SetParent (SelectedCardStagingPoint.transform, false);
		}
	}

	/// <summary>
	/// With visible true, only the slots of the other kind are covered: selecting a unit card
	/// leaves the unit slots bare and covers the command slots, and a command does the reverse.
	/// With no selection, both kinds are covered. With visible false, all covers are removed.
	/// </summary>
	private void ShowCardOverlays(bool visible)
	{
		if (UnitSlotOverlays == null || CommandSlotOverlays == null)
		{
			return;
		}

		bool showUnitOverlays = visible;
		bool showCommandOverlays = visible;

		if (CardCollectionItem.CurrentlySelectedCollectionCardItem != null)
		{
			PlayerCard playerCard = CardCollectionItem.CurrentlySelectedCollectionCardItem.CurrentPlayerCard;
			PlayerCommand playerCommand = CardCollectionItem.CurrentlySelectedCollectionCardItem.CurrentPlayerCommand;

			if (playerCard != null)
			{
				showUnitOverlays = false;
			}
			else
			if (playerCommand != null)
			{
				showCommandOverlays = false;
			}
		}

		for (int i = 0; i < UnitSlotOverlays.Count; ++i)
		{
			GameObject go = UnitSlotOverlays[i];

			if (go == null)
			{
				continue;
			}

			ToolKit.SetActive(go, showUnitOverlays);
		}

		for (int i = 0; i < CommandSlotOverlays.Count; ++i)
		{
			GameObject go = CommandSlotOverlays[i];

			if (go == null)
			{
				continue;
			}

			ToolKit.SetActive(go, showCommandOverlays);
		}
	}

	private void DestroyExistingCardInSelectSlotDialogue()
	{
		if (SelectedCardStagingPoint == null)
		{
			return;
		}

		// Destroy is deferred, so childCount does not shrink during the loop and every child is
		// reached.
		for (int i = 0; i < SelectedCardStagingPoint.transform.childCount; ++i)
		{
			Transform childTransform = SelectedCardStagingPoint.transform.GetChild(i);

			Destroy(childTransform.gameObject);
		}
	}

	/// <summary>
	/// Copies the non-null deck entries. Then, for each slot, it places every card whose
	/// BattleDeckPosition equals the slot's CardSlotIndex and records that card's type as owned.
	/// The last argument is true on the session's first refresh or after an officer change.
	/// </summary>
	private void PopulateBattleDeckCards()
	{
		List<PlayerCard> battleDeckUnits = new List<PlayerCard>();
		List<PlayerCommand> battleDeckComands = new List<PlayerCommand>();

		for (int i = 0; i < PlayerUnitsManager.PlayerBattleDeckUnits.Count; ++i)
		{
			PlayerCard playerCard = PlayerUnitsManager.PlayerBattleDeckUnits[i];

			if (playerCard == null)
			{
				continue;
			}

			battleDeckUnits.Add(playerCard);
		}

		for (int i = 0; i < PlayerCommandsManager.PlayerBattleDeckCommands.Count; ++i)
		{
			PlayerCommand playerCommand = PlayerCommandsManager.PlayerBattleDeckCommands[i];

			if (playerCommand == null)
			{
				continue;
			}

			battleDeckComands.Add(playerCommand);
		}

		foreach (CardSelectionSlot slot in UnitCardSelectionSlots)
		{
			foreach (PlayerCard unit in battleDeckUnits)
			{
				if (slot.CardSlotIndex == unit.BattleDeckPosition)
				{
					slot.PopulateSlotUnitCard(unit, this, true, !SessionFirstTimeEnterCompleted || OfficerHasChanged);

					if (!_ownedUnitCardTypes.Contains(unit.Type))
					{
						_ownedUnitCardTypes.Add(unit.Type);
					}
				}
			}
		}

		foreach (CardSelectionSlot slot in CommandCardSelectionSlots)
		{
			foreach (PlayerCommand command in battleDeckComands)
			{
				if (slot.CardSlotIndex == command.BattleDeckPosition)
				{
					slot.PopulateSlotCommandCard(command, this, true, !SessionFirstTimeEnterCompleted || OfficerHasChanged);

					if (!_ownedCommandCardTypes.Contains(command.Type))
					{
						_ownedCommandCardTypes.Add(command.Type);
					}
				}
			}
		}

		// The flag is consumed here, so an officer change affects only one refresh.
		if (OfficerHasChanged)
		{
			OfficerHasChanged = false;
		}
	}

	/// <summary>
	/// Fills the owned grid with every unit and every command that is not in the deck, in manager
	/// list order, with units first.
	/// </summary>
	private void PopulateOwnedCards()
	{
		if (OwnedCardsGrid == null || UnitCardPrefab == null || CommandCardPrefab == null)
		{
			return;
		}

		_ownedCardsCount = 0;
	
		for (int i = 0; i < PlayerUnitsManager._playerunits.Count; ++i)
		{
			PlayerCard card = PlayerUnitsManager._playerunits[i];

			// A position of 0 or more means the card is in the deck and appears in a slot instead.
			if (card.BattleDeckPosition >= 0)
			{
				continue;
			}

			GameObject go = (GameObject)Instantiate (UnitCardPrefab);
			CardCollectionItem cardCollectionItem = go.GetComponent<CardCollectionItem>();

			cardCollectionItem.ShowUnit (card.Id, this);

			Officer.OfficerType officerType = CharacterModule.CharacterManager.GetPreconditionOfficer(card.Type);

			// The card is covered when it requires an officer other than the active one.
			if (officerType != Officer.OfficerType.NONE && ProfileManager.PlayersActiveOfficer != officerType)
			{
				cardCollectionItem.ShowAllOverlays(true);
			}

			// Names are zero-padded from one shared counter; for example, the fourth owned card
			// overall becomes 0003_Unit or 0003_Command.
			go.name = _ownedCardsCount.ToString("0000") + "_Unit";
			go.transform.SetParent (OwnedCardsGrid.transform, false);

			if (!_ownedUnitCardTypes.Contains(card.Type))
			{
				_ownedUnitCardTypes.Add(card.Type);
			}

			++_ownedCardsCount;
		}

		for (int i = 0; i < PlayerCommandsManager._playercommands.Count; ++i)
		{
			PlayerCommand command = PlayerCommandsManager._playercommands[i];

			if (command.BattleDeckPosition >= 0)
			{
				continue;
			}

			GameObject go = (GameObject)Instantiate (CommandCardPrefab);
			CardCollectionItem cardCollectionItem = go.GetComponent<CardCollectionItem>();

			cardCollectionItem.ShowCommand (command.Id, this);

			go.name = _ownedCardsCount.ToString("0000") + "_Command";
			go.transform.SetParent (OwnedCardsGrid.transform, false);

			if (!_ownedCommandCardTypes.Contains(command.Type))
			{
				_ownedCommandCardTypes.Add(command.Type);
			}

			++_ownedCardsCount;
		}

		if (CollectionVerticalLayoutGroup != null)
		{
			// The spacing grows by one owned-grid row for each full four cards. With 9 owned
			// cards, a cell height of 200 and row spacing of 20, it is 220 × 2 = 440.
			CollectionVerticalLayoutGroup.spacing = (OwnedCardsGrid.cellSize.y + OwnedCardsGrid.spacing.y) * Math.Max(0, Mathf.FloorToInt((float)_ownedCardsCount / 4));
		}
	}

	/// <summary>
	/// Builds preview cards for types the player has none of. It takes enum names at positions 1
	/// through 23 for units and 1 through 18 for commands, and drops value 0, plus CARD_SQUAD for
	/// units. It then removes owned types, creates the previews and orders them in the grid.
	/// </summary>
	private void PopulateUnownedCards()
	{
		if (UnownedCommandCardPrefab == null || UnownedUnitCardPrefab == null)
		{
			return;
		}

		if (UnownedCardsGrid == null)
		{
			return;
		}

		string[] unitCardEntries = Enum.GetNames(typeof(CharacterModule.CharacterManager.SquadTypes));
		string[] commandCardEntries = Enum.GetNames(typeof(CommandModule.CommandManager.CommandTypes));

		for (int i = 0; i < unitCardEntries.Length; ++i)
		{
			if (i == 0 || i >= 24)
			{
				//skip header/null entry
				continue;
			}

			CharacterModule.CharacterManager.SquadTypes squadType = CharacterModule.CharacterManager.SquadTypes.NONE;

			bool couldParse = ToolKit.TryParseEnum<CharacterModule.CharacterManager.SquadTypes>(ref squadType, unitCardEntries[i]);

			if (!couldParse)
			{
				continue;
			}

			if (squadType == 0 || squadType == CharacterModule.CharacterManager.SquadTypes.CARD_SQUAD)
			{
				continue;
			}

			_unownedUnitCardTypes.Add(squadType);
		}

		// Walks backwards so that removing an entry does not shift entries still to be visited.
		for (int i = _unownedUnitCardTypes.Count - 1; i >= 0; --i)
		{
			CharacterModule.CharacterManager.SquadTypes type = _unownedUnitCardTypes[i];

			if (_ownedUnitCardTypes.Contains(type))
			{
				_unownedUnitCardTypes.Remove(type);

				continue;
			}
		}

		for (int i = 0; i < commandCardEntries.Length; ++i)
		{
			if (i == 0 || i >= 19)
			{
				continue;
			}

			CommandModule.CommandManager.CommandTypes commandType = CommandModule.CommandManager.CommandTypes.NONE;

			bool couldParse = ToolKit.TryParseEnum<CommandModule.CommandManager.CommandTypes>(ref commandType, commandCardEntries[i]);

			if (!couldParse)
			{
				continue;
			}

			if (commandType == 0)
			{
				continue;
			}

			_unownedCommandCardTypes.Add(commandType);
		}

		for (int i = _unownedCommandCardTypes.Count - 1; i >= 0; --i)
		{
			CommandModule.CommandManager.CommandTypes type = _unownedCommandCardTypes[i];

			if (_ownedCommandCardTypes.Contains(type))
			{
				_unownedCommandCardTypes.Remove(type);

				continue;
			}
		}

		_unownedCardsCount = 0;

		// Previews are split by IsNotFound so that each group can be sorted separately by
		// UnlockLevel.
		List<CardCollectionItemPreview> notFoundCardItems = new List<CardCollectionItemPreview>();
		List<CardCollectionItemPreview> unfoundCardItems = new List<CardCollectionItemPreview>();

		for (int i = 0; i < _unownedUnitCardTypes.Count; ++i)
		{
			GameObject go = (GameObject)Instantiate (UnownedUnitCardPrefab);
			CardCollectionItemPreview cardCollectionItemPreview = go.GetComponent<CardCollectionItemPreview>();

			cardCollectionItemPreview.ShowUnitPreview (_unownedUnitCardTypes[i]);

			go.name = _unownedCardsCount.ToString("0000") + "_Unowned_Unit";
			go.transform.SetParent (UnownedCardsGrid.transform, false);

			if (cardCollectionItemPreview.IsNotFound)
			{
				notFoundCardItems.Add(cardCollectionItemPreview);
			}
			else
			{
				unfoundCardItems.Add(cardCollectionItemPreview);
			}

			++_unownedCardsCount;
		}

		// siblingIndex keeps counting across both groups and on into the commands. The final grid
		// order is units with IsNotFound, then other units, then commands with IsNotFound, then
		// other commands, each by ascending UnlockLevel. OrderBy is stable, so cards with equal
		// levels keep their creation order.
		int siblingIndex = 0;
		List<CardCollectionItemPreview> unownedNotFoundUnitCardList = notFoundCardItems;

		foreach (CardCollectionItemPreview cardCollectionItemPreview in unownedNotFoundUnitCardList.OrderBy(t => t.UnlockLevel))
		{
			cardCollectionItemPreview.transform.SetSiblingIndex(siblingIndex);
			++siblingIndex;
		}

		List<CardCollectionItemPreview> unownedUnfoundUnitCardList = unfoundCardItems;

		foreach (CardCollectionItemPreview cardCollectionItemPreview in unownedUnfoundUnitCardList.OrderBy(t => t.UnlockLevel))
		{
			cardCollectionItemPreview.transform.SetSiblingIndex(siblingIndex);
			++siblingIndex;
		}

		// The lists are reused for the commands after clearing.
		notFoundCardItems.Clear();
		unfoundCardItems.Clear();

		for (int i = 0; i < _unownedCommandCardTypes.Count; ++i)
		{
			GameObject go = (GameObject)Instantiate (UnownedCommandCardPrefab);
			CardCollectionItemPreview cardCollectionItemPreview = go.GetComponent<CardCollectionItemPreview>();

			cardCollectionItemPreview.ShowCommandPreview (_unownedCommandCardTypes[i]);

			go.name = _unownedCardsCount.ToString("0000") + "_Unowned_Command";
			go.transform.SetParent (UnownedCardsGrid.transform, false);

			if (cardCollectionItemPreview.IsNotFound)
			{
				notFoundCardItems.Add(cardCollectionItemPreview);
			}
			else
			{
				unfoundCardItems.Add(cardCollectionItemPreview);
			}

			++_unownedCardsCount;
		}

		List<CardCollectionItemPreview> unownedNotFoundCommandCardList = notFoundCardItems;

		foreach (CardCollectionItemPreview cardCollectionItemPreview in unownedNotFoundCommandCardList.OrderBy(t => t.UnlockLevel))
		{
			cardCollectionItemPreview.transform.SetSiblingIndex(siblingIndex);
			++siblingIndex;
		}

		List<CardCollectionItemPreview> unownedUnfoundCommandCardList = unfoundCardItems;

		foreach (CardCollectionItemPreview cardCollectionItemPreview in unownedUnfoundCommandCardList.OrderBy(t => t.UnlockLevel))
		{
			cardCollectionItemPreview.transform.SetSiblingIndex(siblingIndex);
			++siblingIndex;
		}

		notFoundCardItems.Clear();
		unfoundCardItems.Clear();

		// Lowest allowed scroll position. It counts owned rows by full fours, plus unowned rows by
		// full fours, plus 3 extra rows when a partial unowned row exists or 2 otherwise. For
		// example, with 9 owned and 10 unowned cards and cells 200 high with 20 spacing in both
		// grids: 220 × 2 + 220 × (2 + 3) = 1540.
		_allowedContentBottomAnchoredPosition.y = (OwnedCardsGrid.cellSize.y + OwnedCardsGrid.spacing.y) * Math.Max(0, Mathf.FloorToInt((float)_ownedCardsCount / 4)) + (UnownedCardsGrid.cellSize.y + UnownedCardsGrid.spacing.y) * Math.Max(0, Mathf.FloorToInt((float)_unownedCardsCount / 4) + (((_unownedCardsCount % 4) > 0) ? 3 : 2));

	}

	/// <summary>
	/// Clamps the scroll content between the top and bottom positions. The parameter is ignored and
	/// the position is read from the content itself. Going past either end snaps the whole anchored
	/// position, x included, to that end.
	/// </summary>
	public void RestrictContentPosition(Vector2 changedPosition)
	{
		Vector2 currentContentPosition = MenuScrollRect.content.anchoredPosition;

		if (currentContentPosition.y < 0)
		{
			MenuScrollRect.content.anchoredPosition = _allowedContentTopAnchoredPosition;
		}

		if (MenuScrollRect.content.anchoredPosition.y > _allowedContentBottomAnchoredPosition.y)
		{
			MenuScrollRect.content.anchoredPosition = _allowedContentBottomAnchoredPosition;
		}
	}

	private void ScrollContentToTop()
	{
		if (MenuScrollRect == null || MenuScrollRect.content == null)
		{
			return;
		}

		MenuScrollRect.content.anchoredPosition = _allowedContentTopAnchoredPosition;
	}

	/// <summary>
	/// Writes only when the value changes.
	/// </summary>
	private void SetScrollingAvailability(bool state)
	{
		if (MenuScrollRect == null)
		{
			return;
		}

		if (MenuScrollRect.vertical != state)
		{
			MenuScrollRect.vertical = state;
		}
	}

	/// <summary>
	/// Destroys the card objects and empties the type lists that the populate methods refill.
	/// </summary>
	private void ClearCards()
	{
		ClearBattleDeckCards();
		ClearOwnedCards();
		ClearUnownedCards();

		_ownedUnitCardTypes.Clear();
		_ownedCommandCardTypes.Clear();

		_unownedUnitCardTypes.Clear();
		_unownedCommandCardTypes.Clear();
	}

	private void ClearBattleDeckCards()
	{
		foreach (CardSelectionSlot card in UnitCardSelectionSlots)
		{
			card.ClearSlot();
		}

		foreach (CardSelectionSlot card in CommandCardSelectionSlots)
		{
			card.ClearSlot();
		}
	}

	private void ClearOwnedCards()
	{
		if (OwnedCardsGrid == null)
		{
			return;
		}

		for (int i = 0; i < OwnedCardsGrid.transform.childCount; ++i)
		{
			Transform childTransform = OwnedCardsGrid.transform.GetChild (i);

			Destroy (childTransform.gameObject);
		}
	}

	private void ClearUnownedCards()
	{
		if (UnownedCardsGrid == null)
		{
			return;
		}

		for (int i = 0; i < UnownedCardsGrid.transform.childCount; ++i)
		{
			Transform childTransform = UnownedCardsGrid.transform.GetChild (i);

			Destroy (childTransform.gameObject);
		}
	}

	/// <summary>
	/// The label text is the localized prefix, a space, then the average to one decimal; for
	/// example, a total cost of 13 over 3 cards shows 4.3.
	/// </summary>
	private void CalculateAverageDeckCost()
	{
		if (AvgUnitCostLabel != null)
		{
			AvgUnitCostLabel.text = I2.Loc.ScriptLocalization.Get("MoW/AVERAGE_SPAWN_COST") + " " + SelectedSquadAverageSupplyCost().ToString("F1");
		}

		if (AvgCommandCostLabel != null)
		{
			AvgCommandCostLabel.text = I2.Loc.ScriptLocalization.Get("MoW/AVERAGE_COMMAND_COST") + " " + SelectedCommandsAverageSupplyCost().ToString("F1");
		}
	}

	/// <summary>
	/// Averages the deploy cost, looked up by squad type, over units whose BattleDeckPosition is 0
	/// or more, which are the deck units.
	/// </summary>
	private float SelectedSquadAverageSupplyCost()
	{
		float totalSupplyCost = 0.0f;
		int unitCount = 0;

		foreach (var item in PlayerUnitsManager._playerunits)
		{
			if (item.BattleDeckPosition > -1)
			{
				totalSupplyCost += CharacterModule.CharacterManager.GetDeployCost(item.Type);
				++unitCount;
			}
		}

		// This is float division. With no deck units, the average shown is 0.
		return unitCount > 0 ? totalSupplyCost / unitCount : 0.0f;
	}

	/// <summary>
	/// Same as for units, but each cost comes from the stats for the command's type and level.
	/// </summary>
	private float SelectedCommandsAverageSupplyCost()
	{
		float totalSupplyCost = 0.0f;
		int unitCount = 0;

		foreach (var item in PlayerCommandsManager._playercommands)
		{
			if (item.BattleDeckPosition > -1)
			{
				CommandModule.CommandStat commandStat = CommandModule.CommandManager.GetCommandStats(item.Type, item.Level);

				if (commandStat == null)
				{
					continue;
				}

				totalSupplyCost += commandStat.DeployCost;
				++unitCount;
			}
		}

		// Commands whose stats are missing are left out of both the sum and the count. With none
		// counted, the average shown is 0.
		return unitCount > 0 ? totalSupplyCost / unitCount : 0.0f;
	}

	/// <summary>
	/// Clears the new flag on every unit locally, then reports all their ids in one request.
	/// Nothing is sent when no unit was new or there is no request manager.
	/// </summary>
	private void DisableNewUnitIndicators()
	{
		if (NetworkRequestManager.Instance == null)
		{
			return;
		}

		List<string> playerUnitIds = new List<string>();

		foreach (var item in PlayerUnitsManager._playerunits)
		{
			if (item._new)
			{
				playerUnitIds.Add(item.Id);

				item._new = false;
			}
		}

		if (playerUnitIds.Count > 0)
		{
			PlayerUnitsModuleRequests.MarkPlayerUnitsViewed(NetworkRequestManager.Instance, playerUnitIds, OnMarkPlayerUnitsViewedResponse);
		}
	}

	/// <summary>
	/// Raises the static refresh event; this menu handles that event with RefreshCardCollection, so
	/// the menu rebuilds.
	/// </summary>
	private void OnMarkPlayerUnitsViewedResponse (string response)
	{
		if (PlayerUnitsManager.RefreshNewUnitsIndicator != null)
		{
			PlayerUnitsManager.RefreshNewUnitsIndicator();
		}
	}

	/// <summary>
	/// Does the same for commands as DisableNewUnitIndicators does for units.
	/// </summary>
	private void DisableNewCommandIndicators()
	{
		if (NetworkRequestManager.Instance == null)
		{
			return;
		}

		List<string> playerCommandIds = new List<string>();

		foreach (var item in PlayerCommandsManager._playercommands)
		{
			if (item.New)
			{
				playerCommandIds.Add(item.Id);

				item.New = false;
			}
		}

		if (playerCommandIds.Count > 0)
		{
			PlayerCommandsModuleRequests.MarkPlayerCommandsViewed(NetworkRequestManager.Instance, playerCommandIds, OnMarkPlayerCommandsViewedResponse);
		}
	}

	/// <summary>
	/// Like DisableNewCommandIndicators, but only for commands of the given type.
	/// </summary>
	public void DisableNewCommandIndicator(CommandModule.CommandManager.CommandTypes type)
	{
		if (NetworkRequestManager.Instance == null)
		{
			return;
		}

		List<string> playerCommandIds = new List<string>();

		foreach (var item in PlayerCommandsManager._playercommands)
		{
			if (item.Type == type)
			{
				if (item.New)
				{
					playerCommandIds.Add(item.Id);

					item.New = false;
				}
			}
		}

		if (playerCommandIds.Count > 0)
		{
			PlayerCommandsModuleRequests.MarkPlayerCommandsViewed(NetworkRequestManager.Instance, playerCommandIds, OnMarkPlayerCommandsViewedResponse);
		}
	}

	/// <summary>
	/// Like DisableNewUnitIndicators, but only for units of the given type.
	/// </summary>
	public void DisableNewUnitIndicator(CharacterModule.CharacterManager.SquadTypes type)
	{
		if (NetworkRequestManager.Instance == null)
		{
			return;
		}

		List<string> playerUnitIds = new List<string>();

		foreach (var item in PlayerUnitsManager._playerunits)
		{
			if (item.Type == type)
			{
				if (item._new)
				{
					playerUnitIds.Add(item.Id);

					item._new = false;
				}
			}
		}

		if (playerUnitIds.Count > 0)
		{
			PlayerUnitsModuleRequests.MarkPlayerUnitsViewed(NetworkRequestManager.Instance, playerUnitIds, OnMarkPlayerUnitsViewedResponse);
		}
	}

	/// <summary>
	/// Raises the command refresh event, which rebuilds this menu through RefreshCardCollection.
	/// </summary>
	private void OnMarkPlayerCommandsViewedResponse (string response)
	{
		if (PlayerCommandsManager.RefreshNewCommandsIndicator != null)
		{
			PlayerCommandsManager.RefreshNewCommandsIndicator();
		}
	}

	/// <summary>
	/// Ignored during the card collection first-time tutorial so that the tutorial's selection
	/// stays up.
	/// </summary>
	public void OnBackgroundTap()
	{
		if (TutorialManager.Instance != null && TutorialManager.Instance.CurrentTutorialType == TutorialManager.TutorialType.FTUECardCollectionMenu)
		{
			return;
		}

		CardCollectionSelectedItem.ClearCurrentSelection();
	}

	/// <summary>
	/// Returns the first slot in list order that is not occupied, or null when all are occupied.
	/// </summary>
	internal CardSelectionSlot GetFirstUnoccupiedUnitSlot()
	{
		foreach (CardSelectionSlot cardSelectionSlotMenuItem in UnitCardSelectionSlots)
		{
			if (cardSelectionSlotMenuItem.SlotIsOccupied == false)
			{
				return cardSelectionSlotMenuItem;
			}
		}

		return null;
	}

	internal CardSelectionSlot GetFirstUnoccupiedCommandSlot()
	{
		foreach (CardSelectionSlot cardSelectionSlotMenuItem in CommandCardSelectionSlots)
		{
			if (cardSelectionSlotMenuItem.SlotIsOccupied == false)
			{
				return cardSelectionSlotMenuItem;
			}
		}

		return null;
	}

	/// <summary>
	/// True when no slot is free, which includes an empty slot list. HasEnoughUnitCards gives the
	/// same result.
	/// </summary>
	internal bool IsUnitDeckFull()
	{
		foreach (CardSelectionSlot cardSelectionSlotMenuItem in UnitCardSelectionSlots)
		{
			if (cardSelectionSlotMenuItem.SlotIsOccupied == false)
			{
				return false;
			}
		}

		return true;
	}

	internal bool IsCommandDeckFull()
	{
		foreach (CardSelectionSlot cardSelectionSlotMenuItem in CommandCardSelectionSlots)
		{
			if (cardSelectionSlotMenuItem.SlotIsOccupied == false)
			{
				return false;
			}
		}

		return true;
	}

	internal bool HasEnoughUnitCards()
	{
		foreach (CardSelectionSlot cardSelectionSlotMenuItem in UnitCardSelectionSlots)
		{
			if (cardSelectionSlotMenuItem.SlotIsOccupied == false)
			{
				return false;
			}
		}

		return true;
	}

	internal bool HasEnoughCommandCards()
	{
		foreach (CardSelectionSlot cardSelectionSlotMenuItem in CommandCardSelectionSlots)
		{
			if (cardSelectionSlotMenuItem.SlotIsOccupied == false)
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// The total counts unit enum names at positions 1 through 23 that parse and are not
	/// CARD_SQUAD, plus every command name at positions 1 through 18 without parsing. owned is the
	/// number of distinct owned types, and the second label shows the total minus that. Example: 20
	/// counted units and 18 commands give 38, and with 12 owned types the labels get 12 of 38 and
	/// 26 of 38.
	/// </summary>
	private void SetCollectionRecordLabel(int owned)
	{
		if (CollectedCardsLabel == null || NotCollectedCardsLabel == null)
		{
			return;
		}

		int totalCardCount = 0;
		int startingUnitsIdx = 0;
		int maxUnitsIdx = 24;
		string[] allUnits = Enum.GetNames(typeof(CharacterModule.CharacterManager.SquadTypes));

		CharacterModule.CharacterManager.SquadTypes squadType = CharacterModule.CharacterManager.SquadTypes.NONE;

		for (int i = 0; i < allUnits.Length; ++i)
		{
			if (i <= startingUnitsIdx || i >= maxUnitsIdx)
			{
				continue;
			}
			else
			{
				bool couldParse = ToolKit.TryParseEnum<CharacterModule.CharacterManager.SquadTypes>(ref squadType, allUnits[i]);

				if (!couldParse)
				{
					continue;
				}
				else if (squadType == CharacterModule.CharacterManager.SquadTypes.CARD_SQUAD)
				{
					continue;
				}

				++totalCardCount;
			}
		}

		int startingCommandIdx = 0;
		int maxCommandsIdx = 19;
		string[] allCommands = Enum.GetNames(typeof(CommandModule.CommandManager.CommandTypes));

		for (int i = 0; i < allCommands.Length; ++i)
		{
			if (i <= startingCommandIdx || i >= maxCommandsIdx)
			{
				continue;
			}

			++totalCardCount;
		}

		CollectedCardsLabel.text = string.Format(I2.Loc.ScriptLocalization.Get("MoW/OWNED_2PARM"), owned, totalCardCount);
		NotCollectedCardsLabel.text = string.Format(I2.Loc.ScriptLocalization.Get("MoW/CARDS_NOT_FOUND"), totalCardCount - owned, totalCardCount);
	}

	/// <summary>
	/// Null until ValidateActiveOfficer first runs, which happens on enable.
	/// </summary>
	Officer.OfficerType? CurrentOfficer { get; set; }

	/// <summary>
	/// Validates the active officer.
	/// </summary>
	void ValidateActiveOfficer() {
		// CurrentOfficer ends up equal to the active officer in either case.
		if ((CurrentOfficer == null) ||
		    (CurrentOfficer != ProfileManager.PlayersActiveOfficer)) {
			CurrentOfficer = ProfileManager.PlayersActiveOfficer;
		}

		// Hides the previously shown officer content before the new one is picked.
		ToolKit.SetActive (_currentContent, false);

		if (CurrentOfficer != null) {
			switch (CurrentOfficer) {
			case Officer.OfficerType.NONE:
				// No officer precondition required; do nothing
				break;
			case Officer.OfficerType.JACK_MAVERICK:
				_currentContent = MaverickContent;
				break;
			case Officer.OfficerType.KRUGER:
				_currentContent = KrugerContent;
				break;
			case Officer.OfficerType.TINCAN:
				_currentContent = TincanContent;
				break;
			// For unlisted values, as for NONE, _currentContent keeps its earlier object, which is
			// then activated again below.
			default:
				break;
			}
		}

		ToolKit.SetActive (_currentContent, true);
	}

	/// <summary>
	/// Writes only when the state differs.
	/// </summary>
	private void SetOfficerMenuButtonInteractibilityState(bool state)
	{
		if (OfficerMenuButton != null && OfficerMenuButton.interactable != state)
		{
			OfficerMenuButton.interactable = state;
		}
	}
}
