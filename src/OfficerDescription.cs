/*
 * Fills a label with the localized description of one officer each time it is enabled, inserting
 * the officer's perk as a percentage. Officer types other than the three handled here leave the
 * label unchanged.
 */
using I2.Loc;
using Officer;
using TMPro;
using UnityEngine;

public class OfficerDescription : MonoBehaviour
{
	private void OnEnable()
	{
		string perkPercent = string.Empty;
		switch (this.type)
		{
		case OfficerType.JACK_MAVERICK:
		{
			// Example: a factor of 1.25 gives (1.25 - 1) * 100 = 25, formatted with the current
			// culture.
			double damagePercent = System.Math.Round((OfficerManager.OfficerBattlePerks[this.type].InfantryDamageInrcease - 1.0) * 100.0, 2);
			perkPercent = damagePercent.ToString();
			if (LocalizationManager.IsRight2Left)
			{
				perkPercent = LocalizationManager.ReverseText(perkPercent);
			}
			this.Label.text = string.Format(ScriptLocalization.Get("MoW/MAVERICK_DESC"), perkPercent);
			break;
		}
		case OfficerType.TINCAN:
			perkPercent = System.Math.Round((OfficerManager.OfficerBattlePerks[this.type].VehicleHealthIncrease - 1.0) * 100.0, 2).ToString();
			if (LocalizationManager.IsRight2Left)
			{
				perkPercent = LocalizationManager.ReverseText(perkPercent);
			}
			this.Label.text = string.Format(ScriptLocalization.Get("MoW/TINCAN_DESC"), perkPercent);
			break;
		case OfficerType.KRUGER:
			this.Label.text = string.Format(ScriptLocalization.Get("MoW/KRUGER_DESC"), new object[0]);
			break;
		}
	}

	public OfficerType type;

	public TextMeshProUGUI Label;
}
