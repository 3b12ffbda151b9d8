/*
 * One medal rank's insignia in the rank list and on the main menu: the insignia over its
 * background, the rank's prize, the marks for a rank the player has reached and for the player's
 * own rank.
 */
using UnityEngine;
using UnityEngine.UI;

public class InsigniaSprite : MonoBehaviour
{
	public Image insigniaImage;
	public Image bakcgroundImage;
	public GameObject IsMyRankSprite;
	public GameObject Prize;
	public GameObject Overlays;
	public GameObject NotEnoughMedalsOverlay;

	/// <summary>
	/// True once the player has the medals this rank requires.
	/// </summary>
	[System.NonSerialized] public bool isMyRank;

	public void HasEnoughMedals(bool enough)
	{
		isMyRank = enough;
		ToolKit.SetActive(NotEnoughMedalsOverlay, !enough);
		ToolKit.SetActive(IsMyRankSprite, false);
	}

	public void ShowPrize(bool visible)
	{
		ToolKit.SetActive(Prize, visible);
	}

	public void ShowOverLays()
	{
		ToolKit.SetActive(Overlays, true);
	}

	public void HideOverLays()
	{
		ToolKit.SetActive(Overlays, false);
		ToolKit.SetActive(NotEnoughMedalsOverlay, false);
		ToolKit.SetActive(IsMyRankSprite, false);
	}

	public void SetAlpha(float alpha)
	{
		SetAlpha(insigniaImage, alpha);
		SetAlpha(bakcgroundImage, alpha);
	}

	private static void SetAlpha(Image image, float alpha)
	{
		if (image != null)
		{
			Color color = image.color;
			color.a = alpha;
			image.color = color;
		}
	}
}
