/*
 * Holds soundPitch values and exposes PlayStarSoundTrigger, which takes an index, for callers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StarSoundPlayer : MonoBehaviour
{
    public List<float> soundPitch;

    public void PlayStarSoundTrigger(int index)
    {
	    
    }
}
