/*
 * Shows a single officer card in the officer menu. ShowOfficer fills the labels, the card previews
 * and the use or selected buttons from the officer's stats. TrySetOfficer asks the officer manager
 * to switch, then waits for its OnOfficerChanged event. That event handler moves the selected
 * state to this item and returns to the army panel. The static CurrentlySelectedOfficer is shared
 * by all items, letting the handler clear the previous item's buttons. CanPlayerChangeOfficer
 * checks whether battle-deck cards that depend on other officers could be replaced from the
 * collection.
 */
using System.Collections.Generic;
using CharacterModule;
using CommandModule;
using PlayerCommandsModule;
using PlayerUnitsModule;
using TMPro;
using UnityEngine;

public partial class OfficerVisualItem : MonoBehaviour
{
    /// <summary>
    /// This is set from the stats in ShowOfficer and holds the enum's default until then.
    /// TrySetOfficer, ShowOfficerInfo and CanPlayerChangeOfficer all read it.
    /// </summary>
    Officer.OfficerType OwnerOfficer { get; set; }
    internal OfficerMenuPanel OfficerMenuPanel { get; set; }

    [Header("Visual Cues")]

    public TextMeshProUGUI OfficerNameLabel;
    public TextMeshProUGUI OfficerDescriptionLabel;
    public TextMeshProUGUI OfficerPerkDescription;

    [Header("Officer type")]
    public Officer.OfficerType OfficerType = Officer.OfficerType.NONE;

    /// <summary>
    /// Because this is static, every item reads and writes the same selection.
    /// </summary>
    internal static OfficerVisualItem CurrentlySelectedOfficer;
    public List<GameObject> GridSlots = new List<GameObject>();
    public GameObject UnitCardPrefab, CommandCardPrefab, UseButton, SelectedButton;

    public void ShowOfficer()
    {
        var officerStat = Officer.OfficerManager.GetOfficerStat(OfficerType);
        // When no stat object exists for OfficerType, the labels, cards and buttons keep whatever
        // they showed before.
        if (officerStat)
        {
            ShowOfficerName(officerStat.Name);
            ShowOfficerDescription(officerStat.Description);
            ShowOfficerPerkDescription(officerStat.PerkDescription);

            OwnerOfficer = officerStat.Type;

            ShowCards(officerStat.SpecificUnits, officerStat.SpecificCommands);

            // The two buttons are always opposites. An item counts as selected if it is the shared
            // selection or owns the profile's active officer.
            ShowSelectedButton(CurrentlySelectedOfficer == this || OwnerOfficer == ProfileManager.PlayersActiveOfficer);
            ShowUseButton(!(CurrentlySelectedOfficer == this || OwnerOfficer == ProfileManager.PlayersActiveOfficer));
        }
    }

    public void ShowOfficerInfo()
    {
        OfficerInfoPanel.ShowOfficerInfoPanel(OwnerOfficer);
    }

    public void TrySetOfficer()
    {
        // Choosing an officer that is already selected does nothing, with no loading screen and no
        // subscription.
        if (CurrentlySelectedOfficer == this || OwnerOfficer == ProfileManager.PlayersActiveOfficer)
        {
            return;
        }
        // The handler is subscribed before ChangeOfficer runs, so the event is caught even if it
        // is raised during that call.
        GUIManager.instance.ShowDialog(GUIManager.Dialog.LoadingScreen, true);
        Officer.OfficerManager.OnOfficerChanged += OnOfficerChanged;
        Officer.OfficerManager.ChangeOfficer(OwnerOfficer);
    }

    public void OnOfficerChanged()
    {
        // The previously selected item gets its use button back before this item takes over the
        // selection.
        if (CurrentlySelectedOfficer != null)
        {
            CurrentlySelectedOfficer.ShowUseButton(true);
            CurrentlySelectedOfficer.ShowSelectedButton(false);
        }
        ShowUseButton(false);
        ShowSelectedButton(true);
        CurrentlySelectedOfficer = this;
        // Each TrySetOfficer adds one subscription and this line removes it, so later officer
        // changes do not reach this item.
        Officer.OfficerManager.OnOfficerChanged -= OnOfficerChanged;
        GUIManager.instance.ShowDialog(GUIManager.Dialog.LoadingScreen, false);
        GUIManager.instance.ChangeTo(GUIManager.Panel.ArmyPanel);
    }



