/*
 * Holds one discount card's display and purchase data. IapOffersCreator fills in the card type,
 * gold price and remaining count, and SetValues copies the offer id, index, price and type onto
 * the plate's IapPurchaseButton with the currency fixed to gold.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using CharacterModule;
using CommandModule;

public partial class IapOfferPlate : MonoBehaviour {

    public TextMeshProUGUI title;
    public TextMeshProUGUI price;

    internal CommandManager.CommandTypes command_type;
    internal CharacterManager.SquadTypes squad_type;
    internal int price_amount;
    internal int stack_size;
    public GameObject UnitTemplate, CommandTemplate, PurchaseButton;

    /// <summary>
    /// Shows the card for squad_type, which must be assigned before this call.
    /// </summary>
    public void AddUnit(Sprite unit_sprite, int rarity) {
        UnitTemplate.GetComponent<CardCollectionItem>().ShowShopUnit(squad_type);
    }

    /// <summary>
    /// Shows the card for command_type, which must be assigned before this call.
    /// </summary>
    public void AddCommand(Sprite command_sprite, int rarity) {
        CommandTemplate.GetComponent<CardCollectionItem>().ShowShopCommand(command_type);
    }

    public void SetValues(string offerId, int index) {
        IapPurchaseButton purchaseButton = PurchaseButton.GetComponent<IapPurchaseButton>();
        if (purchaseButton == null) return;

        purchaseButton.offerID = offerId;
        purchaseButton.itemIndex = index;
        purchaseButton.price = price_amount;
        purchaseButton.command_type = command_type;
        purchaseButton.squad_type = squad_type;

        purchaseButton.currency = "gold";
    }
}
