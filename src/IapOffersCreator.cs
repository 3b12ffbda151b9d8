/*
 * Builds the shop's discount plates and offer panels from data cached by IapOfferManager. OnEnable
 * takes the manager's discount and special caches. Populate then waits until both are non-null and
 * character and command stats are loaded, and rebuilds the plates and panels. UpdateLayout waits
 * for that and forces a layout rebuild. The manager calls Reset after a refresh, and
 * LoadDiscounts, hooked to PlayerUnitsManager.RefreshNewUnitsIndicator, rebuilds only the plates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using System;
using UnityEngine.UI;
using I2.Loc;
using PlayerCommandsModule;
using PlayerUnitsModule;
using CharacterModule;
using CommandModule;

public partial class IapOffersCreator : MonoBehaviour {

    [HeaderAttribute("Discount Units")]
    public TextMeshProUGUI DiscountsHeader;

    [HeaderAttribute("Promotion Offers")]
    public IapSpecialOfferPanel PromotionItem;

    [HeaderAttribute("Special Offers")]
    public IapSpecialOfferPanel SpecialOfferItem;
    public GameObject DiscountItemTemplate, LoadScreen, DiscountsPanel;
    private List<GameObject> listOffers, listSpecialOffers;

    /// <summary>
    /// Read live from the manager on each access, unlike discounts and special_offers, which
    /// OnEnable assigns.
    /// </summary>
    internal JSONObject promotion_offers
    {
        get { return IapOfferManager.Instance.promotion_items; }

    }

    internal JSONObject discounts;
    internal JSONObject special_offers;

    /// <summary>
    /// Set when Populate finishes. UpdateLayout waits on it, and Reset clears it.
    /// </summary>
    private bool items_created = false;

    bool first_start;

    public IapOffersCreator() {
        listOffers = new List<GameObject>();
        listSpecialOffers = new List<GameObject>();

        first_start = true;
	}

    void Start()
    {
        // The template stays hidden, and each instantiated plate is activated on its own.
        ToolKit.SetActive(DiscountItemTemplate, false);

        ToolKit.SetActive(LoadScreen, true);

        // Paired with the removal in OnDestroy, so the static event drops this handler when the
        // object is destroyed.
        PlayerUnitsModule.PlayerUnitsManager.RefreshNewUnitsIndicator += LoadDiscounts;
    }

    private void OnDestroy()
    {
        PlayerUnitsModule.PlayerUnitsManager.RefreshNewUnitsIndicator -= LoadDiscounts;
    }

    void OnEnable()
    {
        // Before the manager's Start has run there is nothing to take, and a later Reset calls
        // this again.
        if (IapOfferManager.Instance == null) return;

        discounts = IapOfferManager.Instance.discount_items;
        special_offers = IapOfferManager.Instance.special_items;

        StartCoroutine(Populate());
        StartCoroutine(UpdateLayout());
    }

	IEnumerator Populate()
	{
		// Polls every frame. While either cache is null, nothing is built and UpdateLayout keeps
		// waiting.
		while (discounts == null || special_offers == null || !CharacterManager.characterStatsLoaded || !CommandManager.commandStatsLoaded)
		{
			yield return null;
		}
        
		ClearDiscounts();
		CreatePlates();
		CreateSpecialOffer();

		items_created = true;
	}

    /// <summary>
    /// The plates' parent: the ScrollRect content when there is one, where CreatePlates puts them.
    /// </summary>
    Transform DiscountsContainer
    {
        get
        {
            ScrollRect scRect = DiscountsPanel.GetComponent<ScrollRect>();
            return (scRect != null && scRect.content != null) ? scRect.content : DiscountsPanel.transform;
        }
    }

    public void Reset()
    {
        Transform tContainer = DiscountsContainer;
        int amount = tContainer.childCount;

        // Walks down to index 1, so the container's first child is kept, whereas ClearDiscounts
        // goes down to index 0.
        for (int i = amount - 1; i > 0; i--)
        {
            Debug.Log("I " + i);
            Destroy(tContainer.GetChild(i).gameObject);
        }

        if (PromotionItem) PromotionItem.gameObject.SetActive(false);
        listSpecialOffers.Clear();

        items_created = false;

		// An inactive creator rebuilds through OnEnable when it is next shown.
		if (this.gameObject.activeInHierarchy)
			OnEnable();
	}

    void CreateSpecialOffer()
    {
        // Both panels start hidden, so they stay hidden during the tutorial and when there are no
        // offers.
        ToolKit.SetActive(PromotionItem, false);
        ToolKit.SetActive(SpecialOfferItem, false);

     	if (TutorialManager.Instance && TutorialManager.Instance.IsInTutorial())
     		return;

        if (special_offers == null || special_offers.IsNull || special_offers.Count <= 0)
        {
            SpecialOfferItem.gameObject.SetActive(false);
            PromotionItem.gameObject.SetActive(false);
            return;
        }

		// Limits the offers_seen request to one per call, even when several offers are new.
		bool ack = false;

		DateTime timeNow = DateTime.UtcNow;
        for (int i = 0; i < special_offers.Count; i++)
        {
            DateTime startDate = special_offers[i].GetDate("start_date", DateTime.UtcNow);
            DateTime endDate = special_offers[i].GetDate("end_date", DateTime.UtcNow).ToUniversalTime();

            Debug.Log(special_offers[i]);

            bool ack_seen = special_offers[i].GetBool("acknowledged", false);

            if (!ack && !ack_seen)
            {
                NetworkRequestManager.Instance.Request(
                "/iap/offers_seen/" + ProfileManager.m_PlayerId, null
                );
                BottomMenuPanel.Instance.ShowOfferNotification(false);
                ack = true;
            }

           // Marking every offer locally means offers_seen is sent again only after a new fetch
           // replaces the list.
           special_offers[i].SetField("acknowledged", true);

			// Non-seasonal offers go to PromotionItem and seasonal ones to SpecialOfferItem. Each
			// panel shows one offer, so a later offer of the same kind overwrites or hides what an
			// earlier one set.
			bool isSeasonal = special_offers[i].GetBool("seasonalOffer", false);

			if(!isSeasonal) {
				if (timeNow > endDate)
				{
					ToolKit.SetActive(PromotionItem, false);
				}
				else
				{                
                    Debug.Log("OOFER END DATE " + endDate);
					PromotionItem.SetSpecialOfferInfo(i);
					PromotionItem.SetupTimer(endDate);
					ToolKit.SetActive(PromotionItem, true);
				}
			} else {
                if (timeNow > endDate)
                {
                    ToolKit.SetActive(SpecialOfferItem, false);
                }
                else
                {
                    SpecialOfferItem.SetSpecialOfferInfo(i);
                    SpecialOfferItem.SetupTimer(endDate);
                    ToolKit.SetActive(SpecialOfferItem, true);
                }
			}
        }
    }

    void CreatePromotionOffer()
    {
    }

    void ClearDiscounts()
    {
        if (DiscountsPanel == null || this == null)
        {
            return;
        }

        if (DiscountsPanel)
        {
            Transform tContainer = DiscountsContainer;
            int amount = tContainer.childCount;

            // Destroy takes effect at the end of the frame, so childCount and GetChild stay valid
            // through the loop.
            for (int i = amount - 1; i >= 0; i--)
            {
                Debug.Log("I " + i);
                Destroy(tContainer.GetChild(i).gameObject);
            }
        }
    }

    public void LoadDiscounts()
    {
        // Unity compares a destroyed component equal to null, so a late event call ends here.
        if (this == null) return;

        if (IapOfferManager.Instance == null || IapOfferManager.Instance.discount_items == null)
        {
            return;
        }

        discounts = IapOfferManager.Instance.discount_items;
        ClearDiscounts();
        CreatePlates();
    }

    /// <summary>
    /// Instantiates one plate per entry in the discount content array and fills in its title, card
    /// view, price and remaining count.
    /// </summary>
    void CreatePlates()
    {
        if (this == null || DiscountsPanel == null) return;

        // Without discount data, the whole discounts panel is hidden.
        if (discounts == null || discounts.Count == 0)
        {
            ToolKit.SetActive(DiscountsPanel, false);
            return;
        }

        ToolKit.SetActive(DiscountsPanel, true);

        if (DiscountItemTemplate == null) return;

        if (listOffers == null) return;

        if (DiscountsHeader) DiscountsHeader.text = discounts.GetString("content_description", string.Empty);

        JSONObject unit_items = discounts.GetField("content");

        if (unit_items == null) return;

        for (int i = 0; i < unit_items.Count ; i++)
        {
            GameObject plate = Instantiate(DiscountItemTemplate, this.transform.position, Quaternion.identity) as GameObject;
            listOffers.Add(plate);

            IapOfferPlate ioPlate = plate.GetComponent<IapOfferPlate>();

            if (ioPlate == null)
            {
                continue;
            }

            string card_id = unit_items[i].GetString("card", string.Empty);

            if (!card_id.Contains("COMMAND"))  {
                CharacterManager.SquadTypes squad_type = CharacterManager.SquadTypes.NONE;

                if (ToolKit.TryParseEnum<CharacterManager.SquadTypes>(ref squad_type, card_id))
                {
                    if (ioPlate.title != null) ioPlate.title.text = CharacterManager.GetName(squad_type);

                    ToolKit.SetActive(ioPlate.UnitTemplate, true);
                    ToolKit.SetActive(ioPlate.CommandTemplate, false);

                    ioPlate.squad_type = squad_type;

                    var sprite = PlayerUnitsManager.GetCardSprite(squad_type);
                    var rank = CharacterManager.GetRank(squad_type);
                    ioPlate.AddUnit(sprite, rank);

                    ioPlate.price_amount = GameConfig.GetCardSellPriceByRank(rank);
                    // The plate keeps the remaining count, which is the rank limit minus what was
                    // bought; for example, a limit of 10 and stack_size 7 give 3.
                    ioPlate.stack_size = GameConfig.GetCardMaxSellAmountByRank(rank) - unit_items[i].GetInt("stack_size", 0);
                }
            } else {
                CommandManager.CommandTypes command_type = CommandManager.CommandTypes.NONE;

                if (ToolKit.TryParseEnum<CommandManager.CommandTypes>(ref command_type, card_id))
                {
                    if (ioPlate.title != null) ioPlate.title.text = ScriptLocalization.Get("Cards/" + command_type);

                    ToolKit.SetActive(ioPlate.UnitTemplate, false);
                    ToolKit.SetActive(ioPlate.CommandTemplate, true);

                    ioPlate.command_type = command_type;

                    var sprite = PlayerCommandsManager.GetCardSprite(command_type);
                    var rank = CommandManager.GetRank(command_type);
                    ioPlate.AddCommand(sprite, rank);

                    ioPlate.price_amount = GameConfig.GetCardSellPriceByRank(rank);
                    ioPlate.stack_size = GameConfig.GetCardMaxSellAmountByRank(rank) - unit_items[i].GetInt("stack_size", 0);
                }
            }
            
			if (ioPlate.price != null && SpriteManager.Instance != null) ioPlate.price.text = ioPlate.price_amount.ToString() + "" + SpriteManager.Instance.GetUICurrencyIcon(InGameCurrency.GOLD);

			// The price is coloured as unavailable when it exceeds the player's current gold.
			if (ioPlate.price != null && ioPlate.price_amount > ProfileManager.m_PlayerGold)
            {
                ioPlate.price.color = (Color)ColorManager.Instance.UnavailableGoldColor;
            }
			else if (ioPlate.price != null)
            {
                ioPlate.price.color = (Color)ColorManager.Instance.AvailableGoldColor;
            }
			
			// The offer id comes from the discounts root, not the entry, and is "null" when
			// absent. The index i is what PurchaseDiscount uses in the content array.
			ioPlate.SetValues(discounts.GetString("offer_id", "null"), i);
        
            // Uses the same parent choice as DiscountsContainer, and passing false keeps the
            // template's local position, rotation and scale under the new parent.
            if (DiscountsPanel != null) {
				ScrollRect scRect = DiscountsPanel.GetComponent<ScrollRect>();

				if(scRect != null)
					plate.transform.SetParent(scRect.content, false);
				else
					plate.transform.SetParent(DiscountsPanel.transform, false);
                
			}

            ToolKit.SetActive(plate, true);
        }
    }

    IEnumerator UpdateLayout()
    {
        while (items_created == false)
        {
            yield return null;
        }

        // Waits until the end of the frame so the new plates are in place before the RectTransform
        // layout is rebuilt.
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(this.gameObject.GetComponent<RectTransform>());
        yield return new WaitForEndOfFrame();

        if (first_start)
        {
            first_start = false;
        }
    }
}
