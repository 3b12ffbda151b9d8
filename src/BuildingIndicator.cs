/*
 * Empties the fill bar each time the indicator is enabled while a match and a player squad exist.
 */
using UnityEngine;
using UnityEngine.UI;

public class BuildingIndicator : NGBehaviour
{
	public Image BackBar;

	public Image FillBar;

	public int team;

	private void OnEnable()
	{
		if (MatchManager.instance && Squad.playerInstance && (bool)FillBar)
		{
			FillBar.fillAmount = 0f;
		}
	}
}
