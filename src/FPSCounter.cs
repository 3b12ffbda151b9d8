/*
 * Draws the frame rate in the top-left corner on each GUI pass.
 */
using UnityEngine;

public class FPSCounter : MonoBehaviour
{

    private GUIStyle style = new GUIStyle();

    void Awake()
    {
        style.fontSize = 20;
        style.normal.textColor = Color.white;
    }

    void OnGUI()
    {
        // Uses the smoothed frame time; for example, 0.0167 s gives about 59.9 fps.
        float fps = 1.0f / Time.smoothDeltaTime;
        GUI.Label(new Rect(10, 5, 50, 20), fps.ToString("#,##0.0 fps"), style);
    }
}
