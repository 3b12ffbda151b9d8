/*
 * On each enable, ShowContent is active only while a TutorialManager exists and reports a tutorial
 * in progress.
 */
using UnityEngine;

public partial class ShowDuringTutorial : MonoBehaviour {
	public GameObject ShowContent;

	void OnEnable() 
	{
		if (ShowContent == null)
			return;

		ToolKit.SetActive(ShowContent, TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial());
	}
}
