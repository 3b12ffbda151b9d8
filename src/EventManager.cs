/*
 * The weekend live event's challenges (live event operations): loaded once the profile is in,
 * advanced by what happens in battle.
 */
using System.Collections;
using System.Collections.Generic;
using ChatModule;
using UnityEngine;

public class EventManager : MonoBehaviour
{
	public static EventManager Instance;

	// the event reply; its "eventData" holds the event's dates and texts. Null when no event runs.
	public JSONObject LiveEventData;

	readonly List<LiveEventOperation> _operations = new List<LiveEventOperation>();

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this) Instance = null;
	}

	IEnumerator Start()
	{
		while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded || NetworkRequestManager.Instance == null)
			yield return null;

		NetworkRequestManager.Instance.SendGetActiveLiveEvent(OnActiveEventReceived);
	}

	void OnActiveEventReceived(string reply)
	{
		if (this == null || string.IsNullOrEmpty(reply)) return;

		JSONObject json = new JSONObject(reply);
		_operations.Clear();
		if (!json.HasField("eventData"))
		{
			LiveEventData = null;
			return;
		}
		LiveEventData = json;

		string eventId = json.GetField("eventData").GetString("eventId", string.Empty);
		JSONObject operations = json.GetField("operations");
		for (int i = 0; operations != null && i < operations.Count; i++)
		{
			LiveEventOperation op = new LiveEventOperation(eventId, operations[i]);
			if (op.id != DailyOperation.INVALID_OPERATION_ID)
				_operations.Add(op);
		}
	}

	public List<LiveEventOperation> GetAllLiveEventOperations()
	{
		return _operations;
	}

	/// <summary>
	/// Null for an unknown id.
	/// </summary>
	public LiveEventOperation GetLiveEventOperation(int operationId)
	{
		for (int i = 0; i < _operations.Count; i++)
		{
			if (_operations[i].id == operationId)
				return _operations[i];
		}
		return null;
	}

	/// <summary>
	/// Passes a battle happening to every challenge waiting for that kind of happening. Nothing
	/// counts during the tutorials.
	/// </summary>
	public void UpdateLiveEventOperations(RequirementType requirement, JSONObject eventData)
	{
		if (TutorialManager.Instance != null && (TutorialManager.Instance.IsInFTUETutorial() || TutorialManager.Instance.IsInTutorial()))
			return;

		for (int i = 0; i < _operations.Count; i++)
		{
			if (_operations[i].requirement == requirement)
				_operations[i].UpdateProgress(eventData);
		}
	}
}
