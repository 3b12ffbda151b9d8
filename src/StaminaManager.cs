/*
 * The player's energy (fuel) for battles. The server owns the amount: LoadEnergy reads it, and
 * UsePlayerEnergy reports a battle start (callers take the cost off locally at once). Between
 * replies the energy refills here one point per regeneration interval up to the maximum.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StaminaManager : MonoBehaviour
{
	public static StaminaManager instance;
	public static Action OnStaminaUpdate;

	// -1 until the server answered
	public int currentStaminaAmount = -1;
	public int maxStaminaAmount = 10;
	public int pvpCost = 1;
	public int pveCost = 1;
	// seconds until the next point
	public float timer;
	public float regenerationInterval = 600f;

	public bool IsGenerating
	{
		get { return currentStaminaAmount >= 0 && currentStaminaAmount < maxStaminaAmount; }
	}

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this) instance = null;
	}

	void Update()
	{
		if (!IsGenerating) return;

		timer -= Time.unscaledDeltaTime;
		if (timer > 0f) return;

		currentStaminaAmount++;
		timer += regenerationInterval;
		if (OnStaminaUpdate != null)
			OnStaminaUpdate();
	}

	public void LoadEnergy()
	{
		if (NetworkRequestManager.Instance)
			NetworkRequestManager.Instance.Request("/player/energy/" + ProfileManager.m_PlayerId, OnEnergyReceived);
	}

	/// <summary>
	/// kind is "PvP", "PvE" or "LIVE_EVENT"; eventId names the live event for the last.
	/// </summary>
	public void UsePlayerEnergy(string kind, string eventId)
	{
		if (!NetworkRequestManager.Instance) return;

		JSONObject bundle = new JSONObject(JSONObject.Type.OBJECT);
		bundle.AddField("type", kind);
		bundle.AddField("eventId", eventId ?? string.Empty);
		JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
		json.AddField("bundle", bundle);
		NetworkRequestManager.Instance.Request("/player/useEnergy/" + ProfileManager.m_PlayerId, json, (Dictionary<string, string>)null, OnEnergyReceived);
	}

	void OnEnergyReceived(string reply)
	{
		if (this == null || string.IsNullOrEmpty(reply)) return;

		JSONObject json = new JSONObject(reply);
		if (!json.HasField("energy")) return;

		currentStaminaAmount = json.GetInt("energy", currentStaminaAmount);
		maxStaminaAmount = json.GetInt("max_energy", maxStaminaAmount);
		pvpCost = json.GetInt("pvp_cost", pvpCost);
		pveCost = json.GetInt("pve_cost", pveCost);
		regenerationInterval = json.GetFloat("regen_seconds", regenerationInterval);
		timer = json.GetFloat("next_energy_in", regenerationInterval);
		if (OnStaminaUpdate != null)
			OnStaminaUpdate();
	}
}
