using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Achievement medal.
/// </summary>
public class AchievementMedal : MonoBehaviour {

    public Image ribbonImage;
    public Image medalImage;

    /// <summary>
    /// Sets the achievement.
    /// </summary>
    /// <param name="id">I.</param>
    /// <param name="step">Step.</param>
	public void SetAchievement(ProfileManager.ACHIEVEMENT_ID id, int step){

        // No null check here, unlike AchievementListItem, so a missing sprite entry for this id
        // and step throws.
        SpriteManager.AchievementSprite _aSprite = SpriteManager.Instance.GetAchievementMedal(id, step);

        if (ribbonImage != null)
            ribbonImage.sprite = _aSprite.ribbonSprite;
        if (medalImage != null)
            medalImage.sprite = _aSprite.medalSprite;
	}
}
