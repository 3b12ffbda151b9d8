/*
 * Fills one promotion entry's label and price. Setup cuts the name at its first "(", so "Gem Pack
 * (x10)" becomes "Gem Pack ". It applies the RTL fix when the language is Arabic. For the price it
 * shows the store's formatted price for the product id, or "N/A" when no details exist. A missing
 * label or price field is skipped.
 */
using UnityEngine; using UnityEngine.UI; using System; using I2.Loc; public class IAPPromotionsItem : MonoBehaviour{
	public int itemIndex;
	public Image specialImage;
	private DateTime EndDate;

	public Text Label;
	public Text Timer;
	public Text Price;
	public Text ContentText;

	public string Description;


	public void Setup(string name, string description, string productId)
	{
		if(Label){
			
			var description_ = name;
			if (Label != null)
			{
				int d = description_.IndexOf("(");
				if (d >= 0)
				{
					description_ = description_.Substring(0, d);
				}
				else
				{
					description_ = description_;
				}
			}
			
			if (LocalizationManager.CurrentLanguageCode == "ar")
			{
				Label.text = LocalizationManager.ApplyRTLfix(description_);
			}
			else
			{
				Label.text = description_;
			}
		}


		if (Price)
		{
			var details = PurchaseManager.Instance.GetProductDetails(productId);
			if (details != null)
			{
				Price.text = details.formattedPrice;
			}
			else
			{
				Price.text = "N/A";
			}
		}
	}



}
