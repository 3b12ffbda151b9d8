/*
 * Animates the end-of-match rank display, carrying XP, medals, gold, both key types and an
 * optional officer material counter from their pre-match values to the current profile totals.
 * Refresh reads each total and its last-result gain from ProfileManager into From/To fields. It
 * then starts RefreshRoutine, which moves the Current fields between them over two seconds and
 * calls RefreshUI once per frame. RefreshUI derives the shown rank, bar fills, medal rank and icon
 * from those Current fields and, while a ResultsScreen exists, hands the counters to
 * RefreshResultScreen. Refresh runs when the component is enabled and after each profile load,
 * while RefreshFriendRank draws a friend's rank with no animation.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

using TMPro;
using System.Collections;
using Officer;

public class PlayerRank : MonoBehaviour
{
    /// <summary>
    /// Set by RefreshFriendRank so the next OnEnable leaves the friend's rank on screen instead of
    /// redrawing it from the local profile; that OnEnable then clears it again.
    /// </summary>
    private bool isFriendData = false;
    /// <summary>
    /// Name of the rank icon sprite last recorded; RefreshUI compares against it so the level-up
    /// animation starts only when the icon actually changes.
    /// </summary>
    private string nextLevelRankSprite = string.Empty;

    public TextMeshProUGUI m_RankLabel;
    public Image m_RankIcon;
    public Image m_RankBarSprite;
    public Image m_RankBarTargetSprite;
    public TextMeshProUGUI XPBoostLabel;
    public TextMeshProUGUI XPBoostPlusLabel;

    public TextMeshProUGUI CurrentMedalRank;
    public TextMeshProUGUI NextMedalRank;
    public Slider MedalRankProgress;
    public Animator rankLevelUPAnimator;
    /// <summary>
    /// CurrentRank follows the animated XP, FromRank is the rank at the start of the tween, ToRank
    /// the rank at its end, and OldRank the highest rank already announced with the level-up sound.
    /// </summary>
    private int CurrentRank = 0;
    private int FromRank = 0;
    private int ToRank = 0;
    private int MaxRank = 0;
    private int OldRank = 0;

    /// <summary>
    /// Each counter below keeps the same triple: From is the total before the last match (total
    /// minus last-result gain), To is the total now, and Current is the point between them the
    /// tween has reached.
    /// </summary>
    private float CurrentXP = 0;
    private float FromXP = 0;
    private float ToXP = 0;
    /// <summary>
    /// Fill fractions for the two rank bars, both measured within CurrentRank: RankFill for the
    /// animated XP, RankTargetFill for the XP the tween is heading to.
    /// </summary>
    private float RankFill = 0;
    private float RankTargetFill = 0;

    //MEDAL COUNT
    private float CurrentMedals = 0;
    private float FromMedals = 0;
    private float ToMedals = 0;

    //GOLD COUNT
    private float CurrentGold = 0;
    private float FromGold = 0;
    private float ToGold = 0;

    //SILVER KEYS COUNT
    private float CurrentSilverKeys = 0;
    private float FromSilverKeys = 0;
    private float ToSilverKeys = 0;

    //GOLDEN KEYS COUNT
    private float CurrentGoldenKeys = 0;
    private float FromGoldenKeys = 0;
    private float ToGoldenKeys = 0;

    /// <summary>
    /// Officer material counter, only set when the latest triggered passive is an upgrade material
    /// of one of the handled benefit types.
    /// </summary>
    private float CurrentPassiveRelatedValue = 0;
    private float FromPassiveRelatedValue = 0;
    private float ToPassiveRelatedValue = 0;

    /// <summary>
    /// Looping XP-gain sound started by RefreshRoutine; it is stopped when the tween ends, when a
    /// new Refresh starts and on disable.
    /// </summary>
    internal AudioSource gainXPAudioSource;
    public AudioClip levelUpSound;

    /// <summary>
    /// Last remaining-XP value that played the slow tick after a loss; RefreshRoutine resets it to
    /// 10, so ticks only come for the final ten points.
    /// </summary>
    private int previousXpCountdownValue = 0;
    /// <summary>
    /// False when the passive's operation is "multiply"; RefreshResultScreen then leaves the
    /// officer labels alone.
    /// </summary>
    private bool _refreshOfficerBenefit = false;
    /// <summary>
    /// Kept so a new Refresh or OnDisable can stop the running tween before another one starts.
    /// </summary>
    private Coroutine runningRefreshCoroutine;

    void Start()
    {
        // Removing before adding means this instance can never have Refresh registered twice.
        ProfileManager.OnProfileLoaded -= Refresh;
        ProfileManager.OnProfileLoaded += Refresh;
    }

    void OnDestroy()
    {
        ProfileManager.OnProfileLoaded -= Refresh;
    }

    void OnEnable()
    {
        if (!isFriendData) Refresh();
        else isFriendData = false;
    }

    void OnDisable()
    {
        // Stopping here leaves the Current values wherever the tween was; the next OnEnable calls
        // Refresh, which restarts from the From values.
        if (runningRefreshCoroutine != null)
        {
            StopCoroutine(runningRefreshCoroutine);
            runningRefreshCoroutine = null;
        }

        if (rankLevelUPAnimator != null)
        {
            rankLevelUPAnimator.enabled = false;
        }

        if (gainXPAudioSource && gainXPAudioSource.isPlaying)
        {
            AudioManager.instance.StopLooping(gainXPAudioSource);
        }
    }

    void Refresh()
    {
        // Without rank configuration nothing is read or animated and the previous display stays.
        if (!ConfigData.GetRankConfig().HasConfig()) return;

        MaxRank = ConfigData.GetRankConfig().MaxRank;

        //xp active state
        CurrentXP = FromXP = (ProfileManager.m_PlayerXP - ProfileManager.m_LastResultXP);
        // Example: a total of 1200 XP with 300 gained last match gives FromXP 900 and ToXP 1200.
        ToXP = ProfileManager.m_PlayerXP;

        //If target bar is not found
        if (!m_RankBarTargetSprite)
        {
            // Without the target bar there is nothing to show the gain against, so XP starts at
            // its final value and RefreshRoutine skips its tween loop.
            FromXP = CurrentXP = ToXP;
        }

        // CurrentXP still equals FromXP here, so this is the pre-match rank; ChangeRankIconEvent
        // and RefreshRoutine use it for the starting icon.
        FromRank = ProfileManager.GetRankForXP(Mathf.RoundToInt(CurrentXP));

        //Medal
        CurrentMedals = FromMedals = (ProfileManager.m_PlayerMedals - ProfileManager.m_LastResultMedals);
        ToMedals = ProfileManager.m_PlayerMedals;

        //Gold
        CurrentGold = FromGold = (ProfileManager.m_PlayerGold - ProfileManager.m_LastResultGold);
        ToGold = ProfileManager.m_PlayerGold;

        //Silver Keys
        CurrentSilverKeys = FromSilverKeys = (ProfileManager.m_PlayerSilverKeys - ProfileManager.m_LastResultSilverKeys);
        ToSilverKeys = ProfileManager.m_PlayerSilverKeys;

        //Golden Keys
        CurrentGoldenKeys = FromGoldenKeys = (ProfileManager.m_PlayerGoldenKeys - ProfileManager.m_LastResultGoldenKeys);
        ToGoldenKeys = ProfileManager.m_PlayerGoldenKeys;

        //Officer Benefit
        if (OfficerManager.LatestTriggeredPassive != null)
        {
            TryAssignPassiveBenefitData();
        }

        // A coroutine cannot be started on an inactive object, so an inactive component only
        // stores the values; OnEnable calls Refresh again once it is active.
        if (gameObject && gameObject.activeSelf && gameObject.activeInHierarchy)
        {
            // The earlier tween and its looping sound are stopped first so two routines never
            // write the same fields.
            if (runningRefreshCoroutine != null) StopCoroutine(runningRefreshCoroutine);
            if (gainXPAudioSource && gainXPAudioSource.isPlaying) AudioManager.instance.StopLooping(gainXPAudioSource);
            runningRefreshCoroutine = StartCoroutine(RefreshRoutine());
        }

        isFriendData = false;
    }

    private void TryAssignPassiveBenefitData()
    {
        PassiveBenefitData passive = OfficerManager.LatestTriggeredPassive;
        string baseType = passive.GetBenefitBaseType();
        string benefitType = passive.GetBenefitType();
        string operation = passive.GetOperationType();

        _refreshOfficerBenefit = (operation != "multiply");

        // Only upgrade material passives set the counter; other base or benefit types leave the
        // passive fields at their previous values.
        if (baseType == "upgrade_material")
        {
            switch (benefitType)
            {
                case "INFANTRY":
                    ToPassiveRelatedValue = ProfileManager.Instance.GetMaterialAmount(CharacterModule.CharacterManager.UpgradeMaterial.INFRANTRY);
                    // As with the other counters, the start value is the current amount minus what
                    // the last match added.
                    CurrentPassiveRelatedValue = FromPassiveRelatedValue = ProfileManager.Instance.GetMaterialAmount(CharacterModule.CharacterManager.UpgradeMaterial.INFRANTRY) - ProfileManager.LastResultInfantryMaterial;
                    break;
                case "VEHICLE":
                    ToPassiveRelatedValue = ProfileManager.Instance.GetMaterialAmount(CharacterModule.CharacterManager.UpgradeMaterial.VEHICLE);
                    CurrentPassiveRelatedValue = FromPassiveRelatedValue = ProfileManager.Instance.GetMaterialAmount(CharacterModule.CharacterManager.UpgradeMaterial.VEHICLE) - ProfileManager.LastResultVehicleMaterial;
                    break;
                case "COMMAND":
                    ToPassiveRelatedValue = ProfileManager.Instance.GetMaterialAmount(CharacterModule.CharacterManager.UpgradeMaterial.COMMAND);
                    CurrentPassiveRelatedValue = FromPassiveRelatedValue = ProfileManager.Instance.GetMaterialAmount(CharacterModule.CharacterManager.UpgradeMaterial.COMMAND) - ProfileManager.LastResultCommandMaterial;
                    break;
            }
        }
    }

    public void ChangeRankIconEvent()
    {
        if (m_RankIcon)
        {
            // Shows the starting rank's icon, not the reached one, and plays the shared level-up
            // sound.
            m_RankIcon.sprite = SpriteManager.Instance.GetSprite( ProfileManager.GetRankIcon(FromRank) );
        }

        AudioManager.instance.PlayOneShot(AudioManager.instance.levelupSound, AudioManager.instance.audioListener);
    }

    IEnumerator RefreshRoutine()
    {
        if (m_RankIcon != null)
            m_RankIcon.sprite = SpriteManager.Instance.GetSprite(ProfileManager.GetRankIcon(FromRank));
        // Records the starting icon's name, so RefreshUI triggers the level-up animation only once
        // CurrentRank maps to a different icon.
        nextLevelRankSprite = (m_RankIcon != null && m_RankIcon.sprite != null) ? m_RankIcon.sprite.name : string.Empty;
        // Tween the bar
        float tweenTime = 2.0f;
        float factor = 0.0f;

        // The looping XP sound plays only on the three result panels and only when there is a gain
        // to count up.
        if (GUIManager.CurrentPanel == GUIManager.Panel.VictoryScreen || GUIManager.CurrentPanel == GUIManager.Panel.DefeatScreen || GUIManager.CurrentPanel == GUIManager.Panel.DrawScreen)
        {
            if (FromXP < ToXP)
            {
                //XP Sound
                gainXPAudioSource = AudioManager.instance.PlayLooping(AudioManager.instance.gainXPSound, AudioManager.instance.audioListener);
            }
        }
        previousXpCountdownValue = 10;

        // OldRank starts at the pre-match rank, so RefreshUI plays the level-up sound when the
        // animated XP first enters a higher rank, and once per further rank.
        OldRank = ProfileManager.GetRankForXP(Mathf.RoundToInt(FromXP));
        while (factor < 1.0f && m_RankBarTargetSprite != null)
        {
            // factor rises by elapsed time over two seconds, about 120 frames at 60 fps;
            // Mathf.Lerp clamps it to 1, so the last step never passes the To values.
            factor += Time.deltaTime / tweenTime;
            
            CurrentXP = Mathf.Lerp(FromXP, ToXP, factor);

            CurrentMedals = Mathf.Lerp(FromMedals, ToMedals, factor);

            CurrentGold = Mathf.Lerp(FromGold, ToGold, factor);

            CurrentSilverKeys = Mathf.Lerp(FromSilverKeys, ToSilverKeys, factor);

            CurrentGoldenKeys = Mathf.Lerp(FromGoldenKeys, ToGoldenKeys, factor);

            if (OfficerManager.LatestTriggeredPassive != null)
            {
                CurrentPassiveRelatedValue = Mathf.Lerp(FromPassiveRelatedValue, ToPassiveRelatedValue, factor);
            }

            RefreshUI();

            if (CurrentXP >= ToXP && gainXPAudioSource != null && gainXPAudioSource.isPlaying)
            {
                //XP Sound Stop
                AudioManager.instance.StopLooping(gainXPAudioSource);
            }

            yield return null;
        }

        // Covers the case where the loop was skipped or ended before the stop check inside it ran.
        if (gainXPAudioSource != null && gainXPAudioSource.isPlaying)
        {
            //XP Sound Stop
            AudioManager.instance.StopLooping(gainXPAudioSource);
        }

        // Draws the final values, and is the only update when the loop was skipped.
        RefreshUI();

        if (ResultsScreen.instance != null && GUIManager.CurrentPanel == GUIManager.Panel.VictoryScreen || GUIManager.CurrentPanel == GUIManager.Panel.DefeatScreen || GUIManager.CurrentPanel == GUIManager.Panel.DrawScreen)
        {
            ResultsScreen.instance.TutorialPromptToContine();
        }

        runningRefreshCoroutine = null;
    }

    public void RefreshFriendRank(FriendInfo friendInfo)
    {
        // Set before the config check, so the next OnEnable skips its refresh even when no rank
        // config is loaded.
        isFriendData = true;
        if (!ConfigData.GetRankConfig().HasConfig()) return;

        MaxRank = ConfigData.GetRankConfig().MaxRank;

        int calculatedRank = ProfileManager.GetRankForXP(friendInfo.XP);

        float XPForRankStart = ProfileManager.GetXPForRank(calculatedRank);
        float XPForRankEnd = ProfileManager.GetXPForRank(calculatedRank + 1);
        // Example: if GetXPForRank gives 1000 for the friend's rank and 1500 for the next, 1200 XP
        // fills 200 of 500, so both bars show 0.4; at or above MaxRank both are full.
        float XPPerRank = XPForRankEnd - XPForRankStart;
        RankFill = (friendInfo.XP - XPForRankStart) / XPPerRank;
        if (calculatedRank >= MaxRank) RankFill = 1.0f;

        // Both bars get the same fill because a friend's rank has no gain to animate.
        RankTargetFill = (friendInfo.XP - XPForRankStart) / XPPerRank;
        if (calculatedRank >= MaxRank) RankTargetFill = 1.0f;


        if (m_RankLabel)
        {
            m_RankLabel.text = calculatedRank.ToString();
        }

        if (m_RankBarSprite)
        {
            m_RankBarSprite.fillAmount = RankFill;
        }

        if (m_RankBarTargetSprite)
        {
            m_RankBarTargetSprite.fillAmount = RankTargetFill;
        }
    }

    void RefreshUI()
    {
        //This is the rank to show as the current label and bar
        CurrentRank = ProfileManager.GetRankForXP(Mathf.RoundToInt(CurrentXP));
        //This is the rank that will show when the animation completes
        ToRank = ProfileManager.GetRankForXP(Mathf.RoundToInt(ToXP));

        //Minimum rank is one
        if (FromRank < 1) FromRank = 1;
        if (ToRank < 1) ToRank = 1;

        float XPForRankStart = ProfileManager.GetXPForRank(CurrentRank);
        float XPForRankEnd = ProfileManager.GetXPForRank(CurrentRank + 1);
        float XPPerRank = XPForRankEnd - XPForRankStart;
        // Example: with rank bounds 1000 and 1500 and CurrentXP 1200, the bar shows 0.4.
        RankFill = (CurrentXP - XPForRankStart) / XPPerRank;
        if (CurrentRank >= MaxRank) RankFill = 1.0f;

        // Uses the same rank bounds with ToXP, so ToXP 1400 gives 0.8.
        RankTargetFill = (ToXP - XPForRankStart) / XPPerRank;
        // While the final rank is still ahead, or at the maximum rank, the target bar shows full
        // for the rank currently displayed.
        if (ToRank > CurrentRank || CurrentRank >= MaxRank) RankTargetFill = 1.0f;

        if (m_RankLabel)
        {
            m_RankLabel.text = CurrentRank.ToString();
        }

        if (m_RankBarSprite)
        {
            m_RankBarSprite.fillAmount = RankFill;
        }

        if (m_RankBarTargetSprite)
        {
            m_RankBarTargetSprite.fillAmount = RankTargetFill;
        }


        //Medal Rank
        GameConfig.MedalRank currentMedalRank = GameConfig.GetRankFromMedals(ProfileManager.m_PlayerMedals);
        // The medal rank comes from the final medal total, not the animated CurrentMedals, so it
        // does not change during the tween.
        GameConfig.MedalRank nextMedalRank = null;
        if (currentMedalRank != null)
            nextMedalRank = GameConfig.GetNextMedalRank(currentMedalRank.rankLevel);

        // -1 marks a missing medal rank; the matching label then keeps its previous text.
        int currentRankValue = -1;
        int nextRankValue = -1;

        if (currentMedalRank != null)
        {
            currentRankValue = currentMedalRank.rankLevel;
        }
        if (nextMedalRank != null)
        {
            nextRankValue = nextMedalRank.rankLevel;
        }

        if (CurrentMedalRank && currentRankValue != -1)
        {
            // Shown one higher than rankLevel, so level 0 reads as 1.
            CurrentMedalRank.text = (currentRankValue + 1).ToString();
        }

        if (NextMedalRank && nextRankValue != -1)
        {
            NextMedalRank.text = (nextRankValue + 1).ToString();
        }

        if (MedalRankProgress && nextMedalRank != null)
        {
            // Example: with requirements 100 and 300 and 150 medals, the slider gets 50 / 200 =
            // 0.25; with no next rank the slider is left unchanged.
            float value = (ProfileManager.m_PlayerMedals - currentMedalRank.requirement) / (float)(nextMedalRank.requirement - currentMedalRank.requirement);
            MedalRankProgress.value = value;
        }

        if (m_RankIcon)
        {
            m_RankIcon.sprite = SpriteManager.Instance.GetSprite(ProfileManager.GetRankIcon(CurrentRank));
            // Plays the hide animation whenever the sprite name differs from the recorded one,
            // then records the new name so it runs once per change.
            if (m_RankIcon.sprite.name != nextLevelRankSprite && rankLevelUPAnimator != null)
            {
                rankLevelUPAnimator.enabled = true;
                rankLevelUPAnimator.Play("Result_Rank_HideOld");
                nextLevelRankSprite = m_RankIcon.sprite.name;
            }
        }

        if (OldRank < CurrentRank)
        {
            AudioManager.instance.PlayOneShot(levelUpSound, AudioManager.instance.audioListener);
            OldRank = CurrentRank;
        }

        if (ResultsScreen.instance)
        {
            RefreshResultScreen();
        }

        // Both XP boost labels are visible only while the profile's day1XPBoost flag is set.
        if (XPBoostLabel != null) XPBoostLabel.enabled = ProfileManager.day1XPBoost;
        if (XPBoostPlusLabel != null) XPBoostPlusLabel.enabled = ProfileManager.day1XPBoost;
    }

    void RefreshResultScreen()
    {
        if (!ResultsScreen.instance) return;

        //XP
        if (ResultsScreen.instance.m_RewardXPLabel)
        {
            // Shows the XP still to count, not the amount gained: ToXP 1200 with CurrentXP 1080.6
            // reads 119, falling to 0 as the tween ends.
            int value = (int)Mathf.FloorToInt(ToXP - CurrentXP);
            ResultsScreen.instance.SetRewardLabel(ResultsScreen.instance.m_RewardXPLabel, value, " XP");

            // After a loss a slow tick plays each time the remaining value drops below the last
            // ticked one; starting from 10, that is at most one tick per value from 9 down to 0.
            if (!ProfileManager.m_LastResultWin && previousXpCountdownValue > value)
            {
                previousXpCountdownValue = value;
                AudioManager.instance.PlayOneShot(AudioManager.instance.gainXPSlowSound, AudioManager.instance.audioListener);
            }
        }

        //Medals
        if (ResultsScreen.instance.m_PlayerMedalsLabel)
        {
            // Totals are rounded and clamped so a negative start value shows 0.
            ResultsScreen.instance.m_PlayerMedalsLabel.text = Mathf.Max(0, Mathf.RoundToInt(CurrentMedals)).ToString();
        }

        if (ResultsScreen.instance.m_RewardMedalsLabel)
        {
            // Counts down like the XP reward; SetRewardLabel gets both plural and singular
            // suffixes.
            int value = Mathf.FloorToInt((ToMedals - CurrentMedals));
            ResultsScreen.instance.SetRewardLabel(ResultsScreen.instance.m_RewardMedalsLabel, value, " Medals", " Medal");
        }

        //Gold
        if (ResultsScreen.instance.m_PlayerGoldLabel)
        {
            ResultsScreen.instance.m_PlayerGoldLabel.text = Mathf.Max(0, Mathf.RoundToInt(CurrentGold)).ToString();
        }

        if (ResultsScreen.instance.m_RewardGoldLabel)
        {
            int value = Mathf.FloorToInt((ToGold - CurrentGold));
            ResultsScreen.instance.SetRewardLabel(ResultsScreen.instance.m_RewardGoldLabel, value, " Gold");
        }

        //Silver Keys
        if (ResultsScreen.instance.m_PlayerSilverKeysLabel)
        {
            ResultsScreen.instance.m_PlayerSilverKeysLabel.text = Mathf.Max(0, Mathf.RoundToInt(CurrentSilverKeys)).ToString();
        }

        if (ResultsScreen.instance.m_RewardSilverKeysLabel)
        {
            int value = Mathf.FloorToInt((ToSilverKeys - CurrentSilverKeys));
            ResultsScreen.instance.SetRewardLabel(ResultsScreen.instance.m_RewardSilverKeysLabel, value, " Silver Keys", " Silver Key");
        }

        //Golden Keys
        if (ResultsScreen.instance.m_PlayerGoldenKeysLabel)
        {
            ResultsScreen.instance.m_PlayerGoldenKeysLabel.text = Mathf.Max(0, Mathf.RoundToInt(CurrentGoldenKeys)).ToString();
        }

        if (ResultsScreen.instance.m_RewardGoldenKeysLabel)
        {
            int value = Mathf.FloorToInt((ToGoldenKeys - CurrentGoldenKeys));
            ResultsScreen.instance.SetRewardLabel(ResultsScreen.instance.m_RewardGoldenKeysLabel, value, " Golden Keys", " Golden Key");
        }

        //Officer benefit
        if (_refreshOfficerBenefit && OfficerManager.LatestTriggeredPassive != null)
        {
            PassiveBenefitData passive = OfficerManager.LatestTriggeredPassive;
            string operation = passive.GetOperationType();

            // The operation is read from the current passive, so a "multiply" passive set after
            // Refresh also leaves both officer labels untouched.
            if (operation == "multiply") return;

            if (ResultsScreen.instance.OfficerBenefitLabel != null)
            {
                ResultsScreen.instance.OfficerBenefitLabel.text = Mathf.Max(0, Mathf.RoundToInt(CurrentPassiveRelatedValue)).ToString();
            }

            if (ResultsScreen.instance.OfficerOperationValueLabel != null)
            {
                // Like the other rewards, this shows what is still to count and reaches 0 at the
                // end of the tween.
                int operationValue = Mathf.FloorToInt((ToPassiveRelatedValue - CurrentPassiveRelatedValue));
                ResultsScreen.instance.SetRewardLabel(ResultsScreen.instance.OfficerOperationValueLabel, operationValue, string.Empty);
            }
        }
    }
}
