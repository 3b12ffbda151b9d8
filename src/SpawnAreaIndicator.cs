/*
 * Pulses the alpha of the Image on the same GameObject while it is enabled. Awake applies
 * m_spawnAreaIndicatorColor and takes its alpha as the top of the pulse, with the bottom
 * m_pulseAlphaChange lower but never below 0. OnEnable starts ToLowestAlpha. It and ToHighestAlpha
 * each fade over m_pulseInterval unscaled seconds, then start the other, and CurrentFadeCoroutine
 * holds the one running. OnDisable puts alpha back to its top value and stops that coroutine.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SpawnAreaIndicator : MonoBehaviour
{
	public Color m_spawnAreaIndicatorColor;

	private IEnumerator CurrentFadeCoroutine;

	private Image m_spawnAreaSprite;

	private float m_maxAlpha;

	private float m_minAlpha;

	public float m_pulseInterval = 2f;

	/// <summary>
	/// This is subtracted directly from an alpha in the 0–1 range. With the default of 30 and a
	/// colour alpha of 0.8, the minimum is Max(0, -29.2) = 0.
	/// </summary>
	public float m_pulseAlphaChange = 30f;

	private int m_maxSpawnAreaHeight = 930;

	private int m_minSpawnAreaHeight = 630;

	private int m_ParachuteHeight = 1230;

	private int m_noMansLandOwnerTeam = -1;

	private void Awake()
	{
		m_spawnAreaSprite = GetComponent<Image>();
		if (m_spawnAreaSprite != null)
		{
			m_spawnAreaSprite.color = m_spawnAreaIndicatorColor;
			m_maxAlpha = m_spawnAreaSprite.color.a;
			m_minAlpha = Mathf.Max(0f, m_maxAlpha - m_pulseAlphaChange);
		}
	}

	private void OnEnable()
	{
		CurrentFadeCoroutine = ToLowestAlpha();
		StartCoroutine(CurrentFadeCoroutine);
	}

	private void CheckSpawnAreaHeight()
	{
		if (!Squad.playerInstance)
		{
			return;
		}
		if (!m_spawnAreaSprite)
		{
			return;
		}
	}

	private IEnumerator UpdateSpawnAreaHeight()
	{
		float timeElapsed = 0f;
		float updateInterval = 0.5f;
		while ((bool)this)
		{
			timeElapsed += Time.unscaledDeltaTime;
			if (timeElapsed > updateInterval)
			{
				CheckSpawnAreaHeight();
			}
			yield return new WaitForEndOfFrame();
		}
	}

	private IEnumerator ToLowestAlpha()
	{
		float timeElapsed = 0f;
		float step = 0f;
		// Starts from the current colour so each fade picks up where the last one stopped, or from
		// white when there is no image.
		Color oldColor = ((!m_spawnAreaSprite) ? Color.white : m_spawnAreaSprite.color);
		Color newColor = new Color(oldColor.r, oldColor.g, oldColor.b, m_minAlpha);
		while (timeElapsed < m_pulseInterval)
		{
			timeElapsed += Time.unscaledDeltaTime;
			// step reaches 1 after m_pulseInterval. At 2 seconds and 60 frames per second it grows
			// by about 0.0083 each frame, and Lerp clamps any overshoot.
			step += Time.unscaledDeltaTime / m_pulseInterval;
			if ((bool)m_spawnAreaSprite)
			{
				m_spawnAreaSprite.color = Color.Lerp(oldColor, newColor, step);
			}
			yield return new WaitForEndOfFrame();
		}
		// Sets the exact target after the loop, in case the last step fell short of 1.
		if ((bool)m_spawnAreaSprite)
		{
			m_spawnAreaSprite.color = newColor;
		}
		// Chains to the opposite fade and records it, so OnDisable stops the fade that is actually
		// running.
		CurrentFadeCoroutine = ToHighestAlpha();
		StartCoroutine(CurrentFadeCoroutine);
	}

	private IEnumerator ToHighestAlpha()
	{
		float timeElapsed = 0f;
		float step = 0f;
		Color oldColor = ((!m_spawnAreaSprite) ? Color.white : m_spawnAreaSprite.color);
		Color newColor = new Color(oldColor.r, oldColor.g, oldColor.b, m_maxAlpha);
		while (timeElapsed < m_pulseInterval)
		{
			timeElapsed += Time.unscaledDeltaTime;
			step += Time.unscaledDeltaTime / m_pulseInterval;
			if ((bool)m_spawnAreaSprite)
			{
				m_spawnAreaSprite.color = Color.Lerp(oldColor, newColor, step);
			}
			yield return new WaitForEndOfFrame();
		}
		if ((bool)m_spawnAreaSprite)
		{
			m_spawnAreaSprite.color = newColor;
		}
		// Closes the loop back to the fading-down step, so the pulse repeats until the component
		// is disabled.
		CurrentFadeCoroutine = ToLowestAlpha();
		StartCoroutine(CurrentFadeCoroutine);
	}

	private void OnDisable()
	{
		if ((bool)m_spawnAreaSprite)
		{
			Color color = m_spawnAreaSprite.color;
			// Keeps the colour but resets alpha to the top value, so the next enable fades down
			// from full.
			m_spawnAreaSprite.color = new Color(color.r, m_spawnAreaSprite.color.g, m_spawnAreaSprite.color.b, m_maxAlpha);
		}
		StopCoroutine(CurrentFadeCoroutine);
		StopCoroutine(UpdateSpawnAreaHeight());
	}
}
