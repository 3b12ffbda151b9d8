/*
 * Runs the rate-me dialog as a small sequence of steps. Enabling the panel resets it to the enjoy
 * question; a yes leads to the rate buttons and a no to the leave-feedback buttons. The rate and
 * decline choices send one analytics summary built up in rateMeParams, mark the prompt completed
 * in the saved profile and return to the main menu. Accepting feedback opens a form instead.
 * SendFeedback checks the form, posts it and races the reply against a 30-second timeout; either
 * path ends in OnRequestFinished, which returns to the previous panel.
 */
using System;
using System.Collections;
using I2.Loc;
using TMPro;
using UnityEngine;


public partial class RateMePanel : MonoBehaviour
{
    /// <summary>
    /// Created on the first enable and kept afterwards, so answers from an earlier showing stay
    /// until they are overwritten.
    /// </summary>
    AnalyticsEventSender.RateMeParameters rateMeParams;

    public TMP_InputField Email;
    public TMP_InputField Feedback;

    public TextMeshProUGUI text;

    /// <summary>
    /// Handle of the running timeout coroutine, or null; OnRequestFinished uses it to stop the
    /// timer when the reply arrives first.
    /// </summary>
    Coroutine m_timeout;
    public GameObject RateGoogleButtons, YouLikeButtons, LeaveFeedbackButtons, FeedbackForm;

    /// <summary>
    /// Resets the visible sections so only the enjoy question shows, and clears the input fields
    /// and the status message.
    /// </summary>
    void OnEnable()
    {
        if (rateMeParams == null)
        {
            rateMeParams = new AnalyticsEventSender.RateMeParameters();
        }

        if (RateGoogleButtons != null && RateGoogleButtons.activeInHierarchy)
        {
            RateGoogleButtons.SetActive(false);
        }
        if (YouLikeButtons != null && !YouLikeButtons.activeInHierarchy)
        {
            YouLikeButtons.SetActive(true);
        }

        if (LeaveFeedbackButtons != null && LeaveFeedbackButtons.activeInHierarchy)
        {
            LeaveFeedbackButtons.SetActive(false);
        }

        if (FeedbackForm != null && FeedbackForm.activeInHierarchy)
        {
            FeedbackForm.SetActive(false);
        }

        if (Email)
        {
            // Asks touch keyboards for an email-address layout.
            Email.keyboardType = TouchScreenKeyboardType.EmailAddress;
            Email.text = string.Empty;
        }

        if (Feedback)
        {
            Feedback.text = string.Empty;
        }

        if (text)
        {
            text.text = string.Empty;
        }

        m_timeout = null;
    }

    public void EnjoyYes()
    {
        rateMeParams.DoesEnjoy = "YES";

        if (RateGoogleButtons != null && !RateGoogleButtons.activeInHierarchy)
        {
            RateGoogleButtons.SetActive(true);
        }

        if (YouLikeButtons != null && YouLikeButtons.activeInHierarchy)
        {
            YouLikeButtons.SetActive(false);
        }
    }

    public void EnjoyNo()
    {
        rateMeParams.DoesEnjoy = "NO";

        if (LeaveFeedbackButtons != null && !LeaveFeedbackButtons.activeInHierarchy)
        {
            LeaveFeedbackButtons.SetActive(true);
        }
        if (YouLikeButtons != null && YouLikeButtons.activeInHierarchy)
        {
            YouLikeButtons.SetActive(false);
        }
    }

    public void RateYes()
    {
        rateMeParams.WantsToRate = "YES";
        rateMeParams.WantsToLeaveFeedback = "NO";
        // Sent before the profile save and the menu switch, and carries the DoesEnjoy answer
        // stored by EnjoyYes or EnjoyNo.
        AnalyticsEventSender.SendRateMeEventSummary(rateMeParams);

        // Every exit choice sets the completed flag, saves the profile and clears AskToRate.
        ProfileManager.m_RateMeCompleted = true;
        ProfileManager.Instance.SavePlayer();
        ProfileManager.AskToRate = false;
        // Opens the store page for the app, then the GUI returns to the main menu.
        Application.OpenURL("itms-apps://itunes.apple.com/app/idYOUR_APP_ID");
        GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
    }

    public void RateNo()
    {
        rateMeParams.WantsToRate = "NO";
        rateMeParams.WantsToLeaveFeedback = "NO";
        AnalyticsEventSender.SendRateMeEventSummary(rateMeParams);

        ProfileManager.m_RateMeCompleted = true;
        ProfileManager.Instance.SavePlayer();
        ProfileManager.AskToRate = false;
        GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
    }

