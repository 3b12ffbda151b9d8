/*
 * Coroutines that switch music on an AudioSource: fade the current track to silence, stop it,
 * restore the starting volume, then pass the next clip to AudioManager.instance.PlayMusic. They
 * advance once per frame using Time.deltaTime, so they must be run with StartCoroutine.
 */
using System.Collections;
using UnityEngine;

public static class AudioFadeOut
{
    public static IEnumerator FadeOutMusic(AudioSource audioSource, float FadeTime, AudioClip newClip, bool playOnce = false)
    {
        if (audioSource == null || newClip == null)
        {
            Debug.LogError("*** AudioFadeOut.FadeOutMusic IEnumerator AudioSource or AuidoClip Is Null!", 0);
            yield break;
        }

        // Nothing happens when the requested clip is already assigned, so asking for the current
        // track again does not restart it.
        if (audioSource.clip != newClip)
        {
            float startVolume = audioSource.volume;

            if (audioSource.isPlaying && FadeTime > 0)
            {

                while (audioSource.volume > 0)
                {
                    // Linear fade: with volume 0.8 and FadeTime 2, the volume drops 0.4 per second
                    // and reaches zero after about two seconds.
                    audioSource.volume -= startVolume * Time.deltaTime / FadeTime;
                    yield return null;
                }
            }

            audioSource.Stop();
            audioSource.volume = startVolume;

            if (playOnce)
            {
                AudioManager.instance.PlayMusic(newClip, true);
            }
            else
            {
                AudioManager.instance.PlayMusic(newClip, false);
            }
        }
    }
    public static IEnumerator InterludeMusic(AudioSource audioSource, AudioClip interlude, bool playOnce = false)
    {
        float startVolume = audioSource.volume;
        AudioClip prefClip = audioSource.clip;
        while (audioSource.volume > 0)
        {
            // Fixed one-second fade; after the interlude starts, the coroutine waits while the
            // source reports playing, then restores the volume.
            audioSource.volume -= startVolume * Time.deltaTime / 1f;
            yield return null;
        }
        audioSource.volume = startVolume;
        audioSource.loop = false;

        AudioManager.instance.PlayMusic(interlude, true);
        while (audioSource.isPlaying)
        {
            yield return null;
        }

        audioSource.volume = startVolume;
    }
}
