/*
 * Forwards parameterless calls, such as animation events, to shared singletons: explosion and dust
 * particles, the chest drop sound, and advancing the chest unlock sequence to its next state.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Behaviour for ChestAnimationBehaviour.
/// </summary>
public class ChestAnimationBehaviour : MonoBehaviour 
{
	public ChestItem chestItem;

    public void PlayExplosionParticle()
    {
        ChestVisualObjects.instance.PlayExplosionEffect();
    }

    public void NextState()
    {

        ChestUnlockSequence.Instance.NextState();
    }

    public void PlayDustParticle()
    {
        ChestVisualObjects.instance.PlayDustParticle();
    }

    public void PlayDropSound()
    {
        AudioManager.instance.PlayOneShot(AudioManager.instance.chestDropSound, AudioManager.instance.audioListener);
    }

}
