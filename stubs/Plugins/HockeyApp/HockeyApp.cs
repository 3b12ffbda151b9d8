// Stand-in for the HockeyApp crash-report components: they hold their settings and report nothing.
using UnityEngine;

public class HockeyAppAndroid : MonoBehaviour
{
	public string appID;
	public string packageID;
	public string secret;
}

public class HockeyAppIOS : MonoBehaviour { }
