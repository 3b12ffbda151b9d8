/*
 * Holds one special-offer plate's image, title, timer, price and content texts, along with its
 * index and description.
 */
using UnityEngine; using UnityEngine.UI; using System; using I2.Loc; public class IapSpecialOfferPlate : MonoBehaviour{
	public int itemIndex;
	public Image specialImage;
	public Text title;
	public Text timer;
	public Text price;
	public Text contentText;

	public string description;

	public void SendOfferData()
	{       
	}
}
