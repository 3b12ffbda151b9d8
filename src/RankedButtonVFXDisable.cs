/*
 * Each frame, shows the ranked button effect only while the main menu panel is current.
 */
using UnityEngine;

public partial class RankedButtonVFXDisable : MonoBehaviour 
{
	public GameObject RankedButtonVFX;
	private void Update () 
	{
		if (RankedButtonVFX && GUIManager.instance != null) 
		{
			ToolKit.SetActive(RankedButtonVFX, GUIManager.instance.currentPanel == GUIManager.instance.mainMenuPanel);
		}
	}
}
