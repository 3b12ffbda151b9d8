/*
 * Confirm runs ActionToExecute, which must be assigned beforehand, and then closes the swap
 * dialog; Cancel only closes it.
 */
using UnityEngine;

public class SwapMissionConfirmation : MonoBehaviour
{
    public System.Action ActionToExecute;

	public void ConfirmClicked()
	{
        ActionToExecute.Invoke();
        GUIManager.instance.ShowDialog(GUIManager.Dialog.SwapConfirmationDialog, false);
    }

	public void CancelClicked()
	{
        GUIManager.instance.ShowDialog(GUIManager.Dialog.SwapConfirmationDialog, false);
    }
}
