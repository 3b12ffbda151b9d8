/*
 * Item-side handler that turns the card shown by a sibling CardCollectionItem into a donation
 * request. It reads the type, name and rarity from the character or command data and passes them
 * to RequestCardPanel.instance.
 */
using UnityEngine;
using System;
using CharacterModule;
using CommandModule;

public class RequestDonationCard : MonoBehaviour
{
    CardCollectionItem collectionItem;

    private void OnEnable()
    {
        // Fetched on each enable, so the item must share the GameObject with a CardCollectionItem.
        collectionItem = GetComponent<CardCollectionItem>();
    }

    public void RequestCard()
    {
        string cardType = string.Empty;
        string cardName = string.Empty;
        string cardRarity = string.Empty;
        // A unit card is checked before a command; with neither, or with no collection item, the
        // request still goes out with three empty strings.
        if(collectionItem != null)
        {
            if(collectionItem.CurrentPlayerCard)
            {
                CharacterManager.SquadTypes type = collectionItem.CurrentPlayerCard.Type;
                cardType = type.ToString();
                cardName = CharacterManager.GetName(type);
                cardRarity = CharacterManager.GetRarity(CharacterManager.GetRank(type));
            }
            else if(collectionItem.CurrentPlayerCommand)
            {
                CommandManager.CommandTypes type = collectionItem.CurrentPlayerCommand.Type;
                cardType = collectionItem.CurrentPlayerCommand.Type.ToString();
                cardName = CommandManager.GetName(type);
                // Command rarity uses the character rarity lookup with the command's rank.
                cardRarity = CharacterManager.GetRarity(CommandManager.GetRank(type));
            }
        }

        RequestCardPanel.instance.OnItemClick(cardType, cardName, cardRarity);
    }
}
