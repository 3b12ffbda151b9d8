/*
 * Writes the given ban end and reason strings into their two labels.
 */
using I2.Loc;
using UnityEngine;

public class BannedScreenScript : MonoBehaviour {

	public TMPro.TextMeshProUGUI bannedUntilLabel;

	public TMPro.TextMeshProUGUI bannedReasonLabel;

	public void UpdateBannedScreen (string until, string reason) 
	{
		bannedUntilLabel.text = until;
		bannedReasonLabel.text = reason;
	}
	
}
