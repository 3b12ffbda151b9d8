/*
 * The in-app purchase products the store asks the billing service about, by product id.
 */
using System.Collections.Generic;

public class IapConfig
{
	readonly Dictionary<string, IapConfigData> _products = new Dictionary<string, IapConfigData>();

	internal void Load(JSONObject json)
	{
		_products.Clear();
		for (int i = 0; json != null && i < json.Count; i++)
		{
			IapConfigData product = new IapConfigData(json[i]);
			if (!string.IsNullOrEmpty(product.ProductId))
				_products[product.ProductId] = product;
		}
	}

	public List<string> GetProductIds()
	{
		return new List<string>(_products.Keys);
	}

	/// <summary>
	/// Null for an unknown product.
	/// </summary>
	public IapConfigData GetConfigData(string productId)
	{
		IapConfigData product;
		return productId != null && _products.TryGetValue(productId, out product) ? product : null;
	}

	public InGameCurrency GetRewardCurrency(string productId)
	{
		IapConfigData product = GetConfigData(productId);
		return product != null ? product.RewardCurrency : InGameCurrency.NONE;
	}
}
