/*
 * Implements BaseStore for Android billing through a billing plugin. Init subscribes to plugin
 * events once, picks a public key by application identifier, resets the readiness flags and starts
 * the plugin. When billing is reported supported, the next Refresh requests the configured product
 * IDs. The product callback fills storeProducts and consumes items still owned, and a later
 * Refresh marks the store initialized. A successful payment is posted to the backend as a receipt,
 * and the response handler grants currency, reports analytics, consumes the product and closes the
 * purchase through EndPurchasing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GoogleStore : BaseStore
{
	bool billingSupported = false;
	bool callbacksAdded = false;
	bool consumingOldPurchases = false;
	
	private static string googlePublicKey = string.Empty;
	Dictionary<string, Prime31.IAPProduct> storeProducts = new Dictionary<string, Prime31.IAPProduct>();
	string currentReceipt = string.Empty;
	
	public GoogleStore()
	{
		
	}
	
	public override void Init()
	{
		AddCallbacks();
		
		// Setup is skipped once billing is supported. Setting storeProductsRequested here stops
		// Refresh from requesting products until BillingSupportedEvent clears it.
		if(!billingSupported)
		{
			if(Application.identifier == "com.dorribex.mow")
			{
				googlePublicKey  = "GOOGLE_PLAY_PUBLIC_KEY_MAIN";
			}
			else if(Application.identifier == "com.dorribex.mownml")
			{
				googlePublicKey  = "GOOGLE_PLAY_PUBLIC_KEY_NML";
			}
			else if(Application.identifier == "com.selvatia.mow")
			{
				googlePublicKey  = "GOOGLE_PLAY_PUBLIC_KEY_NITRO";
			}
			else if (Application.identifier == "com.fenretotr.mow")
			{
				googlePublicKey = "GOOGLE_PLAY_PUBLIC_KEY_TR";	
			}
			else
			{
            	googlePublicKey = string.Empty;
			}
			// Flags are reset before the plugin starts so that an earlier attempt cannot leave the
			// store marked ready.
			ResetParams();
			
			Prime31.IAP.init(googlePublicKey);
			
			storeProductsRequested = true;
		}
	}
	
	void ResetParams()
	{
		_initialized = false;
		storeProductsLoaded = false;
		storeProductsRequested = false;
		billingSupported = false;
		
		consumingOldPurchases = false;
	}
	
	public override void Refresh ()
	{
		base.Refresh ();
		// Two Refresh calls are needed: one requests products once billing is supported, and a
		// later one sets _initialized after the list has loaded.
		if (billingSupported && (!storeProductsRequested))
		{
			RequestProductsFromStore();
		}
		else if (!_initialized && storeProductsLoaded)
		{
			_initialized = true;
		}
	}

	internal override void RequestProductsFromStore()
	{
		base.RequestProductsFromStore();
		IapConfig config = ConfigData.GetIapConfig();
		List<string> products = config.GetProductIds();
		if(products != null)
		{
			// When the config returns no ID list, no request is made, so products never load and
			// the store never initializes.
			Prime31.IAP.requestProductData(null, products.ToArray(), OnProductListReceived);
		}
	}
	
	public override bool IsProduct(string productID)
	{
		// Reports false before initialization even if products are already cached.
		if(!_initialized)
		{
			return false;
		}
		return storeProducts.ContainsKey(productID);
	}
	
	public override ProductDetails GetProductDetails(string productID)
	{
		ProductDetails details = new ProductDetails();
		// Returns null, not empty details, unless the store is initialized and the ID is among the
		// loaded products.
		if(initialized)
		{
			Prime31.IAPProduct product = null;
			if(storeProducts.TryGetValue(productID, out product))
			{
				details.productId = productID;
				details.productTitle = product.title;
				details.formattedPrice = product.price;
				return details;
			}
		}
		return null;
		
	}
	
	
	#region Calbacks
	
	private void AddCallbacks()
	{
		// The guard keeps repeated Init calls from subscribing twice, which would run each handler
		// twice per event.
		if(!callbacksAdded)
		{
			Prime31.GoogleIABManager.billingSupportedEvent 	+= BillingSupportedEvent;
			Prime31.GoogleIABManager.billingNotSupportedEvent += BillingNotSupportedEvent;
			Prime31.GoogleIABManager.purchaseSucceededEvent	+= OnPaymentSuccess;
			Prime31.GoogleIABManager.purchaseFailedEvent 	+= OnPaymentFailure;
			
			callbacksAdded = true;
		}
	}
	
	public override void PurchaseProduct(string productID)
	{
		// Every product is bought as a consumable with no extra payload.
		Prime31.IAP.purchaseConsumableProduct(productID, null);
	}
	
	private void BillingSupportedEvent()
	{
		// Plugin events are static, so each handler first checks whether this store compares equal
		// to null and ignores the event if so.
		if(this == null)
		{
			return;
		}
		billingSupported = 	true;
		// Clearing the flag lets the next Refresh send the product request.
		storeProductsRequested = false;
	}
	private void BillingNotSupportedEvent(string error)
	{
		if(this == null)
		{
			return;
		}
		billingSupported = false;
	}
	
	private void OnProductListReceived( List<Prime31.IAPProduct> products )
    {
		if(this == null)
		{
			return;
		}
		storeProducts.Clear();
        foreach(Prime31.IAPProduct product in products)
		{
			storeProducts.Add(product.productId, product);
		}
		
		storeProductsLoaded = true;
		
		
		// Consumes each item the plugin still lists as owned, so it can be bought again; no
		// currency is granted for these.
		if(Prime31.IAP.androidPurchasedItems != null)
		{
			int count = Prime31.IAP.androidPurchasedItems.Count;
			if(count > 0)
			{
				for(int i = 0; i < count; i ++)
				{
					Prime31.GoogleIAB.consumeProduct(Prime31.IAP.androidPurchasedItems[i].productId );
					
				}
			}	
		}
    }
	
	private void OnPaymentSuccess(Prime31.GooglePurchase purchase)
	{
		if(this == null)
		{
            return;
		}
		if(purchase == null)
		{
			EndPurchasing(false);
			return;
		}
		// Nothing is granted until the backend answers the receipt.
		StartCoroutine(ValidateReceipt(purchase, OnBackendReceiptValidated));
	}
	
	private Prime31.GooglePurchase _currentTransaction;
	protected IEnumerator ValidateReceipt(Prime31.GooglePurchase transaction, System.Action<string, Prime31.GooglePurchase> callback)
	{
        // Waits for the profile because the request path includes the player ID.
        while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
            yield return null;

        JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
        // The receipt is the purchase's original JSON plus a "store" field, wrapped under
        // "receipt". Its text is kept for the attribution call after validation.
        JSONObject receipt = new JSONObject(transaction.originalJson);
        receipt.AddField("store", (int)IAPStore.GPP);

        json.AddField("receipt", receipt);

        currentReceipt = receipt.ToString();
		
		string LogID = "IAP purchase";
        // Only one transaction is held. OnIapPurchaseResponse reads and clears it, so a newer
        // purchase sent before the reply replaces it.
        _currentTransaction = transaction;
		NetworkRequestManager.Instance.LegacyRequest("/iap/purchase/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(json), NetworkRequestManager.GetWWWHeader(json), OnIapPurchaseResponse);
		
	}
	private void OnIapPurchaseResponse(string response)
	{
		if(_currentTransaction != null)
			OnBackendReceiptValidated(response, _currentTransaction);
		_currentTransaction = null;
	}

	protected int GetIntFromString( string description )
	{
		// Joins every digit in the text, so "x2 500 gold" gives 2500. With no digits, or too many
		// for an int, TryParse fails and the result is 0.
		string numbers = string.Empty;
		int parsed = 0;
		foreach ( char c in description )
		{
			if ( char.IsDigit( c ) )
				numbers += c;
		}
		int.TryParse( numbers, out parsed );
		return parsed;
		
	}
	
	private void OnBackendReceiptValidated(string data, Prime31.GooglePurchase purchase)
	{
		if(this == null)
		{
			return;
		}
		// An empty reply counts as a failed purchase.
		if(string.IsNullOrEmpty(data))
		{
			EndPurchasing(false);
			return;
		}
		JSONObject response = new JSONObject(data);
		if(response == null)
		{
			EndPurchasing(false);
			return;
		}
		string message = response.GetString("msg", string.Empty);
		int currencyAmount = response.GetInt("reward", 0);
		
		// The backend signals failure with a "msg" field; "reward" holds the amount for ordinary
		// products.
		bool success = string.IsNullOrEmpty(message);
		InGameCurrency currency = InGameCurrency.NONE;
		
		IapConfig config = ConfigData.GetIapConfig();
		IapConfigData offerInfo = config.GetConfigData(purchase.productId);
		// Special offers grant each currency listed in the offer content. Other products grant the
		// backend reward in the currency configured for that product ID.
		Prime31.IAPProduct product = null;
		
		//custom logic for Special offers
		if(success && offerInfo != null && offerInfo.IsSpecialOffer && 
			storeProducts.TryGetValue(purchase.productId, out product))
		{
			//process different currency sending them as array
            IAPTransaction iapTran = new IAPTransaction (purchase, product, currencyAmount);
			
			//sending response data to Analytics
			string eventType_Analytic_Item = "IAP";
			string eventName_Analytic_Item = "PURCHASE";
			
			IAPProductCurrency gcash = null;
			IAPProductCurrency diamond = null;
			IAPProductCurrency gkeys = null;
			IAPProductCurrency skeys = null;
            IAPProductCurrency iap_cash = null;
			
			// Each entry needs an "id" naming an InGameCurrency and an "amount". IDs that fail to
			// parse grant nothing. The backend reward is not granted in this branch.
			JSONObject args = IapOfferManager.Instance.GetOfferContent(purchase.productId);
			if(args != null && args.IsArray)
			{
				for(int i = 0; i < (int)args.Count; i ++)
				{
					string currencyName = args[i].GetString("id", string.Empty);
					int amount = args[i].GetInt("amount", 0);
					InGameCurrency newCurrency = InGameCurrency.NONE;
					
					if(ToolKit.TryParseEnum<InGameCurrency>(ref newCurrency,currencyName))
					{
						PurchaseManager.UpdateCurrency(newCurrency, amount);
					}
					
					if(newCurrency == InGameCurrency.GOLD)
					{
						gcash = new IAPProductCurrency("GRIND","Gold",amount,0.00);
					}
					else if(newCurrency == InGameCurrency.GOLDEN_KEYS)
					{
						gkeys = new IAPProductCurrency("PREMIUM","Gold key",amount,0.00);
					}
					else if(newCurrency == InGameCurrency.SILVER_KEYS)
					{
						skeys = new IAPProductCurrency("PREMIUM_GRIND","Silver key",amount,0.00);
					}
					
					else if(newCurrency == InGameCurrency.ENERGY)
					{
						diamond = new IAPProductCurrency("PREMIUM_GRIND","Energy",amount,0.00);
					}
				}
				
				// Micros divided by 10000 give hundredths of the currency unit, so 4,990,000
				// micros gives 499 and realInCents 4.99.
				int realMoneySpent = (int)(product.priceAmountMicros/10000);
				double realInCents = realMoneySpent / 100.00;
				iap_cash = new IAPProductCurrency(iapTran.currencycode,string.Empty,realMoneySpent,realInCents);
				
				
                //send to analytics
				
				AnalyticsEventSender.SendIAPEvent(eventType_Analytic_Item,eventName_Analytic_Item,product.productId,string.Empty,
					gcash,gkeys,skeys,null,null,iap_cash,null,null,null,null);
				
				Prime31.FacebookCombo.logPurchaseEvent(realInCents, product.currencyCode);

        // Logs the price, currency code, kept receipt and purchase signature to attribution.
        Tenjin.getInstance( Loader._TenjinAPIKey ).Transaction( product.productId, product.currencyCode, 1, realInCents, null, currentReceipt, purchase.signature );
				
				
				//Make offer not appear
				IapOfferManager.Instance.RefreshOffers();
			}
			// Consumed only after granting, so the offer can be bought again.
			Prime31.GoogleIAB.consumeProduct(purchase.productId);
		}
		else if(success && !offerInfo.IsSpecialOffer && storeProducts.TryGetValue(purchase.productId, out product))
		{
            // Currency type comes from the IAP config, and the amount from the backend reply.
            currency = config.GetRewardCurrency(purchase.productId);

            PurchaseManager.UpdateCurrency(currency, currencyAmount);
			
			IAPTransaction iapTran = new IAPTransaction (purchase, product, currencyAmount);

			
			//send to analytics
			
			string eventType_Analytic_Item = string.Empty;
			string eventName_Analytic_Item = string.Empty;
			IAPProductCurrency gcash = null;
			IAPProductCurrency diamond = null;
			IAPProductCurrency gkeys = null;
			IAPProductCurrency skeys = null;
			
			string type = string.Empty;
			string currencyName = string.Empty;
			
			string productid = purchase.productId;
			int realMoneySpent = (int)(product.priceAmountMicros/10000);
			double realInCents = realMoneySpent / 100.00;
			
			Prime31.FacebookCombo.logPurchaseEvent(realInCents,product.currencyCode);

      Tenjin.getInstance( Loader._TenjinAPIKey ).Transaction( product.productId, product.currencyCode, 1, realInCents, null, currentReceipt, purchase.signature );
			
			
			// Sends one analytics event for the granted currency; the Energy event also carries
			// the receipt. A currency not listed here is granted but sends no event.
			if(currency == InGameCurrency.GOLD)
			{
				currencyName = "Gold";
				type = "GRIND";
				eventName_Analytic_Item = "PURCHASE";
				eventType_Analytic_Item = "IAP";
				productid = purchase.productId;
				
				gcash = new IAPProductCurrency(type,currencyName,currencyAmount,0.00);
				AnalyticsEventSender.SendIAPEvent(eventType_Analytic_Item,eventName_Analytic_Item,productid,string.Empty,gcash,
					null,null,null,null,new IAPProductCurrency(iapTran.currencycode,string.Empty,realMoneySpent,realInCents),null,null,null,null);
				
			}
			else if(currency == InGameCurrency.GOLDEN_KEYS)
			{
				currencyName = "Gold key";
				type = "PREMIUM";
				eventType_Analytic_Item = "IAP";
				eventName_Analytic_Item = "PURCHASE";
				productid = purchase.productId;
				
				gkeys = new IAPProductCurrency(type,currencyName,currencyAmount,0.00);
                AnalyticsEventSender.SendIAPEvent(eventType_Analytic_Item, eventName_Analytic_Item, productid, string.Empty, 
						null, gkeys, null, 
						null, null, new IAPProductCurrency(iapTran.currencycode,string.Empty,realMoneySpent,realInCents), null, null, null, null);
			}
			else if(currency == InGameCurrency.SILVER_KEYS)
			{
				currencyName = "Silver key";
				type = "PREMIUM_GRIND";
				eventName_Analytic_Item = "PURCHASE";
				eventType_Analytic_Item = "IAP";
				productid = purchase.productId;
				
				skeys = new IAPProductCurrency(type,currencyName,currencyAmount,0.00);
                AnalyticsEventSender.SendIAPEvent(eventType_Analytic_Item, eventName_Analytic_Item, productid, string.Empty, 
						null, null, skeys, 
						null, null, new IAPProductCurrency(iapTran.currencycode,string.Empty,realMoneySpent,realInCents), null, null, null, null);
				
			}
			else if(currency == InGameCurrency.ENERGY)
			{
				currencyName = "Energy";
				type = "PREMIUM_GRIND";
				eventType_Analytic_Item = "IAP";
				eventName_Analytic_Item = "PURCHASE";
				
				productid = purchase.productId;
				
				diamond = new IAPProductCurrency(type,currencyName,currencyAmount,0.00);
				AnalyticsEventSender.SendIAPEvent(eventType_Analytic_Item,eventName_Analytic_Item,productid,string.Empty,null,null,null,
					null,null,new IAPProductCurrency(iapTran.currencycode,string.Empty,realMoneySpent,realInCents),diamond,currentReceipt,null,null);
			}
			Prime31.GoogleIAB.consumeProduct(purchase.productId);
		}
		
		// The result dialog appears for every parsed reply, and its outcome follows only the
		// backend message.
		EndPurchasing(success);
	}
	
	private void OnPaymentFailure(string error, int errorID)
	{
		// Failures with empty error text are ignored, so no dialog appears and the purchase stays
		// marked in progress.
		if(this == null || string.IsNullOrEmpty(error))
		{
			return;
		}
		EndPurchasing(false);
	}
	
	private void EndPurchasing(bool success)
	{
		// Closes the connecting dialog, shows the outcome and clears the global in-progress flag
		// so another purchase can start.
		CloseConnectingDialog();
		GUIManager.ShowPurchaseResultsDialog(success);
		PurchaseManager.purchaseInProgress = false;
	}
	
	#endregion //Calbacks
}