    /// <summary>
    /// Each battle-deck card tied to a different officer lowers the matching "default needed"
    /// count, and cards tied to this officer are recorded by type. Change fails when any deck card
    /// would drop out and the collection has no spare card. For example, with CardAmountNeeded 8
    /// and two units tied to another officer, defaultUnitsNeeded becomes 6; if no unit is left
    /// spare, the method returns false.
    /// </summary>
    bool CanPlayerChangeOfficer()
    {
        int amountOfUnitsNeeded = GameConfig.CardAmountNeeded;
        int amountOfCommandsNeeded = GameConfig.CommandAmountNeeded;
        int defaultUnitsNeeded = amountOfUnitsNeeded;
        int defaultCommandsNeeded = amountOfCommandsNeeded;
        int avaliableUnitsInCollection = 0;
        int avaliableCommandsInCollection = 0;
        var unitsInBattleDeck = new List<CharacterManager.SquadTypes>();
        var commandsInBattleDeck = new List<CommandManager.CommandTypes>();

        for (int i = 0; i < PlayerUnitsManager.PlayerBattleDeckUnits.Count; i++)
        {
            var c = PlayerUnitsManager.PlayerBattleDeckUnits[i];
            var squadStat = CharacterManager.GetSquadStatBySquadType(c.Type);
            // Cards without an officer precondition are neutral and are counted nowhere.
            if (squadStat != null && squadStat.PreconditionOfficer != Officer.OfficerType.NONE)
            {
                if (squadStat.PreconditionOfficer != OwnerOfficer)
                {
                    defaultUnitsNeeded--;
                }
                else
                {
                    unitsInBattleDeck.Add(c.Type);
                }
            }
        }

        for (int i = 0; i < PlayerCommandsManager.PlayerBattleDeckCommands.Count; i++)
        {
            var c = PlayerCommandsManager.PlayerBattleDeckCommands[i];
            var commandStat = CommandManager.GetCommandStatByType(c.Type);
            if (commandStat != null && commandStat.PreconditionOfficer != Officer.OfficerType.NONE)
            {
                if (commandStat.PreconditionOfficer != OwnerOfficer)
                {
                    defaultCommandsNeeded--;
                }
                else
                {
                    commandsInBattleDeck.Add(c.Type);
                }
            }
        }

        for (int i = 0; i < PlayerCommandsManager._playercommands.Count; i++)
        {
            var c = PlayerCommandsManager._playercommands[i];
            // A BattleDeckPosition of 0 or more means the card is already in the deck, so only
            // collection cards outside the deck are counted, and null entries are skipped.
            if (c == null || c.BattleDeckPosition >= 0)
                continue;

            avaliableCommandsInCollection++;
            // A spare card whose type matches a recorded deck card of this officer is taken back
            // out of the count.
            foreach (var bc in commandsInBattleDeck)
            {
                if (c.Type == bc)
                {
                    avaliableCommandsInCollection--;
                    break;
                }
            }
        }

        for (int i = 0; i < PlayerUnitsManager._playerunits.Count; i++)
        {
            var c = PlayerUnitsManager._playerunits[i];
            if (c == null || c.BattleDeckPosition >= 0)
                continue;

            avaliableUnitsInCollection++;
            foreach (var bc in unitsInBattleDeck)
            {
                if (c.Type == bc)
                {
                    avaliableUnitsInCollection--;
                    break;
                }
            }
        }

        // Units are refused only when some unit would drop out (needed greater than default) and
        // no spare unit exists. Commands follow the same test below.
        if (amountOfUnitsNeeded > defaultUnitsNeeded && avaliableUnitsInCollection <= 0)
        {
            Debug.Log("Available units after change is 0. Can't change Officer type.");
            return false;
        }
        if (amountOfCommandsNeeded > defaultCommandsNeeded && avaliableCommandsInCollection <= 0)
        {
            Debug.Log("Available commands after change is 0. Can't change Officer type.");
            return false;
        }

        return true;
    }

    void ShowCards(List<CharacterManager.SquadTypes> uniqueUnits, List<CommandManager.CommandTypes> uniqueCommands)
    {
        // Card instances from an earlier ShowOfficer call are removed from every slot before new
        // ones are added.
        for (int i = 0; i < GridSlots.Count; i++)
        {
            foreach (RectTransform child in GridSlots[i].transform)
            {
                GameObject.Destroy(child.gameObject);
            }
        }

        // The index is shared by both loops, so units fill the slots first and commands take the
        // rest. With 4 slots, 3 units and 2 commands, slots 0–2 hold units, slot 3 holds the first
        // command, and the second command is not shown.
        int index = 0;
        if (GridSlots.Count > 0)
        {
            if (UnitCardPrefab)
            {
                for (int i = 0; i < uniqueUnits.Count; i++)
                {
                    if (index >= GridSlots.Count) break;
                    var cardInstance = GameObject.Instantiate(UnitCardPrefab);
                    var component = cardInstance.GetComponent<CardCollectionItem>();
                    if (component)
                    {
                        component.ShowUnitOfficerUniquePreview(uniqueUnits[i]);
                    }
                    component.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                    // Passing false to SetParent keeps the card's local values, so the 0.8 scale
                    // set above is kept inside the slot.
                    cardInstance.transform.SetParent(GridSlots[index].transform, false);
                    index++;
                }
            }

            if (CommandCardPrefab)
            {
                for (int i = 0; i < uniqueCommands.Count; i++)
                {
                    if (index >= GridSlots.Count) break;
                    var cardInstance = GameObject.Instantiate(CommandCardPrefab);
                    var component = cardInstance.GetComponent<CardCollectionItem>();
                    if (component)
                    {
                        component.ShowCommandOfficerUniquePreview(uniqueCommands[i]);
                    }
                    component.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                    cardInstance.transform.SetParent(GridSlots[index].transform, false);
                    index++;
                }
            }
        }
    }

    /// <summary>
    /// SetActive is only called when the state actually changes.
    /// </summary>
    void ShowUseButton(bool visible)
    {
        if (UseButton != null)
        {
            if (UseButton.activeSelf != visible)
            {
                UseButton.SetActive(visible);
            }
        }
    }

    void ShowSelectedButton(bool visible)
    {
        if (SelectedButton != null)
        {
            if (SelectedButton.activeSelf != visible)
            {
                SelectedButton.SetActive(visible);
            }
        }
    }

    void ShowOfficerName(string name)
    {
        if (OfficerNameLabel != null)
        {
            OfficerNameLabel.text = name;
        }
    }

    void ShowOfficerDescription(string description)
    {
        if (OfficerDescriptionLabel != null)
        {
            OfficerDescriptionLabel.text = description;
        }
    }

    void ShowOfficerPerkDescription(string perkDescription)
    {
        if (OfficerPerkDescription != null)
        {
            OfficerPerkDescription.text = perkDescription;
        }
    }
}
