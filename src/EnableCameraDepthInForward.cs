/*
 * Turns on depth-texture rendering for the attached camera at start, and leaves the camera alone
 * if any depth mode is already set.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class EnableCameraDepthInForward : MonoBehaviour
{
    void Start()
    {
        Set();
    }

    void Set()
    {
        if (GetComponent<Camera>().depthTextureMode == DepthTextureMode.None)
        {
            GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;
        }
    }
}
