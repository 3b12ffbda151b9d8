/*
 * Fills an offer panel from the offer manager's JSON and starts its payment. SetSpecialOfferInfo
 * takes either a special item by index or the promotion item and parses its currency. It then
 * shows the price and description, fills the reward slots and downloads the image. StartPayment
 * relies on the currency and product id stored by that call, so it must follow it. The timer's
 * run-out event hides the panel. That handler is attached on enable and removed on disable, and
 * disabling also destroys a downloaded sprite.
 */
using UnityEngine; using UnityEngine.UI; using System; using I2.Loc; using TMPro; public class IapSpecialOfferPanel : MonoBehaviour{
	[Header("Rewards")]
	public IAPOfferedItem[] IapOfferedItems;

	[Header("Offer Panel Image")]
	public Image OfferImage;

	[Header("Offer Panel Text Components")]
	public TextMeshProUGUI OfferPrice;
	public TextMeshProUGUI OfferDescription;
	public IapSpecialOfferTimer Timer;

	DateTime _endDate;

  	InGameCurrency currency;
    bool _imageLoaded;
    string productId = string.Empty;
    /// <summary>
    /// Holds the price colour from the first fill, so each later fill can undo a red colour set for
    /// an unaffordable price.
    /// </summary>
    Color? _priceColor;


	void OnEnable()
	{
        Timer.TimeRunOut += HandleTimeOut;	
	}

	void OnDisable()
	{

        if (OfferImage != null && _imageLoaded)
        {
            _imageLoaded = false;
            Destroy(OfferImage.sprite);
        }

        if (Timer != null)
            Timer.TimeRunOut -= HandleTimeOut;	
	}
	
	void HandleTimeOut()
	{
		gameObject.SetActive(false);
	}


	public void SetupTimer(DateTime endDate) {
		_endDate = endDate;
		if (Timer != null) {
			Timer.NextOfferReceiveTime(endDate);
		}
	}


	public void SetSpecialOfferInfo(int itemIdex, bool isPromotion = false)
	{
		JSONObject itemData = null;
		JSONObject items = null;
		if(!isPromotion){
			itemData = IapOfferManager.Instance.special_items[itemIdex];
		}else
		{
			itemData = IapOfferManager.Instance.promotion_items;
		}
		
		items = itemData.GetField("content");
		
		// Returning here leaves currency and productId from any earlier fill, and StartPayment
		// would use those values.
		if(items == null || items.IsNull)
		{
			return;
		}

		// set rewards
		string c = itemData.GetString("currency", string.Empty);

		
		ToolKit.TryParseEnum<InGameCurrency>(ref currency, c);

		// The same id serves as the store product id for cash and as the offer id for other
		// currencies.
		productId = itemData.GetString("special_offer_id", string.Empty);
		if (_priceColor == null)
			_priceColor = OfferPrice.color;
		OfferPrice.color = _priceColor.Value;
		// Cash prices come from the store. The title is cut at "(", so "Starter Pack (Game)" shows
		// "Starter Pack ".
		if (currency == InGameCurrency.CASH)
		{
			ProductDetails details = PurchaseManager.Instance.GetProductDetails(productId);
			if (details == null)
			{
				OfferPrice.text = "N/A";
				OfferDescription.text = itemData.GetString("content_description", ScriptLocalization.Get("MoW/NO_DESCRIPTION_AVAILABLE"));
			}
			else
			{
				OfferPrice.text = details.formattedPrice;
				var description_ = details.productTitle;
				if (OfferDescription != null)
				{
					int i = description_.IndexOf("(");
					if (i >= 0)
					{
						description_ = description_.Substring(0, i);
					}
					else
					{
						description_ = description_;
					}
				}
				
				if (LocalizationManager.CurrentLanguageCode == "ar")
				{
					OfferDescription.text = LocalizationManager.ApplyRTLfix(description_);
				}
				else
				{
					OfferDescription.text = description_;
				}
			}
		}
		else
		{
			// A missing price reads as 0, so the price is never shown in red.
			float price = itemData.GetFloat("price", 0);

			switch (currency)
			{
				case InGameCurrency.GOLD:
					// The price turns red when the player cannot afford it; it starts from its
					// original colour on each fill.
					if (ProfileManager.m_PlayerGold < price)
						OfferPrice.color = Color.red;
					break;
				case InGameCurrency.GOLDEN_KEYS:
					if (ProfileManager.m_PlayerGoldenKeys < price)
						OfferPrice.color = Color.red;
					break;
				case InGameCurrency.SILVER_KEYS:
					if (ProfileManager.m_PlayerSilverKeys < price)
						OfferPrice.color = Color.red;
					break;
			}
			// The price is followed by the currency icon string.
			OfferPrice.text = price + SpriteManager.Instance.GetUICurrencyIcon(currency);
			OfferDescription.text = itemData.GetString("content_description", ScriptLocalization.Get("MoW/NO_DESCRIPTION_AVAILABLE"));
		}
		
		// Content entries beyond the number of slots are ignored. An entry whose id is not a
		// currency name leaves its slot untouched.
		for(int i = 0; i < items.Count; i++)
		{
			string key = items[i].GetString("id","null"); 
            if (i < IapOfferedItems.Length)
            {
                string type = items[i].GetString("type", string.Empty);
                InGameCurrency c_ = InGameCurrency.NONE;
                if (ToolKit.TryParseEnum<InGameCurrency>(ref c_, items[i].GetString("id", string.Empty)))
                {
                    Debug.Log("INGAME CURRENCY TO Buy " + c_);
                    IapOfferedItems[i].Setup(items[i].GetInt("amount", 0).ToString(), c_);
                }
            }
		}

		if (OfferImage != null)
		{
			// The callback can arrive after the panel is destroyed, which the Unity null check on
			// this catches.
			NetworkRequestManager.Instance.RequestImage(itemData.GetString("img_url", string.Empty),(Texture2D texture)=>{
				if (this == null || texture == null)
				return;
				if(OfferImage)
				{
					// Each created sprite is destroyed when it is replaced or on disable, and
					// _imageLoaded marks that one exists.
					if (_imageLoaded)
						Destroy(OfferImage.sprite);
					OfferImage.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100f);
					_imageLoaded = true;
				}
			});
		}
	}
	
	public void StartPayment()
	{
		// Blocks a second payment while one is running.
		if (PurchaseManager.purchaseInProgress)
			return;
		
		Debug.Log("Purchase of Special offer started ");
		// Cash goes through the store purchase with quantity 1, and other currencies through the
		// offer manager.
		if (currency == InGameCurrency.CASH)
		{
			PurchaseManager.Purchase(productId, currency, 1);
		}
		else
		{
			IapOfferManager.Instance.PurchaseOffer(productId);
		}
	}

    void HandleSuccess(PurchaseInformation info)
    {
    }
}
