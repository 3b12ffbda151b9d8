/*
 * One challenge of a weekend live event: a daily-operation-like goal that belongs to an event.
 * Progress is reported to the event service instead of the daily operations.
 */
using ChatModule;

public class LiveEventOperation : DailyOperation
{
	internal string _eventId = string.Empty;
	internal bool companyEffort;

	public InGameCurrency _rewardType { get { return rewardType; } }

	/// <summary>
	/// Operation fields as for daily operations, plus "progress" and "company_effort".
	/// </summary>
	public LiveEventOperation(string eventId, JSONObject json) : base(json)
	{
		_eventId = eventId;
		companyEffort = json.GetBool("company_effort", false);
		InitOperationProgress(json.GetInt("progress", 0));
		_isCompleted = IsCompleted();
	}

	/// <summary>
	/// Each qualifying event adds one and sends the new total.
	/// </summary>
	public override void UpdateProgress(JSONObject jsonObject)
	{
		if (_isCompleted || !DoComparison(jsonObject))
			return;

		PreviousValue = progress;
		progress++;
		WasUpdated = true;
		_isCompleted = progress >= targetProgress;
		NetworkRequestManager.Instance.SendUpdateEventProgression(_eventId, id, progress, companyEffort, reply => { });
	}
}
