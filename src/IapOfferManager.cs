/*
 * Fetches a player's discount and special-offer data from the server into cached JSON objects and
 * runs purchases against them. RefreshOffers starts the discount and special-offer requests. Each
 * request raises a static loading flag, and its response callback clears it. WaitOffersToLoad
 * polls those flags and then calls IapItemCreator.Reset, so the shop view rebuilds from the
 * refreshed caches. Every request first waits until ProfileManager.m_PlayerId is non-empty, and
 * purchases post a bundle whose successful reply updates local currency or gold and the cached
 * discount entry.
 */
using UnityEngine;
using System.Collections;
using I2.Loc;
using System;

public class IapOfferManager : MonoBehaviour {

    [HeaderAttribute("Iap Item Creator")]
    public IapOffersCreator IapItemCreator;

	[HeaderAttribute("Dialog")]
	public ConfirmPurchaseDialog ConfirmDialog;

    /// <summary>
    /// Parsed reply of /iap/discounts, read as an object whose "content" array holds card entries
    /// with "card" and "stack_size" fields. It is set to null when the reply carries an "error"
    /// field, so readers must check for null.
    /// </summary>
    internal JSONObject discount_items;
    /// <summary>
    /// Parsed reply of /iap/specials, iterated as a list of offers that each have a
    /// "special_offer_id" and a "content" array. It is null after an error reply.
    /// </summary>
    internal JSONObject special_items;
    /// <summary>
    /// Set by RequestPromotions and read live by IapOffersCreator.promotion_offers.
    /// </summary>
    internal JSONObject promotion_items;

    /// <summary>
    /// Raised after every purchase_discount reply, whether or not the purchase succeeded.
    /// </summary>
    public System.Action OnDiscountItemBought;

    /// <summary>
    /// Assigned in Start by the first instance only. It stays null until that Start has run, which
    /// is why callers such as IapOffersCreator.OnEnable check Instance for null.
    /// </summary>
    static IapOfferManager _instance;
    public static IapOfferManager Instance
    {
        get
        {
            return _instance;
        }
    }

    IapOfferManager() { }

    void Start()
    {
        if (_instance == null)
        {
            _instance = this;
        }
    }

    internal JSONObject GetDiscountItem(string offer_id, int itemIndex)
    {
        int index = 0;
        JSONObject card_item = discount_items["content"][itemIndex];

        return card_item;
    }

    /// <summary>
    /// Shows the shop spinner, starts both fetches, and hides the spinner once WaitOffersToLoad
    /// sees every flag clear. Each coroutine raises its flag before its first yield, and
    /// StartCoroutine runs that part at once, so the flags are already true when WaitOffersToLoad
    /// first checks them.
    /// </summary>
    internal void RefreshOffers()
    {
        Debug.Log("REFRESH OFFERS ");
        IAPPanel ip = GUIManager.instance.shopPanel.GetComponent<IAPPanel>();
        if (ip) ip.ShowLoading(true);

        StartCoroutine(RequestDiscounts());
        StartCoroutine(RequestSpecialOffer());

        StartCoroutine(WaitOffersToLoad());
    }

    /// <summary>
    /// Static, so every instance shares them. isLoadingOffers covers the specials fetch, and
    /// isLoadingDeltaOffers covers a pending delta_special_offer post.
    /// </summary>
    internal static bool isLoadingOffers = false;
    internal static bool isLoadingDeltaOffers = false;
    IEnumerator WaitOffersToLoad()
    {
        // Each flag is cleared only inside a response callback, so this loop lasts until every
        // started request has answered.
        while (isLoadingDeltaOffers || isLoadingOffers || isLoadingDiscounts)
        {
            yield return null;
        }

        // Reset removes the shop's discount plates and, when the creator is active, re-runs its
        // OnEnable so it picks up the new caches.
        IapItemCreator.Reset();
        IAPPanel ip = GUIManager.instance.shopPanel.GetComponent<IAPPanel>();
        if (ip) ip.ShowLoading(false);
    }

