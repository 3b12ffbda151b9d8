/*
 * Starts a purchase according to the button's type. A discount button checks whether its offer
 * item is sold out, then fills and opens the card buy dialog for its squad or command card. Both
 * offer types instead open the confirmation dialog with RequestPurchase as the callback, and that
 * callback buys the offer by offerID. The internal fields supply the offer, item index, price and
 * currency for these calls.
 */
using UnityEngine; using System; using CharacterModule; using CommandModule; using I2.Loc; public class IapPurchaseButton : MonoBehaviour{
	public enum PurchaseButtonType
	{
		DISCOUNT_UNIT,
		SPECIAL_OFFER,
		PROMOTION_OFFER
	}


	public PurchaseButtonType type;

	internal int itemIndex;
	internal string offerID = string.Empty;

	internal double price;

	internal string product_name = string.Empty;
	internal string currency = "gold";
	
	// for discounts
  	internal CharacterManager.SquadTypes squad_type;
  	internal CommandManager.CommandTypes command_type;

	public void Purchase()
	{
		if (type == PurchaseButtonType.DISCOUNT_UNIT)
		{
			var buyCardDialog = GUIManager.instance.CardBuyDialog.GetComponent<BuyCardPopup>();

			// The squad type wins when both types are set, and nothing happens when both are NONE.
			if (squad_type != CharacterManager.SquadTypes.NONE)
			{
				// check if is sold out
				JSONObject item = IapOfferManager.Instance.GetDiscountItem(offerID, itemIndex);
				int itemCount = item.GetInt("stack_size", 0);
				int rank = CharacterManager.GetRank(squad_type);
				int soldOutCardCount = GameConfig.GetCardMaxSellAmountByRank(rank);
				
				// With stack_size 5 and a rank maximum of 5, the card is sold out. A missing
				// stack_size reads as 0.
				if (itemCount >= soldOutCardCount)
				{
					GUIManager.ShowNoDiscountCardsDialog(ScriptLocalization.Get("MoW/SOLD_OUT"));
					return;
				}
				
				// The dialog opens only when the card info was accepted.
				if (buyCardDialog.SetUnitCardInfo(offerID, itemIndex, squad_type))
				{
					GUIManager.instance.ShowDialog(GUIManager.Dialog.BuyCardDialog, true);
				}
			}
			else if (command_type != CommandManager.CommandTypes.NONE)
			{
				// check if is sold out
				JSONObject item = IapOfferManager.Instance.GetDiscountItem(offerID, itemIndex);
				int itemCount = item.GetInt("stack_size", 0);
				int rank = CommandManager.GetRank(command_type);
				int soldOutCardCount = GameConfig.GetCardMaxSellAmountByRank(rank);
				
				if (itemCount >= soldOutCardCount)
				{
					GUIManager.ShowNoDiscountCardsDialog(ScriptLocalization.Get("MoW/SOLD_OUT"));
					return;
				}
				
				if (buyCardDialog.SetCommandCardInfo(offerID, itemIndex, command_type))
				{
					GUIManager.instance.ShowDialog(GUIManager.Dialog.BuyCardDialog, true);
				}
			}
		}
		else if (type == PurchaseButtonType.SPECIAL_OFFER)
		{
			// No purchase starts here; RequestPurchase is handed to the confirmation dialog as its
			// action.
			IapOfferManager.Instance.ConfirmDialog.Init(RequestPurchase, product_name, price, currency);
		}
		else if (type == PurchaseButtonType.PROMOTION_OFFER)
		{
			IapOfferManager.Instance.ConfirmDialog.Init(RequestPurchase, product_name, price, currency);
		}
			
	}

	public void RequestPurchase()
	{
		// Both offer types buy through the same call, and a discount button does nothing here.
		if (type == PurchaseButtonType.SPECIAL_OFFER)
		{
			IapOfferManager.Instance.PurchaseSpecialOffer(offerID);
		}
		else if (type == PurchaseButtonType.PROMOTION_OFFER)
		{
			IapOfferManager.Instance.PurchaseSpecialOffer(offerID);
		}
	}
}
