using System;
using System.Collections.Generic;
using CharacterModule;
using CommandModule;
using PlayerCommandsModule;
using PlayerUnitsModule;
using TMPro;
using UnityEngine;

/// <summary>
/// Visual representation of a request for cards from a colleague
/// </summary>
public class RequestCardsItem : MonoBehaviour
{
    #region public vars
    public TextMeshProUGUI m_CardsYouHave;
    public TextMeshProUGUI m_CardsTotalAmountRequested;
    public TextMeshProUGUI m_PlayerName;
    public TextMeshProUGUI m_CardsReceived;
    public CardCollectionItem m_UnitCard;
    public CardCollectionItem m_CommandCard;
    #endregion

    #region Public methods
    /// <summary>
    /// Fill in the information of the card request
    /// </summary>
    /// <param name="dataObj"> Chat message data </param>
    public void FillInfo(JSONObject dataObj)
    {
        // A missing sender leaves the name blank, while a sender without a name field shows the
        // fallback text.
        string sender = dataObj.HasField("sender") ? dataObj["sender"].GetString("name", "ERROR 404") : string.Empty;
        CharacterManager.SquadTypes squadType = CharacterManager.SquadTypes.NONE;
        // The same payload field is read as both a squad type and a command type; whichever one
        // fails to match stays NONE.
        squadType = dataObj.HasField("message") ? dataObj["message"]["data"].GetEnum("payloadData", CharacterManager.SquadTypes.NONE) : CharacterManager.SquadTypes.NONE;
        CommandManager.CommandTypes commandType = CommandManager.CommandTypes.NONE;
        commandType = dataObj.HasField("message") ? dataObj["message"]["data"].GetEnum("payloadData", CommandManager.CommandTypes.NONE) : CommandManager.CommandTypes.NONE;
        var amount = dataObj.HasField("message") ? dataObj["message"]["data"].GetInt("amount") : 0;
        // The received count is the sum of what the contributors have already donated, or zero
        // when none are listed.
        var cardsReceived = dataObj.HasField("message") && dataObj["message"]["data"].HasField("contributors") ? GetCardsReceived(dataObj["message"]["data"]["contributors"]) : 0;

        m_PlayerName.text = sender;
        m_CardsReceived.text = cardsReceived + "/" + amount;

        SetInfo(squadType, commandType);
    }

    /// <summary>
    /// Update the card information
    /// </summary>
    /// <param name="card"> Card that should be updated </param>
    public void UpdateInfo(string card)
    {
        var squadType = CharacterManager.SquadTypes.NONE;
        var commandType = CommandManager.CommandTypes.NONE;

        // The card name is tried against both enums. If it matches both, the command branch in
        // SetInfo wins.
        ToolKit.TryParseEnum(ref squadType, card);
        ToolKit.TryParseEnum(ref commandType, card);

        SetInfo(squadType, commandType);
    }
    #endregion

    #region Private methods
    /// <summary>
    /// Sets the information to the panel
    /// </summary>
    /// <param name="squadType"> Unit type </param>
    /// <param name="commandType"> Command type </param>
    private void SetInfo(CharacterManager.SquadTypes squadType, CommandManager.CommandTypes commandType)
    {
        var playerCommand = GetCommand(commandType);
        var playerUnit = GetUnit(squadType);
        // Commands are checked before squads, so only one card view is ever active. When both
        // types are NONE, both views are hidden.
        if (commandType != CommandManager.CommandTypes.NONE)
        {
            // Check if the player has the card that is needed
            if (playerCommand)
            {
                // This looks up the requirement for the next level. For example, a level 3 card
                // shows the amount needed for level 4, such as "12/20".
                var upgradeData = CharacterManager.GetUpgradeStat(playerCommand.Type, (playerCommand.Level + 1));
                // A null upgrade entry (for instance when no further level exists) leaves the
                // total blank instead of showing "/0".
                m_CardsTotalAmountRequested.text = upgradeData != null ? "/" + upgradeData.AmountRequired : string.Empty;
                m_CardsYouHave.text = playerCommand.Amount.ToString();

                // Show the "Donate" option in chat
                m_CommandCard.ShowCommandDonateChat(playerCommand);
            }
            else
            {
                // The player does not own this card, so it shows zero owned and no target, and the
                // donate view is built from the type alone.
                m_CardsTotalAmountRequested.text = string.Empty;
                m_CardsYouHave.text = 0 + string.Empty;

                // Show the "Donate" option in chat
                m_CommandCard.ShowCommandDonateChat(commandType);
            }

            ToolKit.SetActive(m_UnitCard, false);
            ToolKit.SetActive(m_CommandCard, true);
        }
        else if (squadType != CharacterManager.SquadTypes.NONE)
        {
            // Check if the player has the card that is needed
            if (playerUnit)
            {
                var upgradeData = CharacterManager.GetUpgradeStat(playerUnit.Type, (playerUnit.Level + 1));
                m_CardsTotalAmountRequested.text = upgradeData != null ? "/" + upgradeData.AmountRequired : string.Empty;
                m_CardsYouHave.text = playerUnit.Amount.ToString();

                // Show the "Donate" option in chat
                m_UnitCard.ShowUnitDonateChat(playerUnit);
            }
            else
            {
                m_CardsTotalAmountRequested.text = string.Empty;
                m_CardsYouHave.text = 0 + string.Empty;
                // Show the "Donate" option in chat
                m_UnitCard.ShowUnitDonateChat(squadType);
            }

            ToolKit.SetActive(m_UnitCard, true);
            ToolKit.SetActive(m_CommandCard, false);
        }
        else
        {
            ToolKit.SetActive(m_UnitCard, false);
            ToolKit.SetActive(m_CommandCard, false);

            m_CardsYouHave.text = 0 + string.Empty;
        }
    }


    /// <summary>
    /// Get how many cards the player currently has
    /// </summary>
    /// <param name="contributors"> List of contributors and how many cards they have given to reach the amount requested </param>
    /// <returns></returns>
    public int GetCardsReceived(JSONObject contributors)
    {
        // This sums every contributor's "amount". For example, contributors giving 2 and 3 return
        // 5, and an empty list returns 0.
        var cardsReceived = 0;

        for (var i = 0; i < contributors.Count; i++)
        {
            cardsReceived += contributors[i].GetInt("amount");
        }

        return cardsReceived;
    }

    public PlayerCommand GetCommand(CommandManager.CommandTypes commandType)
    {
        // This is a linear scan that returns the first owned command of the type, or null when the
        // player has none.
        for (var i = 0; i < PlayerCommandsManager._playercommands.Count; i++)
        {
            var command = PlayerCommandsManager._playercommands[i];
            if (command.Type == commandType)
            {
                return command;
            }
        }

        return null;
    }

    public PlayerCard GetUnit(CharacterManager.SquadTypes squadType)
    {
        // This is a linear scan that returns the first owned unit of the type, or null when the
        // player has none.
        for (var i = 0; i < PlayerUnitsManager._playerunits.Count; i++)
        {
            var unit = PlayerUnitsManager._playerunits[i];
            if (unit.Type == squadType)
            {
                return unit;
            }
        }

        return null;
    }
    #endregion
}
