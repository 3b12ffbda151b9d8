/*
 * Forwards reveal completion to the BattleHUD singleton when one exists, and plays the battle
 * start clip through AudioManager's listener.
 */
using UnityEngine;

public class BattleHUDRevealAnimationTrigger : MonoBehaviour {
    public AudioClip battleStartSound;

    public void OnRevealComplete() {
        if (BattleHUD.Instance != null) {
            BattleHUD.Instance.OnRevealComplete();
        }
    }

    public void PlayBattleStartSound() {
        AudioManager.instance.PlayOneShot(battleStartSound, AudioManager.instance.audioListener);
    }
}
