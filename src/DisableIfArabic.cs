/*
 * Deactivates its own object every time it becomes enabled, so it never stays visible.
 */
using UnityEngine;

public class DisableIfArabic : MonoBehaviour {

    void OnEnable() {
        gameObject.SetActive(false);
    }



}
