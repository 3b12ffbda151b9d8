/*
 * Holds two UI helpers: FeedbackForm stores a one-time feedback flag in PlayerPrefs whenever it is
 * enabled, and GenericDialog is a reused popup whose title, message, buttons and callbacks are
 * rewritten by each Show call. Loading can open the dialog as a busy indicator that a later Show
 * replaces, while Close hides the dialog and drops the stored callbacks.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class FeedbackForm : MonoBehaviour
{
    public static bool HasGivenFeedback
    {
        // Any nonzero stored value counts as given; the key is absent until GiveFeedback writes 1.
        get { return PlayerPrefs.GetInt("GaveFeedback", 0) != 0; }
    }

    public static void GiveFeedback()
    {
        if (HasGivenFeedback)
            return;

        PlayerPrefs.SetInt("GaveFeedback", 1);
        PlayerPrefs.Save();
    }

    private void OnEnable()
    {
        GiveFeedback();
    }
}
public partial class GenericDialog : MonoBehaviour
{
    public TextMeshProUGUI title;
    public TextMeshProUGUI message;
    public Button cancelButton;
    public Button okButton;
    public TextMeshProUGUI okButtonTextLabel;
    public TextMeshProUGUI cancelButtonTextLabel;
    /// <summary>
    /// These hold the callbacks from the latest Show; Show and Close clear them so a reused dialog
    /// keeps no earlier action.
    /// </summary>
    private Action _onOkButton;
    private Action _onCancelButton;
    public GameObject loading;
    public void Loading(bool loading)
    {
        gameObject.SetActive(true);

        if (this.loading)
        {
            this.loading.SetActive(loading);
        }
    }
    public void Show(string title, string message, Action okButtonCallback = null, string okButtonText = "OK", Action cancelButtonCallback = null, string cancelButtonText = "CANCEL")
    {
        // A visible dialog ignores new Show calls unless all it shows is the loading indicator, so
        // the first message wins over later ones.
        if (gameObject.activeSelf && !(loading && loading.activeSelf))
            return;

        gameObject.SetActive(true);

        if (loading)
        {
            loading.SetActive(false);
        }

        if (this.title)
        {
            this.title.text = title;
        }

        if (this.message)
        {
            this.message.text = message;
        }

        if (okButton != null)
        {
            // Listeners are removed on each Show because the same buttons are reused; without
            // this, a click would also fire every earlier callback.
            okButton.onClick.RemoveAllListeners();
            _onOkButton = null;
        }

        if (okButtonTextLabel != null)
        {
            okButtonTextLabel.text = okButtonText;
        }

        // With a callback, OK only runs it and leaves the dialog open, so the callback must call
        // Close itself if needed; without one, OK just closes.
        if (okButtonCallback != null)
        {
            okButton.onClick.AddListener(OnOKButtonClicked);
            _onOkButton = okButtonCallback;
        }
        else
        {
            okButton.onClick.AddListener(Close);
        }

        if (cancelButton != null)
        {
            cancelButton.onClick.RemoveAllListeners();
            _onCancelButton = null;
        }

        if (cancelButtonTextLabel != null)
        {
            cancelButtonTextLabel.text = cancelButtonText;
        }

        // The cancel button is shown only when a cancel callback is given.
        if (cancelButtonCallback != null)
        {
            ToolKit.SetActive(cancelButton, true);
            cancelButton.onClick.AddListener(OnCancelButtonClicked);
            _onCancelButton = cancelButtonCallback;
        }
        else
        {
            ToolKit.SetActive(cancelButton, false);
        }
    }

    private void OnCancelButtonClicked()
    {
        if (_onCancelButton != null)
        {
            _onCancelButton();
        }
    }

    private void OnOKButtonClicked()
    {
        if (_onOkButton != null)
        {
            _onOkButton();
        }
    }

    public void Close()
    {
        if (!gameObject.activeSelf)
            return;

        gameObject.SetActive(false);

        if (_onOkButton != null)
        {
            _onOkButton = null;
        }

        if (_onCancelButton != null)
        {
            _onCancelButton = null;
        }
    }
}
