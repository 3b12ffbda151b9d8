/*
 * Drives the match clock label. OnEnable shows a placeholder and then the starting duration, taken
 * from the selected campaign battle when one applies or else the ranked battle length. Each frame,
 * Update hides the label during the first-time tutorial. It rewrites the label from MatchManager's
 * remaining time only while a match is running, is not paused and is not showing results.
 * Otherwise the last shown value stays on screen.
 */
using System;
using System.Text;
using UnityEngine;

public class TimeLeftUpdater : MonoBehaviour
{
  [Header("Timer")]
  public TMPro.TextMeshProUGUI TimeLeftLabel;
  TimeSpan _timeLeft;
  /// <summary>
  /// The placeholder stays visible when no duration can be worked out.
  /// </summary>
  string _timePending = "--:--";
  private StringBuilder sb = new StringBuilder();

  void OnEnable()
  {
    if (TimeLeftLabel == null)
    {
      return;
    }

    if (TutorialManager.Instance != null && TutorialManager.Instance.IsInFTUETutorial())
    {
      TimeLeftLabel.text = string.Empty;
      return;
    }
    TimeLeftLabel.text = _timePending;

    CampaignBattleData campaignData = null;
    // Campaign data is used only when the match category is a campaign match and a campaign item
    // is selected.
    if ((NGNetworkManager.instance != null) && (NGNetworkManager.instance._matchCategory == MatchCategory.CampaignMatch) && (CampaignItem.m_SelectedItem != null))
    {
      campaignData = CampaignItem.m_SelectedItem.m_Data;
    }
    if (campaignData != null)
    {
      _timeLeft = TimeSpan.FromSeconds(campaignData.BattleDuration);
      // TimeSpan.Minutes is the minute component (0–59). For example, 125 seconds shows as "2:05".
      TimeLeftLabel.text = _timeLeft.Minutes + ":" + _timeLeft.Seconds.ToString("00");
    }
    else if (TutorialManager.Instance && TutorialManager.Instance.IsInFTUETutorial())
    {
      _timeLeft = TimeSpan.FromSeconds(300);
      TimeLeftLabel.text = _timeLeft.Minutes + ":" + _timeLeft.Seconds.ToString("00");
    }
    else
    {
      _timeLeft = TimeSpan.FromSeconds(GameConfig.RANKED_BATTLE_DURATION);
      TimeLeftLabel.text = _timeLeft.Minutes + ":" + _timeLeft.Seconds.ToString("00");
    }
  }
  void Update()
  {
    if (TimeLeftLabel == null)
    {
      return;
    }

    if (TutorialManager.Instance != null && TutorialManager.Instance.IsInFTUETutorial())
    {
      TimeLeftLabel.text = string.Empty;
      ToolKit.SetActive(TimeLeftLabel, false);
      return;
    }
    ToolKit.SetActive(TimeLeftLabel, true);

    // While the tutorial is paused, the label keeps its last value instead of counting.
    if (TutorialManager.Instance != null && TutorialManager.Instance.TutorialPaused)
    {
      return;
    }

    if (MatchManager.instance == null || !MatchManager.instance.matchStarted)
    {
      return;
    }

    // During the result sequence the clock stops updating, so it holds the final time.
    if (MatchManager.instance.resultSequence)
    {
      return;
    }

    _timeLeft = TimeSpan.FromSeconds(MatchManager.instance.totalTimeLeft);

    // Setting Length to 0 empties the reused builder, so a new one is not created every frame.
    this.sb.Length = 0;
    this.sb.AppendNumber(_timeLeft.Minutes, false, false).Append(':');
    // Seconds below 10 get a leading zero: for example, 65 seconds becomes "1:05".
    if (_timeLeft.Seconds < 10)
    {
      this.sb.Append('0');
    }
    this.sb.AppendNumber(_timeLeft.Seconds, false, false);

    TimeLeftLabel.text = sb.ToString();
  }
}
