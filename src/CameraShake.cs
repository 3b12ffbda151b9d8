/*
 * Shakes a camera's local position while a timer runs. Update lerps the camera toward
 * Gaussian-random offsets and picks a new offset each time it nearly arrives. When the timer runs
 * out, it eases back to zero, snaps, and disables itself until the next Shake. ShakeAll calls
 * Shake on every registered instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class CameraShake : NGBehaviour {
    public Transform cameraTransform;
    public static List<CameraShake> allInstances = new List<CameraShake>();

    Vector3 wantedPosition = Vector3.zero;

    float shakeTimer;

    Vector3 shakePositionAmount = new Vector3(0.25f, 0.25f, 0.25f);

    public float positionShakeSpeed = 40;

    public static void ShakeAll(float duration) {

        for (int i = 0; i < allInstances.Count; i++) {
            CameraShake cs = allInstances[i];
            if (cs) cs.Shake(duration);
        }
    }

    void Awake() {
        if (!cameraTransform) {
            // Without a camera the component removes itself and is never registered.
            Destroy(this);
            return;
        }

        allInstances.Add(this);
    }

    void OnDestroy() {
        allInstances.Remove(this);
    }

    public void Shake(float duration) {
        // Only a longer duration replaces the timer, so a short shake never cuts a long one short.
        if(shakeTimer < duration) {
            shakeTimer = duration;
        }

        if (!enabled) {
            enabled = true;
        }
    }

    void Update() {


        if (shakeTimer > 0) {
            Vector3 s = wantedPosition - cameraTransform.localPosition;
            // A new offset is chosen only once the camera is within 0.01 of the previous one.
            if (s.magnitude < 0.01f) {
                wantedPosition = new Vector3(
                       ToolKit.GaussianRandom(0, 1)
                      , ToolKit.GaussianRandom(0, 1)
                      , ToolKit.GaussianRandom(0, 1)
                      );
                wantedPosition.Scale(shakePositionAmount);
            }
        } else {
            wantedPosition = Vector3.zero;
            // Within 0.1 of rest the camera snaps to zero and Update stops running.
            if ((wantedPosition - cameraTransform.localPosition).magnitude < 0.1f) {
                cameraTransform.localPosition = Vector3.zero;
                enabled = false;
            }
        }

        // Unscaled time keeps the shake going when timeScale is 0. For example, 40 × 0.016 gives a
        // lerp factor of 0.64 per frame.
        cameraTransform.localPosition = Vector3.Lerp(cameraTransform.localPosition, wantedPosition, Time.unscaledDeltaTime * positionShakeSpeed);

        shakeTimer -= Time.unscaledDeltaTime;
    }
}
