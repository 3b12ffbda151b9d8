/*
 * Holds the player's live event (a raid) as the server describes it. Loads it once the profile is
 * in, enters it (paying the fee on the server), claims mission rewards and the final chest, and
 * takes the updated event that match results carry. Announces the end of a running raid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LiveEventManager : MonoBehaviour
{
	public static LiveEventManager Instance;
	public static Action OnRaidEventEnded;

	public LiveEvent activeEvent;
	public bool EventsLoaded;
	public Action<LiveEvent> OnLiveEventLoaded;

	bool _endAnnounced;

	/// <summary>
	/// True when the manager exists and holds an event.
	/// </summary>
	public static bool IsAlive()
	{
		return Instance != null && Instance.activeEvent != null;
	}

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

		NetworkRequestManager.Instance.Request("/live_event/active/" + ProfileManager.m_PlayerId, OnActiveEventReceived);
	}

	void Update()
	{
		if (activeEvent == null) return;
		activeEvent.Update();

		if (!_endAnnounced && activeEvent.IsStarted() && DateTime.UtcNow > activeEvent.endDate)
		{
			_endAnnounced = true;
			if (OnRaidEventEnded != null)
				OnRaidEventEnded();
		}
	}

	/// <summary>
	/// Enters the event; the reply is the event, now started.
	/// </summary>
	public void TryActivateEvent(string playerId)
	{
		if (activeEvent == null) return;
		NetworkRequestManager.Instance.Request("/live_event/activate/" + playerId, Bundle(), (Dictionary<string, string>)null, OnActiveEventReceived);
	}

	/// <summary>
	/// Takes an event reply: the event itself, or an object carrying it in "eventData" (match
	/// results, claims). An empty object means there is no event.
	/// </summary>
	public void OnActiveEventReceived(string data)
	{
		if (this == null) return;
		EventsLoaded = true;
		if (string.IsNullOrEmpty(data)) return;

		JSONObject json = new JSONObject(data);
		if (json.HasField("eventData"))
			json = json.GetField("eventData");

		if (json == null || !json.HasField("_id"))
		{
			activeEvent = null;
		}
		else
		{
			LiveEventRaid raid = new LiveEventRaid();
			raid.Initialize(json);
			activeEvent = raid;
			_endAnnounced = false;
		}

		if (OnLiveEventLoaded != null)
			OnLiveEventLoaded(activeEvent);
	}

	/// <summary>
	/// Opens the raid chest; the reply has the chest opening's shape, and the updated event in
	/// "eventData".
	/// </summary>
	public void ClaimRewardChest(string playerId, Action<string> callback)
	{
		NetworkRequestManager.Instance.Request("/live_event/claim_chest/" + playerId, Bundle(), (Dictionary<string, string>)null, reply =>
		{
			if (callback != null)
				callback(reply);
			if (!string.IsNullOrEmpty(reply) && new JSONObject(reply).HasField("eventData"))
				OnActiveEventReceived(reply);
		});
	}

	/// <summary>
	/// Claims the rewards of the completed current mission. The reply carries the new balances and
	/// the updated event.
	/// </summary>
	public void RequestRaidMissionReward(Action callback)
	{
		NetworkRequestManager.Instance.Request("/live_event/claim_mission_reward/" + ProfileManager.m_PlayerId, Bundle(), (Dictionary<string, string>)null, reply =>
		{
			if (string.IsNullOrEmpty(reply)) return;
			JSONObject json = new JSONObject(reply);
			ProfileManager.m_PlayerGold = json.GetInt("gold_balance", ProfileManager.m_PlayerGold);
			ProfileManager.m_PlayerSilverKeys = json.GetInt("silver_key_balance", ProfileManager.m_PlayerSilverKeys);
			ProfileManager.m_PlayerGoldenKeys = json.GetInt("gold_key_balance", ProfileManager.m_PlayerGoldenKeys);
			if (ProfileManager.OnProfileLoaded != null)
				ProfileManager.OnProfileLoaded();
			if (json.HasField("eventData"))
				OnActiveEventReceived(reply);
			if (callback != null)
				callback();
		});
	}

	JSONObject Bundle()
	{
		JSONObject bundle = new JSONObject(JSONObject.Type.OBJECT);
		bundle.AddField("eventId", activeEvent != null ? activeEvent._id : string.Empty);
		JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
		json.AddField("bundle", bundle);
		return json;
	}
}
