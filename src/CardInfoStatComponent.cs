/*
 * One stat row of the card info: the stat's icon, its current value and the value after upgrade.
 * StatContainer fills the labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardInfoStatComponent : MonoBehaviour
{
	public Image Sprite;
	public Text CurrentLabel;
	public Text UpgradeLabel;
}
