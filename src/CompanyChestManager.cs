/*
 * The company chest's contributors: the wins each member of the player's company gave to the
 * running chest, by player id. Loaded once the profile is in, for players in a company.
 */
using System.Collections;
using System.Collections.Generic;
using ChatModule;
using UnityEngine;

public class CompanyChestManager : MonoBehaviour
{
	public static CompanyChestManager Instance;

	public Dictionary<string, int> Contributors = new Dictionary<string, int>();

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

		Refresh();
	}

	public void Refresh()
	{
		if (string.IsNullOrEmpty(ProfileManager.m_clanId)) return;
		ChatModuleRequests.SendCompanyChestGetRequest(NetworkRequestManager.Instance, OnCompanyChestReceived);
	}

	void OnCompanyChestReceived(string reply)
	{
		if (this == null || string.IsNullOrEmpty(reply)) return;

		JSONObject json = new JSONObject(reply);
		JSONObject contributors = json.GetField("contributors");
		if (contributors == null) return;

		Contributors.Clear();
		for (int i = 0; i < contributors.Count; i++)
			Contributors[contributors[i].GetString("contributorId", string.Empty)] = contributors[i].GetInt("wins", 0);
	}
}
