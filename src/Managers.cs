/*
 * Keeps the first instance in a static field and destroys the GameObjects of later duplicates.
 */
using UnityEngine;

public class Managers : MonoBehaviour {
    public static Managers instance;
    
    void Awake() {
        if (instance != null) {
            DestroyImmediate(this.gameObject);
            return;
        }
        instance = this;
    }

    void OnDestroy() {
        // Skips destroyed duplicates, so the original's reference survives.
        if (instance == this) {
            instance = null;
        }
    }
}