    IEnumerator RequestSpecialOffer()
    {
        isLoadingOffers = true;

        // The URL is built from m_PlayerId, which stays empty until the profile has loaded.
        yield return new WaitUntil(() => { return !string.Equals(ProfileManager.m_PlayerId, string.Empty); });

        // Holds the fetch until a delta_special_offer post has been answered, so the list fetched
        // next reflects that post.
        while (isLoadingDeltaOffers)
        {
            yield return null;
        }

        NetworkRequestManager.Instance.Request(
            "/iap/specials/" + ProfileManager.m_PlayerId,
            null,
            ProfileManager.GetWWWHeader(),
            delegate (string response)
            {
                // Cleared before parsing, so WaitOffersToLoad is released even when the reply is
                // an error.
                isLoadingOffers = false;
                special_items = new JSONObject(response);

                if (special_items == null) return;

                if (special_items.HasField("error"))
                {
                    special_items = null;
                }
                // Runs for error replies too, with special_items already set to null.
                BottomMenuPanel.Instance.ShowOfferNotification();
            }
            );
        yield return null;
    }

    /// <summary>
    /// Posts the offer id to delta_special_offer. While that post is pending, RequestSpecialOffer
    /// holds back its fetch.
    /// </summary>
    public void RequestDeltaSpecial(string offer)
    {
        StartCoroutine(RequestSpecialOffer(offer));
    }

    IEnumerator RequestSpecialOffer(string offer_id)
    {
        isLoadingDeltaOffers = true;
        yield return new WaitUntil(() => { return !string.Equals(ProfileManager.m_PlayerId, string.Empty); });

        JSONObject bundle = new JSONObject();
        bundle.AddField("offer_id", offer_id);

        JSONObject data = new JSONObject();
        data.AddField("bundle", bundle);

        NetworkRequestManager.Instance.Request(
            "/iap/delta_special_offer/" + ProfileManager.m_PlayerId,
            data,
            null,
            delegate (string resp)
            {
                isLoadingDeltaOffers = false;
            }
            );
    }

    /// <summary>
    /// Posts the player's XP and id to /iap/promotions and keeps the parsed reply in
    /// promotion_items, or null after an error reply. It raises no loading flag, so
    /// WaitOffersToLoad does not wait for it.
    /// </summary>
    IEnumerator RequestPromotions()
    {
        yield return new WaitUntil(() => { return !string.Equals(ProfileManager.m_PlayerId, string.Empty); });
        Debug.Log("REQUEST");
        JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
        bundleData.AddField("playerExp", ProfileManager.m_PlayerXP);
        bundleData.AddField("playerId", ProfileManager.m_PlayerId);

        JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
        postData.AddField("bundle", bundleData);

        NetworkRequestManager.Instance.Request(
            "/iap/promotions",
            postData,
            ProfileManager.GetWWWHeader(),
            delegate (string response)
            {
                Debug.Log("DATA " + response);
                promotion_items = new JSONObject(response);

                if (promotion_items == null || promotion_items.HasField("error"))
                {
                    promotion_items = null;
                }
            }
            );
        yield return null;
    }

    public static bool isLoadingDiscounts = false;
    IEnumerator RequestDiscounts()
    {
        // Raised before the first yield, so WaitOffersToLoad sees it on its first check.
        isLoadingDiscounts = true;
        yield return new WaitUntil(() => { return !string.Equals(ProfileManager.m_PlayerId, string.Empty); });
        {
            NetworkRequestManager.Instance.Request(
                "/iap/discounts/" + ProfileManager.m_PlayerId,
                null,
                ProfileManager.GetWWWHeader(),
                delegate (string response)
                {
                    // Cleared before parsing, for the same reason as in RequestSpecialOffer.
                    isLoadingDiscounts = false;
                    discount_items = new JSONObject(response);

                    if (discount_items == null || discount_items.HasField("error"))
                    {
                        discount_items = null;
                    }
                }
                );
        }
        yield return null;
    }
    /// <summary>
    /// Returns the "price" field of the entry at itemIndex in the discount content array, or 0 when
    /// that field is absent.
    /// </summary>
    internal int GetDiscountPrice(string offer_id, int itemIndex)
    {
        int index = 0;

        for (int i = 0; i < discount_items.Count; i++)
        {
            if (discount_items[i].GetString("offer_id", string.Empty) == offer_id)
            {
                index = i;
                break;
            }
        }

        JSONObject card_item = discount_items["content"][itemIndex];
        int price = card_item.GetInt("price", 0);

        return price;
    }

    /// <summary>
    /// Searches special_items in order for the first offer whose special_offer_id compares equal to
    /// productId, and returns its "content" array. It returns null when nothing is cached or
    /// nothing matches.
    /// </summary>
    internal JSONObject GetOfferContent(string productId)
    {
        if (special_items == null || special_items.Count == 0)
            return null;

        for (int i = 0; i < special_items.Count; i++)
        {
            string offerId = special_items[i].GetString("special_offer_id", string.Empty);
            if (offerId.CompareTo(productId) == 0)
            {
                return special_items[i].GetField("content");
            }
        }

        return null;
    }

