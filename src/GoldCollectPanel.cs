/*
 * Plays AudioManager's gold collect sound once through PlayOneShot when PlayGoldAppearSound is
 * called.
 */
using UnityEngine;

public class GoldCollectPanel : MonoBehaviour
{
	public void PlayGoldAppearSound()
	{
		AudioManager.instance.PlayOneShot(AudioManager.instance.goldCollectSound);
	}
}
