/*
 * Button handler that switches the GUI to the shop panel and, when a bottom menu exists, marks its
 * shop entry active.
 */
using UnityEngine;

public class ChangeToShop : MonoBehaviour {

	public void OnClick()
	{
		GUIManager.instance.ChangeTo(GUIManager.Panel.ShopPanel);

		if(GUIManager.instance.bottomMenu != null)
		{
			var panel = GUIManager.instance.bottomMenu.GetComponent<BottomMenuPanel>();
			if(panel)
			{
				panel.SetItemActive(GUIManager.Panel.ShopPanel);
			}
		}
	}
}
