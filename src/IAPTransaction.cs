/*
 * A completed store purchase as the analytics events report it: the currency the price was paid
 * in, and the amount of game currency it granted.
 */
public class IAPTransaction
{
	public string productId;
	public string currencycode;
	public int currencyAmount;

	public IAPTransaction(Prime31.GooglePurchase purchase, Prime31.IAPProduct product, int currencyAmount)
	{
		productId = purchase.productId;
		currencycode = product != null ? product.currencyCode : string.Empty;
		this.currencyAmount = currencyAmount;
	}
}
