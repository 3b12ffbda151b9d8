/*
 * Counts down to the next free chest, rewriting the label once a second while enabled. OnEnable
 * restarts the coroutine, and OnDisable stops it.
 */
using System;
using System.Collections;
using I2.Loc;
using UnityEngine;
using TMPro;

public class FreeChestTimer : MonoBehaviour
{
	public TextMeshProUGUI freeChestTimer;

	private Coroutine _chestTimer;
	private TimeSpan timeLeft;
	private string days;
	private string hours;

	private void OnEnable()
	{
		if(_chestTimer != null && freeChestTimer != null) StopCoroutine(_chestTimer);
	
		_chestTimer = StartCoroutine(ChestTimer());
	}

	private void OnDisable()
	{
		if (_chestTimer != null) StopCoroutine(_chestTimer);
	}

	private IEnumerator ChestTimer()
	{
		while (this.gameObject != null   && this.gameObject.activeSelf && freeChestTimer != null )
		{
			// Adding one minute rounds up: 2h 30m 40s left becomes 2h 31m 40s, shown as "2H 31
			// MIN". Days and hours are left out when zero, but minutes always appear.
			timeLeft = FreeChestManager.nextChestReceiveTime - DateTime.UtcNow + TimeSpan.FromMinutes(1);
			
			days = timeLeft.Days > 0 ? timeLeft.Days + "D " : string.Empty;
			hours = timeLeft.Hours > 0 ? timeLeft.Hours + "H " : string.Empty;
			string text = $" {days}{hours}{timeLeft.Minutes} MIN";
			// Only the time part is reversed for right-to-left languages; the localized prefix is
			// added after.
			if (LocalizationManager.IsRight2Left)
				text = LocalizationManager.ReverseText(text);
			freeChestTimer.text = $"{ScriptLocalization.Get("MoW/CHEST_DAILY_NEXT_AVAILABLE")}{text}";
			
			yield return new WaitForSeconds(1);
		}
		// The loop exits when the object goes inactive or the label is missing, and the handle is
		// cleared.
		_chestTimer = null;
	}
}
