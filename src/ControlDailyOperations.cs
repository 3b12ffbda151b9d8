/*
 * Rebuilds the daily operations progress list each time the object is enabled. The children of
 * Grid are cleared first. Then, for every operation that was updated or completed, a
 * DailyOperationItem is spawned under Grid and its DOProgress gets the fractions of the target
 * reached before and now before its animation starts.
 */
using UnityEngine;

public partial class ControlDailyOperations : MonoBehaviour
{
    public Transform Grid;
    public GameObject DailyOperationItem;

    private void OnEnable()
    {
        // Unity destroys objects at the end of the frame, so the old items still exist while the
        // new ones are added.
        foreach (Transform child in Grid)
            Destroy(child.gameObject);
        for (int index = 0; index < ProfileManager.GetDailyOperations().Length; ++index)
        {
            DailyOperation dailyOperation = ProfileManager.GetDailyOperations()[index];
            // Null entries, and operations that neither changed nor finished, get no item.
            if (dailyOperation == null || (!dailyOperation.WasUpdated && !dailyOperation.IsCompleted())) 
                continue;

            GameObject operationItem = Instantiate(DailyOperationItem);
            operationItem.transform.SetParent(Grid);
            operationItem.transform.localScale = Vector3.one;
            operationItem.transform.ResetLocal();
            var progressBar = operationItem.GetComponent<DOProgress>();
            progressBar.SetVisuals(dailyOperation.name, dailyOperation.description);
            progressBar.PreviousValue = dailyOperation.PreviousValue / dailyOperation.targetProgress;
            // The float cast keeps the fraction, so progress 3 of 4 gives 0.75 rather than 0.
            progressBar.Progress = (float)dailyOperation.progress / dailyOperation.targetProgress;
            progressBar.Completed = dailyOperation.IsCompleted();
            progressBar.RawProgress = dailyOperation.progress;
            progressBar.TargetProgress = dailyOperation.targetProgress;
            progressBar.StartProgress();

            // Clears the updated mark so the next open shows it only if it is updated again or completed.
            ProfileManager.dailyOperations.operations[index].WasUpdated = false;
        }
    }
}
