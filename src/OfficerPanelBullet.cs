/*
 * Shows either the Selected or the UnSelected object, depending on the flag passed.
 */
using UnityEngine;

public partial class OfficerPanelBullet : MonoBehaviour 
{
	public GameObject Selected, UnSelected;
	public void Select(bool selected)
	{
		ToolKit.SetActive(Selected, selected);
		ToolKit.SetActive(UnSelected, !selected);
	}
}
