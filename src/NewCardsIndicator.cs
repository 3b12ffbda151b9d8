/*
 * Shows one badge counting the card types the player has newly gained, across both command cards
 * and unit cards. Each refresh first clears the new flag on every card of a type the player
 * already has a viewed card of, and reports those ids to the server. It then counts the distinct
 * types that still have a new card. Refreshes run on Start, on enable and on three static manager
 * events. The server replies to the mark-viewed requests raise those events again, so another
 * refresh follows each report.
 */
using CharacterModule;
using CommandModule;
using PlayerCommandsModule;
using PlayerUnitsModule;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;



public class NewCardsIndicator : MonoBehaviour {

    public TextMeshProUGUI NewCardsAmountLabel;
    public Image BackgroundImage;


    // Use this for initialization
    void Start () {
        // Subscribed in Start and removed in OnDestroy, so the badge keeps updating while the
        // object is disabled.
        PlayerCommandsManager.RefreshNewCommandsIndicator += RefreshCardsIndicator;
        PlayerUnitsManager.RefreshNewUnitsIndicator += RefreshCardsIndicator;
        PlayerUnitsManager.RefreshNewBottomIndicator += RefreshCardsIndicator;
        RefreshCardsIndicator();
    }

    void OnEnable()
    {
        RefreshCardsIndicator();
    }

    void OnDestroy()
    {
        PlayerUnitsManager.RefreshNewBottomIndicator -= RefreshCardsIndicator;
        PlayerCommandsManager.RefreshNewCommandsIndicator -= RefreshCardsIndicator;
        PlayerUnitsManager.RefreshNewUnitsIndicator -= RefreshCardsIndicator;

    }

    private void RefreshCardsIndicator()
    {
        // Guards against a destroyed component that is still hooked to the static events.
        if (this == null)
        {
            return;
        }
        else
        {
            int commandsAmount = 0;
            int unitsAmount = 0;
            // The type checks run before counting, so a type already owned as a viewed card no
            // longer adds to the badge. Each check scans the whole list, so the work grows with
            // the square of the card count.
            foreach (PlayerCommand cmd in PlayerCommandsManager._playercommands)
            {
                CheckCommand(cmd);
            }

            foreach (PlayerCard unit in PlayerUnitsManager._playerunits)
            {
                CheckUnit(unit);
            }
            // Example: two units of type A, one new and one seen, plus three new units of type B.
            // CheckUnit clears the new type A card, and the count gives 1, because types are
            // counted, not cards.
            unitsAmount = AmountOfNewUnits();
            commandsAmount = AmountOfNewCommands();

            int newCards = commandsAmount + unitsAmount;

            if (NewCardsAmountLabel != null)
            {
                NewCardsAmountLabel.enabled = newCards > 0;
                NewCardsAmountLabel.text = newCards.ToString();
            }

            if (BackgroundImage != null)
            {
                // The background is deactivated as a whole GameObject, while the label is only
                // disabled.
                BackgroundImage.gameObject.SetActive(newCards > 0);
            }
        }
    }

    /// <summary>
    /// Counts the distinct squad types that have at least one card with _new set; the list acts as
    /// the set of types already seen.
    /// </summary>
    private int AmountOfNewUnits()
    {
        List<CharacterManager.SquadTypes> unitTypes = new List<CharacterManager.SquadTypes>();
        foreach (PlayerUnitsModule.PlayerCard unit in PlayerUnitsModule.PlayerUnitsManager._playerunits)
        {
            if (unitTypes.Contains(unit.Type))
            {
                continue;
            }
            if (!unit._new)
            {
                continue;
            }
            unitTypes.Add(unit.Type);
        }
        return unitTypes.Count;
    }

