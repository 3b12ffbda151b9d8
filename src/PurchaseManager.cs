/*
 * Drives in-app purchases through one persistent store component. It also changes the player's
 * local currency counts and reloads them from the server. Awake keeps the first instance and
 * destroys later ones. Init then starts a loop that, once per second while online, either creates
 * the store or refreshes it. Purchase requests go through the static Purchase entry. A purchase is
 * allowed only when no other is in progress, the store reports itself initialized and the product
 * id is known.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Carries a purchase's product id, its price in the local currency with that currency's code, and
/// a dollar price, in the shape taken by OnPurchaseSucceeded.
/// </summary>
public class PurchaseInformation{
    internal double price;
    internal string productId;
    internal string currencyCode;
    internal double dollarPrice;

    public PurchaseInformation(string productId, double price, string currencyCode, double dollarPrice){
        this.productId = productId;
        this.price = price;
        this.currencyCode = currencyCode;
        this.dollarPrice = dollarPrice;
    }
}
public class ProductDetails{
    public string productId;
    public string productTitle;
    public string formattedPrice;
}
public class PurchaseManager : MonoBehaviour {
    private static PurchaseManager s_Instance = null;
    public static PurchaseManager Instance
    {
        get { return s_Instance; }
    }

    /// <summary>
    /// Returns true only for the first instance, which survives scene loads. A second one destroys
    /// its own GameObject, so Init runs once.
    /// </summary>
    private bool CreateSingleton()
    {
        if (s_Instance != null) {
            Destroy(this.gameObject);
            return false;
        }
        else
        {
            ToolKit.DontDestroyOnLoad(this.gameObject);
            s_Instance = this;
            return true;
        }
    }
    internal static Action<PurchaseInformation> OnPurchaseSucceeded;
    internal static bool purchaseInProgress = false;
	public static float validateReceiptWait = 0.0f;
	public static bool validateReceiptInProgress = false; 
    internal static IStore store = null;
    /// <summary>
    /// Reports BillingStore.NONE until the update loop has created a store. The initialized flag
    /// below also needs the store's own initialized flag.
    /// </summary>
    internal static BillingStore currentStore{get { if (store == null) { return BillingStore.NONE; } return store.StoreType; }}
    internal static bool initialized { get { return store != null && store.initialized; } }
    void Awake() {
        if (CreateSingleton())
        {
            Init();
        }
    }
    /// <summary>
    /// Both progress flags are static, so resetting them here clears any left from earlier play
    /// before the loop begins creating the store.
    /// </summary>
    internal void Init()
    {
        purchaseInProgress = false;
        validateReceiptInProgress = false;

        StopCoroutine(UpdateLoop());
        StartCoroutine(UpdateLoop());
        if (GUIManager.instance != null) {
            GUIManager.instance.HideDialog(GUIManager.Dialog.PurchaseConnectingDialog);
        }
    }
    /// <summary>
    /// Servers never get a store, and an existing one is never replaced. The store is added as a
    /// component on this GameObject, so it lives and dies with the manager.
    /// </summary>
    void CreateStore() {
        if(store != null) { return; }
        if (NG.GameServer.IsServer) { return; }
        LogV("Creating store");
        store = gameObject.AddComponent<GoogleStore>();
        Debug.Log("store: " + store);
        if(store != null) {
            store.Init();
        } else {
            LogE("ERROR NO IAP STORE");
        }
        LogV("Current store type: " + currentStore.ToString());
    }

    void OnEnable() {
        if(store != null) {
            store.DoEnable();
        }
    }
    void OnDisable() {
        if (store != null) {
            store.DoDisable();
        }
    }
    internal void OnRestart() {
        if (store != null) {
            store.OnRestart();
        }
    }
    /// <summary>
    /// Cleanup runs only for the registered instance, so destroying a rejected duplicate leaves the
    /// live store untouched.
    /// </summary>
    void OnDestroy() {
        if (s_Instance == this) {
            StopCoroutine(UpdateLoop());
            if (store != null) {
                Destroy(store as MonoBehaviour);
            }
            validateReceiptInProgress = false;
        }
    }
    /// <summary>
    /// Store creation waits for a working connection. After one second online the store is built,
    /// and every later second online calls Refresh on it.
    /// </summary>
    IEnumerator UpdateLoop() {
    	while(true) {
            yield return new WaitForSeconds(1.0f);
            if (NGNetworkManager.HasInternetConnection())
            {
                if (store == null)
                {
                    CreateStore();
                }
                else
                {
                    store.Refresh();
                }
            }
	    }
    }
    internal ProductDetails GetProductDetails(string product) {
        if(store == null) { return null; }
        return store.GetProductDetails(product);
    }
    internal static void Purchase(string productId, InGameCurrency currency, int amount) {
        if(PurchaseManager.Instance != null) {
            PurchaseManager.Instance.PurchaseProduct(productId, currency, amount);
        } 
    }
    /// <summary>
    /// The checks run in order: a purchase already running, a store not ready, then an unknown
    /// product. Only the last of these shows a failure dialog to the player.
    /// </summary>
    void PurchaseProduct(string productId, InGameCurrency currency, int amount) {
        if (PurchaseManager.purchaseInProgress){LogV("Can't purchase " + productId + " at this time, purchase already in progress.");return;}
        if(!initialized) {LogE("purchasemanager not initialized");return;}
        if (!store.IsProduct(productId)) {
            GUIManager.ShowPurchaseResultsDialog(false);
            return;
        }

        // The flag is raised before the store call, so a second request made while the connecting
        // dialog is open returns early.
        purchaseInProgress = true;
        LogV("purchasing " + productId);
        Debug.Log("purchasing " + productId);
        if(GUIManager.instance != null) {
            GUIManager.instance.ShowDialog(GUIManager.Dialog.PurchaseConnectingDialog, true);

            //Purchase the product here
            if (store != null) {
                store.PurchaseProduct(productId);
            }
        }
    }
    /// <summary>
    /// Adds the amount to the matching counter, so a negative amount spends currency. ENERGY
    /// changes only when a StaminaManager exists, and any other currency is ignored.
    /// </summary>
    internal static void UpdateCurrency(InGameCurrency currencyType, int amount) {
        switch(currencyType) {
            case InGameCurrency.GOLD:
                ProfileManager.m_PlayerGold += amount;
                break;
            case InGameCurrency.SILVER_KEYS:
                ProfileManager.m_PlayerSilverKeys += amount;
                break;
            case InGameCurrency.GOLDEN_KEYS:
                ProfileManager.m_PlayerGoldenKeys += amount;
                break;
            case InGameCurrency.ENERGY:
                if (StaminaManager.instance != null) {
                    StaminaManager.instance.currentStaminaAmount += amount;
                }
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Set when a reload request is sent, so that further RefreshCurrencies calls start no new
    /// coroutine while this flag stays true.
    /// </summary>
    private static bool _loading = false;
    internal static void RefreshCurrencies() {
        if (Instance != null && !_loading) {
            Instance.StartCoroutine(Instance.ReloadCurrencies());
        }
    }
    /// <summary>
    /// The request goes out only when the network manager, the configs and the profile are all
    /// ready. The player response is handed to ProfileManager's OnCurrenciesReloaded callback.
    /// </summary>
    IEnumerator ReloadCurrencies() {
        if (!_loading && NGNetworkManager.instance != null && ConfigData.ConfigsLoaded() && ProfileManager.Instance != null) {
            _loading = true;
            NetworkRequestManager.Instance.LegacyRequest("/player", null, ProfileManager.GetWWWHeader(), ProfileManager.Instance.OnCurrenciesReloaded);
        }
        yield break;
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
        }
    }

    static void LogV(string msg) {
    }
    static void LogE(string msg) {
    }
}
