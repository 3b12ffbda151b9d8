/*
 * Close-button handler that hides the story-complete dialog through GUIManager.
 */
using UnityEngine;

public class StoryCompleteDialog : MonoBehaviour {
	public void CloseClicked()
	{
		GUIManager.instance.HideDialog(GUIManager.Dialog.StoryCompleteDialog);
	}
}
