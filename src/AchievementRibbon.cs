using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Achievement ribbon.
/// </summary>
public class AchievementRibbon : MonoBehaviour {
    public Image ribbonImage;

    /// <summary>
    /// Sets the achievement.
    /// </summary>
    /// <param name="id">I.</param>
    /// <param name="step">Step.</param>
    public void SetAchievement(ProfileManager.ACHIEVEMENT_ID id, int step)
    {
        // Assumes the sprite entry exists and ribbonImage is assigned; either being missing
        // throws.
        var _aSprite = SpriteManager.Instance.GetAchievementMedal(id, step);

        ribbonImage.sprite = _aSprite.ribbonSprite;
    }
}
