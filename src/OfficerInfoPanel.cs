using System;
using System.Collections.Generic;
using Officer;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public partial class OfficerInfoPanel : MonoBehaviour
{
    [Header("Visuals")]
    public TextMeshProUGUI NameLabel;
    public TextMeshProUGUI TitleLabel;
    public TextMeshProUGUI PerkLabel;
    public TextMeshProUGUI DescriptionLabel;
    public Image PortraitImage;

    [Header("Cards Grid")]
    public GridLayoutGroup CardsGrid;

    [Header("Buttons")]
    private Button BackButton;
    public GameObject UnitCardPrefab, CommandCardPrefab, UseButtonDisabled;

    #region STATIC

    /// <summary>
    /// Stores the requested officer in a static before switching panels, so the panel's OnEnable
    /// can read it in Refresh. Returns early with nothing stored when no GUIManager exists.
    /// </summary>
    internal static void ShowOfficerInfoPanel(Officer.OfficerType officerType)
    {
        if (GUIManager.instance == null)
            return;

        CurrentOfficerTypeInfo = officerType;

        GUIManager.instance.ChangeTo(GUIManager.Panel.OfficerInfoPanel);
    }

    private static OfficerType CurrentOfficerTypeInfo { get; set; }

    #endregion // STATIC

    /// <summary>
    /// The panel is shown through ChangeTo, so OnEnable is where the content for
    /// CurrentOfficerTypeInfo is rebuilt each time the panel opens.
    /// </summary>
    private void OnEnable()
    {
        Refresh();
    }

    public void TrySetOfficer()
    {
        if (CurrentOfficerTypeInfo == ProfileManager.PlayersActiveOfficer)
            return; // Do nothing - we are trying to set the same officer

        // Check if player has enough units and commands to proceed with this change
        if (!CanPlayerChangeOfficer())
            return; // Player cannot proceed

        // The loading screen stays up until OnOfficerChanged hides it, or until
        // OnChangeOfficerResponse hides it on an empty reply.
        GUIManager.instance.ShowDialog(GUIManager.Dialog.LoadingScreen, true);

        // Subscribes just before the request and unsubscribes in the handler, so each change runs
        // the handler once; a subscription left by an unanswered attempt is dropped first.
        OfficerManager.OnOfficerChanged -= OnOfficerChanged;
        OfficerManager.OnOfficerChanged += OnOfficerChanged;
        OfficerManager.ChangeOfficer(CurrentOfficerTypeInfo);
    }

    /// <summary>
    /// Runs when the server accepts the change. It refreshes the disabled "use" button, detaches
    /// itself, hides the loading screen and returns to the army panel.
    /// </summary>
    public void OnOfficerChanged()
    {
        ShowUseButtonDisabled(ProfileManager.PlayersActiveOfficer == CurrentOfficerTypeInfo);
        OfficerManager.OnOfficerChanged -= OnOfficerChanged;
        GUIManager.instance.ShowDialog(GUIManager.Dialog.LoadingScreen, false);
        GUIManager.instance.ChangeTo(GUIManager.Panel.ArmyPanel);
    }

    /// <summary>
    /// Does nothing when no stat matches the current officer, for example before the stats have
    /// loaded. Old cards and labels then stay as they were.
    /// </summary>
    private void Refresh()
    {
        OfficerStat officerStat = GetCurrentOfficerStat();
        if (officerStat == null)
            return;

        ShowUseButtonDisabled(ProfileManager.PlayersActiveOfficer == CurrentOfficerTypeInfo);
        // Old cards must be cleared before the new ones are added, or cards from the previous
        // officer would stay in the grid.
        ClearCards();
        ShowOfficerImage();
        ShowName(officerStat.Name);
        ShowDescription(officerStat.Description);
        ShowTitle(officerStat.Title);
        ShowPerkDescription(officerStat.PerkDescription);

        // Copies the officer's unit and command lists, so building the grid never changes the
        // arrays in the stat.
        PopulateOfficerCardsGrid(new List<CharacterModule.CharacterManager.SquadTypes>(officerStat.SpecificUnits),
                                new List<CommandModule.CommandManager.CommandTypes>(officerStat.SpecificCommands));
    }

    private OfficerStat GetCurrentOfficerStat()
    {
        for (int i = 0; i < OfficerManager.OfficerStats.Count; i++)
        {
            OfficerStat officerStat = OfficerManager.OfficerStats[i];

            if (officerStat == null)
                continue;

            if (officerStat.Type != CurrentOfficerTypeInfo)
                continue;

            return officerStat;
        }

        return null;
    }

    /// <summary>
    /// Shows unit cards first, then command cards, with one shared running index. Their object
    /// names sort in display order, for example 0000_Unit, 0001_Unit, 0002_Command.
    /// </summary>
    private void PopulateOfficerCardsGrid(List<CharacterModule.CharacterManager.SquadTypes> unitCards
                            , List<CommandModule.CommandManager.CommandTypes> commandCards)
    {
        if (CardsGrid == null)
            return;

        if (unitCards == null || commandCards == null)
            return;

        // bHasNewUnit stays true only when the player owns no card of this type. It is passed to
        // the preview and is not used to show the new indicator, which is always switched off.
        bool bHasNewUnit;
        CharacterModule.CharacterManager.SquadTypes squadType;
        GameObject go;
        CardCollectionItem cci;

        int cardIndex = 0;

        for (int i = 0; i < unitCards.Count; i++)
        {
            bHasNewUnit = true;
            squadType = unitCards[i];

            go = Instantiate(UnitCardPrefab) as GameObject;
            cci = go.GetComponent<CardCollectionItem>();

            // Check for any cards for this squadType within the player's collection
            for (int j = 0; j < PlayerUnitsModule.PlayerUnitsManager._playerunits.Count; j++)
            {
                PlayerUnitsModule.PlayerCard currentCard = PlayerUnitsModule.PlayerUnitsManager._playerunits[j];

                if (squadType == currentCard.Type)
                    bHasNewUnit = false;
            }

            cci.ShowNewIndicator(false);
            // These are read-only previews, so the card button is turned off and the level label
            // is hidden.
            cci.SetCardButtonEnabledState(false);
            cci.ShowUnitBasicPreview(squadType, bHasNewUnit);

            if (cci.CardLevelLabel != null)
                cci.CardLevelLabel.gameObject.SetActive(false);

            go.name = cardIndex.ToString("0000") + "_Unit";
            // Passing false keeps the prefab's local layout, so the GridLayoutGroup positions the
            // card.
            go.transform.SetParent(CardsGrid.transform, false);
            cardIndex++;
        }

        for (int i = 0; i < commandCards.Count; i++)
        {
            bHasNewUnit = true;
            CommandModule.CommandManager.CommandTypes commandType = commandCards[i];

            go = Instantiate(CommandCardPrefab) as GameObject;
            cci = go.GetComponent<CardCollectionItem>();

            // Check for any cards for this commandType within the player's collection
            for (int j = 0; j < PlayerCommandsModule.PlayerCommandsManager._playercommands.Count; j++)
            {
                PlayerCommandsModule.PlayerCommand currentCommand = PlayerCommandsModule.PlayerCommandsManager._playercommands[j];

                if (commandType == currentCommand.Type)
                    bHasNewUnit = false;
            }

            cci.ShowNewIndicator(false);
            cci.SetCardButtonEnabledState(false);
            cci.ShowCommandBasicPreview(commandType, bHasNewUnit);

            if (cci.CardLevelLabel != null)
                cci.CardLevelLabel.gameObject.SetActive(false);

            go.name = cardIndex.ToString("0000") + "_Command";
            go.transform.SetParent(CardsGrid.transform, false);
            cardIndex++;
        }
    }

    private void SetBackButtonInteractibleState(bool state)
    {
        if (BackButton != null && BackButton.interactable != state)
            BackButton.interactable = state;
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the old children still count toward the grid
    /// until then.
    /// </summary>
    private void ClearCards()
    {
        if (CardsGrid == null) return;

        foreach (Transform t in CardsGrid.transform)
            Destroy(t.gameObject);
    }

    /// <summary>
    /// Returns false when the deck is short of cards that this officer does not lock and too few
    /// spare cards are left outside the deck to fill the freed slots.
    /// </summary>
    private bool CanPlayerChangeOfficer()
    {
        int unitsNeeded = GameConfig.CardAmountNeeded;
        int commandsNeeded = GameConfig.CommandAmountNeeded;

        // Check how many units/commands are needed for the current battle deck
        int availableUnits = unitsNeeded;
        int availableCommands = commandsNeeded;

        // These count cards outside the deck (BattleDeckPosition < 0) that could fill the freed
        // slots. Types already in the deck for this officer are left out.
        int availableUnitsAfterChange = 0;
        int availableCommandsAfterChange = 0;

        List<CharacterModule.CharacterManager.SquadTypes> unitsOfSameOfficer = new List<CharacterModule.CharacterManager.SquadTypes>();
        List<CommandModule.CommandManager.CommandTypes> commandsOfSameOfficer = new List<CommandModule.CommandManager.CommandTypes>();

        // Get all battledeck's current units that belong to the officer
        for (int i = 0; i < PlayerUnitsModule.PlayerUnitsManager.PlayerBattleDeckUnits.Count; i++)
        {
            PlayerUnitsModule.PlayerCard playerCard = PlayerUnitsModule.PlayerUnitsManager.PlayerBattleDeckUnits[i];

            CharacterModule.SquadStat squadStat = CharacterModule.CharacterManager.GetSquadStatBySquadType(playerCard.Type);

            if (squadStat == null)
                continue;

            // Squad is not the precondition of any specific officer - we can ignore this squad
            if (squadStat.PreconditionOfficer == OfficerType.NONE)
                continue;

            // We remove any squads that are not of same officer from the needed count of units
            if (squadStat.PreconditionOfficer != CurrentOfficerTypeInfo)
            {
                availableUnits--;
                continue;
            }
            else
            {
                unitsOfSameOfficer.Add(playerCard.Type);
            }
        }

        // Get all battledeck's current commands that belong to the officer
        for (int i = 0; i < PlayerCommandsModule.PlayerCommandsManager.PlayerBattleDeckCommands.Count; i++)
        {
            PlayerCommandsModule.PlayerCommand playerCommand = PlayerCommandsModule.PlayerCommandsManager.PlayerBattleDeckCommands[i];

            CommandModule.CommandStat commandStat = CommandModule.CommandManager.GetCommandStatByType(playerCommand.Type);

            if (commandStat == null)
                continue;

            // Command is not the precondition of any specific officer - we can ignore this command
            if (commandStat.PreconditionOfficer == OfficerType.NONE)
                continue;

            // We remove any commands that are not of same officer from the needed count of commands
            if (commandStat.PreconditionOfficer != CurrentOfficerTypeInfo)
            {
                availableCommands--;
                continue;
            }
            else
            {
                commandsOfSameOfficer.Add(playerCommand.Type);
            }
        }

        // Get all non-deckable commands that legible after this change
        for (int i = 0; i < PlayerCommandsModule.PlayerCommandsManager._playercommands.Count; i++)
        {
            PlayerCommandsModule.PlayerCommand currentPlayerCommand = PlayerCommandsModule.PlayerCommandsManager._playercommands[i];

            if (currentPlayerCommand == null) continue;
            // A negative BattleDeckPosition means the card is outside the deck. Only those cards
            // can be moved in as replacements.
            if (currentPlayerCommand.BattleDeckPosition >= 0) continue;  // ignore all cards that are currently in the deck
            CommandModule.CommandStat spareCommandStat = CommandModule.CommandManager.GetCommandStatByType(currentPlayerCommand.Type);
            if (spareCommandStat != null && spareCommandStat.PreconditionOfficer != OfficerType.NONE && spareCommandStat.PreconditionOfficer != CurrentOfficerTypeInfo) continue;

            availableCommandsAfterChange++;

            for (int j = 0; j < commandsOfSameOfficer.Count; j++)
            {
                CommandModule.CommandManager.CommandTypes type = commandsOfSameOfficer[j];

                if (currentPlayerCommand.Type != type) continue;

                // A spare card whose type already sits in the deck for this officer is taken back
                // off. Example: 3 spare commands, 1 of them matching, gives 2.
                availableCommandsAfterChange--;
                break;
            }
        }

        // Get all non-deckable units that legible after this change
        for (int i = 0; i < PlayerUnitsModule.PlayerUnitsManager._playerunits.Count; i++)
        {
            PlayerUnitsModule.PlayerCard currentPlayerCard = PlayerUnitsModule.PlayerUnitsManager._playerunits[i];

            if (currentPlayerCard == null) continue;
            if (currentPlayerCard.BattleDeckPosition >= 0) continue;  // ignore all cards that are currently in the deck
            CharacterModule.SquadStat spareSquadStat = CharacterModule.CharacterManager.GetSquadStatBySquadType(currentPlayerCard.Type);
            if (spareSquadStat != null && spareSquadStat.PreconditionOfficer != OfficerType.NONE && spareSquadStat.PreconditionOfficer != CurrentOfficerTypeInfo) continue;

            availableUnitsAfterChange++;

            for (int j = 0; j < unitsOfSameOfficer.Count; j++)
            {
                CharacterModule.CharacterManager.SquadTypes squadType = unitsOfSameOfficer[j];

                if (currentPlayerCard.Type != squadType) continue;

                availableUnitsAfterChange--;
                break;
            }
        }

        // Check if the available units after the change is sufficient
        if (availableUnits < unitsNeeded)
        {
            // Trying to add units after the change
            if (availableUnitsAfterChange < unitsNeeded - availableUnits)
            {
                UnityEngine.Debug.Log("Not enough available units after change. Can't change Officer type.");
                return false;
            }
        }

        // Check if the available commands after the change is sufficient
        if (availableCommands < commandsNeeded)
        {
            // Trying to add commands after the change
            if (availableCommandsAfterChange < commandsNeeded - availableCommands)
            {
                UnityEngine.Debug.Log("Not enough available commands after change. Can't change Officer type.");
                return false;
            }
        }

        return true;
    }


    /// <summary>
    /// activeSelf is compared first, so SetActive is only called when the visible state
    /// actually changes.
    /// </summary>
    private void ShowUseButtonDisabled(bool visible)
    {
        if (UseButtonDisabled != null && UseButtonDisabled.activeSelf != visible)
            UseButtonDisabled.SetActive(visible);
    }

    private void ShowOfficerImage()
    {
        if (PortraitImage != null)
            PortraitImage.sprite = OfficerManager.GetOfficerSprite(CurrentOfficerTypeInfo);
    }

    private void ShowName(string name)
    {
        if (NameLabel != null)
            NameLabel.text = name;
    }

    private void ShowTitle(string title)
    {
        if (TitleLabel != null)
            TitleLabel.text = title;
    }

    private void ShowDescription(string description)
    {
        if (DescriptionLabel != null)
            DescriptionLabel.text = description;
    }

    private void ShowPerkDescription(string perkDescription)
    {
        if (PerkLabel != null)
            PerkLabel.text = perkDescription;
    }
}
