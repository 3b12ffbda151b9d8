/*
 * Window shown when a live event operation is completed. SetCompletedOperation stores the
 * operation, and OnEnable starts an animation that fills the progress bar toward the operation's
 * target over 0.75 seconds, then shows the reward and a tap-to-continue prompt. Leaving is gated
 * by animator events: AnimationEventAllowExit opens the gate, and TapToContinueClicked (also used
 * for the back button) sends the claim request and triggers the hide animation. AnimationEventExit
 * returns to the main menu, first waiting up to 3.5 seconds while the claim is pending. The claim
 * response adds the granted gold or keys to ProfileManager's totals.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LiveEventsModule
{
    public class LiveEventCompletePanel : BaseWindow
    {
        public Slider progressBar;
        public TextMeshProUGUI progressBarLabel;
        public TextMeshProUGUI rewardLabel;
        public Image rewardIcon;
        public TextMeshProUGUI operationNameLabel;
        public TextMeshProUGUI operationDescLabel;

        public LiveEventOperation operation;
        
        [Header("Animation")]
        public Animator PanelAnimator;

        internal bool isClaiming = false;
        private bool _exitIsAllowed = false;
        public GameObject progressBarLayer, rewardLayer, tapToContinue;

        /// <summary>
        /// SetCompletedOperation has to run before the panel is enabled. If operation is still
        /// null, the coroutine does nothing and the reward layer stays hidden.
        /// </summary>
        void OnEnable()
        {
            progressBarLayer.SetActive(true);
            rewardLayer.SetActive(false);
            StartCoroutine(DoCompletedAnimation());
        }

        public void SetCompletedOperation(LiveEventOperation op)
        {
            operation = op;
            operationDescLabel.text = operation.description;
            operationNameLabel.text = I2.Loc.ScriptLocalization.Get("MoW/COMPLETED") + "!";
        }

        public override void SendBackButtonClick()
        {
            TapToContinueClicked();
        }

        IEnumerator DoCompletedAnimation()
        {
            if (operation != null)
            {
                float duration = 0.75f;
                float invDuration = 1f / duration;

                float lerpValue = 0;
                int operationProgress = operation.targetProgress;
                int progressValue = 0;
                
                while (lerpValue < 1)
                {
                    // The step is deltaTime times invDuration, so the fill takes duration seconds.
                    // The last step can push lerpValue slightly above 1.
                    lerpValue += Mathf.Min(Time.deltaTime * invDuration, 1);
                    progressBar.value = lerpValue;
                    // The label counts up with the bar. A target of 10 at lerpValue 0.46 shows
                    // "5/10".
                    progressValue = Mathf.RoundToInt(operationProgress * lerpValue);
                    progressBarLabel.text = progressValue + "/" + operationProgress;
                    yield return null;
                }
                
                rewardLayer.SetActive(true);
                progressBarLabel.text = I2.Loc.ScriptLocalization.Get("MoW/COMPLETED") + "!";
                rewardIcon.sprite = SpriteManager.Instance.GetRewardSprite(operation.rewardType);
                rewardLabel.text = "+" + operation.rewardAmount;


                tapToContinue.SetActive(true);
            }
        }

        public void AnimationEventAllowExit()
        {
            // Called from an animation event. Until it runs, taps and back presses do nothing.
            _exitIsAllowed = true;
        }

        public void AnimationEventExit()
        {
            // If the claim is still pending when the hide animation ends, the panel waits for the
            // response before leaving.
            if (isClaiming == true)
            {
                StartCoroutine(WaitForResponse());
            }
            else
            {
                GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
            }
        }

        IEnumerator WaitForResponse()
        {
            float timeElapsed = 0;
            float allowedWaitTime = 3.5f;

            // Leaves when the response clears isClaiming or after 3.5 seconds, whichever comes
            // first. Unscaled time keeps counting even when timeScale is 0.
            while ( (timeElapsed < allowedWaitTime) && (isClaiming == true) )
            {
                timeElapsed += Time.unscaledDeltaTime;
                yield return null;
            }

            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
        }

        public virtual void TapToContinueClicked()
        {
            if (isClaiming == true)
            {
                return;
            }

            // Taps that come before the animation allows exit are ignored.
            if (_exitIsAllowed == false)
            {
                return;
            }

            // Closes the gate at once so a second tap cannot send a second claim.
            _exitIsAllowed = false;

            //Play exit animation if possible.
            if (PanelAnimator != null)
            {
                PanelAnimator.TrySetTrigger("hide");
            }

            // The request body is {"bundle": {"operationId": id, "eventId": event id}}.
            JSONObject operationInfo = new JSONObject();
            operationInfo.AddField("operationId", operation.id);
            operationInfo.AddField("eventId", operation._eventId);

            JSONObject gameInfo = new JSONObject();
            gameInfo.AddField("bundle", operationInfo);
            
            isClaiming = true;

            NetworkRequestManager.Instance.Request("/live_event_operation/claimReward/" + ProfileManager.m_PlayerId, gameInfo, null, (string response) =>
            {
                var responseObj = new JSONObject(response); //LiveEventTimeline API response

                var rewardObj = responseObj.GetField("rewardInfo");
                if (rewardObj != null && !rewardObj.IsNull)
                {
                    int rewardValue = rewardObj.GetInt("reward_amount", 0);
                    string rewardType = rewardObj.GetString("reward_type", string.Empty);
                    // Upper-cased so "gold" and "Gold" both match. Any other reward type changes
                    // no local total.
                    rewardType = rewardType.ToUpper();

                    if (rewardType.CompareTo("GOLD") == 0)
                    {
                        ProfileManager.m_PlayerGold += rewardValue;
                    }
                    else if (rewardType.CompareTo("GOLDEN_KEYS") == 0)
                    {
                        ProfileManager.m_PlayerGoldenKeys += rewardValue;
                    }
                    else if (rewardType.CompareTo("SILVER_KEYS") == 0)
                    {
                        ProfileManager.m_PlayerSilverKeys += rewardValue;
                    }
                }
                
                isClaiming = false;
                
                // Without an animator, no AnimationEventExit will arrive, so the callback goes to
                // the main menu itself.
                if (PanelAnimator == null)
                {
                    GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
                }
            });
        }
    }
}
