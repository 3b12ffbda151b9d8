/*
 * Shows the promotion or demotion screen for a medal rank and, when leaving it, notifies the
 * server before returning to the main menu. Setup fills the insignia, banner and texts from the
 * rank's level. GoBack and the back button both send the request, and the panel changes only in
 * the request's reply callback.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RankPromoteDemote : BaseWindow {
    public Image Insignia;
    public Image Banner;
    public TextMeshProUGUI descriptionLabel;
    public TextMeshProUGUI rewardLabel;
    public GameObject Promotion, Demotion, rewardGroup;

    #region public methods

    /// <summary>
    /// Configure the UI for Promotion or Demotion.
    /// </summary>
    /// <param name="medalRank">Rank data</param>
    /// <param name="promotion">Is this promotion?</param>
    public void Setup(GameConfig.MedalRank medalRank, bool promotion = true) {
        // Comparing against this constant is the same as testing promotion itself, so Promotion
        // and rewardGroup show together and Demotion shows on its own.
        bool IS_PROMOTION = true;
        int level = medalRank.rankLevel;
        //Insignia
        if (Insignia != null) {
            InsigniaSprite ratingSprite = SpriteManager.Instance.GetRankSpriteObject(level);
            if (ratingSprite != null && ratingSprite.insigniaImage != null) {
                // Only the image's sprite is copied from the insignia object that SpriteManager
                // returns.
                Insignia.sprite = ratingSprite.insigniaImage.sprite;
            }
        }

        //Background
        if (Banner != null) {
            Banner.sprite = SpriteManager.Instance.GetRankBackground(level);
        }

        //Titles/Messages
        ToolKit.SetActive(Promotion, promotion == IS_PROMOTION);
        ToolKit.SetActive(rewardGroup, promotion == IS_PROMOTION);
        ToolKit.SetActive(Demotion, !promotion);

        //Rewards
        if (rewardLabel != null && descriptionLabel != null) {
            if (promotion) {

                // A TextMeshPro inline sprite tag is placed in front of the reward amount.
                rewardLabel.text = "<sprite index=\"2\">" + medalRank.rewardAmount;


                descriptionLabel.text = ScriptLocalization.Get("Ranks/RANK_" + level);
            }
            else {
                // On demotion the reward label is left unchanged; both branches read the rank's
                // localized RANK_ key.
                descriptionLabel.text = ScriptLocalization.Get("Ranks/RANK_" + level);
            }
        }
    }
   
    #endregion

    public void GoBack() {

        NetworkRequestManager.Instance.Request(
            "/player/rewardScreen/" + ProfileManager.m_PlayerId,
            (string reply) =>
            {
                // The panel change waits for the reply, so the screen stays open until the server
                // answers.
                ProfileManager.IsResultScreenWaiting = false;
                GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
            });
    }

    public override void SendBackButtonClick() {

        GoBack();
    }
}
