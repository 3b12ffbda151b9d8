/*
 * Asks each non-null animator to set its "aiming" bool when a shot plays, then clears it 1.5
 * seconds later; a new shot stops the pending reset, so the timer restarts from the latest shot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CardPreviewController : MonoBehaviour {

	public Animator[] animators;

	Coroutine stopAimingRoutine;

	public void PlayShootAnimation () {

		for (int i = 0; i < animators.Length; i++)
		{
			if (animators[i] == null)
			{
				continue;
			}

			animators[i].TrySetBool("aiming", true);
		}

		if (stopAimingRoutine != null)
		{
			StopCoroutine (stopAimingRoutine);
		}
		stopAimingRoutine = StartCoroutine (WaitAndStopAiming ());
	}

	IEnumerator WaitAndStopAiming () {
		yield return new WaitForSeconds (1.5f);
		for (int i = 0; i < animators.Length; i++)
		{
			if (animators[i] == null)
			{
				continue;
			}

			animators[i].TrySetBool("aiming", false);
		}

		
	}
}
