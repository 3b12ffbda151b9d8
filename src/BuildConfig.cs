/*
 * When the Android script is assigned, Awake sets its package ID to the application identifier and
 * fills in fixed secret and app ID values.
 */
using UnityEngine;

public class BuildConfig : MonoBehaviour 
{

	public HockeyAppAndroid hockeyAndroidScript;
	public HockeyAppIOS hockeyiOSScript;

	// Use this for initialization
	void Awake () 
	{
		Debug.Log ("Version: RELEASE");
		if(hockeyAndroidScript != null) {
			hockeyAndroidScript.packageID = Application.identifier;
			hockeyAndroidScript.secret   = "";
			hockeyAndroidScript.appID    = "YOUR_HOCKEYAPP_APP_ID";
		}
	}


}