    private int AmountOfNewCommands()
    {
        List<CommandManager.CommandTypes> cmdTypes = new List<CommandManager.CommandTypes>();
        foreach (PlayerCommandsModule.PlayerCommand cmd in PlayerCommandsModule.PlayerCommandsManager._playercommands)
        {
            if (cmdTypes.Contains(cmd.Type))
            {
                continue;
            }
            if (!cmd.New)
            {
                continue;
            }
            cmdTypes.Add(cmd.Type);
        }
        return cmdTypes.Count;
    }

    void CheckUnit(PlayerCard unitCard)
    {
        // Set when any card of this type has been viewed; one viewed card is enough to retire the
        // new flag for the whole type.
        bool firstCardIsActive = false;

        foreach(PlayerCard units in PlayerUnitsManager._playerunits)
        {
            if(units.Type != unitCard.Type)
            {
                continue;
            }
            if(units._new == false)
            {
                firstCardIsActive = true;
            }
        }
        if (firstCardIsActive)
        {
            DisableNewUnitIndicator(unitCard.Type);
        }
    }

    void CheckCommand(PlayerCommand commandCard)
    {
        bool firstCardIsActive = false;

        foreach(PlayerCommand commands in PlayerCommandsManager._playercommands)
        {
            if(commands.Type != commandCard.Type)
            {
                continue;
            }
            if(commands.New == false)
            {
                firstCardIsActive = true;
            }
        }
        if (firstCardIsActive)
        {
            DisableNewCommandIndicator(commandCard.Type);
        }
    }

    public void DisableNewCommandIndicator(CommandManager.CommandTypes type)
    {
        // Without a network manager nothing changes locally either, so the new flags stay set and
        // are still counted.
        if (NetworkRequestManager.Instance == null)
        {
            return;
        }

        //mark all command cards with same type considered viewed
        List<string> _playercommands = new List<string>();

        foreach (PlayerCommand playercommand in PlayerCommandsManager._playercommands)
        {
            if (playercommand.Type != type)
            {
                continue;
            }
            if (playercommand.New)
            {
                _playercommands.Add(playercommand.Id);
                // Cleared locally before the request is sent, so the next refresh no longer counts
                // this card whatever the server answers.
                playercommand.New = false;
            }
        }

        // No request is sent when every card of the type was already viewed.
        if (_playercommands.Count > 0)
        {
            PlayerCommandsModuleRequests.MarkPlayerCommandsViewed(NetworkRequestManager.Instance, _playercommands, OnMarkPlayerCommandsViewedResponse);
        }
    }

    public void DisableNewUnitIndicator(CharacterManager.SquadTypes type)
    {
        if (NetworkRequestManager.Instance == null)
        {
            return;
        }

        //mark all unit cards with same type considered viewed
        List<string> _playerunits = new List<string>();

        foreach (PlayerCard playerunit in PlayerUnitsManager._playerunits)
        {
            if (playerunit.Type != type)
            {
                continue;
            }
            if (playerunit._new)
            {
                _playerunits.Add(playerunit.Id);
                playerunit._new = false;
            }
        }

        if (_playerunits.Count > 0)
        {
            PlayerUnitsModuleRequests.MarkPlayerUnitsViewed(NetworkRequestManager.Instance, _playerunits, OnMarkPlayerUnitsViewedResponse);
        }
    }

    /// <summary>
    /// The response text is ignored; any reply raises the event, which refreshes this indicator and
    /// every other subscriber.
    /// </summary>
    private void OnMarkPlayerUnitsViewedResponse(string response)
    {
        if (PlayerUnitsManager.RefreshNewUnitsIndicator != null)
        {
            PlayerUnitsManager.RefreshNewUnitsIndicator();
        }
    }

    private void OnMarkPlayerCommandsViewedResponse(string response)
    {
        if (PlayerCommandsManager.RefreshNewCommandsIndicator != null)
        {
            PlayerCommandsManager.RefreshNewCommandsIndicator();
        }
    }
    /// <summary>
    /// Lets other code force a recount outside the event flow.
    /// </summary>
    public void RefreshNewAmount()
    {
        RefreshCardsIndicator();
    }
}
