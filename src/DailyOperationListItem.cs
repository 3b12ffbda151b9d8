/*
 * Renders one daily-operation slot and swaps it for a new operation. SetDailyOperationInfo fills
 * labels, icon and bar and remembers the operation, or for null shows the empty-slot view with a
 * countdown to the next refresh. A swap goes from ActivateConfirmationScreen through the dialog to
 * SwapMission. SwapMission hides the item and posts the remembered id, and on reply stores the new
 * operation, plays the grow-in and refreshes the parent list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

public partial class DailyOperationListItem : MonoBehaviour
{
	public TextMeshProUGUI operationNameLabel;
	public TextMeshProUGUI operationDescLabel;
	public Slider progressBar;
	public TextMeshProUGUI progressLabel;
	public TextMeshProUGUI rewardAmountLabel;
	public Button discardMissionButton;
	public TextMeshProUGUI slotNotAvailLabel;
	public bool isNew = false;
    public Image rewardIcon;

	/// <summary>
	/// Operation last shown in this slot. SwapMission sends its id, so SetDailyOperationInfo must
	/// have stored a non-null operation before a swap.
	/// </summary>
	DailyOperation targetOperatin;

    public Coroutine tweenSwap;
    public GameObject Active, Inactive;

	public void SetDailyOperationInfo(DailyOperation operation)
	{        
		if (operation == null)
		{
			ShowSlotNowAvail(true);
			return;
		}
		else
		{
			ShowSlotNowAvail(false);
			this.gameObject.SetActive(true);
		}

		if (operationNameLabel != null)
			operationNameLabel.text = operation.name;         

		if (operationDescLabel != null)
			operationDescLabel.text = operation.description;

        if(rewardIcon != null)
        {
            rewardIcon.sprite = SpriteManager.Instance.GetRewardSprite(operation.rewardType);
        }

		if (rewardAmountLabel != null)
			rewardAmountLabel.text = string.Format("+{0}", operation.rewardAmount);

		// The ratio is capped at 1 for the bar only: progress 7 of target 5 gives 1.4 and a full
		// bar, while the label still reads "7/5". A positive progress over a zero target gives
		// infinity, which is also capped to 1.
		float progressBarVal = ((float)operation.progress / (float)operation.targetProgress);

		if (progressBar != null)
			progressBar.value = Mathf.Min(progressBarVal, 1);

		if (progressLabel != null)
			progressLabel.text = operation.progress + "/" + operation.targetProgress;

		targetOperatin = operation;
		return;
	}

	public void SetIsNew(bool b)
	{
		isNew = b;
	}

	public void ShowSwapButton(bool b)
	{
		if (discardMissionButton != null)
		{
			discardMissionButton.gameObject.SetActive(b);
		}
	}

	void ShowSlotNowAvail(bool b)
	{
		if (Active != null)
			Active.SetActive(!b);
		if (Inactive != null)
			Inactive.SetActive(b);

		// This tests that the Inactive object exists, not that it is active, so the countdown text
		// is written in both states whenever it is assigned.
		if (Inactive)
		{
			var t =  ProfileManager.Instance.NextAvailDailyRefreshTime ();
			if (slotNotAvailLabel != null)
				slotNotAvailLabel.text = I2.Loc.ScriptLocalization.Get("DAILYOPS_NEXTOP")+ ParseTime (t);
		}
	}

	/// <summary>
	/// Keeps the two largest nonzero units: 1 day 3 hours gives "1d 3h", 2 hours 5 minutes gives
	/// "2h 5m", and 45 minutes gives "45m ". The text is reversed for right-to-left languages.
	/// </summary>
	string ParseTime(System.TimeSpan ts)
	{
		string output = string.Empty;
		if (ts.Days > 0) {
			output = ts.Days+"d "+ts.Hours+"h";
		} else if (ts.Hours > 0) {
			output = ts.Hours+"h "+ts.Minutes+"m";
		} else if (ts.Minutes > 0) {
			output = ts.Minutes+"m ";
		} else {
			output = ts.Seconds+"s ";
		}
		if (I2.Loc.LocalizationManager.IsRight2Left) {
			output = I2.Loc.LocalizationManager.ReverseText (output);
		}
		return output;
	}

	public bool IsNew()
	{
		return isNew;
	}
  
  public void ActivateConfirmationScreen()
    {
        GUIManager.instance.ShowDialog(GUIManager.Dialog.SwapConfirmationDialog, true);
        // SwapMission is stored as the dialog's ActionToExecute; this item does not start the swap
        // itself.
        GUIManager.instance.SwapConfirmationDialog.GetComponent<SwapMissionConfirmation>().ActionToExecute = SwapMission;
    }

	public void SwapMission()
  {
        // The item collapses to zero scale at once while the request is pending. The handle is
        // kept so the reply can stop it before starting Fadein.
        tweenSwap = StartCoroutine(Fadeout());

        JSONObject JOMissionId = new JSONObject();
        // The request body has the shape {"bundle":{"missionId":id}}.
        JOMissionId.AddField("missionId", targetOperatin.id);
        JSONObject JOSwapMission = new JSONObject();
        JOSwapMission.AddField("bundle", JOMissionId);
        
        DailyOperationList list = GUIManager.instance.OperationsPanel.GetComponent<DailyOperationList>();
        list.ShowLoading(true);

        NetworkRequestManager.Instance.Request(
            "/player/swapDailyOperation/" + ProfileManager.m_PlayerId,
            JOSwapMission,
            null,
            delegate (string reply)
            {
                StopCoroutine(tweenSwap);
                tweenSwap = StartCoroutine(Fadein());

                JSONObject data = new JSONObject(reply);
                JSONObject operationData = data.GetField("operationData");

                // The reply nests the new mission under operationData.operationData, and slotIndex
                // and the refresh counter default to 0 when missing. When operationData is absent
                // or null, the whole block is skipped and only the loading overlay and list
                // refresh run.
                if (operationData != null && !operationData.IsNull)
                {
                    int slotIndex = operationData.GetInt("slotIndex", 0);
                    ProfileManager.Instance.SetDailyOperationRefreshCounter(operationData.GetInt("operations_refreshed", 0));

                    JSONObject newMission = operationData.GetField("operationData");
                    if (newMission)
                    {
                        DailyOperation newOperation = GameConfig.GetDailyOperation(newMission.GetInt("operationId", 0));
                        ProfileManager.SetDailyOperation(slotIndex, newOperation);
                        
                        this.SetIsNew(true);
                    }
                }
                list.ShowLoading(false);
                list.Refresh(false);
            });
    }

  public IEnumerator Fadeout ()
	{
        transform.localScale = new Vector3(0, 0, 1);
        yield return null;
	}

	public IEnumerator Fadein ()
	{
        // Grows from 0.8 to 1.2 over 0.5 s, then settles from 1.2 toward 1.0 over 0.25 s. The
        // ratios turn elapsed time into a 0..1 lerp factor: 0.25 s into the grow phase gives 0.5
        // and a scale of 1.0.
        transform.localScale = new Vector3(0.8f, 0.8f, 1);

        // Grow
        var scaleInTime = 0.5f;
        var scaleInRatio = 1 / scaleInTime;

        var timer = 0f;
        while (timer < scaleInTime)
        {
            var scale = Mathf.Lerp(0.8f, 1.2f, timer * scaleInRatio);
            transform.localScale = new Vector3(scale, scale, 1);
            timer += Time.deltaTime;
            
            yield return null;
        }

        // Shrink
        var scaleOutTime = 0.25f;
        var scaleOutRatio = 1 / scaleOutTime;

        timer = 0f;
        while (timer < scaleOutTime)
        {
            var scale = Mathf.Lerp(1.2f, 1f, timer * scaleOutRatio);
            transform.localScale = new Vector3(scale, scale, 1);
            timer += Time.deltaTime;

            yield return null;
        }

        yield return null;
    }
}
