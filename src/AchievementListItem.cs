/*
 * A list entry that shows one achievement: its localized title, its description, its progress bar
 * and label, and a medal and ribbon for the highest completed step. SetValues fills the visual
 * fields from the given achievement, then stores it in _ach and calls SetAchievementSprite, which
 * reads _ach. SetAchievementSprite also shows the selection mark when this entry matches the
 * profile's show-off achievement and step. A click hands the entry to ParentList.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Achievement list item.
/// </summary>
public partial class AchievementListItem : MonoBehaviour{


    #region Inspactor Variables
    public Image ribbonBarImage;
    public Image medalImage;
    public TMPro.TextMeshProUGUI TitelLabel;
    public TMPro.TextMeshProUGUI descriptionLabel;
    public Slider progressBar;
    public TMPro.TextMeshProUGUI progressBarLabel;

    public Image medalDisabledImage;
    public Image ribbonDisabledImage;

    #endregion

    #region Public Variables
    public Image overLayImage;

    /// <summary>
    /// The parent list.
    /// </summary>
    public AchievementList ParentList;
    #endregion

    #region Private Variables

    /// <summary>
    /// The _ach.
    /// </summary>
    public ProfileManager.Achievement _ach;
    public GameObject selectionMark;
    #endregion

    /// <summary>
    /// Sets the values.
    /// </summary>
    /// <param name="ach">Ach.</param>
    public void SetValues(ProfileManager.Achievement ach)
    {
        if (TitelLabel)
        {
            // The title comes from a localization key built by prefixing the achievement ID with
            // "Achievements/".
            TitelLabel.text = I2.Loc.ScriptLocalization.Get("Achievements/" + ach.ID);
        }

        if (descriptionLabel)
        {
            // Only the step's target number is formatted. For right-to-left languages it is
            // reversed before being placed into the localized "_STEP0" template.
            string description = ach.CurrentStepCompleteValue.ToString();

            if (I2.Loc.LocalizationManager.IsRight2Left)
                description = I2.Loc.LocalizationManager.ReverseText(description);

            descriptionLabel.text = string.Format(I2.Loc.ScriptLocalization.Get("Achievements/" + ach.ID + "_STEP0"), description);
        }

        if (progressBar)
        {
            // The cast makes this a float division, so 3 out of 10 gives 0.3 rather than 0.
            float val = ach.CurrentStepProgress / (float)ach.CurrentStepCompleteValue;
            progressBar.value = val;
        }

        if (overLayImage != null)
            overLayImage.gameObject.SetActive(false);


        if (progressBarLabel)
        {
            // The disabled medal and ribbon overlays are only toggled inside this block, so they
            // change only when progressBarLabel is assigned.
            if (ach.IsCompleted())
            {
                if (progressBarLabel != null)
                    progressBarLabel.text = I2.Loc.ScriptLocalization.Get("MoW/COMPLETED");

                if (I2.Loc.LocalizationManager.IsRight2Left)
                    progressBarLabel.isRightToLeftText = true;

                if (medalDisabledImage != null)
                    medalDisabledImage.gameObject.SetActive(false);

                if (ribbonDisabledImage != null)
                    ribbonDisabledImage.gameObject.SetActive(false);

                // A completed achievement always shows a full bar, overriding the ratio set above.
                if (progressBar != null)
                    progressBar.value = 1;
            }
            else
            {
                if (medalDisabledImage != null)
                    medalDisabledImage.gameObject.SetActive(true);

                if (ribbonDisabledImage != null)
                    ribbonDisabledImage.gameObject.SetActive(true);

                progressBarLabel.gameObject.SetActive(true);
                // For example, progress 3 with target 10 shows "3 / 10".
                progressBarLabel.text = ach.CurrentStepProgress + " / " + ach.CurrentStepCompleteValue;
            }
        }

        _ach = ach;

        // _ach is assigned first because SetAchievementSprite reads it to work out the step.
        SetAchievementSprite(_ach.ID, _ach.CurrentStep);
    }

    public void SetAchievementSprite(ProfileManager.ACHIEVEMENT_ID id, int step)
    {
        // The loop keeps overwriting _step, so it ends as the highest completed index plus one. If
        // steps 0 and 1 are complete and step 2 is not, _step is 2. If no step is complete, it
        // stays 0.
        var _step = 0;
        for (var i = 0; i < _ach.StepCount; i++)
        {
            if (_ach.GetStepInfo(i).IsCompleted())
            {
                _step = i + 1;
            }
        }

        SpriteManager.AchievementSprite _aSprite = SpriteManager.Instance.GetAchievementMedal(id, _step);
        // The selection mark needs both the ID and the computed step to match the profile's
        // show-off achievement.
        if (ProfileManager.ShowOffAchievement.ID == id && ProfileManager.ShowOffAchievement.step == _step)
        {
            if (selectionMark != null)
                selectionMark.SetActive(true);
        }
        else
        {
            if (selectionMark != null)
                selectionMark.SetActive(false);
        }

        // When no sprite is found, the images keep their previous sprites.
        if (_aSprite != null)
        {
            if (ribbonBarImage != null)
                ribbonBarImage.sprite = _aSprite.ribbonSprite;

            if (medalImage != null)
                medalImage.sprite = _aSprite.medalSprite;
        }
    }

    public void OnClick()
    {
        // ParentList must be assigned before a click.
        ParentList.OnSelectItem(this);
    }
}
