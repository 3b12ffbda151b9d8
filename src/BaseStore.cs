using UnityEngine;

/// <summary>
/// Base class implementation for all store plugins.
/// </summary>
public class BaseStore : MonoBehaviour,
                         IStore
{
    /// <summary>
    /// Nothing in this base sets this to true; Refresh calls Init every time until a subclass does.
    /// </summary>
    internal bool _initialized;
    internal bool storeProductsRequested = false;
    internal bool storeProductsLoaded    = false;
    internal BillingStore _storeType = BillingStore.NONE;


    #region IStore implementation
    
    /// <summary>
    /// Gets the store type of this plugin
    /// </summary>
    public BillingStore StoreType
    {
        get
        {
            return _storeType;
        }
    }

    /// <summary>
    /// Checks whether the plugin is initialized
    /// </summary>
    public bool initialized
    {
        get
        {
            return _initialized;
        }
    }
    
    /// <summary>
    /// Initializes this plugin.
    /// </summary>
    public virtual void Init()
    {
        // Init only resets the loaded flag here; subclasses are expected to connect and set
        // _initialized.
        storeProductsLoaded = false;
    }
    
    /// <summary>
    /// Refresh product list.
    /// </summary>
    public virtual void Refresh()
    {
        // Before initialization, Refresh starts Init and returns without refreshing products.
        if (!_initialized)
        { 
            Init();
            return;
        }
    }

    public virtual ProductDetails GetProductDetails(string product)
    {
        return null;
    }

    public virtual void DoEnable()
    {
    }

    public virtual void DoDisable()
    {
    }

    public virtual bool IsProduct(string productID)
    {
        // Accepts every ID by default, so a subclass must override it to filter products.
        return true;
    }

    public virtual void OnDestroy()
    {
        // Hides the purchase-connecting dialog so it is not left open after the store object goes
        // away.
        CloseConnectingDialog();
    }

    internal virtual void RequestProductsFromStore()
    {
        storeProductsRequested = true;
    }

    public virtual void PurchaseProduct(string productID)
    {
    }

    internal void CloseConnectingDialog()
    {
        if(GUIManager.instance) {
            GUIManager.instance.HideDialog(GUIManager.Dialog.PurchaseConnectingDialog);
        }
    }

    public virtual void OnRestart()
    {
    }
    #endregion

}
