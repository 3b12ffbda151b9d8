// Stand-in for Prime31's in-app billing combo (IAP, GoogleIAB, GoogleIABManager and their data types).
// Billing answers unpaid: the store reports billing as supported and lists each product it is asked for (the id as
// its title, a fixed price), owns no purchases, and every purchase fails through GoogleIABManager.purchaseFailedEvent.
// Answers arrive on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
	public class IAPProduct
	{
		public string productId;
		public string title;
		public string price;
		public string currencyCode;
		public long priceAmountMicros;
	}

	public class GooglePurchase
	{
		public string productId;
		public string originalJson;
		public string signature;
	}

	public static class IAP
	{
		public static List<GooglePurchase> androidPurchasedItems = new List<GooglePurchase>();

		public static void init(string androidPublicKey)
		{
			NextFrame.Run(GoogleIABManager.RaiseBillingSupported);
		}

		public static void requestProductData(string[] iosProductIdentifiers, string[] androidSkus, Action<List<IAPProduct>> completionHandler)
		{
			List<IAPProduct> products = new List<IAPProduct>();
			foreach (string sku in androidSkus ?? iosProductIdentifiers ?? new string[0])
				products.Add(new IAPProduct { productId = sku, title = sku, price = "$0.99", currencyCode = "USD", priceAmountMicros = 990000 });
			if (completionHandler != null) NextFrame.Run(() => completionHandler(products));
		}

		public static void purchaseConsumableProduct(string productId, Action<bool, string> completionHandler)
		{
			const string error = "Billing unavailable: no payment account";
			NextFrame.Run(() =>
			{
				GoogleIABManager.RaisePurchaseFailed(error, 3);
				if (completionHandler != null) completionHandler(false, error);
			});
		}
	}

	public static class GoogleIAB
	{
		public static void consumeProduct(string sku) { }
	}

	public static class GoogleIABManager
	{
		public static event Action billingSupportedEvent;
#pragma warning disable 67 // never raised: billing is supported and nothing is ever paid
		public static event Action<string> billingNotSupportedEvent;
		public static event Action<GooglePurchase> purchaseSucceededEvent;
#pragma warning restore 67
		public static event Action<string, int> purchaseFailedEvent;

		internal static void RaiseBillingSupported() { if (billingSupportedEvent != null) billingSupportedEvent(); }
		internal static void RaisePurchaseFailed(string error, int response) { if (purchaseFailedEvent != null) purchaseFailedEvent(error, response); }
	}

	// Runs an answer at the start of the next frame, as the plug-in's native callbacks would arrive.
	static class NextFrame
	{
		public static void Run(Action action)
		{
			Action once = null;
			once = () => { FrameLoop.BeforeFrame -= once; action(); };
			FrameLoop.BeforeFrame += once;
		}
	}
}
