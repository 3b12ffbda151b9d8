/*
 * Draws the frame rate as a shadowed label in the top-right corner, plus network round-trip time
 * when a client exists. The rate is recomputed about once per second from rendered frames and a
 * stopwatch. The component starts disabled, so something else must enable it.
 */
using System.Text;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Networking;

public class ShowFPS : MonoBehaviour
{
    private float lastUpdateFrame;

    private int currentFPS;

	Stopwatch watch = Stopwatch.StartNew();

	/// <summary>
	/// Capacity and maximum are both 32 characters, so longer text throws when appended.
	/// </summary>
	StringBuilder sb = new StringBuilder(32, 32);

	void Awake()
	{
		enabled = false;
	}

    internal void OnGUI()
    {
        //Force resolution for gui

        float targetWidth = 412.5f;
        float targetHeight = 733.7f;

        float scaleX = (float)Screen.width / targetWidth;
        float scaleY = (float)Screen.height / targetHeight;


        Vector3 guiScale = new Vector3(scaleX, scaleY, 1);
        // Scales the GUI so layout uses a fixed 412.5 by 733.7 space stretched to the real screen.
        GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, guiScale);

        if (this.watch.ElapsedMilliseconds > 1000)
        {
            // Whole seconds by integer division, e.g. 1500 ms gives 1, so frames counted over 1.5
            // s are divided by 1.
            var interval = this.watch.ElapsedMilliseconds/1000;
            var frames = Time.renderedFrameCount - this.lastUpdateFrame;

            if (interval > 0)
            {
                currentFPS = Mathf.RoundToInt(frames/interval);
            }
            else
            {
                currentFPS = 9999;
            }

            this.watch.Reset();
            this.watch.Start();
            this.lastUpdateFrame = Time.renderedFrameCount;
        }

		sb.Length = 0;
		sb.Append("FPS: ").AppendNumber(currentFPS);
		if (NetworkManager.singleton != null && NetworkManager.singleton.client != null)
		{
			sb.Append("\nPing: ").AppendNumber(NetworkManager.singleton.client.GetRTT());
		}
		string fpsText = sb.ToString();

        float width = 412.5f;
        var rectSize = GUI.skin.label.CalcSize(new GUIContent(fpsText));
        rectSize.x += 10;

        var backRect = new Rect(width - rectSize.x, 1, rectSize.x, rectSize.y);
        // The black copy sits one unit right of and below the white one, acting as a drop shadow.
        var fontRect = new Rect(width - 1 - rectSize.x, 0, rectSize.x, rectSize.y);

        GUI.contentColor = Color.black;
        GUI.Label(backRect, fpsText);
        GUI.contentColor = Color.white;
        GUI.Label(fontRect, fpsText);
    }
}
