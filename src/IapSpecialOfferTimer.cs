/*
 * Counts down to the end of a special offer, once a second, and raises TimeRunOut when it ends.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class IapSpecialOfferTimer : MonoBehaviour
{
	public Text offerTimer;

	public event Action TimeRunOut;

	private DateTime _endTime;
	private Coroutine _timer;

	private void OnEnable()
	{
		_timer = StartCoroutine(OfferTimer());
	}

	private void OnDisable()
	{
		if (_timer != null)
		{
			StopCoroutine(_timer);
			_timer = null;
		}
	}

	public void NextOfferReceiveTime(DateTime endTime)
	{
		_endTime = endTime;
	}

	/// <summary>
	/// Shows the time left as "1d 2h 5min" (zero parts left out); at zero it stops and raises
	/// TimeRunOut once.
	/// </summary>
	private IEnumerator OfferTimer()
	{
		while (true)
		{
			TimeSpan timeLeft = _endTime - DateTime.UtcNow;
			if (_endTime != default(DateTime) && timeLeft <= TimeSpan.Zero)
			{
				_timer = null;
				if (TimeRunOut != null)
				{
					TimeRunOut();
				}
				yield break;
			}
			if (offerTimer != null)
			{
				timeLeft += TimeSpan.FromMinutes(1);
				offerTimer.text = (timeLeft.Days > 0 ? timeLeft.Days + "d " : string.Empty) + (timeLeft.Hours > 0 ? timeLeft.Hours + "h " : string.Empty) + timeLeft.Minutes + "min";
			}
			yield return new WaitForSeconds(1f);
		}
	}
}
