/*
 * One in-app purchase product: what it grants, and whether it is a special offer.
 */
public class IapConfigData
{
	public string ProductId = string.Empty;
	public InGameCurrency RewardCurrency = InGameCurrency.NONE;
	public bool IsSpecialOffer;

	internal IapConfigData(JSONObject json)
	{
		ProductId = json.GetString("product_id", ProductId);
		ToolKit.TryParseEnum(ref RewardCurrency, json.GetString("reward_currency", string.Empty));
		IsSpecialOffer = json.GetBool("is_special_offer", false);
	}
}
