/*
 * Shows a countdown to the next daily reward, refreshed once a second by a coroutine that runs
 * while this object is active and the label is set; enabling restarts the coroutine and disabling
 * stops it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using I2.Loc;

public class DailyRewardTimer : MonoBehaviour {
	public TextMeshProUGUI dailyRewardTimer;

	Coroutine _dRewardTimer;
	TimeSpan timeLeft;
	string days, hours;
    private string notification = "NEXT AVAILABLE IN: ";

	void OnEnable()
	{
		if (_dRewardTimer != null && dailyRewardTimer != null) StopCoroutine(_dRewardTimer);
		_dRewardTimer = StartCoroutine(DRewardTimer());
	}

	void OnDisable()
	{
		if (_dRewardTimer != null) StopCoroutine(_dRewardTimer);
		_dRewardTimer = null;
	}

	IEnumerator DRewardTimer()
	{
		while (gameObject != null && gameObject.activeSelf && dailyRewardTimer != null)
		{
			// One minute is added so partial minutes round up: 1h 59m 30s left becomes 2h 0m 30s
			// and shows "2H 0 MIN".
			timeLeft = DailyRewardManager.Instance.nextRewardReceiveTime - System.DateTime.UtcNow + TimeSpan.FromMinutes(1);
			// The day and hour parts are left out when they are zero, so 45 minutes shows just "45
			// MIN".
			days = timeLeft.Days > 0 ? timeLeft.Days + "D " : string.Empty;
			hours = timeLeft.Hours > 0 ? timeLeft.Hours + "H " : string.Empty;

			string message = string.Format(" {0}{1}{2} MIN", days, hours, timeLeft.Minutes);
			// For right-to-left languages, only the time part is reversed, before the localized
			// prefix is joined to it.
			if (LocalizationManager.IsRight2Left)
			{
				message = LocalizationManager.ReverseText(message);
			}

			dailyRewardTimer.text = ScriptLocalization.Get("MoW/CHEST_DAILY_NEXT_AVAILABLE") + message;
			yield return new WaitForSeconds(1);
		}

		_dRewardTimer = null;
		yield break;
	}
}
