/*
 * Closes this prompt, and on accept it first opens the shop through its bottom-menu item.
 */
using UnityEngine;

public class BuyFuelPromptWindow : MonoBehaviour
{
	public BottomMenuItem ShopBottomMenuItem;

	public void ClosePrompt()
	{
		base.gameObject.SetActive(value: false);
	}

	public void AcceptPrompt()
	{
		ShopBottomMenuItem.OnClick();
		base.gameObject.SetActive(value: false);
	}
}
