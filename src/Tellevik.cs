/*
 * Wraps two Android Java SDKs through Unity's Java bridge. The constructor gets the Wappier
 * singleton, starts its session with the current Unity activity, and sets a campaign on the Tellevik
 * singleton. The other methods then forward tracking events and pause/resume calls to the stored
 * Wappier object, so the constructor must succeed before any of them is used.
 */
using UnityEngine;
using UnityEngine.Networking;
using Assets.SimpleAndroidNotifications;

public class Tellevik 
{
	/// <summary>
	/// TrackPurchase sends these as "PurchaseType." plus the member name, so renaming a member
	/// changes the string the SDK receives.
	/// </summary>
	public enum PURCHASETYPE {CURRENCY, PREMIUM_CURRENCY, EXTRA_CONTENT, COSMETIC_ITEMS, UPGRADE_ITEMS, REMOVE_ADS, ITEM_BUNDLES};

	/// <summary>
	/// TrackAction sends the member name through ToString, so each name here is the exact action
	/// string the SDK receives.
	/// </summary>
	public enum ACTION {
		LEVELCOMPLETE,   // used for story missions or in endless games if there are infinite numbers of levels
		HIGHSCORE,      // used if your game has a high score as a win condition.
		ACHIEVEMENT,    // used for any manual achievement unlocked in the App. Eg. Collected 500 coins in the game
		LEADERBOARD,    // used if your game lets users view a leaderboard.
		NONE,            // used if you have no need to Track any user engagement
		GAME_LAUNCH,     // used for launch of a game after splash screen
		STORY_MISSION_COMPLETED, 
		RANKED_MATCH_COMPLETED, 
		DAILY_OPERATION_COMPLETED, 
		FREE_SUPPLY_CHEST_OPEN, 
		BASIC_SUPPLY_CHEST_OPEN, 
		ELITE_SUPPLY_CHEST_OPEN, 
		DAILY_CHEST_OPEN,
		RANKED_MATCH_WON
	};

	//Android only members
	AndroidJavaObject m_clsWappier;

	public Tellevik (bool bDebugMode) 
	{
		using (var wappierClass = new AndroidJavaClass("sdk.wappier.com.Wappier")) // Class name must match the one found in Jar - Update as needed per project
		{
			// m_clsWappier, set here, is the object that every tracking and lifecycle method calls
			// into.
			m_clsWappier = wappierClass.CallStatic<AndroidJavaObject>("getInstance");
			using (var actClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))   // Get android activity class
			{
				using (var activity = actClass.GetStatic<AndroidJavaObject>("currentActivity"))
				{
					// The activity comes from UnityPlayer.currentActivity, the activity Unity is
					// running in.
					m_clsWappier.Call("startSession",activity);     // Call startSession with reference to activity
				}
			}
		}

		// Tellevik and wappier have a different class naming convention - tellevik has a class called Tellevik while wappier has a class called Wappier.
		// And while the naming is not that important to us, the CallStatic method is case sensitive.
		using (var tellevikClass = new AndroidJavaClass("net.mbc.wizzosdk.Tellevik")) {
			var instance = tellevikClass.CallStatic<AndroidJavaObject>("getInstance");
			instance.Call("setCampaign", "tellevik");
		}
	}

	public void TrackAction (ACTION action) 
	{
		m_clsWappier.Call("trackAction", action.ToString());
	}

	public void TrackPurchase (double dRevenue, string sCurrencyCode, string sReceiptID, PURCHASETYPE purchaseType, string sProductID = null, string sReceiptData = null)
	{
		// Arguments are passed in the order of the Java method's parameters; sProductID and
		// sReceiptData are null when the caller omits them.
		m_clsWappier.Call("trackPurchase", dRevenue, sCurrencyCode, sReceiptID, sProductID, sReceiptData, "PurchaseType."+purchaseType.ToString());
	}

	public void OnPause ()
	{
		// Forwards to the session started in the constructor.
		m_clsWappier.Call("onPause");
	}

	public void OnResume ()
	{
		m_clsWappier.Call("onResume");
	}

}
