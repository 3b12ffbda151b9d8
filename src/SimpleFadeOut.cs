/*
 * Fades Target's alpha toward zero with SmoothDamp, using Duration as the approximate time to get
 * there, until alpha drops to 0.01. It then deactivates Target and restores the original colour,
 * so Target shows fully opaque when reactivated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class SimpleFadeOut : MonoBehaviour
{

	[Header("Target Image")]
	public Image Target;

	[Header("Settings")]
	public float Duration = 1f;

	public void FadeOut()
	{
		StartCoroutine(StartFadeOut());
	}

	IEnumerator StartFadeOut()
	{
		Color origColor = Target.color;
		Color fadeColor = origColor;

		float velocity = 0;

		while (this != null && Application.isPlaying &&  fadeColor.a > 0.01f)
		{
			fadeColor.a = Mathf.SmoothDamp(fadeColor.a, 0f, ref velocity, Duration);
			Target.color = fadeColor;
			yield return new WaitForEndOfFrame();
		}

		Target.gameObject.SetActive(false);

		Target.color = origColor;
	}
}
