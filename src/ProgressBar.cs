/*
 * Shows progress as a "current/max" label and a meter whose width is the fill fraction of a
 * reference width, never below 30. FillBarThroughTime sets the start value, then a coroutine grows
 * the meter toward the new value while submenu buttons are disabled, snaps to the final value and
 * fires OnProgressComplete. The coroutine starts from _currentFillAmount, which
 * SetProgressBarValues stores.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class ProgressBar : MonoBehaviour
{
    [Header("Progress Bar")]
    public RectTransform ProgressMeterWidthReference;
    public RectTransform ProgressMeter;
    public TextMeshProUGUI ProgressLabel;

    private float _currentFillAmount;
    internal System.Action OnProgressComplete;

    public void SetProgressBarValues(int current, int max)
    {
        // With any reference missing, neither label nor meter changes and _currentFillAmount keeps
        // its old value.
        if (ProgressLabel == null || ProgressMeter == null || ProgressMeterWidthReference == null)
            return;

        //set label
        ProgressLabel.text = string.Format("{0}/{1}", current, max);

        //fill
        float meterMaxWidth = ProgressMeterWidthReference.sizeDelta.x;
        float minimumWidth = 30;

        float fillAmount = 0f;

        // current == max gives 1 directly, which also covers 0/0; otherwise the ratio is capped at
        // 1. Example: 3/10 with a 200-wide reference gives 60; 0/10 gives 0 and is drawn at the 30
        // minimum.
        if (current != max)
            fillAmount = Mathf.Min(1.0f, ((float)current) / ((float)max));
        else
            fillAmount = 1f;

        _currentFillAmount = fillAmount;
        Vector2 sizeDelta = ProgressMeter.sizeDelta;
        sizeDelta.x = Mathf.Max(minimumWidth, meterMaxWidth * fillAmount);
        ProgressMeter.sizeDelta = sizeDelta;

    }

    public void FillBarThroughTime(float time, int current, int afterFill, int max)
    {
        SetProgressBarValues(current, max);
        StartCoroutine(FillThroughTime(time, afterFill, max));
    }

    private IEnumerator FillThroughTime(float time, int afterFill, int max)
    {
        // An early exit here skips OnProgressComplete and leaves the button state unchanged.
        if (ProgressMeter == null)
            yield break;

        GUIManager.instance.SetSubMenuButtonsState(false);

        float timeElapsed = 0;
        float fillStep = 0;

        float currentFill = _currentFillAmount;
        float newFill = afterFill != max ? Mathf.Min(1.0f, ((float)afterFill) / ((float)max)) : 1f;

        float originalTime = time;

        float maxWidth = ProgressMeterWidthReference.sizeDelta.x;
        float minWidth = 30;

        if (afterFill >= max)
            time += 0.5f; //ge an extra half a second

        float fillAmount = 0;
        while (timeElapsed < time)
        {
            timeElapsed += Time.deltaTime;
            // fillStep divides by originalTime, so the bar reaches the target at the original time
            // and Lerp's clamp holds it there; a full bar thus gets half a second of extra hold.
            // Example: time 1 with afterFill equal to max runs the loop for 1.5 seconds.
            fillStep += Time.deltaTime / originalTime;
            fillAmount = Mathf.Lerp(currentFill, newFill, fillStep);

            Vector2 updatedSizeDelta = ProgressMeter.sizeDelta;
            updatedSizeDelta.x = Mathf.Max(minWidth, maxWidth * fillAmount);
            ProgressMeter.sizeDelta = updatedSizeDelta;
            yield return null;
        }

        // The label keeps the start value during the animation and only updates here.
        SetProgressBarValues(afterFill, max);
        GUIManager.instance.SetSubMenuButtonsState(true);

        if (OnProgressComplete != null)
        {
            OnProgressComplete();
        }
    }
}