    // Request to purchase the offer. Start spinner wheel and send call to server
    internal void PurchaseOffer(string productId)
	{
		// The reply handler goes through Instance, so nothing is sent before the singleton is set.
		if (Instance != null)
		{
			JSONObject bundle = new JSONObject();
			bundle.AddField("offer_id", productId);

			JSONObject data = new JSONObject();
			data.AddField("bundle", bundle);

            // The purchase-results dialog acts as a spinner, and the callback hides it on both
            // success and error.
            GUIManager.ShowPurchaseResultsDialog(true);
            NetworkRequestManager.Instance.Request(
	            "/iap/purchase_offer/" + ProfileManager.m_PlayerId,
	            data,
	            null,
	            delegate (string response)
                {
                    JSONObject json = new JSONObject(response);

                    // A "msg" field marks a failed purchase, and its absence means success.
                    JSONObject error = json.GetField("msg");

                    if (error == null)
                    {
                        // success.
                        // Get all the items inside the content field and update player balance
                        // accordingly.
                        string serverProductId = json.GetString("product_id", string.Empty);

                        // Search the content that matches the product name
                        JSONObject offerContent = Instance.GetOfferContent(serverProductId);

                        // The product id from the reply, not the requested one, selects the
                        // content. When no cached offer matches, no currency changes and the
                        // offers are not refreshed.
                        if (offerContent && offerContent.IsArray)
                        {
                            for (int i = 0; i < offerContent.Count; ++i)
                            {
                                // Each entry's "id" must parse as an InGameCurrency value, and
                                // entries that fail to parse are skipped. For example, an id that
                                // parses as GOLD with amount 500 passes 500 to UpdateCurrency.
                                string itemType = offerContent[i].GetString("id", string.Empty);
                                // Get all available fields. These are optional
                                int amount = offerContent[i].GetInt("amount", 0);

                                InGameCurrency currency = InGameCurrency.NONE;

                                if (ToolKit.TryParseEnum(ref currency, itemType))
                                {
                                    PurchaseManager.UpdateCurrency(currency, amount);
                                }
                            }

                            // Re-fetches both offer lists, so the bought offer's new state comes
                            // from the server.
                            Instance.RefreshOffers();
                        } 
                    }
                    else
				    {
						Debug.LogError("Purchase offer with virtual currency Error " + error.str);
				    }

				    GUIManager.instance.HideDialog(GUIManager.Dialog.PurchaseResultDialog);
                }
		);
		}
	}