    public void LeaveFeedBackYes()
    {
        rateMeParams.WantsToRate = "NO";
        rateMeParams.WantsToLeaveFeedback = "YES";
        AnalyticsEventSender.SendRateMeEventSummary(rateMeParams);

        // The prompt is marked completed before any feedback is sent, so cancelling the form later
        // still leaves it completed.
        ProfileManager.m_RateMeCompleted = true;
        ProfileManager.Instance.SavePlayer();
        ProfileManager.AskToRate = false;

        if (LeaveFeedbackButtons != null && LeaveFeedbackButtons.activeInHierarchy)
        {
            LeaveFeedbackButtons.SetActive(false);
        }

        if (FeedbackForm != null && !FeedbackForm.activeInHierarchy)
        {
            FeedbackForm.SetActive(true);
        }
    }

    public void LeaveFeedBackNo()
    {
        rateMeParams.WantsToRate = "NO";
        rateMeParams.WantsToLeaveFeedback = "NO";
        AnalyticsEventSender.SendRateMeEventSummary(rateMeParams);

        ProfileManager.m_RateMeCompleted = true;
        ProfileManager.Instance.SavePlayer();
        ProfileManager.AskToRate = false;
        GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
    }

    public void OpenFeedback()
    {
        // If switching panels enables this one, its OnEnable reset runs first, and the toggles
        // below then open the form directly.
        GUIManager.instance.ChangeTo(GUIManager.Panel.RateGamePanel);

        if (YouLikeButtons)
        {
            YouLikeButtons.SetActive(false);
        }

        if (FeedbackForm != null && !FeedbackForm.activeInHierarchy)
        {
            FeedbackForm.SetActive(true);
        }
    }

    bool IsValidAddress(string email)
    {
        return !email.Contains("..") && email.Length < 63 && email.Contains("@") && !string.IsNullOrEmpty(email);
    }

    public void SendFeedback()
    {
        // Missing fields show a localized prompt in the status text, and nothing is sent.
        if (!Email || !Feedback || string.IsNullOrEmpty(Email.text) || string.IsNullOrEmpty(Feedback.text))
        {
            if (text)
            {
                text.text = ScriptLocalization.Get("MoW/FILL_REQUIRED_FIELDS");
            }

            return;
        }

        if (!IsValidAddress(Email.text))
        {
            if (text)
            {
                text.text = ScriptLocalization.Get("MoW/VALID_EMAIL_ADDRESS");
            }

            return;
        }

        JSONObject body = new JSONObject(JSONObject.Type.OBJECT);
        body.AddField("productName", "MedalsOfWar");
        body.AddField("productVersion", Application.version);
        body.AddField("deviceId", SystemInfo.deviceUniqueIdentifier);
        body.AddField("deviceName", SystemInfo.deviceModel);
        body.AddField("osVersion", SystemInfo.operatingSystem);
        body.AddField("playerId", ProfileManager.m_PlayerId);
        body.AddField("message", Feedback.text);
        body.AddField("email", Email.text);

        // The feedback fields are nested under a bundle key, and the player id also goes into the
        // request path.
        JSONObject bundleObj = new JSONObject(JSONObject.Type.OBJECT);
        bundleObj.AddField("bundle", body);

        NetworkRequestManager.Instance.Request("/feedback/" + ProfileManager.m_PlayerId, bundleObj, null, OnRequestFinished);

        if (GUIManager.instance.dialog)
        {
            GUIManager.instance.dialog.Loading(true);
        }

        m_timeout = StartCoroutine(RequestTimeout(30));
    }

    private IEnumerator RequestTimeout(float timeout)
    {
        // Unscaled time keeps the timeout running even when Time.timeScale is zero.
        var time = Time.unscaledTime;

        while (timeout > Time.unscaledTime - time)
            yield return null;

        // Cleared first so that OnRequestFinished does not stop the coroutine that is calling it.
        // That call closes the loading dialog and leaves the panel before the error dialog opens.
        m_timeout = null;

        OnRequestFinished(string.Empty);

        if (GUIManager.instance.dialog)
        {
            GUIManager.instance.dialog.Show("Feedback error", "Request timed out\nPlease try again other time", null, "OK");
        }
    }

    private void OnRequestFinished(string response)
    {
        // Reached from either the network reply or the timeout; a reply stops the pending timer,
        // so the timeout error dialog does not appear.
        if (m_timeout != null)
        {
            StopCoroutine(m_timeout);
            m_timeout = null;
        }

        if (GUIManager.instance.dialog)
        {
            GUIManager.instance.dialog.Close();
        }

        GUIManager.instance.ChangeTo(GUIManager.instance.previousPanel);
    }

    /// <summary>
    /// Leaves without sending; the profile flags set by LeaveFeedBackYes stay set.
    /// </summary>
    public void Cancel()
    {
        GUIManager.instance.ChangeTo(GUIManager.instance.previousPanel);
    }
}
