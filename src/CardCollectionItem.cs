/*
 * Drives one card tile for units (PlayerCard) and commands (PlayerCommand) across the army, shop,
 * donation, chest and summary screens. Most Show methods look up a card by id or type, store it
 * with the UpgradeData for its next level, and fill in the portrait, rank edge, level, cost,
 * officer insignia and progress bar. The bar's width is set from the owned amount over the upgrade
 * requirement. CheckUpgradeAvailability then reads that width to decide the upgrade highlight, so
 * the fill has to run before the check. Click callbacks open the stats panel, put the card into a
 * deck slot, or clear the card's "new" flag, which can also send a viewed request. Static fields
 * hold the selected tile and one scroll coroutine handle shared by every tile.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using System.Collections;
using PlayerCommandsModule;
using PlayerUnitsModule;
using CommandModule;
using CharacterModule;
using Officer;

public partial class CardCollectionItem : MonoBehaviour
{
    /// <summary>
    /// Stores the data of the currently selected card to use on buttons' callback functions.
    /// </summary>
    internal static CardCollectionItem CurrentlySelectedCollectionCardItem;

    /// <summary>
    /// Used for keeping track of the current open context menu on the player's screen.
    /// </summary>
    internal static CardCollectionItem CurrentlyOpenContextMenu;

    [Header("Visual Info")]
    public Image CardPortraitSprite;
    public Image ResourceVFXIconSprite;
    /// <summary>
    /// Shown only for rank 5. SetVisualInfoPrefabs uses the card's rank for this, and
    /// ShowResourceChestPreview uses resource type 5.
    /// </summary>
    public Image LegendaryBackground;
    public Image CardBaseBackground;
    public TextMeshProUGUI CardCostLabel;
    public TextMeshProUGUI CardLevelLabel;
    /// <summary>
    /// Indexed by rank minus one, so rank 1 lights element 0. A rank of 0, or one above the list
    /// size, leaves every edge hidden.
    /// </summary>
    public List<Image> CardRankEdges;
    /// <summary>
    /// Enabled only while an upgrade is available; EnableUpgradeAvailableAnimation switches it
    /// together with ProgressBarFillAnimator.
    /// </summary>
    public Animator UpgradeBackgroundAnimator;
    public Animator DragDropAnimator;
    public TextMeshProUGUI CardName;
    public TextMeshProUGUI CardRarityLabel;
    public TextMeshProUGUI CardAmountLabel;
    public Image OfficersInsigniaImage;

    [Header("Buttons")]
    public Button CardButton;

    [Header("Overlays")]
    public Image CardOverlay;

    [Header("Resource from chest")]
    public Image ResourceIconSmall;

    [Header("Chest variables")]
    public Animator ItemAnimator;
    public TextMeshProUGUI ProgressBarLabel;
    /// <summary>
    /// Progress is shown through this image's rectTransform width, not a fill amount. The width is
    /// set to a fraction of ProgressBarContent's width, and CheckUpgradeAvailability compares the
    /// two widths to see whether the bar is full.
    /// </summary>
    public Image ProgressBar;
    public Animator ProgressBarFillAnimator;
    /// <summary>
    /// NormalBarColor is used for partial progress. UpgradeBarColor is used once the requirement is
    /// met, or throughout an animated bar whose start was already past it.
    /// </summary>
    public Color32 NormalBarColor;
    public Color32 UpgradeBarColor;

    [Header("VFX Chest")]
    public Image VFXOverlayColor;

    /// <summary>
    /// Static, so every tile shares one handle; SmoothMove sets it back to null when its scroll
    /// finishes.
    /// </summary>
    public static Coroutine MoveRoutine;

    /// <summary>
    /// The Show methods that assign one of CurrentPlayerCard and CurrentPlayerCommand clear the
    /// other. The level, fill and ratio helpers check CurrentPlayerCard first and fall back to
    /// CurrentPlayerCommand. When neither is set, the card is treated as not owned.
    /// </summary>
    internal PlayerCard CurrentPlayerCard { get; set; }
    internal PlayerCommand CurrentPlayerCommand { get; set; }
    /// <summary>
    /// Requirement for the next level of the shown card, or for level 2 when the card is not owned.
    /// When no stat exists it is null: the static fill and the upgrade check then do nothing, and
    /// the ratio string is empty.
    /// </summary>
    private UpgradeData CurrentUpgradeData { get; set; }

    internal CardCollectionMenu ParentCardCollectionMenu { get; set; }

    private string _cardName = string.Empty;
    private int _cardRank;
    /// <summary>
    /// Set only by the two basic preview methods; while it is true, OnSelected ignores clicks.
    /// </summary>
    private bool _isUnowned;
    public GameObject NewCardIndicator, SpawnCostContent, LegendaryStarStatus, OfficersInsigniaContent, ProgressBarContent, UpgradeAvailableBackground;
    public List<GameObject> UpgradeIndicatorObjects = new List<GameObject>();

    /// <summary>
    /// Uses activeInHierarchy, so an indicator that is active but under an inactive parent counts
    /// as not showing.
    /// </summary>
    internal bool HasActiveNewIndicator => NewCardIndicator != null && NewCardIndicator.activeInHierarchy;
    public bool IsUnowned => _isUnowned;
    /// <summary>
    /// A tile counts as slotted only when its direct parent carries a CardSelectionSlot;
    /// grandparents are not searched.
    /// </summary>
    public bool IsOnSlot
    {
        get
        {
            if (transform.parent == null)
            {
                return false;
            }
            
            CardSelectionSlot parentSlot = transform.parent.GetComponent<CardSelectionSlot>();
            return parentSlot != null;
        }
    }
    /// <summary>
    /// Returns -1 when the tile has no parent or the parent is not a slot; otherwise it returns
    /// that slot's CardSlotIndex.
    /// </summary>
    public int SlotIndex
    {
        get
        {
            int index = -1;
            if (transform.parent == null)
            {
                return index;
            }

            CardSelectionSlot parentSlot = transform.parent.GetComponent<CardSelectionSlot>();
            if (parentSlot == null)
            {
                return index;
            }

            return parentSlot.CardSlotIndex;
        }
    }

    /// <summary>
    /// Returns null in exactly the cases where SlotIndex returns -1.
    /// </summary>
    public CardSelectionSlot OccupiedSlot
    {
        get
        {
            if (transform.parent == null)
            {
                return null;
            }

            CardSelectionSlot parentSlot = transform.parent.GetComponent<CardSelectionSlot>();
            return parentSlot == null ? null : parentSlot;
        }
    }

    #region Callback Methods
    /// <summary>
    /// Opens the stats panel for the shown card. The "new" flag is cleared only on the local
    /// object, and each manager's refresh delegate is called if one is registered. No viewed
    /// request is sent, unlike HandleNewCardIndicator.
    /// </summary>
    public void OnInfoClicked()
    {
        if (GUIManager.instance == null)
        {
            return;
        }

        // Clear currently selected units
        CardCollectionSelectedItem.ClearCurrentSelection();

        if (this.CurrentPlayerCard != null && this.CurrentPlayerCard._new)
        {
            this.CurrentPlayerCard._new = false;
            if (PlayerUnitsManager.RefreshNewUnitsIndicator != null)
            {
                PlayerUnitsManager.RefreshNewUnitsIndicator();
            }
        }

        if (this.CurrentPlayerCommand != null && this.CurrentPlayerCommand.New)
        {
            this.CurrentPlayerCommand.New = false;
            if (PlayerCommandsManager.RefreshNewCommandsIndicator != null)
            {
                PlayerCommandsManager.RefreshNewCommandsIndicator();
            }
        }

        // Get the previous Panel before viewing the stat
        CardStatsPanel.previousPanel = GUIManager.Panel.ArmyPanel;

        // If the panel object lacks a CardStatsPanel the method stops here, but the "new" flags
        // above have already been cleared.
        CardStatsPanel cardStatPanel = GUIManager.instance.cardStatsPanel.GetComponent<CardStatsPanel>();
        if (cardStatPanel == null)
        {
            return;
        }

        // Units take precedence over commands. A tile holding neither card skips both Init calls
        // but still switches to the stats panel.
        if (CurrentPlayerCard != null)
        {
            cardStatPanel.Init(CurrentPlayerCard.Id);
        } 
        else if (CurrentPlayerCommand != null)
        {
            cardStatPanel.InitCommand(CurrentPlayerCommand.Id); 
        }

        GUIManager.instance.ChangeTo(GUIManager.Panel.CardStatsPanel);
    }

    /// <summary>
    /// Puts the shown card into the first free slot of its own deck type, or opens the slot
    /// selection dialogue when that cannot be done.
    /// </summary>
    public void OnUseClicked()
    {
        if (ParentCardCollectionMenu == null)
        {
            return;
        }

        // Assigned before the slot calls, which receive no card argument.
        CurrentlySelectedCollectionCardItem = this;

        // Clear currently selected units
        CardCollectionSelectedItem.ClearCurrentSelection();

        // Determine what card type to set on the slot and place on an available slot within the type range
        // Only attempt on unit deck cards and if the deck isn't full
        if (CurrentPlayerCard != null && ParentCardCollectionMenu.IsUnitDeckFull() == false)
        {
            // With a full unit deck this condition fails and the else-if is tried. That also fails
            // for a unit tile, because the unit Show methods clear CurrentPlayerCommand, so
            // control reaches the dialogue.
            CardSelectionSlot cardUnitSelectionSlotBuffer = ParentCardCollectionMenu.GetFirstUnoccupiedUnitSlot();
            if (cardUnitSelectionSlotBuffer != null)
            {
                // Returning here skips the dialogue; a null slot falls through to it instead.
                cardUnitSelectionSlotBuffer.SetSlotCard();
                return;
            }
        }
        // Only attempt on command deck cards and if the deck isn't full
        else if (CurrentPlayerCommand != null && ParentCardCollectionMenu.IsCommandDeckFull() == false)
        {
            CardSelectionSlot cardCommandSelectionSlotBuffer = ParentCardCollectionMenu.GetFirstUnoccupiedCommandSlot();
            if (cardCommandSelectionSlotBuffer != null)
            {
                cardCommandSelectionSlotBuffer.SetSlotCard();
                return;
            }
        }
        
        // Default to show select slot dialogue when no slot was filled
        ParentCardCollectionMenu.ShowSelectSlotDialogue(true);
    }
    #endregion

    /// <summary>
    /// Skips the write when the button is already in the requested state.
    /// </summary>
    internal void SetCardButtonEnabledState(bool state)
    {
        if (CardButton != null && CardButton.enabled != state)
        {
            CardButton.enabled = state;
        }
    }

    #region Visual Functions
    /// <summary>
    /// Handles a tile click. It responds only on the army panel, for an owned card, with a parent
    /// menu set. Slotted tiles open the battle deck view and others the collection view, and then
    /// any visible "new" indicator is processed.
    /// </summary>
    public void OnSelected()
    {
        if (GUIManager.CurrentPanel != GUIManager.Panel.ArmyPanel)
        {
            return;
        }

        if (IsUnowned)
        {
            return;
        }

        if (ParentCardCollectionMenu == null)
        {
            return;
        }

        // While the tutorial runs and the campaign battle is not completed, a tile other than
        // TutorialCardItem is ignored only if its button is disabled. The tutorial tile goes
        // straight to the stats panel instead of the selection views.
        if (TutorialManager.Instance != null &&
            TutorialManager.Instance.IsInTutorial() &&
            ProfileManager.m_TutorialCampaignBattleCompleted == false)
        {
            if (ParentCardCollectionMenu.TutorialCardItem != this &&
                CardButton != null && CardButton.enabled == false)
            {
                // Skip when this is not the allowed card item
                return;
            }

            if (ParentCardCollectionMenu.TutorialCardItem == this)
            {
                OnInfoClicked();
                return;
            }
        }

        if (IsOnSlot)
        {
            ParentCardCollectionMenu.ShowBattleDeckSelectedCard(this);
        }
        else
        {
            ParentCardCollectionMenu.ShowCollectionSelectedCard(this);
        }

        // Check for new indicator and handle
        if (HasActiveNewIndicator)
        {
            HandleNewCardIndicator();
        }
    }

    /// <summary>
    /// Clears the flag on the manager's stored object, looked up by id, and sends a viewed request
    /// listing that single id. Units and commands share one response handler. The tile's indicator
    /// stays visible until that response arrives.
    /// </summary>
    private void HandleNewCardIndicator()
    {
        if (CurrentPlayerCard != null)
        {
            PlayerCard selectedUnit = PlayerUnitsManager.GetPlayerCard(CurrentPlayerCard.Id);
            selectedUnit._new = false;

            // Send an update request to IP
            List<string> ids = new List<string>();
            ids.Add(CurrentPlayerCard.Id);

            PlayerUnitsModuleRequests.MarkPlayerUnitsViewed(NetworkRequestManager.Instance, ids,
                OnMarkPlayerUnitsViewedResponse);
        }
        else if (CurrentPlayerCommand != null)
        {
            PlayerCommand selectedCommand = PlayerCommandsManager.GetPlayerCommand(CurrentPlayerCommand.Id);
            selectedCommand.New = false;

            //Send an update request to IP
            List<string> ids = new List<string>();
            ids.Add(CurrentPlayerCommand.Id);

            PlayerCommandsModuleRequests.MarkPlayerCommandsViewed(NetworkRequestManager.Instance, ids,
                OnMarkPlayerUnitsViewedResponse);
        }
    }

    /// <summary>
    /// The response text is not inspected: every callback hides this tile's indicator and calls the
    /// bottom-indicator refresh delegate if one is registered.
    /// </summary>
    private void OnMarkPlayerUnitsViewedResponse(string response)
    {
        // Hide this card indicator
        ShowNewIndicator(false);

        if (PlayerUnitsManager.RefreshNewBottomIndicator != null)
        {
            PlayerUnitsManager.RefreshNewBottomIndicator();
        }
    }

    /// <summary>
    /// Eases the scroll content toward targetPos. Each frame it moves 5 × remaining distance ×
    /// deltaTime, so it slows as it nears the target; at 100 units away and 60 fps, a step is about
    /// 8.3 units. Once within 0.2 it snaps exactly onto the target and clears MoveRoutine. It does
    /// nothing when MenuScrollRect is missing.
    /// </summary>
    IEnumerator SmoothMove(Vector3 targetPos)
    {
        if(ParentCardCollectionMenu.MenuScrollRect)
        {
            Vector3 vec = ParentCardCollectionMenu.MenuScrollRect.content.localPosition - targetPos;

            while (Vector3.Distance(ParentCardCollectionMenu.MenuScrollRect.content.localPosition, targetPos) > 0.2)
            {
                // calculate the step size for tweening
                float step = Vector3.Distance(ParentCardCollectionMenu.MenuScrollRect.content.localPosition, targetPos) * 5 * Time.deltaTime;
                // tween the card position
                ParentCardCollectionMenu.MenuScrollRect.content.localPosition = Vector3.MoveTowards(ParentCardCollectionMenu.MenuScrollRect.content.localPosition, targetPos, step);
                yield return null;
            }
            ParentCardCollectionMenu.MenuScrollRect.content.localPosition = targetPos;
            MoveRoutine = null;
        }
    }

    internal void ShowNewIndicator(bool visible)
    {
        ToolKit.SetActive(NewCardIndicator, visible);
    }

    /// <summary>
    /// Shows an owned command from the player's collection. An unknown id leaves the tile
    /// unchanged.
    /// </summary>
    public void ShowCommand(string cardId, CardCollectionMenu parentMenu)
    {
        PlayerCommand currentCommand = PlayerCommandsManager.GetPlayerCommand(cardId);

        // Data trap
        if (currentCommand == null)
        {
            return;
        }

        // Set variables
        CurrentPlayerCard = null;
        CurrentPlayerCommand = currentCommand;
        // Looked up after CurrentPlayerCommand is set, and before the fill and availability steps
        // below, which read it.
        CurrentUpgradeData = GetUpgradeData(currentCommand);
        _cardName = CommandManager.GetName(currentCommand.Type);
        _cardRank = CommandManager.GetRank(currentCommand.Type);

        // Set visual elements
        CommandManager.CommandTypes commandType = currentCommand.Type;
        // Unity's overloaded == treats a destroyed menu as null, so this stores a true null in
        // that case.
        ParentCardCollectionMenu = parentMenu == null ? null : parentMenu;
        SetVisualInfoPrefabs(PlayerCommandsManager.GetCardSprite(commandType),
                    CommandManager.GetRank(commandType),
                    CommandManager.GetDeployCost(commandType),
                    currentCommand.Level,
                    currentCommand.Amount);

        // Order matters. The fill sets the bar width, CheckUpgradeAvailability then compares that
        // width with the full width, and the ratio text is written last.
        ShowProgressBarFill();
        CheckUpgradeAvailability();
        ShowProgressBarRatio();
        SetOfficerInsignia(CommandManager.GetPreconditionOfficer(commandType));
        ShowNewIndicator(currentCommand.New);
    }

    /// <summary>
    /// Unit counterpart of ShowCommand. It clears CurrentPlayerCommand and sets CurrentPlayerCard
    /// before the upgrade lookup and the bar steps.
    /// </summary>
    public void ShowUnit(string cardId, CardCollectionMenu parentMenu)
    {
        PlayerCard currentUnit = PlayerUnitsManager.GetPlayerCard(cardId);

        // Data trap
        if (currentUnit == null)
        {
            return;
        }

        // Set variables
        CurrentPlayerCommand = null;
        CurrentPlayerCard = currentUnit;
        CurrentUpgradeData = GetUpgradeData(currentUnit);
        _cardName = CharacterManager.GetName(currentUnit.Type);
        _cardRank = CharacterManager.GetRank(currentUnit.Type);
        ParentCardCollectionMenu = parentMenu == null ? null : parentMenu;

        // Set visual elements
        CharacterManager.SquadTypes squadType = currentUnit.Type;
        SetVisualInfoPrefabs(PlayerUnitsManager.GetCardSprite(squadType),
                             CharacterManager.GetRank(squadType),
                             CharacterManager.GetDeployCost(squadType),
                             currentUnit.Level,
                             currentUnit.Amount);

        ShowProgressBarFill();
        CheckUpgradeAvailability();
        ShowProgressBarRatio();
        SetOfficerInsignia(CharacterManager.GetPreconditionOfficer(squadType));
        // Mirrors the card's _new flag without clearing it; clearing happens in OnSelected or
        // OnInfoClicked.
        ShowNewIndicator(currentUnit._new);
    }

    /// <summary>
    /// Shop tile for a unit type. An owned card shows its real level, amount and upgrade data. An
    /// unowned card shows the new indicator, level 0 on the level label, and the level-2
    /// requirement as "0/N".
    /// </summary>
    public void ShowShopUnit(CharacterManager.SquadTypes squad)
    {
        PlayerCard playerCard = PlayerUnitsManager.GetPlayerCard(squad);
        int level = 0;
        int amount = 0;

        if (playerCard != null)
        {
            CurrentPlayerCard = playerCard;
            CurrentUpgradeData = GetUpgradeData(playerCard);
            level = playerCard.Level;
            amount = playerCard.Amount;
            ToolKit.SetActive(NewCardIndicator, false);
        }
        else
        {
            ToolKit.SetActive(NewCardIndicator, true);
            // Passing level 1 asks for the requirement of level 2, unless the type's maximum level
            // is 1, in which case level 1 is used.
            CurrentUpgradeData = GetUpgradeDataByType(squad, 1); // base unit is always Level1 on Bookshop
            // This text stays, because ShowProgressBarRatio writes nothing when no card is set.
            string progressRatio = string.Format("{0}/{1}", 0.ToString(), CurrentUpgradeData.AmountRequired.ToString());
            ProgressBarLabel.text = progressRatio;
        }
    
        _cardName = CharacterManager.GetName(squad);
        _cardRank = CharacterManager.GetRank(squad);
        
        if (CardRarityLabel != null)
        {
            CardRarityLabel.text = CharacterManager.GetRarity(_cardRank);
            CardRarityLabel.color = ColorManager.Instance.GetRankColor(_cardRank);
        }

        if (CardName != null)
        {
            CardName.text = CharacterManager.GetName(squad);
        }

        SetVisualInfoPrefabs(PlayerUnitsManager.GetCardSprite(squad),
            CharacterManager.GetRank(squad),
            CharacterManager.GetDeployCost(squad),
            level,
            amount);

        CurrentPlayerCommand = null;
        // Reassigned so it is null for an unowned type. The fill then uses amount 0 and gives an
        // empty bar. GetCardMaxLevel and GetCardCurrentLevel both fall back to 1, so 1 >= 1 turns
        // the upgrade highlight off.
        CurrentPlayerCard = playerCard;
        ShowProgressBarFill();
        CheckUpgradeAvailability();
        ShowProgressBarRatio();
        SetOfficerInsignia(CharacterManager.GetPreconditionOfficer(squad));
    }

    /// <summary>
    /// Command counterpart of ShowShopUnit, with the same owned and unowned behaviour, including
    /// the "0/N" label for a command not yet owned.
    /// </summary>
    public void ShowShopCommand(CommandManager.CommandTypes command)
    {
        PlayerCommand playerCommand = PlayerCommandsManager.GetPlayerCommand(command);
        int level = 0;
        int amount = 0;
        if (playerCommand != null)
        {
            CurrentPlayerCommand = playerCommand;
            CurrentUpgradeData = GetUpgradeData(playerCommand);
            level = playerCommand.Level;
            amount = playerCommand.Amount;
            ToolKit.SetActive(NewCardIndicator, false);
        }
        else
        {
            ToolKit.SetActive(NewCardIndicator, true);
            CurrentUpgradeData = GetUpgradeDataByType(command, 1); // base unit is always Level1 on Bookshop
            string progressRatio = string.Format("{0}/{1}", 0.ToString(), CurrentUpgradeData.AmountRequired.ToString());
            ProgressBarLabel.text = progressRatio;
        }

        _cardName = CommandManager.GetName(command);
        _cardRank = CommandManager.GetRank(command);

        if (CardRarityLabel != null)
        {
            CardRarityLabel.text = CharacterManager.GetRarity(_cardRank);
            CardRarityLabel.color = ColorManager.Instance.GetRankColor(_cardRank);
        }

        if (CardName != null)
        {
            // The localization key is "Cards/" followed by the enum member's name.
            CardName.text = I2.Loc.ScriptLocalization.Get("Cards/" + command);
        }

        Debug.Log("COMMAND RANK " + _cardRank);
        SetVisualInfoPrefabs(PlayerCommandsManager.GetCardSprite(command),
            CommandManager.GetRank(command),
            CommandManager.GetDeployCost(command),
            level,
            amount);

        // Reassigned after the visuals are set: null when not owned, so the helpers below take
        // their unowned paths.
        CurrentPlayerCommand = playerCommand;
        CurrentPlayerCard = null;
        ShowProgressBarFill();
        CheckUpgradeAvailability();
        ShowProgressBarRatio();
        SetOfficerInsignia(CommandManager.GetPreconditionOfficer(command));
    }

    /// <summary>
    /// Quick preview from a command type only. It does not set CurrentPlayerCard,
    /// CurrentPlayerCommand or the upgrade data. An unavailable card gets the overlay and loses its
    /// bar, indicators, cost and background, and clicks on it are ignored. An available card shows
    /// the new indicator, the upgrade indicator and the upgrade background without checking any
    /// progress.
    /// </summary>
    public void ShowCommandBasicPreview(CommandManager.CommandTypes commandType, bool isUnavailable = false)
    {
        SetVisualInfoPrefabs(PlayerCommandsManager.GetCardSprite(commandType),
            CommandManager.GetRank(commandType),
            CommandManager.GetDeployCost(commandType),
            1,
            0);

        ShowOverlay(isUnavailable);
        _isUnowned = isUnavailable;
        ShowProgressBar(!isUnavailable);
        ShowNewIndicator(!isUnavailable);
        ShowUpgradeIndicator(!isUnavailable);
        ShowUpgradeAvailableBackground(!isUnavailable);
        SetOfficerInsignia(CommandManager.GetPreconditionOfficer(commandType));
        ToolKit.SetActive(SpawnCostContent, !isUnavailable);

        if (CardBaseBackground != null)
        {
            CardBaseBackground.enabled = !isUnavailable;
        }
    }

    /// <summary>
    /// Unit version of ShowCommandBasicPreview, with the same visibility rules keyed on
    /// isUnavailable.
    /// </summary>
    public void ShowUnitBasicPreview(CharacterManager.SquadTypes unitType, bool isUnavailable = false)
    {
        SetVisualInfoPrefabs(PlayerUnitsManager.GetCardSprite(unitType),
            CharacterManager.GetRank(unitType),
            CharacterManager.GetDeployCost(unitType),
            1,
            CharacterManager.GetUnitCount(unitType));

        ShowOverlay(isUnavailable);
        _isUnowned = isUnavailable;
        ShowProgressBar(!isUnavailable);
        ShowNewIndicator(!isUnavailable);
        ShowUpgradeIndicator(!isUnavailable);
        ShowUpgradeAvailableBackground(!isUnavailable);
        SetOfficerInsignia(CharacterManager.GetPreconditionOfficer(unitType));
        ToolKit.SetActive(SpawnCostContent, !isUnavailable);

        if (CardBaseBackground != null)
        {
            CardBaseBackground.enabled = !isUnavailable;
        }
    }

    /// <summary>
    /// Officer-specific preview: no overlay, bar or indicators, the spawn cost visible, and the
    /// base background off. _isUnowned is left as it was.
    /// </summary>
    public void ShowCommandOfficerUniquePreview(CommandManager.CommandTypes commandType)
    {
        SetVisualInfoPrefabs(PlayerCommandsManager.GetCardSprite(commandType),
            CommandManager.GetRank(commandType),
            CommandManager.GetDeployCost(commandType),
            1,
            0);

        ShowOverlay(false);
        ShowProgressBar(false);
        ShowNewIndicator(false);
        ShowUpgradeIndicator(false);
        ShowUpgradeAvailableBackground(false);
        SetOfficerInsignia(CommandManager.GetPreconditionOfficer(commandType));
        ToolKit.SetActive(SpawnCostContent, true);

        if (CardBaseBackground != null)
        {
            CardBaseBackground.enabled = false;
        }
    }

    /// <summary>
    /// Unit version of ShowCommandOfficerUniquePreview.
    /// </summary>
    public void ShowUnitOfficerUniquePreview(CharacterManager.SquadTypes unitType)
    {
        SetVisualInfoPrefabs(PlayerUnitsManager.GetCardSprite(unitType),
            CharacterManager.GetRank(unitType),
            CharacterManager.GetDeployCost(unitType),
            1,
            CharacterManager.GetUnitCount(unitType));

        ShowOverlay(false);
        ShowProgressBar(false);
        ShowNewIndicator(false);
        ShowUpgradeIndicator(false);
        ShowUpgradeAvailableBackground(false);
        SetOfficerInsignia(CharacterManager.GetPreconditionOfficer(unitType));
        ToolKit.SetActive(SpawnCostContent, true);

        if (CardBaseBackground != null)
        {
            CardBaseBackground.enabled = false;
        }
    }

    /// <summary>
    /// Shows an owned command at its current level and disables the card button, so the tile cannot
    /// be clicked. The Current* fields are not touched.
    /// </summary>
    public void ShowCommandDetailedPreview(string cardId)
    {
        PlayerCommand command = PlayerCommandsManager.GetPlayerCommand(cardId);

        // Data trap
        if (command == null)
        {
            return;
        }

        CommandManager.CommandTypes commandType = command.Type;
        SetVisualInfoPrefabs(PlayerCommandsManager.GetCardSprite(commandType),
                            CommandManager.GetRank(commandType),
                            CommandManager.GetDeployCost(commandType),
                            command.Level,
                            0);

        SetCardButtonEnabledState(false);

        SetOfficerInsignia(CommandManager.GetPreconditionOfficer(commandType));

        if (CardBaseBackground != null)
        {
            CardBaseBackground.enabled = false;
        }
    }

    /// <summary>
    /// Unit version of ShowCommandDetailedPreview.
    /// </summary>
    public void ShowUnitDetailedPreview(string cardId)
    {
        PlayerCard unit = PlayerUnitsManager.GetPlayerCard(cardId);

        // Data trap
        if (unit == null)
        {
            return;
        }

        CharacterManager.SquadTypes squadType = unit.Type;
        SetVisualInfoPrefabs(PlayerUnitsManager.GetCardSprite(squadType),
                             CharacterManager.GetRank(squadType),
                             CharacterManager.GetDeployCost(squadType),
                             unit.Level,
                             unit.Amount);

        SetCardButtonEnabledState(false);

        SetOfficerInsignia(CharacterManager.GetPreconditionOfficer(squadType));

        if (CardBaseBackground != null)
        {
            CardBaseBackground.enabled = false;
        }
    }

    /// <summary>
    /// Animates the bar from startValue to finalValue over 0.5 s, after a 0.6 s pause. When
    /// finalValue reaches overrideValue, the requirement, it ends by showing the upgrade indicator
    /// and firing the "LevelUp" trigger. Example: start 5, final 15, required 10 animates 5→15, the
    /// bar turns the upgrade colour at 10, and the level-up fires.
    /// </summary>
    private IEnumerator RefreshBar(int startValue, int finalValue, int overrideValue)
    {
        float tweenTime = 0.5f;
        float step = 0f;
        int start = startValue;
        int final = finalValue;
        bool alreadyEnough = false;

        // Hidden for the whole pause and tween, and re-evaluated only at the end.
        ShowUpgradeIndicator(false);
        yield return new WaitForSeconds(0.6f);

        // A start already above the requirement redraws the bar from 0 to that start, using the
        // start as the bar's denominator. Example: start 30, required 20 tweens 0→30, the bar
        // fills fully in the upgrade colour, and the label ends at "30/20".
        if (start > overrideValue)
        {
            alreadyEnough = true;
            final = start;
            start = 0;
        }

        // Each frame adds deltaTime / 0.5, about 30 frames at 60 fps. The last step can pass 1,
        // and SetProgressBarValues clamps the resulting percentage.
        while (step < 1.0f)
        {
            step += Time.deltaTime / tweenTime;
            float currentValue = start + (step * (final - start));
            SetProgressBarValues(currentValue, final, alreadyEnough);
            yield return null;
        }

        // Compares the original finalValue, not the possibly replaced local final, with the
        // requirement.
        ShowUpgradeIndicator(finalValue >= overrideValue);

        if (finalValue >= overrideValue && ItemAnimator != null)
        {
            ItemAnimator.SetTrigger("LevelUp");
        }

        yield return null;
    }
    #endregion

    #region Donate Visual Functions
    /// <summary>
    /// Shows an owned command in the donation window, with the cost label set to 0 and the rarity
    /// label filled in. The level label colour is reset to white after SetVisualInfoPrefabs colours
    /// it by rank, so that line has to stay after the call.
    /// </summary>
    public void ShowCommandDonateWindow(string cardId)
    {
        PlayerCommand currentCommand = PlayerCommandsManager.GetPlayerCommand(cardId);

        // Data trap
        if (currentCommand == null)
        {
            return;
        }

        SetOfficerInsignia(CommandManager.GetPreconditionOfficer(currentCommand.Type));

        // Set variables
        CurrentPlayerCommand = currentCommand;
        CurrentPlayerCard = null;
        CurrentUpgradeData = GetUpgradeData(currentCommand);
        SetVisualInfoPrefabs(PlayerCommandsManager.GetCardSprite(currentCommand.Type),
                    CommandManager.GetRank(currentCommand.Type),
                    0,
                    currentCommand.Level,
                    currentCommand.Amount);

        if (CardRarityLabel != null)
        {
            CardRarityLabel.text = CharacterManager.GetRarity(CommandManager.GetRank(currentCommand.Type));
            CardRarityLabel.color = ColorManager.Instance.GetRankColor(CommandManager.GetRank(currentCommand.Type));
        }

        ShowProgressBarFill();
        CheckUpgradeAvailability();
        ShowProgressBarRatio();
        CardLevelLabel.color = Color.white;
    }

    /// <summary>
    /// Unit version of ShowCommandDonateWindow, with the same ordering rule for the white level
    /// label.
    /// </summary>
    public void ShowUnitDonateWindow(string cardId)
    {
        PlayerCard currentUnit = PlayerUnitsManager.GetPlayerCard(cardId);

        // Data trap
        if (currentUnit == null)
        {
            return;
        }

        SetOfficerInsignia(CharacterManager.GetPreconditionOfficer(currentUnit.Type));

        // Set variables
        CurrentPlayerCard = currentUnit;
        CurrentPlayerCommand = null;
        CurrentUpgradeData = GetUpgradeData(currentUnit);
        SetVisualInfoPrefabs(PlayerUnitsManager.GetCardSprite(currentUnit.Type),
                             CharacterManager.GetRank(currentUnit.Type),
                             0,
                             currentUnit.Level,
                             currentUnit.Amount);

        if (CardRarityLabel != null)
        {
            CardRarityLabel.text = CharacterManager.GetRarity(CharacterManager.GetRank(currentUnit.Type));
            CardRarityLabel.color = ColorManager.Instance.GetRankColor(CharacterManager.GetRank(currentUnit.Type));
        }

        ShowProgressBarFill();
        CheckUpgradeAvailability();
        ShowProgressBarRatio();
        CardLevelLabel.color = Color.white;
    }

    /// <summary>
    /// Chat tile from a command object: visuals only, with cost 0 and no change to the stored card
    /// state.
    /// </summary>
    public void ShowCommandDonateChat(PlayerCommand command)
    {
        if (command == null)
        {
            return;
        }

        SetVisualInfoPrefabs(PlayerCommandsManager.GetCardSprite(command.Type),
                            CommandManager.GetRank(command.Type),
                            0,
                            command.Level,
                            command.Amount);
    }

    public void ShowUnitDonateChat(PlayerCard unit)
    {
        if (unit == null)
        {
            return;
        }

        SetVisualInfoPrefabs(PlayerUnitsManager.GetCardSprite(unit.Type),
                             CharacterManager.GetRank(unit.Type),
                             0,
                             unit.Level,
                             unit.Amount);
    }

    /// <summary>
    /// Chat tile from a command type only: shown at level 1 with cost 0. NONE leaves the tile
    /// unchanged.
    /// </summary>
    public void ShowCommandDonateChat(CommandManager.CommandTypes commandType)
    {
        if (commandType == CommandManager.CommandTypes.NONE)
        {
            return;
        }

        SetVisualInfoPrefabs(PlayerCommandsManager.GetCardSprite(commandType),
                            CommandManager.GetRank(commandType),
                            0,
                            1,
                            0);
    }

    /// <summary>
    /// Unit version of the type-only chat tile; NONE is ignored.
    /// </summary>
    public void ShowUnitDonateChat(CharacterManager.SquadTypes squadType)
    {
        if (squadType == CharacterManager.SquadTypes.NONE)
        {
            return;
        }

        SetVisualInfoPrefabs(PlayerUnitsManager.GetCardSprite(squadType),
                             CharacterManager.GetRank(squadType),
                             0,
                             1,
			                 0);
    }
    #endregion

    #region Chest Visual Functions
    /// <summary>
    /// Chest reward tile for a unit. isNew is reported back through the ref parameter and is false
    /// when the player already owns that type. An owned card shows its own level and rank. An
    /// unowned one shows level 1 with the level-2 requirement. The bar then fills, animated or not,
    /// from the reward amount.
    /// </summary>
    public void ShowUnitChestRewardPreview(CharacterManager.SquadTypes unitType, int cardAmount, ref bool isNew, bool animateBar = false)
    {
        string hasCardId = string.Empty;

        if (ItemAnimator)
        {
            ItemAnimator.SetTrigger("ShowCard");
        }

        //For "New!" flag
        isNew = true;

        // Check if there is an existing card
        for (int i = 0; i < PlayerUnitsManager._playerunits.Count; i++)
        {
            // Linear scan that stops at the first owned card of this type; if none matches, isNew
            // stays true and hasCardId stays empty.
            PlayerCard buffer = PlayerUnitsManager._playerunits[i];
            if (buffer.Type == unitType)
            {
                hasCardId = buffer.Id;
                isNew = false;
                break;
            }
        }

        if (CardAmountLabel)
        {
            CardAmountLabel.text = ("x" + cardAmount.ToString());
        }
        if (CardName)
        {
            CardName.text = CharacterManager.GetName(unitType);
        }

        SetOfficerInsignia(CharacterManager.GetPreconditionOfficer(unitType));


        // Check if there is a match
        if (hasCardId == string.Empty)
        {
            // Display placeholder values for card chest preview
            CurrentPlayerCommand = null;
            CurrentPlayerCard = null;
            // Not owned, so no current card is kept. Level 1 requirement data is still needed by
            // the bar fill below.
            CurrentUpgradeData = GetUpgradeDataByType(unitType, 1);

            // Set visual elements
            SetVisualInfoPrefabs(PlayerUnitsManager.GetCardSprite(unitType),
                CharacterManager.GetRank(unitType),
                0,
                1,
                cardAmount);

            if (CardRarityLabel != null)
            {
                CardRarityLabel.text = CharacterManager.GetRarity(CharacterManager.GetRank(unitType));
                CardRarityLabel.color = ColorManager.Instance.GetRankColor(CharacterManager.GetRank(unitType));
                if (VFXOverlayColor)
                {
                    VFXOverlayColor.color = ColorManager.Instance.GetRankColor(CharacterManager.GetRank(unitType));
                }
            }
            ShowNewIndicator(true);
        }
        else
        {
            // The rank used here comes from the card's own _rank rather than from the type table.
            PlayerCard playerCard = PlayerUnitsManager.GetPlayerCard(hasCardId);

            // Set variables
            CurrentPlayerCommand = null;
            CurrentPlayerCard = playerCard;
            CurrentUpgradeData = GetUpgradeData(playerCard);

            SetVisualInfoPrefabs(PlayerUnitsManager.GetCardSprite(unitType),
                                    playerCard._rank,
                                    0,
                                    playerCard.Level,
                                    playerCard.Amount);

            if (CardRarityLabel != null)
            {
                CardRarityLabel.text = CharacterManager.GetRarity(playerCard._rank);
                CardRarityLabel.color = ColorManager.Instance.GetRankColor(playerCard._rank);
                if (VFXOverlayColor)
                {
                    VFXOverlayColor.color = ColorManager.Instance.GetRankColor(playerCard._rank);
                }
            }
            ShowNewIndicator(false);
        }

        // An unowned reward uses the level 1 upgrade data assigned above, which the fill
        // reads when animating.
        ShowProgressBarFill(cardAmount, animateBar);
        // Runs after SetVisualInfoPrefabs has coloured the level label by rank, overriding it with
        // white.
        CardLevelLabel.color = Color.white;
    }

    /// <summary>
    /// Command version of ShowUnitChestRewardPreview. Unlike the unit version, it takes rank from
    /// the type table in both branches, and it names the card through the "Cards/" localization
    /// key.
    /// </summary>
    public void ShowCommandChestRewardPreview(CommandManager.CommandTypes commandType, int cardAmount, ref bool isNew, bool animateBar = false)
    {
        string hasCardId = string.Empty;

        //For "New!" flag
        isNew = true;

        if (ItemAnimator)
        {
            ItemAnimator.SetTrigger("ShowCard");
        }

        // Check if there is an existing card
        for (int i = 0; i < PlayerCommandsManager._playercommands.Count; i++)
        {
            PlayerCommand buffer = PlayerCommandsManager._playercommands[i];
            if (buffer.Type == commandType)
            {
                hasCardId = buffer.Id;
                isNew = false;
                break;
            }
        }

        if (CardAmountLabel)
        {
            CardAmountLabel.text = "x" + cardAmount.ToString();
        }
        if (CardName)
        {
            CardName.text = I2.Loc.ScriptLocalization.Get("Cards/" + commandType);
        }

        SetOfficerInsignia(CommandManager.GetPreconditionOfficer(commandType));

        // Check if there is a match
        if (hasCardId == string.Empty)
        {
            // Display placeholder values for card chest preview
            CurrentPlayerCommand = null;
            CurrentPlayerCard = null;
            CurrentUpgradeData = GetUpgradeDataByType(commandType, 1);
            SetVisualInfoPrefabs(PlayerCommandsManager.GetCardSprite(commandType),
                                    CommandManager.GetRank(commandType),
                                    0,
                                    1,
                                    cardAmount);
            if (CardRarityLabel != null)
            {
                CardRarityLabel.text = CharacterManager.GetRarity(CommandManager.GetRank(commandType));
                CardRarityLabel.color = ColorManager.Instance.GetRankColor(CommandManager.GetRank(commandType));
                if (VFXOverlayColor)
                {
                    VFXOverlayColor.color = ColorManager.Instance.GetRankColor(CommandManager.GetRank(commandType));
                }
            }
            if (NewCardIndicator)
            {
                NewCardIndicator.SetActive(true);
            }
        }
        else
        {
            PlayerCommand playerCommand = PlayerCommandsManager.GetPlayerCommand(hasCardId);

            // Set variables
            CurrentPlayerCommand = playerCommand;
            CurrentPlayerCard = null;
            CurrentUpgradeData = GetUpgradeData(playerCommand);

            SetVisualInfoPrefabs(PlayerCommandsManager.GetCardSprite(commandType),
                                    CommandManager.GetRank(commandType),
                                    0,
                                    playerCommand.Level,
                                    playerCommand.Amount);

            if (CardRarityLabel != null)
            {
                CardRarityLabel.text = CharacterManager.GetRarity(CommandManager.GetRank(commandType));
                CardRarityLabel.color = ColorManager.Instance.GetRankColor(CommandManager.GetRank(commandType));
                if (VFXOverlayColor)
                {
                    VFXOverlayColor.color = ColorManager.Instance.GetRankColor(CommandManager.GetRank(commandType));
                }
            }
            if (NewCardIndicator)
            {
                NewCardIndicator.SetActive(false);
            }
        }

        ShowProgressBarFill(cardAmount, animateBar);
        CardLevelLabel.color = Color.white;
    }

    /// <summary>
    /// Chest reward tile for a currency. resourceType is also passed as a rank to ShowRankEdge, so
    /// type 1 lights the first edge, type 3 the third, and type 5 the fifth together with the
    /// legendary visuals. ProgressBarLabel shows the player's current total of that currency. Any
    /// other type changes only the amount label and the edges.
    /// </summary>
    public void ShowResourceChestPreview(int resourceType, int amount)
    {
        if (ItemAnimator)
        {
            ItemAnimator.SetTrigger("ShowResource");
        }

        if (CardAmountLabel)
        {
            CardAmountLabel.text = "+" + amount.ToString();
        }

        // Display placeholder values for card chest preview
        ShowRankEdge(resourceType);
        ToolKit.SetActive(LegendaryStarStatus, resourceType == 5);
        ToolKit.SetActive(LegendaryBackground, resourceType == 5);

        switch (resourceType)
        {
            case 1: //gold
                if (CardName)
                {
                    CardName.text = I2.Loc.ScriptLocalization.Get("MoW/CURRENCY_GOLD");
                }
                if (ProgressBarLabel)
                {
                    ProgressBarLabel.text = ProfileManager.m_PlayerGold.ToString();
                }
                if (CardPortraitSprite)
                {
                    CardPortraitSprite.sprite = SpriteManager.Instance.GetSprite("Coin_256");
                }
                if (ResourceIconSmall)
                {
                    ResourceIconSmall.sprite = SpriteManager.Instance.GetSprite("Coin_256");
                }
                break;
            case 3: //silver
                if (CardName)
                {
                    CardName.text = I2.Loc.ScriptLocalization.Get("MoW/CURRENCY_SILVER_KEYS");
                }
                if (ProgressBarLabel)
                {
                    ProgressBarLabel.text = ProfileManager.m_PlayerSilverKeys.ToString();
                }
                if (CardPortraitSprite)
                {
                    CardPortraitSprite.sprite = SpriteManager.Instance.GetSprite("KeySilver_256");
                }
                if (ResourceIconSmall)
                {
                    ResourceIconSmall.sprite = SpriteManager.Instance.GetSprite("KeySilver_256");
                }
                break;
            case 5: //golden keys
                if (CardName)
                {
                    CardName.text = I2.Loc.ScriptLocalization.Get("MoW/CURRENCY_GOLDEN_KEYS");
                }
                if (ProgressBarLabel)
                {
                    ProgressBarLabel.text = ProfileManager.m_PlayerGoldenKeys.ToString();
                }
                if (CardPortraitSprite)
                {
                    CardPortraitSprite.sprite = SpriteManager.Instance.GetSprite("KeyGold_256");
                }
                if (ResourceIconSmall)
                {
                    ResourceIconSmall.sprite = SpriteManager.Instance.GetSprite("KeyGold_256");
                }
                break;
        }
    }

    /// <summary>
    /// Summary version of the currency tile: it sets the portrait and the VFX icon but no rank edge
    /// or name. Types other than 1, 3 and 5 change only the amount label.
    /// </summary>
    public void ShowSummaryResource (int resourceType, int amount)
    {
        if (CardAmountLabel)
        {
            CardAmountLabel.text = "+" + amount.ToString();
        }

        switch (resourceType)
        {
            case 1:
                if (CardPortraitSprite)
                {
                    CardPortraitSprite.sprite = SpriteManager.Instance.GetSprite("Coin_256");
                }
                if (ResourceVFXIconSprite)
                {
                    ResourceVFXIconSprite.sprite = SpriteManager.Instance.GetSprite("Coin_256");
                }
                break;
            case 3:
                if (CardPortraitSprite)
                {
                    CardPortraitSprite.sprite = SpriteManager.Instance.GetSprite("KeySilver_256");
                }
                if (ResourceVFXIconSprite)
                {
                    ResourceVFXIconSprite.sprite = SpriteManager.Instance.GetSprite("KeySilver_256");
                }
                break;
            case 5:
                if (CardPortraitSprite)
                {
                    CardPortraitSprite.sprite = SpriteManager.Instance.GetSprite("KeyGold_256");
                }
                if (ResourceVFXIconSprite)
                {
                    ResourceVFXIconSprite.sprite = SpriteManager.Instance.GetSprite("KeyGold_256");
                }
                break;
        }
    }

    /// <summary>
    /// Summary tile for a command reward. Visuals and the new indicator change only when the player
    /// owns the command. For an unowned command, only the amount label and the insignia are
    /// updated.
    /// </summary>
    public void ShowCommandSummaryPreview(CommandManager.CommandTypes commandType, int cardAmount, bool isNew)
    {
        string hasCardId = string.Empty;

        if (CardAmountLabel)
        {
            CardAmountLabel.text = "+" + cardAmount.ToString();
        }

        SetOfficerInsignia(CommandManager.GetPreconditionOfficer(commandType));
        for (int i = 0; i < PlayerCommandsManager._playercommands.Count; i++)
        {
            PlayerCommand buffer = PlayerCommandsManager._playercommands[i];
            if (buffer.Type == commandType)
            {
                hasCardId = buffer.Id;
                break;
            }
        }
        if (hasCardId != string.Empty)
        {
            PlayerCommand command = PlayerCommandsManager.GetPlayerCommand(hasCardId);

            SetVisualInfoPrefabs(PlayerCommandsManager.GetCardSprite(commandType),
                                    CommandManager.GetRank(commandType),
                                    0,
                                    command.Level,
                                    cardAmount);

            // The indicator follows isNew, so a reused tile does not keep a stale marker.
            NewCardIndicator.SetActive(isNew);
        }
    }

    /// <summary>
    /// Summary tile for a unit reward. The amount label is hidden for amounts of 0 or less. The new
    /// indicator follows isNew for owned and unowned units alike, and the visuals change only for
    /// an owned card, using its _rank.
    /// </summary>
    public void ShowUnitSummaryPreview(CharacterManager.SquadTypes unitType, int cardAmount, bool isNew)
    {
        string hasCardId = string.Empty;

        if (cardAmount > 0)
        {
            if (CardAmountLabel)
            {
                CardAmountLabel.gameObject.SetActive(true);
                CardAmountLabel.text = "+" + cardAmount.ToString();
            }
        }
        else
        {
            if (CardAmountLabel)
            {
                CardAmountLabel.gameObject.SetActive(false);
            }
        }

        SetOfficerInsignia(CharacterManager.GetPreconditionOfficer(unitType));
        for (int i = 0; i < PlayerUnitsManager._playerunits.Count; i++)
        {
            PlayerCard buffer = PlayerUnitsManager._playerunits[i];
            if (buffer.Type == unitType)
            {
                hasCardId = buffer.Id;
                break;
            }
        }
        if (isNew)
        {
            NewCardIndicator.SetActive(true);
        }
        else
        {
            NewCardIndicator.SetActive(false);
        }
        if (hasCardId != string.Empty)
        {
            PlayerCard playerCard = PlayerUnitsManager.GetPlayerCard(hasCardId);

            // Set visual elements
            SetVisualInfoPrefabs(PlayerUnitsManager.GetCardSprite(unitType),
                                    playerCard._rank,
                                    0,
                                    playerCard.Level,
                                    cardAmount);
        }
    }

    /// <summary>
    /// "Now available" tile at level 1. Unlike the reward tiles, it shows the real deploy cost and
    /// the rarity label.
    /// </summary>
    public void ShowUnitNowAvailable(CharacterManager.SquadTypes unitType)
    {
        SetVisualInfoPrefabs(PlayerUnitsManager.GetCardSprite(unitType),
            CharacterManager.GetRank(unitType),
            CharacterManager.GetDeployCost(unitType),
            1, //Level1
            0);
        SetOfficerInsignia(CharacterManager.GetPreconditionOfficer(unitType));

        if (CardRarityLabel != null)
        {
            CardRarityLabel.text = CharacterManager.GetRarity(CharacterManager.GetRank(unitType));
            CardRarityLabel.color = ColorManager.Instance.GetRankColor(CharacterManager.GetRank(unitType));
        }
    }

    /// <summary>
    /// Command version of ShowUnitNowAvailable.
    /// </summary>
    public void ShowCommandNowAvailable(CommandManager.CommandTypes commandType)
    {
        SetVisualInfoPrefabs(PlayerCommandsManager.GetCardSprite(commandType),
            CommandManager.GetRank(commandType),
            CommandManager.GetDeployCost(commandType),
            1, //Level1
            0);
        SetOfficerInsignia(CommandManager.GetPreconditionOfficer(commandType));

        if (CardRarityLabel != null)
        {
            CardRarityLabel.text = CharacterManager.GetRarity(CommandManager.GetRank(commandType));
            CardRarityLabel.color = ColorManager.Instance.GetRankColor(CommandManager.GetRank(commandType));
        }
    }
    #endregion

    #region Funtion Calls
    public void ShowAllOverlays(bool visible)
    {
        ToolKit.SetActive(CardOverlay, visible);
    }

    /// <summary>
    /// Hides the whole insignia block when the card needs no officer or no image is assigned.
    /// Otherwise it shows the icon for that officer.
    /// </summary>
    private void SetOfficerInsignia(OfficerType officer)
    {
        if (officer == OfficerType.NONE || OfficersInsigniaImage == null)
        {
            ToolKit.SetActive(OfficersInsigniaContent, false);
            return;
        }

        ToolKit.SetActive(OfficersInsigniaContent, true);
        OfficersInsigniaImage.sprite = OfficerManager.GetOfficerIcon(officer);
    }

    /// <summary>
    /// Shared by every card view. It sets the rank edge, the legendary visuals for rank 5, the
    /// portrait, the cost and the level. A negative cost leaves the cost label unchanged, and
    /// callers pass 0 where "0" should be shown. The level text uses the localized "MoW/LV_PARM"
    /// pattern with the level as argument and is coloured by rank.
    /// </summary>
    private void SetVisualInfoPrefabs(Sprite portraitSprite, int rank, int deployCost, int level, int count)
    {
        ShowRankEdge(rank);
        ToolKit.SetActive(LegendaryStarStatus, rank == 5);
        ToolKit.SetActive(LegendaryBackground, rank == 5);

        if (CardPortraitSprite != null)
        {
            CardPortraitSprite.sprite = portraitSprite;
        }

        if (CardCostLabel != null && deployCost >= 0)
        {
            CardCostLabel.text = deployCost.ToString();
        }

        if (CardLevelLabel != null)
        {
            CardLevelLabel.text = string.Format(I2.Loc.ScriptLocalization.Get("MoW/LV_PARM"), level);
            CardLevelLabel.color = ColorManager.Instance.GetRankColor(rank);
        }
    }

    private void ShowRankEdge(int rank)
    {
        if (CardRankEdges == null)
        {
            return;
        }

        for (int i = 0; i < CardRankEdges.Count; i++)
        {
            Image edge = CardRankEdges[i];
            if (edge == null)
            {
                continue;
            }

            // Example: rank 3 matches i == 2, so only the third edge is active and every other
            // non-null edge is deactivated.
            if (rank - 1 == i)
                edge.gameObject.SetActive(true);
            else
                edge.gameObject.SetActive(false);
        }
    }

    private void ShowOverlay(bool visible)
    {
        ToolKit.SetActive(CardOverlay, visible);
    }

    public void ShowProgressBar(bool visible)
    {
        // Comparing with activeSelf keeps the bar's own state in sync even under an inactive
        // parent.
        if (ProgressBarContent != null && ProgressBarContent.activeSelf != visible)
        {
            ProgressBarContent.SetActive(visible);
        }
    }

    /// <summary>
    /// Applies the same visibility to every object in UpgradeIndicatorObjects.
    /// </summary>
    public void ShowUpgradeIndicator(bool visible)
    {
        for (int i = 0; i < UpgradeIndicatorObjects.Count; i++)
        {
            ToolKit.SetActive(UpgradeIndicatorObjects[i], visible);
        }
    }

    /// <summary>
    /// Shows the upgrade highlight when the bar is drawn at the full parent width, meaning the
    /// static fill reached a percentage of 1, and the card is below its maximum level. Example: 10
    /// of 10 sets the width equal to the parent's, so the highlight appears unless the card is at
    /// max level. Without upgrade data nothing changes, and the previous state stays.
    /// </summary>
    private void CheckUpgradeAvailability()
    {
        if (ProgressBar == null || ProgressBarContent == null)
        {
            return;
        }

        RectTransform parentTrans = ProgressBarContent.transform as RectTransform;
        RectTransform progressBarTrans = ProgressBar.rectTransform;

        bool visible = parentTrans.sizeDelta.x == progressBarTrans.sizeDelta.x;

        if (CurrentUpgradeData != null)
        {
            int maxLevel = GetCardMaxLevel();
            int currentLevel = GetCardCurrentLevel();
            // Check does play have card amount to upgrade
            if (currentLevel >= maxLevel)
            {
                visible = false;
            }
            
            ShowUpgradeIndicator(visible);
            ShowUpgradeAvailableBackground(visible);
            EnableUpgradeAvailableAnimation(visible);
        }
    }

    /// <summary>
    /// Falls back to 1 for a tile with no card, which matches GetCardCurrentLevel's fallback, so
    /// such a tile counts as being at max level.
    /// </summary>
    private int GetCardMaxLevel()
    {
        if (CurrentPlayerCard != null)
        {
            return CharacterManager.GetMaxLevel(CurrentPlayerCard.Type);
        }
        else if (CurrentPlayerCommand != null)
        {
            return CommandManager.GetMaxLevel(CurrentPlayerCommand.Type);
        }

        return 1;
    }

    private int GetCardCurrentLevel()
    {
        if (CurrentPlayerCard != null)
        {
            return CurrentPlayerCard.Level;
        }
        else if (CurrentPlayerCommand != null)
        {
            return CurrentPlayerCommand.Level;
        }

        return 1;
    }

    private void ShowUpgradeAvailableBackground(bool visible)
    {
        ToolKit.SetActive(UpgradeAvailableBackground, visible);
    }

    /// <summary>
    /// Turning the Animator components off stops them updating; they run only while an upgrade is
    /// available.
    /// </summary>
    private void EnableUpgradeAvailableAnimation(bool enabled)
    {
        if (ProgressBarFillAnimator != null)
        {
            ProgressBarFillAnimator.enabled = enabled;
        }

        if (UpgradeBackgroundAnimator != null)
        {
            UpgradeBackgroundAnimator.enabled = enabled;
        }
    }

    /// <summary>
    /// Draws one frame of the animated bar and its "current/required" label. Example: required 20,
    /// current 10, full width 200 gives 0.5 and a width of 100. Current 1 gives 0.05, or 10 units,
    /// which is raised to the minimum of 30.
    /// </summary>
    private void SetProgressBarValues(float currentValue, int finalValue, bool alreadyEnough = false)
    {
        if (ProgressBar == null)
        {
            return;
        }

        RectTransform parentTrans = ProgressBarContent.transform as RectTransform;
        RectTransform progressBarTrans = ProgressBar.rectTransform;
        float fullBarSize = parentTrans.sizeDelta.x;
        float minDisplayPercentage = 30f;

        float percentage = 0f;
        // With alreadyEnough the denominator is finalValue, so the bar reaches full exactly at the
        // end of the tween. The zero guard below still tests AmountRequired.
        float required = !alreadyEnough ? (float)CurrentUpgradeData.AmountRequired : (float)finalValue;

        percentage = (CurrentUpgradeData.AmountRequired > 0f) ? (currentValue / required) : 0f;

        percentage = Mathf.Clamp(percentage, 0.0f, 1f);
        Vector2 newSize = progressBarTrans.sizeDelta;
        newSize.x = percentage > 0f ? Mathf.Max(minDisplayPercentage, fullBarSize * percentage) : 0f;

        // An alreadyEnough bar keeps the upgrade colour for the whole tween; otherwise the colour
        // switches when the clamped percentage reaches 1.
        if (alreadyEnough == false)
        {
            if (percentage >= 1f)
            {
                ProgressBar.color = UpgradeBarColor;
            }
            else
            {
                ProgressBar.color = NormalBarColor;
            }
        }
        else
        {
            ProgressBar.color = UpgradeBarColor;
        }

        progressBarTrans.sizeDelta = newSize;

        if (ProgressBarLabel == null)
        {
            return;
        }

        ToolKit.SetActive(ProgressBarLabel.gameObject, true);
        // The label always shows AmountRequired as the denominator, even when the bar is scaled to
        // finalValue.
        ProgressBarLabel.text = Mathf.FloorToInt(currentValue).ToString() + "/" + CurrentUpgradeData.AmountRequired.ToString();
    }

    /// <summary>
    /// Animated mode derives start and end amounts and runs RefreshBar. Static mode sets the bar
    /// width and colour at once, from the owned card's amount or from amount when no card is set.
    /// </summary>
    private void ShowProgressBarFill(int amount = 0, bool animateBar = false)
    {
        if (animateBar)
        {
            int startAmountValue = 0;
            int finalAmountValue = 0;
            // This reads CurrentUpgradeData without a null check, so chest previews must have set
            // it before animating.
            int upgradeAmountNeeded = CurrentUpgradeData.AmountRequired;

            if (CurrentPlayerCard != null)
            {
                // The owned amount is taken as already including the reward, so the bar runs from
                // the pre-reward count. Example: Amount 12 and reward 5 animate 7→12. If Amount is
                // below the reward, the start stays 0.
                if (CurrentPlayerCard.Amount >= amount)
                {
                    startAmountValue = CurrentPlayerCard.Amount - amount;
                }
                finalAmountValue = CurrentPlayerCard.Amount;
            }
            else if (CurrentPlayerCommand != null)
            {
                if (CurrentPlayerCommand.Amount >= amount)
                {
                    startAmountValue = CurrentPlayerCommand.Amount - amount;
                }
                finalAmountValue = CurrentPlayerCommand.Amount;
            }
            else
            {
                startAmountValue = 0;
                finalAmountValue = amount;
            }

            StartCoroutine(RefreshBar(startAmountValue, finalAmountValue, upgradeAmountNeeded));
        }
        else
        {
            if (ProgressBar == null || ProgressBarContent == null || CurrentUpgradeData == null)
            {
                return;
            }

            RectTransform parentTrans = ProgressBarContent.transform as RectTransform;
            RectTransform progressBarTrans = ProgressBar.rectTransform;
            float fullBarSize = parentTrans.sizeDelta.x;
            float minDisplayPercentage = 30f;

            float percentage = 0f;

            // Each source gives a fraction capped at 1. Any non-zero fraction is drawn at least 30
            // units wide, and only a fraction of exactly 1 gets the upgrade colour.
            if (CurrentPlayerCard != null)
            {
                percentage = GetProgressFillAmount(CurrentPlayerCard);
            }
            else if (CurrentPlayerCommand != null)
            {
                percentage = GetProgressFillAmount(CurrentPlayerCommand);
            }
            else
            {
                percentage = GetProgressFillAmount(amount);
            }

            Vector2 newSize = progressBarTrans.sizeDelta;

            if (percentage > 0f)
            {
                newSize.x = Mathf.Max(minDisplayPercentage, fullBarSize * percentage);
            }
            else
            {
                newSize.x = 0f;
            }

            if (percentage >= 1f)
            {
                ProgressBar.color = UpgradeBarColor;
            }
            else
            {
                ProgressBar.color = NormalBarColor;
            }

            progressBarTrans.sizeDelta = newSize;
        }
    }

    /// <summary>
    /// With no card set, nothing is written, so text set earlier, such as the shop's "0/N", stays
    /// visible.
    /// </summary>
    private void ShowProgressBarRatio()
    {
        if (ProgressBarLabel == null)
        {
            return;
        }

        ToolKit.SetActive(ProgressBarLabel.gameObject, true);

        if (CurrentPlayerCard != null)
        {
            ProgressBarLabel.text = GetProgressAmountRatioString(CurrentPlayerCard);
        }
        else if (CurrentPlayerCommand != null)
        {
            ProgressBarLabel.text = GetProgressAmountRatioString(CurrentPlayerCommand);
        }
    }

    #endregion
    #region CardLib
    /// <summary>
    /// Finds the requirement for the level after the card's current one. Example: level 3 with a
    /// maximum of 10 asks for level 4, while level 10 asks for level 10 itself. A missing stat
    /// returns null.
    /// </summary>
    private UpgradeData GetUpgradeData(PlayerCard playerUnitCard)
    {
        if (playerUnitCard == null)
        {
            return null;
        }

        SquadStat stat = CharacterManager.GetSquadStatBySquadType(CurrentPlayerCard.Type);
        if (stat == null)
        {
            return null;
        }

        int maxLevel = stat.MaximumLevel;
        int nextLevel = (playerUnitCard.Level + 1);
        if (playerUnitCard.Level == maxLevel)
        {
            nextLevel = maxLevel;
        }

        UpgradeData upgradeData = CharacterManager.GetUpgradeStat(playerUnitCard.Type, nextLevel);
        return upgradeData;
    }

    /// <summary>
    /// Uses &gt;=, so any currentLevel at or above the maximum maps to the maximum.
    /// </summary>
    private UpgradeData GetUpgradeDataByType(CharacterManager.SquadTypes squadType, int currentLevel)
    {
        SquadStat stat = CharacterManager.GetSquadStatBySquadType(squadType);
        if (stat == null)
        {
            return null;
        }

        int maxLevel = stat.MaximumLevel;
        int nextLevel = (currentLevel + 1);
        if (currentLevel >= maxLevel)
        {
            nextLevel = maxLevel;
        }

        UpgradeData upgradeData = CharacterManager.GetUpgradeStat(squadType, nextLevel);
        return upgradeData;
    }

    /// <summary>
    /// Command version of the type-based lookup. Here a level equal to the maximum maps to the
    /// maximum, and any other level asks for the next one.
    /// </summary>
    private UpgradeData GetUpgradeDataByType(CommandManager.CommandTypes commandType, int currentLevel)
    {
        CommandStat stat = CommandManager.GetCommandStatByType(commandType);
        if (stat == null)
        {
            return null;
        }

        int maxLevel = stat.MaximumLevel;
        int nextLevel = (currentLevel + 1);
        if (currentLevel == maxLevel)
        {
            nextLevel = maxLevel;
        }

        UpgradeData upgradeData = CharacterManager.GetUpgradeStat(commandType, nextLevel);
        return upgradeData;
    }

    /// <summary>
    /// Command version of GetUpgradeData. A null card or a missing stat returns null.
    /// </summary>
    private UpgradeData GetUpgradeData(PlayerCommand playerCommandCard)
    {
        if (playerCommandCard == null)
        {
            return null;
        }

        CommandStat stat = CommandManager.GetCommandStatByType(playerCommandCard.Type);
        if (stat == null)
        {
            return null;
        }

        int maxLevel = stat.MaximumLevel;
        int nextLevel = (playerCommandCard.Level + 1);
        if (playerCommandCard.Level == maxLevel)
        {
            nextLevel = maxLevel;
        }

        UpgradeData upgradeData = CharacterManager.GetUpgradeStat(playerCommandCard.Type, nextLevel);
        return upgradeData;
    }

    /// <summary>
    /// Example: amount 7 with a requirement of 10 gives "7/10". At the maximum level, only "7" is
    /// shown. A null card or missing upgrade data gives an empty string.
    /// </summary>
    public string GetProgressAmountRatioString(PlayerCard playerUnitCard)
    {
        if (playerUnitCard == null || CurrentUpgradeData == null)
        {
            return string.Empty;
        }

        string result = string.Empty;

        if (playerUnitCard.Level < GetCardMaxLevel())
        {
            result = string.Format("{0}/{1}", playerUnitCard.Amount.ToString(), CurrentUpgradeData.AmountRequired.ToString());
        }
        else
        {
            result = playerUnitCard.Amount.ToString();
        }

        return result;
    }

    /// <summary>
    /// Command version of the ratio string, with the same formats and the same empty result.
    /// </summary>
    public string GetProgressAmountRatioString(PlayerCommand playerCommandCard)
    {
        if (playerCommandCard == null || CurrentUpgradeData == null)
        {
            return string.Empty;
        }

        string result = string.Empty;
        if (playerCommandCard.Level < GetCardMaxLevel())
        {
            result = string.Format("{0}/{1}", playerCommandCard.Amount.ToString(), CurrentUpgradeData.AmountRequired.ToString());
        }
        else
        {
            result = playerCommandCard.Amount.ToString();
        }
        return result;
    }

    /// <summary>
    /// Owned amount divided by the requirement, capped at 1. Example: 15 of 10 gives 1.5, which
    /// becomes 1. A requirement of 0, or missing data, gives 0.
    /// </summary>
    public float GetProgressFillAmount(PlayerCard playerUnitCard)
    {
        float fillAmount = 0f;

        if (playerUnitCard == null || CurrentUpgradeData == null)
        {
            return fillAmount;
        }

        fillAmount = (CurrentUpgradeData.AmountRequired > 0f) ? (float)playerUnitCard.Amount / (float)CurrentUpgradeData.AmountRequired : 0f;
        return Mathf.Min(1f, fillAmount);
    }

    public float GetProgressFillAmount(PlayerCommand playerCommandCard)
    {
        float fillAmount = 0f;
        if (playerCommandCard == null || CurrentUpgradeData == null)
        {
            return fillAmount;
        }

        // Also returns 0 when the command type has no stat entry, even if upgrade data is present.
        CommandStat stat = CommandManager.GetCommandStatByType(playerCommandCard.Type);
        if (stat == null)
        {
            return fillAmount;
        }

        fillAmount = (CurrentUpgradeData.AmountRequired > 0f) ? (float)playerCommandCard.Amount / (float)CurrentUpgradeData.AmountRequired : 0f;
        return Mathf.Min(1f, fillAmount);
    }

    public float GetProgressFillAmount(int amount)
    {
        float fillAmount = 0f;
        if (CurrentUpgradeData != null)
        {
            // With no owned card, progress is taken as amount / AmountRequired, and a zero
            // requirement gives 0. The Min caps a full bar at 1.
            fillAmount = (CurrentUpgradeData.AmountRequired > 0f) ? amount / (float)CurrentUpgradeData.AmountRequired : 0f;
        }

        return Mathf.Min(1f, fillAmount);
    }
    #endregion
}
