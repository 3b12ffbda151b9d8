/*
 * Shows the achievement step the player has just earned and walks them through any further earned
 * achievements the server reports. SetAchievement fills the name, the description and the medal.
 * Enabling the panel starts a coroutine that waits for an achievement, fills the progress bar, and
 * then shows the tap-to-continue button. A tap only counts after an animator event has allowed it.
 * The tap hides the panel, moves the local step forward when it is full, and posts an
 * achievementSeen request. The response either loads the next waiting achievement into the panel
 * and replays the fill, or navigates away and advances the first-act tutorial.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using System.Collections.Generic;
using UnityEngine.UI;
using I2.Loc;
using System.Text;

public class AchievementEarnedPanel : BaseWindow {
    public TextMeshProUGUI achievementNameLabel;
    public TextMeshProUGUI stepDescriptionLabel;
    public AchievementMedal medal;
    public TextMeshProUGUI progressBarLabel;
    public Slider progressBar;
    [Header("Animator")]
    public Animator PanelAnimator;
    /// <summary>
    /// Null means no achievement has been set; DoCompletedAnimation waits on it, and OnDisable
    /// clears it so the next enable waits for a fresh SetAchievement.
    /// </summary>
    ProfileManager.Achievement targetAchievement = null;
    ProfileManager.AchievementStep targetStep;
    Coroutine barFillAnimation;

    /// <summary>
    /// Becomes true once a fill has finished, so a replay for a chained achievement first fires the
    /// "restart" trigger and waits 0.25 s.
    /// </summary>
    bool _animationDone = false;
    /// <summary>
    /// Set by an animation event and consumed by the next accepted tap, so each allow yields at
    /// most one tap.
    /// </summary>
    bool _canContinue = false;
    public GameObject tapToContinueButton;
    private GameObject returnToPanel;

    public void SetAchievement(ProfileManager.Achievement ach, int iTargetStep) {
        targetAchievement = ach;
        targetStep = targetAchievement.GetStepInfo(iTargetStep);
        achievementNameLabel.text = ScriptLocalization.Get("Achievements/" + ach.ID.ToString());
        // The localized text is formatted with the step's completed value as its {0} argument.
        stepDescriptionLabel.text = string.Format(ScriptLocalization.Get("Achievements/" + ach.ID.ToString() + "_STEP0"), targetStep.CompletedProgressValue);
        if(medal != null) {
            medal.SetAchievement(ach.ID, iTargetStep);
        }
    }

    /// <summary>
    /// Used after the server reports no more waiting achievements, but only when no tutorial is
    /// running; otherwise the main menu is shown.
    /// </summary>
    public void ReturnToPanel(GameObject go) {
        returnToPanel = go;
    }

    private void OnEnable() {
        _animationDone = false;
        ToolKit.SetActive(tapToContinueButton, false);
        PlayFillBarAnimation();
    }

    public void PlayFillBarAnimation() {
        // Stops a running fill first so two coroutines never write to the bar and label at once.
        if (barFillAnimation != null) StopCoroutine(barFillAnimation);
        barFillAnimation = StartCoroutine(DoCompletedAnimation());
    }

    public override void SendBackButtonClick() {
        if (GUIManager.instance != null) {
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
        }
    }

    void OnDisable() {
        targetAchievement = null;
    }


    IEnumerator DoCompletedAnimation() {

        // Lets the panel be enabled before SetAchievement is called; the fill starts on the first
        // frame an achievement is present.
        while (targetAchievement == null) {
            yield return null;
        }

        if (PanelAnimator != null) {
            PanelAnimator.ResetTrigger("HideAchievement");
            if (_animationDone) {
                PanelAnimator.TrySetTrigger("restart");
                yield return new WaitForSeconds(.25f);
            }
        }

        float time = 0.75f;
        // At 60 fps the timer gains about 0.0167 × 1.333 ≈ 0.022 per frame, so it reaches 1 in
        // roughly 45 frames. With a target of 10, a timer of 0.5 shows "5/10".
        float multi = 1 / time;
        float timer = 0f;
        int target = targetStep.CompletedProgressValue;
        int currentValue = 0;

        while (timer < 1f) {
            // The Min caps a single frame's step at 1. The final frame may push the timer slightly
            // past 1 before the loop ends.
            timer += Mathf.Min(Time.deltaTime * multi, 1f);
            progressBar.value = timer;
            currentValue = Mathf.RoundToInt(target * timer);
            progressBarLabel.text = currentValue + "/" + target;
            yield return null;
        }

        // Replaces the last count with the completed text once the fill ends.
        progressBarLabel.text = ScriptLocalization.Get("MoW/COMPLETED");
        ToolKit.SetActive(tapToContinueButton, true);
        _animationDone = true;
    }

    public void AnimatonEventAllowContine() {
        _canContinue = true;
    }

    public void TapToContinueClicked() {

        // Taps before the animator event fires are ignored.
        if (!_canContinue) return;

        _canContinue = false;

        ToolKit.SetActive(tapToContinueButton, false);
        
        if(PanelAnimator != null) {
            PanelAnimator.TrySetTrigger("HideAchievement");
        }

        JSONObject achievementData = new JSONObject();
        achievementData.AddField("achievementId", targetAchievement.ID.ToString());

        JSONObject bundle = new JSONObject();
        bundle.AddField("bundle", achievementData);

        // When the stored progress equals the step's complete value, the local profile moves on to
        // the next step.
        if (ProfileManager.AchievementList[targetAchievement.ID].CurrentStepProgress == ProfileManager.AchievementList[targetAchievement.ID].CurrentStepCompleteValue) {
            ProfileManager.AchievementList[targetAchievement.ID].CurrentStep++;
        }

        // Navigation and the chaining of further achievements happen in OnAchievementSeenResponse.
        NetworkRequestManager.Instance.Request("/player/achievementSeen/" + ProfileManager.m_PlayerId, bundle, null, OnAchievementSeenResponse);
    }

    void OnAchievementSeenResponse(string response) {
        var dataJson = new JSONObject(response, -2, false, false);
        var waitingList = dataJson.GetField("achievementsWaiting");

        // No "achievementsWaiting" field means nothing else is queued, so the panel leaves at
        // once.
        if(waitingList == null) {
            if (TutorialManager.Instance.IsInFTUETutorial() == false && TutorialManager.Instance.IsInTutorial() == false && returnToPanel != null) {
                GUIManager.instance.ChangeTo(returnToPanel);
            } else {
                GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
            }

            if (TutorialManager.Instance.CurrentTutorial != null && TutorialManager.Instance.CurrentTutorialType == TutorialManager.TutorialType.FTUEFirstAct) {
                AnalyticsEventSender.SendTutorialStepEvent("Tutorial Achievement collected", (int)FTUE.FTUE_ACHIEVEMENT_COLLECTED, (int)FTUE.FTUE_LOBBY_PLAY_BUTTON_HIGHLIGHT);
                TutorialManager.Instance.AdvanceCurrentTutorial();
            }

            return;
        }

        // The local waiting list is replaced by the server's list.
        ProfileManager.waitingAchievement.Clear();

        for (int i = 0; i < waitingList.Count; i++) {
            ProfileManager.AchievementRewardWait tempWaitingAchievement = new ProfileManager.AchievementRewardWait();

            ToolKit.TryParseEnum(ref tempWaitingAchievement.waitingID, waitingList[i].GetString("achievementId", string.Empty));

            // A missing step field gives 0.
            tempWaitingAchievement.waitingStep = waitingList[i].GetInt("step", 0);

            ProfileManager.waitingAchievement.Add(tempWaitingAchievement);

        }

        if (ProfileManager.waitingAchievement.Count > 0) {
            ProfileManager.AchievementRewardWait topAchievement = ProfileManager.waitingAchievement[0];
            // Uses the panel held by GUIManager, so the next achievement is shown in place. The
            // early return keeps the panel open.
            AchievementEarnedPanel aPanel = GUIManager.instance.achievementReceivedPanel.GetComponent<AchievementEarnedPanel>();

            ProfileManager.Achievement ach = ProfileManager.Instance.GetAchievement(topAchievement.waitingID);
            int step = topAchievement.waitingStep;

            if (aPanel) {
                aPanel.SetAchievement(ach, step);
                aPanel.PlayFillBarAnimation();
                return;
            }

        }

        // Reached when the server's list was empty or no panel component was found.
        if (TutorialManager.Instance.IsInFTUETutorial() == false && TutorialManager.Instance.IsInTutorial() == false && returnToPanel != null) {
            GUIManager.instance.ChangeTo(returnToPanel);
        } else {
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
        }

        if (TutorialManager.Instance.CurrentTutorial != null && TutorialManager.Instance.CurrentTutorialType == TutorialManager.TutorialType.FTUEFirstAct) {

            AnalyticsEventSender.SendTutorialStepEvent("Tutorial Achievement collected", (int)FTUE.FTUE_ACHIEVEMENT_COLLECTED, (int)FTUE.FTUE_LOBBY_PLAY_BUTTON_HIGHLIGHT);
            TutorialManager.Instance.AdvanceCurrentTutorial();
        }
    }

}
