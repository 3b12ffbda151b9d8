/*
 * Opens the player support pages (the FAQ) of the support service.
 */
using UnityEngine;

public class SupportManager : MonoBehaviour
{
	public static SupportManager Instance;

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this) Instance = null;
	}

	public void ShowFAQ()
	{
		Helpshift.HelpshiftSdk.getInstance().showFAQs();
	}
}
