/*
 * Shows a shop popup for buying copies of one unit or command card with gold, offering a single
 * copy and a bulk amount. SetUnitCardInfo or SetCommandCardInfo must run first: it stores the
 * discount id and index, shows the matching card view, and derives the bulk amount and unit price
 * from the card's rank. It then hands the price to SetupBuyInfo, which fills both buttons. BuyOne
 * and BuyMany pass the stored id, index and amount to IapOfferManager.PurchaseDiscount.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using Multicast;
using CharacterModule;
using CommandModule;
using PlayerUnitsModule;
using PlayerCommandsModule;
using TMPro;

public class BuyCardButton : MonoBehaviour
{
    public TextMeshProUGUI desc_label;
    public TextMeshProUGUI priceLabel;

    public void SetInfo(string desc, int price, InGameCurrency currency)
    {
        desc_label.text = desc;
        // The price and the currency icon are joined into one string, for example 350 followed by
        // the gold icon.
        priceLabel.text = price + string.Empty + SpriteManager.Instance.GetUICurrencyIcon(currency);

        // A price equal to the player's gold stays white; only a strictly larger price turns red.
        if (price > ProfileManager.m_PlayerGold)
        {
            priceLabel.color = Color.red;
        }
        else
        {
            priceLabel.color = Color.white;
        }
    }
}

public class BuyCardPopup : BaseWindow
{
    [Header("Card Info")]

    public CardCollectionItem unitCard;
    public CardCollectionItem commandCard;
    [Header("Buttons")]
    public BuyCardButton buyOneCardButton;
    public BuyCardButton buyManyCardsButton;

    /// <summary>
    /// These three fields carry state from the Set*CardInfo call to BuyOne and BuyMany; before that
    /// call the id is empty and the amount zero.
    /// </summary>
    private int discountIndex;
    private string discountId = string.Empty;
    private int maxSellAmount = 0;

    public void CancelBuy()
    {
        GUIManager.instance.HideDialog(GUIManager.Dialog.BuyCardDialog);
    }

    public override void SendBackButtonClick()
    {
        CancelBuy();
    }

    public bool SetUnitCardInfo(string id, int itemIndex, CharacterManager.SquadTypes squad)
    {
        discountId = id;
        discountIndex = itemIndex;

        ToolKit.SetActive(unitCard, true);
        ToolKit.SetActive(commandCard, false);

        var wantedSquad = PlayerUnitsManager.GetPlayerCard(squad);

        var discountItem = IapOfferManager.Instance.GetDiscountItem(id, itemIndex);

        unitCard.ShowShopUnit(squad);


        int rank = CharacterManager.GetRank(squad);
        // The bulk amount is the rank's maximum minus the discount item's stack_size, so a maximum
        // of 10 and a stack_size of 3 gives 7.
        maxSellAmount = GameConfig.GetCardMaxSellAmountByRank(rank);
        maxSellAmount -= discountItem.GetInt("stack_size");

        int price = GameConfig.GetCardSellPriceByRank(rank);

        SetupBuyInfo(price);

        return true;
    }

    public bool SetCommandCardInfo(string id, int itemIndex, CommandModule.CommandManager.CommandTypes command)
    {
        discountId = id;
        discountIndex = itemIndex;

        ToolKit.SetActive(unitCard, false);
        ToolKit.SetActive(commandCard, true);

        var wantedCommand = PlayerCommandsManager.GetPlayerCommand(command);

        var discountItem = IapOfferManager.Instance.GetDiscountItem(id, itemIndex);

        commandCard.ShowShopCommand(command);


        int rank = CommandManager.GetRank(command);
        maxSellAmount = GameConfig.GetCardMaxSellAmountByRank(rank);
        maxSellAmount -= discountItem.GetInt("stack_size");

        int price = GameConfig.GetCardSellPriceByRank(rank);

        SetupBuyInfo(price);

        return true;
    }

    void SetupBuyInfo(int price)
    {
        string normalPurchase = ScriptLocalization.Get("MoW/BUY_1_CARD");
        // The current maxSellAmount is inserted into the localized bulk-purchase template, so the
        // amount must be set before this runs.
        string minimumPurchase = string.Format(ScriptLocalization.Get("MoW/BUY_CARDS"), maxSellAmount);
        buyOneCardButton.SetInfo(normalPurchase, price, InGameCurrency.GOLD);
        // The bulk price is the unit price times the amount: 50 gold each for 7 cards shows 350.
        buyManyCardsButton.SetInfo(minimumPurchase, price * maxSellAmount, InGameCurrency.GOLD);

        var oneCardPurchase = buyOneCardButton.GetComponent<Button>();
        var manyCards = buyManyCardsButton.GetComponent<Button>();
    }

    public void BuyMany()
    {
        IapOfferManager.Instance.PurchaseDiscount(discountId, discountIndex, maxSellAmount);
    }

    /// <summary>
    /// Buys exactly one copy under the same discount id and index.
    /// </summary>
    public void BuyOne()
    {
        IapOfferManager.Instance.PurchaseDiscount(discountId, discountIndex, 1);
    }
}
