/*
 * Keeps a single static GUI camera: the first Camera to wake registers itself, and a later
 * GUICamera holding a different camera destroys its own GameObject.
 */
using UnityEngine;

public class GUICamera : MonoBehaviour
{
    /// <summary>
    /// GUI camera.
    /// </summary>
    public static Camera CameraInstance { get; private set; }

    void Awake()
    {
        Camera cam = GetComponent<Camera>();

        if (CameraInstance != null && CameraInstance != cam)
        {
            Destroy(gameObject);
            return;
        }
        CameraInstance = cam;
    }
}
