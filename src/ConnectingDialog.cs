/*
 * Fills the connecting screen's title, name and description labels according to the current match
 * category and type, and swaps between matchmaking and loading content. While shown it keeps the
 * device screen awake and restores the system sleep setting when hidden, and pausing the app
 * cancels any matchmaking in progress.
 */
using I2.Loc;
using NG;
using UnityEngine;
using UnityEngine.UI;

public partial class ConnectingDialog : MonoBehaviour
{
	public Text m_BattleTitleLabel;

	public Text m_BattleNameLabel;

	public Text m_BattleDescriptionLabel;
	public GameObject MatchMakingContent, LoadingContent;

	private void OnEnable()
	{
		Refresh();
		// -1 is Unity's SleepTimeout.NeverSleep.
		Screen.sleepTimeout = -1;
	}

	private void OnDisable()
	{
		ShowCancelMatchMakingButton(false);
		Refresh();
		// -2 is Unity's SleepTimeout.SystemSetting.
		Screen.sleepTimeout = -2;
	}

	private void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			CancelMatchMaking();
		}
	}

	internal void ShowCancelMatchMakingButton(bool visible)
	{
		// The matchmaking content and the loading content are always shown opposite each other.
		ToolKit.SetActive(MatchMakingContent, visible);
		ToolKit.SetActive(LoadingContent, !visible);
	}

	public void CancelMatchMaking()
	{
		// Does nothing without a game server and matchmaker; otherwise loading content is shown
		// before the matchmaker is asked to cancel.
		if (GameServer.Instance == null || GameServer.Instance.m_MatchMaker == null)
		{
			return;
		}
		ToolKit.SetActive(MatchMakingContent, false);
		ToolKit.SetActive(LoadingContent, true);
		GameServer.Instance.m_MatchMaker.CancelMatchMaking();
	}

	private void Refresh()
	{
		if (NGNetworkManager.instance._matchCategory == MatchCategory.Tutorial)
		{
			if ((bool)m_BattleTitleLabel)
			{
				m_BattleTitleLabel.text = ScriptLocalization.Get("MoW/TUTORIAL_BATTLE");
			}
			if ((bool)m_BattleNameLabel)
			{
				m_BattleNameLabel.text = ScriptLocalization.Get("MoW/TUTORIAL_NAME");
			}
			if ((bool)m_BattleDescriptionLabel)
			{
				m_BattleDescriptionLabel.text = ScriptLocalization.Get("MoW/TUTORIAL_DESCRIPTION");
			}
		}
		else if (NGNetworkManager.instance._matchCategory == MatchCategory.CampaignMatch)
		{
			if ((bool)m_BattleTitleLabel)
			{
				// Campaign labels come from the selected campaign item, or empty text when none is
				// selected.
				m_BattleTitleLabel.text = (CampaignItem.m_SelectedItem ? CampaignItem.m_SelectedItem.m_BattleTitle : string.Empty);
			}
			if ((bool)m_BattleNameLabel)
			{
				m_BattleNameLabel.text = (CampaignItem.m_SelectedItem ? CampaignItem.m_SelectedItem.m_BattleName : string.Empty);
			}
			if ((bool)m_BattleDescriptionLabel)
			{
				m_BattleDescriptionLabel.text = (CampaignItem.m_SelectedItem ? CampaignItem.m_SelectedItem.m_BattleDescription : string.Empty);
			}
		}
		else
		{
			// Match types other than DestroyHQ and VictoryPointControl leave the labels as they
			// were.
			switch (NGNetworkManager.instance._matchType)
			{
			case MatchType.DestroyHQ:
				if ((bool)m_BattleTitleLabel)
				{
					m_BattleTitleLabel.text = ScriptLocalization.Get("MoW/RANKED");
				}
				if ((bool)m_BattleNameLabel)
				{
					m_BattleNameLabel.text = ScriptLocalization.Get("MoW/DESTROY_HQ");
				}
				if ((bool)m_BattleDescriptionLabel)
				{
					m_BattleDescriptionLabel.text = ScriptLocalization.Get("MoW/OBJECTIVE_HQ");
				}
				break;
			case MatchType.VictoryPointControl:
				if ((bool)m_BattleTitleLabel)
				{
					m_BattleTitleLabel.text = ScriptLocalization.Get("MoW/RANKED");
				}
				if ((bool)m_BattleNameLabel)
				{
					m_BattleNameLabel.text = ScriptLocalization.Get("MoW/VPC_BATTLE");
				}
				if ((bool)m_BattleDescriptionLabel)
				{
					m_BattleDescriptionLabel.text = ScriptLocalization.Get("MoW/VPC_DESCRIPTION");
				}
				break;
			}
		}
	}
}
