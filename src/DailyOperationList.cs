/*
 * Window that lists daily operations in the fixed operationItems slots. OnEnable hides the
 * notification badge and every slot. If ProfileManager is still loading, it shows the overlay and
 * polls each frame before refreshing; otherwise it refreshes at once and clears the new marks.
 * Refresh shows the swaps left, which is 2 minus the refresh counter, fills the slots in order and
 * hides swap buttons once two swaps are used.
 */
using I2.Loc;
using System.Collections;
using RENVAREX.Stats;
using TMPro;
using UnityEngine;

public partial class DailyOperationList : BaseWindow
{
    public new DailyOperationListItem[] operationItems;

    public TextMeshProUGUI swapCounterLabel;
    public GameObject loadingOverlay;

    private void OnEnable()
    {
        if (LobbyMainMenu.instance != null) LobbyMainMenu.instance.ShowDailyMissionsAmountNotification(false, 0);
        
        for (var i = 0; i < operationItems.Length; i++)
        {
            if (operationItems[i] == null) continue;
            operationItems[i].gameObject.SetActive(false);
        }

        ShowLoading(false);

        if (ProfileManager.Instance.isLoadingDailyOperations)
        {
            StartCoroutine(WaitForDailyOperationList());
        }
        else
        {
            Refresh(true);
        }
    }

    public void ShowLoading(bool b)
    {
        if (loadingOverlay != null)
        {
            loadingOverlay.SetActive(b);
        }
    }

    private IEnumerator WaitForDailyOperationList()
    {
        ShowLoading(true);
        while (ProfileManager.Instance.isLoadingDailyOperations)
        {
            // Polls once per frame until loading finishes.
            yield return null;
        }
        ShowLoading(false);
        // Called without reset, so the new marks stay after a load.
        Refresh();
    }

    public override void SendBackButtonClick()
    {
        if (GUIManager.instance != null)
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
        }
    }

    public void Refresh(bool reset = false)
    {
        var operations = ProfileManager.GetDailyOperations();

        if (swapCounterLabel != null)
        {
            // With a refresh counter of 1, the label ends in ": 1".
            swapCounterLabel.text = $"{ScriptLocalization.Get("MoW/DAILYOPS_SWAPSAVAILABLE")}: {2 - ProfileManager.Instance.GetDailyOperationsRefreshCounter()}";
        }

        // operationIndex rises once per operation in every path, so slot k is paired with
        // operation k.
        var operationIndex = 0;
        for (var i = 0; i < operations.Length; i++)
        {
            // Operations beyond the number of slots are not shown.
            if (i >= operationItems.Length) continue;
            if (operationIndex > operationItems.Length) break;

            // A null slot is skipped and operationIndex still advances, so later operations move
            // on to the following slots.
            if (operationItems[operationIndex] == null)
            {
                operationIndex++;
                continue;
            }

            operationItems[operationIndex].gameObject.SetActive(true);
            operationItems[operationIndex].SetDailyOperationInfo(operations[i]);
            if (reset)
                operationItems[operationIndex].SetIsNew(false);

            // Swapping stops after two refreshes; null operations never get a swap button.
            if (ProfileManager.Instance.GetDailyOperationsRefreshCounter() >= 2 || operations[i] == null)
            {
                operationItems[operationIndex].ShowSwapButton(false);
            }
            else
            {
                operationItems[operationIndex].ShowSwapButton(true);
            }

            operationIndex++;
        }
    }
}
