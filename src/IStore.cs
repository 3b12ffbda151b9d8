/*
 * What the purchase manager asks of a billing store plug-in.
 */
public interface IStore
{
	BillingStore StoreType { get; }
	bool initialized { get; }
	void Init();
	void Refresh();
	void DoEnable();
	void DoDisable();
	void OnRestart();
	void PurchaseProduct(string productID);
	bool IsProduct(string productID);
	ProductDetails GetProductDetails(string product);
}
