/*
 * Plays the assigned clip once through AudioManager at the audio listener, skipping it if any is
 * missing.
 */
using UnityEngine;

public class ButtonPlaySound : MonoBehaviour
{
	public AudioClip SoundToPlay;

	public void PlaySound()
	{
		if ((bool)AudioManager.instance && (bool)SoundToPlay && (bool)AudioManager.instance.audioListener)
		{
			AudioManager.instance.PlayOneShot(SoundToPlay, AudioManager.instance.audioListener.transform);
		}
	}
}