    /// <summary>
    /// Checks gold and the sold limit locally, then posts the purchase. On a reply with a "card"
    /// field, it charges gold, bumps the cached stack_size, and reloads the player's cards.
    /// </summary>
    internal void PurchaseDiscount(string offer_id, int item_index, int howMany)
    {
        // Purchases are ignored while the loading screen is showing.
        if (GUIManager.instance && GUIManager.instance.loadingScreen && GUIManager.instance.loadingScreen.activeSelf) {
           return; 
        }

        Debug.Log("OFFER ID 1 " + offer_id);
        // item_index indexes the content array directly, while offer_id is only forwarded to the
        // server.
        JSONObject card_item = discount_items["content"][item_index];

        int price = 0;
        int rank = 0;
        // A card id that contains "COMMAND" is a command card, and any other id is a squad. If the
        // entry is missing or its id fails to parse, rank stays 0 and the price and limit come
        // from rank 0.
        if (card_item && !card_item.IsNull) {
            string card = card_item.GetString("card", string.Empty);
            if (card.Contains("COMMAND"))  {
                CommandModule.CommandManager.CommandTypes command_type = CommandModule.CommandManager.CommandTypes.NONE;

                if (ToolKit.TryParseEnum<CommandModule.CommandManager.CommandTypes>(ref command_type, card)) {
                    rank = CommandModule.CommandManager.GetRank(command_type);
                }
            } else {
                CharacterModule.CharacterManager.SquadTypes squad_type = CharacterModule.CharacterManager.SquadTypes.NONE;

                if (ToolKit.TryParseEnum<CharacterModule.CharacterManager.SquadTypes>(ref squad_type, card)) {
                    rank = CharacterModule.CharacterManager.GetRank(squad_type);
                }
            }
        }

        price = GameConfig.GetCardSellPriceByRank(rank);
        int max_amount = GameConfig.GetCardMaxSellAmountByRank(rank);
        // stack_size counts how many of this card have already been bought, and a successful
        // purchase adds to it below.
        int stack_size = discount_items["content"][item_index].GetInt("stack_size", 0);

        // Example: a price of 50 and howMany 3 give 150, which is refused when the player holds
        // less than 150 gold.
        int totalCost = price * howMany;
        if (totalCost > ProfileManager.m_PlayerGold)
        {
            // not enough gold
            GUIManager.ShowNoDiscountCardsDialog(ScriptLocalization.Get("MoW/NOT_ENOUGH_GOLD"));
            return;
        }
        else if (stack_size > max_amount || howMany > max_amount - stack_size)
        {
            // Sold out when the count already bought exceeds the rank limit or the request would
            // pass it. With limit 10 and stack_size 7, howMany 3 proceeds and howMany 4 is
            // refused.
            GUIManager.ShowNoDiscountCardsDialog(ScriptLocalization.Get("MoW/SOLD_OUT"));
            return;
        }

        JSONObject bundle = new JSONObject();
        bundle.AddField("amount", howMany);
        bundle.AddField("playerId", ProfileManager.m_PlayerId);
        bundle.AddField("offerId",offer_id);
        bundle.AddField("item",item_index);

        JSONObject data = new JSONObject();
        data.AddField("bundle", bundle);

        if (GUIManager.instance && GUIManager.instance.shopPanel) 
        {
            IAPPanel ip = GUIManager.instance.shopPanel.GetComponent<IAPPanel>();
            if (ip != null) ip.ShowLoading(true);
        }

        NetworkRequestManager.Instance.Request(
            "/iap/purchase_discount/" + ProfileManager.m_PlayerId,
            data,
            null,
            delegate (string response) 
        {
                JSONObject resultData = new JSONObject(response);

                // A "card" field marks success. The charge uses the rank of the card the server
                // returned and is skipped if that id does not parse.
                if (resultData.HasField("card"))
                {
                    string card_id = resultData.GetString("card", string.Empty);

                    if (card_id.Contains("COMMAND")) {
                        CommandModule.CommandManager.CommandTypes command_type = CommandModule.CommandManager.CommandTypes.NONE;

                        if (ToolKit.TryParseEnum<CommandModule.CommandManager.CommandTypes>(ref command_type, card_id)) {
                            rank = CommandModule.CommandManager.GetRank(command_type);

                            ProfileManager.m_PlayerGold -= howMany * GameConfig.GetCardSellPriceByRank(rank);
                        }

                    } else {
                        CharacterModule.CharacterManager.SquadTypes squad_type = CharacterModule.CharacterManager.SquadTypes.NONE;

                        if (ToolKit.TryParseEnum<CharacterModule.CharacterManager.SquadTypes>(ref squad_type, card_id)) {
                            rank = CharacterModule.CharacterManager.GetRank(squad_type);

                            ProfileManager.m_PlayerGold -= howMany * GameConfig.GetCardSellPriceByRank(rank);
                        }
                    }

                    // Updates the cached entry in place, so the next sold-out check and plate
                    // rebuild see the new count, for example 7 + 3 = 10.
                    JSONObject unit_items = discount_items.GetField("content");
                    int response_stack_size = unit_items[item_index].GetInt("stack_size", 0);
                    unit_items[item_index].SetField("stack_size", response_stack_size + howMany);

                    // Reloads the player's cards and battle deck, so the bought copies appear.
                    PlayerUnitsModule.PlayerUnitsManager.LoadPlayerCards();
                    PlayerUnitsModule.PlayerUnitsManager.LoadPlayerBattleDeck();
                }
                else
                {
                    Debug.LogError("Discount unit purchase failed. Data: " + response);
                }

                if (OnDiscountItemBought != null)
                    OnDiscountItemBought();

                GUIManager.instance.HideDialog(GUIManager.Dialog.BuyCardDialog);

                if (GUIManager.instance && GUIManager.instance.shopPanel)
                {
                    IAPPanel ip = GUIManager.instance.shopPanel.GetComponent<IAPPanel>();
                    if (ip != null) ip.ShowLoading(false);
                }
            }
        );
    }

    internal void PurchaseSpecialOffer(string offerId)
    {

    }

    internal void PurchasePromotionOffer(string offerId)
    {

    }
}
