/*
 * Shows one character's dialogue: the name, the prompt text with right-to-left layout, memo and
 * thought-bubble images, and one highlighted currency container paired with an animator trigger.
 * TypeText reveals a prompt one character at a time while a looping typewriter sound plays. During
 * a tutorial, pointer presses and button clicks play a click and advance the current tutorial
 * step, but only once the panel has been enabled for long enough. OnEnable resets that delay and
 * clears any highlight; the highlight helpers share _currentHighlightObject so that only the last
 * shown container is tracked.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class NPCDialoguePanel : MonoBehaviour, IPointerDownHandler
{
    [Header("Character Variables")]
    public Image CharacterImage;
    public TextMeshProUGUI CharacterName;

    [Header("Prompt")]
    public TextMeshProUGUI Prompt;

    [Header("Visual Cues")]
    public Image MemoImage;
    public Image ThoughBubble;
    public Animator HighlightAnimator;

    // Time since the panel was shown; input is ignored until AllowInputTimeThreshold has passed
    float _timeElapsed = 0.0f;
    Coroutine typewriterText;
    /// <summary>
    /// The looping source returned by PlayLooping while TypeText runs, kept so that the same source
    /// can be stopped at the end; null when no typing is running.
    /// </summary>
    AudioSource currentAudioSource;
    /// <summary>
    /// False while TypeText is still revealing characters, and true once the whole prompt is on
    /// screen.
    /// </summary>
    bool _showedText = false;

    [Header("Misc")]
    public float AllowInputTimeThreshold = 0.5f;
    /// <summary>
    /// The last prompt applied by ShowPrompt; a repeat call with the same string skips resetting
    /// the text and layout.
    /// </summary>
    private string previousPrompt = string.Empty;

    /// <summary>
    /// The full text of the prompt most recently passed to TypeText.
    /// </summary>
    string _promptText = string.Empty;
    public GameObject SilverKeysContainer, GoldKeysContainer, GoldContainer, StaminaContainer;
    /// <summary>
    /// The single currency container currently shown, so ClearCurrentHighlightObject can hide it
    /// before another one is shown.
    /// </summary>
    private GameObject _currentHighlightObject;

    #region Methods

    void OnEnable () {
        // Hides any container left highlighted from the last showing, and restarts the input delay
        // so that a tap arriving as the panel reopens is ignored by AdvanceTutorial.
        ClearCurrentHighlightObject ();
        _timeElapsed = 0.0f;
    }

    void Update () {
        _timeElapsed += Time.deltaTime;
    }

    internal void ChangeCharacterName (string newName) {
        if (CharacterName != null) {
            CharacterName.text = newName;
        }
    }

    internal void ShowPrompt (string prompt) {
        // Only update the prompt if something's changed
        if (Prompt != null && prompt != previousPrompt && this.gameObject.activeInHierarchy) {
            // Calls made while the panel is inactive are dropped without recording previousPrompt,
            // so the same prompt is still applied once the panel is shown.
            previousPrompt = prompt;
                        
            Prompt.text = prompt;

            // Both branches set all four properties, so switching language in either direction
            // fully resets the layout: right-to-left gets right alignment, reversed vertex order
            // and zero spacing.
            var right2Left = I2.Loc.LocalizationManager.IsRight2Left;
            if (right2Left)
            {
                Prompt.isRightToLeftText = true;
                Prompt.alignment = TextAlignmentOptions.Right;
                Prompt.geometrySortingOrder = VertexSortingOrder.Reverse;
                Prompt.characterSpacing = 0;
            }
            else
            {
                Prompt.isRightToLeftText = false;
                Prompt.alignment = TextAlignmentOptions.TopLeft;
                Prompt.geometrySortingOrder = VertexSortingOrder.Normal;
                Prompt.characterSpacing = 1;
            }
        }
    }

    internal void HighlightCurrency (InGameCurrency highlightCurrency) {
        // Clearing first keeps at most one container visible; a currency with no case, or a null
        // container, leaves none shown.
        ClearCurrentHighlightObject ();

        switch (highlightCurrency) {
            case InGameCurrency.SILVER_KEYS:
                ShowHighlightObject (SilverKeysContainer);
                break;
            case InGameCurrency.GOLDEN_KEYS:
                ShowHighlightObject (GoldKeysContainer);
                break;
            case InGameCurrency.GOLD:
            // FREE shares the gold container but has no case in the animator switch below, so it
            // gets no trigger.
            case InGameCurrency.FREE:
                ShowHighlightObject (GoldContainer);
                break;
            case InGameCurrency.ENERGY:
                ShowHighlightObject (StaminaContainer);
                break;
        }

        // The container above is shown even when no animator is assigned.
        if (HighlightAnimator == null) {
            return;
        }

        switch (highlightCurrency) {
            case InGameCurrency.SILVER_KEYS:
                HighlightAnimator.TrySetTrigger ("highlight_silver_key");
                break;
            case InGameCurrency.GOLDEN_KEYS:
                HighlightAnimator.TrySetTrigger ("highlight_gold_key");
                break;
            case InGameCurrency.GOLD:
                HighlightAnimator.TrySetTrigger ("highlight_gold");
                break;
            case InGameCurrency.ENERGY:
                HighlightAnimator.TrySetTrigger ("spent_fuel");
                break;
        }
    }

    public IEnumerator TypeText (string prompt)
    {
        // The same check guards the stop below, so StopLooping is called only when a loop was
        // started.
        if (AudioManager.instance.typeWriter != null)
        {
            currentAudioSource = AudioManager.instance.PlayLooping(AudioManager.instance.typeWriter, AudioManager.instance.audioListener);
        }

        int typedAmount = 0;
        int promptLength = prompt.Length;
        string displayedPrompt = string.Empty;
        _showedText = false;
        _promptText = prompt;

        // One character is added every 0.03 s, so a 20-character prompt takes about 0.6 s; an
        // empty prompt skips the loop and sets _showedText at once.
        while (typedAmount <= promptLength - 1)
        {
            displayedPrompt += prompt[typedAmount];
            Prompt.text = displayedPrompt;
            typedAmount++;
            yield return new WaitForSeconds(0.03f);
        }

        _showedText = true;

        if (AudioManager.instance.typeWriter != null)
        {
            AudioManager.instance.StopLooping(currentAudioSource);
        }

        currentAudioSource = null;
    }

    internal void ShowMemo (bool visible) {
        ToolKit.SetActive (MemoImage, visible);
    }
    internal void ShowThoughBubble (bool visible) {
        ToolKit.SetActive (ThoughBubble, visible);
    }

    #region IPointerDownHandler

    /// <summary>
    /// Taps outside a tutorial do nothing; inside one, the click sound plays even if
    /// AdvanceTutorial then rejects the tap because of the delay.
    /// </summary>
    public void OnPointerDown (PointerEventData eventData) {
        // Evaluate if we must proceed to the next tutorial step in case we're in one
        if (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial ()) {
            if (AudioManager.instance && AudioManager.instance.click) {
                AudioManager.instance.PlayOneShot (AudioManager.instance.click);
            }

            AdvanceTutorial ();
        }
    }

    public void OnClickButton()
    {
        // Evaluate if we must proceed to the next tutorial step in case we're in one
        if (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial())
        {
            if (AudioManager.instance && AudioManager.instance.click)
            {
                AudioManager.instance.PlayOneShot(AudioManager.instance.click);
            }

            AdvanceTutorial();
        }
    }
    #endregion

    private void AdvanceTutorial () {
        // With the default threshold of 0.5, a tap 0.3 s after enabling returns here without
        // advancing.
        if (_timeElapsed < AllowInputTimeThreshold) {
            return;
        }

        TutorialManager.Instance.CurrentTutorial.AdvanceTutorial ();
    }

    #endregion

    #region Highlight Resource

    void ClearCurrentHighlightObject () {
        // Forgetting the object after hiding it means a later clear does not touch it again.
        ToolKit.SetActive (_currentHighlightObject, false);
        _currentHighlightObject = null;
    }

    void ShowHighlightObject (GameObject obj, bool visible = true) {
        // A null container is ignored, which leaves _currentHighlightObject null after the
        // preceding clear.
        if (obj == null) {
            return;
        }

        ToolKit.SetActive (obj, visible);
        // The object is tracked even when visible is false.
        _currentHighlightObject = obj;
    }
    #endregion
} // End of class: NPCDialoguePanel
