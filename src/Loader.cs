/*
 * Bootstraps the client once. Awake sets up haptics, input, exception handling, default curves,
 * shader gamma and frame pacing, and then registers the singleton. Start connects install tracking
 * on non-server builds, loads the Lobby scene, and switches the lobby camera off once it has
 * loaded. Resuming the app reconnects tracking. The public curves, colors and speeds are shared
 * tuning values, read through the static instance.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class Loader : MonoBehaviour
{
	public static string _TenjinAPIKey = "YOUR_TENJIN_API_KEY";

    /// <summary>
    /// Global instance. There should be only one of this object.
    /// </summary>

    static public Loader instance;
	
	/// <summary>
	/// Should the linear space be used? Set this before anything else happens.
	/// </summary>

	public bool linearSpaceGamma = false;
	void Awake()
	{
		// A second Loader is destroyed at once, before any of the setup below can run again.
		if (instance != null)
		{
			DestroyImmediate(gameObject);
			return;
		}
        NGHaptics.Initialize();

        //Turn off multitouch
        Input.multiTouchEnabled = false;

        Debug.SetupExceptionHandling();
		// Default curves are only created when none were assigned, so values set in the inspector
		// are kept.
		if (characterHighlightCurve == null) characterHighlightCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		if (squadRotationCurve == null) squadRotationCurve = AnimationCurve.Linear(-1f, 1f, 1f, 1f);
		instance = this;

		// LINEAR_ON is a global shader keyword, so this choice applies to every shader that checks
		// it.
		if (linearSpaceGamma)
		{
			Shader.EnableKeyword("LINEAR_ON");
		}
		else
		{
			Shader.DisableKeyword("LINEAR_ON");
		}
        Application.targetFrameRate = 30;
        // With a vSyncCount of 2, a frame is presented every second vertical blank, which gives 30
        // frames per second on a 60 Hz display and matches the target above.
        QualitySettings.vSyncCount = 2;
        // An event mask of 0 stops the main camera from sending mouse events to objects in the
        // scene.
        if (Camera.main) Camera.main.eventMask = 0;
    }

    // Use this for initialization
    IEnumerator Start ()
	{
        // Install tracking only connects on clients; a game server build skips it.
        if (!NG.GameServer.IsServer)
        {
            Tenjin instance = Tenjin.getInstance(_TenjinAPIKey);
            instance.Connect();
        }

        AsyncOperation load = SceneManager.LoadSceneAsync("Lobby");
        // Waiting for the async load means the lobby camera switch below only runs once the Lobby
        // scene is in place.
        yield return load;
        GUIManager.SetLobbyCamera(false);
    }

    void OnDestroy ()
	{
		// The check keeps a destroyed duplicate from clearing the reference held by the live
		// instance.
		if (instance == this) instance = null;
	}

	/// <summary>
	/// Squad rotation speed factor curve. 1.0 = forward 0.0 = left/right -1.0 = backward
	/// </summary>

	[Tooltip("Squad rotation speed factor curve. 1.0 = forward 0.0 = left/right -1.0 = backward")]
	public AnimationCurve squadRotationCurve;
	public AnimationCurve characterHighlightCurve;
	public float maxSpeed = 5f;
	public float dragSpeedMultiplier = 4f;
	public float characterRotationSpeed = 5f;
	public Color characterHighlightColorDamage = Color.white;
	public Color characterHighlightColorHeal = Color.green;
	public Color characterHighlightColorLink = Color.green;
	public Color32 characterDestroyedColor = Color.black;
	public float highlightSpeed = 0.5f;
	public float highlightPower = 0.5f;
	public float highlightIntensity = 8f;

	/// <summary>
	/// How long it takes for energy to accumulate from 0.0 to 1.0 in seconds
	/// </summary>
	[Tooltip("How long it takes for energy to accumulate from 0.0 to 1.0 in seconds")]
	public float energyAccumulationTime = 15f;

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus == true)
        {

        }
        else
        {
            // Tracking reconnects each time a client returns from pause, in addition to the
            // connect in Start.
            if (NG.GameServer.IsServer == false)
            {
                Tenjin.getInstance(_TenjinAPIKey).Connect();
            }
        }
    }
}
