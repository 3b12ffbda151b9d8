/*
 * Shows the result of upgrading a unit card or a player command. An Init method fills the name and
 * level labels, clones the matching card template under CardLoc, starts one roll coroutine per
 * upgraded stat and picks the Normal or Legendary animator trigger. Update then drains the
 * required-amount counter and progress bar to zero, while animator events or a pointer press
 * reveal the VFX and rays. The _animationSkipped flag is shared by SkipAnimations and every roll
 * coroutine, so one press finishes all of them. Close plays the End trigger outside the
 * waiting-tutorial case, destroys the cloned card and returns to the army panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using EventSystem = UnityEngine.EventSystems.EventSystem;
using PointerEventData = UnityEngine.EventSystems.PointerEventData;

public partial class CardInfoUpgrade : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler
{
    /// <summary>
    /// Label triple for one upgraded stat row; the Init methods fill rows in array order, and rows
    /// beyond the number of upgraded stats stay hidden.
    /// </summary>
    [Serializable]
    public class UpgradedStatLabel
    {
        public TextMeshProUGUI statNameLabel;
        public TextMeshProUGUI currentStatLabel;
        public TextMeshProUGUI newStatLabel;

        public void Show(bool b)
        {
            ToolKit.SetActive(statNameLabel, b);
            ToolKit.SetActive(currentStatLabel, b);
            ToolKit.SetActive(newStatLabel, b);
        }
    }

    [Header("Header")] public TextMeshProUGUI NameLabel;

    public TextMeshProUGUI upgradedLabel;

    [Header("CardLoc")] public RectTransform CardLoc;

    public Animator CardUpgrade;


    [Header("Misc")] public Button tapToContinueButton;
    public TextMeshProUGUI TapToContinueButtonLabl;

    /// <summary>
    /// Clone of a card template made by the last Init call; Close and WaitForEndAnimation destroy
    /// it.
    /// </summary>
    private CardCollectionItem CardItem;

    /// <summary>
    /// Set by SkipAnimations and cleared in OnDisable, so each showing of the panel can be skipped
    /// once; the roll coroutines poll it to jump to their final state.
    /// </summary>
    private bool _animationSkipped;

    [Range(0, 1f)] public float unitAmountScale;
    public TextMeshProUGUI unitAmountLabel;
    public Slider progressBar;
    /// <summary>
    /// Counter drained by Update; the Init methods set it to currentLevel.AmountRequired.
    /// </summary>
    float _currentAmount = 10f;
    float _offset = 0.2f;
    /// <summary>
    /// Seconds left before Update starts draining; the Init methods reset it to _offset, giving a
    /// 0.2 s pause.
    /// </summary>
    float _timer = 0.2f;
    float _animationSpeed = 0.65f;

    public UpgradedStatLabel[] upgradedStatLabels;

    /// <summary>
    /// Update animates only when both are non-null; OnEnable clears them and the Init methods look
    /// them up for the card's level and the level after it.
    /// </summary>
    UpgradeData currentLevel = null, nextLevel = null;
    /// <summary>
    /// Set when the counter reaches zero, which stops Update's work until the next Init call clears
    /// it.
    /// </summary>
    bool _doneUpgrade = false;
    public GameObject VFXContent, UpgradeRays, UnitCard, CommandCard;

    private void OnEnable()
    {
        ToolKit.SetActive(tapToContinueButton, false);

        // Clearing the levels keeps Update idle until an Init call has set up the new card.
        currentLevel = nextLevel = null;
        AudioManager.instance.PlayOneShot(AudioManager.instance.levelupgradeSound, AudioManager.instance.audioListener);
    }

    private void Update()
    {
        if (_doneUpgrade)
            return;

        if (unitAmountLabel == null || currentLevel == null || nextLevel == null)
            return;

        if (_timer <= 0)
        {
            // The rate scales with AmountRequired, so the drain always lasts about 1 / 0.65 ≈ 1.5
            // s: with AmountRequired 40 it drops 26 per second, the label going from 40/40 to 0/40
            // and the bar from 1 to 0.
            _currentAmount -= (Time.deltaTime * currentLevel.AmountRequired * _animationSpeed);
            // Clamped so the last frame shows exactly 0 and the bar stops at 0.
            if (_currentAmount <= 0)
                _currentAmount = 0f;
            unitAmountLabel.text = _currentAmount.ToString("F0") + "/" + currentLevel.AmountRequired;
            progressBar.value = _currentAmount / currentLevel.AmountRequired;

            if (_currentAmount <= 0)
            {
                _timer = 0;
                _doneUpgrade = true;
            }
        }
        else
        {
            _timer -= Time.deltaTime;
        }
    }

    private void OnDisable()
    {
        _animationSkipped = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        SkipAnimations();
    }

    public void AnimationEventShowUpgradeRays()
    {
        ShowUpgradeRays(true);
    }

    public void AnimationEventShowVFXContent()
    {
        ShowVFXContent(true);
    }

    public void AnimationEventPlayAttributeSFX()
    {
    }

    /// <summary>
    /// Works only when an Animator sits on this GameObject, and only once until OnDisable. Besides
    /// the skip trigger it shows the VFX and rays that the animation events would have shown later,
    /// and setting the flag makes every running roll coroutine finish within a frame.
    /// </summary>
    void SkipAnimations()
    {
        Animator animator = GetComponent<Animator>();

        if (animator == null || _animationSkipped)
            return;

        animator.TrySetTrigger("skip");
        ShowVFXContent(true);
        ShowUpgradeRays(true);

        _animationSkipped = true;
    }

    public void ShowVFXContent(bool visible)
    {
        ToolKit.SetActive(VFXContent, visible);
    }

    public void ShowUpgradeRays(bool visible)
    {
        ToolKit.SetActive(UpgradeRays, visible);
    }


    public void InitPlayerCommand(string commandID, int rank, Dictionary<string, List<int>> upgradedStats)
    {
        // Resets the drain state so Update runs again for this card after the 0.2 s pause.
        _doneUpgrade = false;
        _timer = _offset;

        // The template is activated before cloning so the copy under CardLoc starts active; the
        // other template stays hidden.
        ToolKit.SetActive(UnitCard, false);
        ToolKit.SetActive(CommandCard, true);

        PlayerCommandsModule.PlayerCommand command = PlayerCommandsModule.PlayerCommandsManager.GetPlayerCommand(commandID);
        CommandModule.CommandStat commandStat = CommandModule.CommandManager.GetCommandStats(command.Type, command.Level);

        SendAnalyticsEvent(command, command.Type.ToString(), "COMMAND", CommandModule.CommandManager.GetRank(command.Type));

        
        if (CommandCard)
        {
            GameObject cardItemGO = (GameObject)Instantiate(CommandCard);
            CardItem = cardItemGO.GetComponent<CardCollectionItem>();
            CardItem.ShowCommand(commandID, null);
            cardItemGO.transform.SetParent(CardLoc, false);
        }

        upgradedLabel.text = LocalizationManager.IsRight2Left ? string.Format(ScriptLocalization.Get("MoW/LEVEL_1PARM"), command.Level) : string.Format(ScriptLocalization.Get("MoW/LEVEL_1PARM"), command.Level);
        NameLabel.text = ScriptLocalization.Get("Cards/" + command.Type);
        nextLevel = CharacterModule.CharacterManager.GetUpgradeStat(command.Type, command.Level + 1);
        currentLevel = CharacterModule.CharacterManager.GetUpgradeStat(command.Type, command.Level);

        // The counter starts full, for example 40/40, and Update counts it down.
        if (unitAmountLabel && currentLevel != null)
        {
            unitAmountLabel.text = currentLevel.AmountRequired + "/" + currentLevel.AmountRequired;
            _currentAmount = currentLevel.AmountRequired;
        }

        //doing current and desired stat is also done here
        for (int i = 0; i < upgradedStatLabels.Length; ++i)
            upgradedStatLabels[i].Show(false);

        // Each upgradedStats value is read as [current, delta], so every list needs at least two
        // entries; stats beyond the number of label rows are dropped by the break.
        int statIndex = 0;
        if (upgradedStats != null && upgradedStats.Count > 0)
        {
            foreach (KeyValuePair<string, List<int>> kvp in upgradedStats)
            {
                upgradedStatLabels[statIndex].Show(true);
                upgradedStatLabels[statIndex].statNameLabel.text = ScriptLocalization.Get("MoW/" + kvp.Key);
                upgradedStatLabels[statIndex].currentStatLabel.text = kvp.Value[0].ToString();
                int delta = kvp.Value[1];
                int current = kvp.Value[0];

                upgradedStatLabels[statIndex].newStatLabel.text = string.Empty;
                StartCoroutine(DoStatsRollAnimation(delta, current,
                    upgradedStatLabels[statIndex].currentStatLabel,
                    upgradedStatLabels[statIndex].newStatLabel));
                statIndex++;
                if (statIndex > upgradedStatLabels.Length - 1)
                    break;
            }
        }
        else if (tapToContinueButton != null)
        {
            // With no stats to roll, the continue button appears at once; otherwise the roll
            // coroutines reveal it.
            tapToContinueButton.gameObject.SetActive(true);
        }

        // Ranks up to 4 use the Normal animation, 5 and above use Legendary.
        CardUpgrade.SetTrigger(commandStat.Rank <= 4 ? "Normal" : "Legendary");
    }

    /// <summary>
    /// Same flow as InitPlayerCommand for a unit card: the UnitCard template is cloned and shown,
    /// the name comes from CharacterManager and the animation trigger from the card's _rank.
    /// </summary>
    public void InitPlayerUnit(string cardID, int rank, Dictionary<string, List<int>> upgradedStats)
    {
        _doneUpgrade = false;
        _timer = _offset;

        ToolKit.SetActive(UnitCard, true);
        ToolKit.SetActive(CommandCard, false);

        PlayerUnitsModule.PlayerCard card = PlayerUnitsModule.PlayerUnitsManager.GetPlayerCard(cardID);

        SendAnalyticsEvent(card, card.Type.ToString(), CharacterModule.CharacterManager.GetCardType(card.Type).ToString(), CharacterModule.CharacterManager.GetRank(card.Type));

        if (UnitCard)
        {
            GameObject cardItemGO = (GameObject) Instantiate(UnitCard);
            CardItem = cardItemGO.GetComponent<CardCollectionItem>();
            CardItem.ShowUnit(cardID, null);
            cardItemGO.transform.SetParent(CardLoc, false);
        }

        upgradedLabel.text = LocalizationManager.IsRight2Left ? string.Format(ScriptLocalization.Get("MoW/LEVEL_1PARM"), card.Level) : string.Format(ScriptLocalization.Get("MoW/LEVEL_1PARM"), card.Level);
        NameLabel.text = CharacterModule.CharacterManager.GetName(card.Type);
        nextLevel = CharacterModule.CharacterManager.GetUpgradeStat(card.Type, card.Level + 1);
        currentLevel = CharacterModule.CharacterManager.GetUpgradeStat(card.Type, card.Level);

        if (unitAmountLabel && currentLevel != null)
        {
            unitAmountLabel.text = currentLevel.AmountRequired + "/" + currentLevel.AmountRequired;
            _currentAmount = currentLevel.AmountRequired;
        }

        //doing current and desired stat is also done here
        int statIndex = 0;
        for (int i = 0; i < upgradedStatLabels.Length; ++i)
            upgradedStatLabels[i].Show(false);

        if (upgradedStats != null && upgradedStats.Count > 0)
        {
            foreach (KeyValuePair<string, List<int>> kvp in upgradedStats)
            {
                upgradedStatLabels[statIndex].Show(true);
                upgradedStatLabels[statIndex].statNameLabel.text = ScriptLocalization.Get("MoW/" + kvp.Key);
                upgradedStatLabels[statIndex].currentStatLabel.text = kvp.Value[0].ToString();
                int delta = kvp.Value[1];
                int current = kvp.Value[0];

                upgradedStatLabels[statIndex].newStatLabel.text = string.Empty;
                StartCoroutine(DoStatsRollAnimation(delta, current,
                    upgradedStatLabels[statIndex].currentStatLabel,
                    upgradedStatLabels[statIndex].newStatLabel));
                statIndex++;
                if (statIndex > upgradedStatLabels.Length - 1)
                    break;
            }
        }
        else if (tapToContinueButton != null)
        {
            tapToContinueButton.gameObject.SetActive(true);
        }

        CardUpgrade.SetTrigger(card._rank <= 4 ? "Normal" : "Legendary");
    }

    /// <summary>
    /// Builds the card-upgraded analytics payload from the profile's current balances and the card,
    /// with fixed values in the officer and fused-card fields. CardRarity indexes RARITY_NAMES by
    /// rank, so a rank of -1 or one past the table falls back to COMMON.
    /// </summary>
    void SendAnalyticsEvent(IPlayerCard card, string cardName, string cardType, int rank)
    {
        AnalyticsEventSender.CardUpgradedParameters upgradeAnalyticsParam = new AnalyticsEventSender.CardUpgradedParameters
        {
            //User related parameter
            CurrentOfficer = "N/A", // For the time being there is no 2nd officer.
            CurrentOfficerLevel = 0,
            UserLevel = ProfileManager.m_PlayerRank,
            UserScore = ProfileManager.m_PlayerMedals,
            UserXP = ProfileManager.m_PlayerXP,
            GrindCurrencyBalance = ProfileManager.m_PlayerGold,
            PremiumCurrencyBalance = ProfileManager.m_PlayerGoldenKeys,

            CardLevel = card.Level,
            CardName = cardName,
            CardRank = rank,
            CardType = cardType,
            ChangeType = "ADDED",
            FusedCard = "LEGACY",
            FusedCardLevel = 0,
            FusedCardName = "LEGACY",
            FusedCardRank = 0,
            FusedCardType = "LEGACY",
            CardRarity = rank >= 0 && rank < CharacterModule.CharacterManager.RARITY_NAMES.Length ? CharacterModule.CharacterManager.RARITY_NAMES[rank] : "COMMON",
        };
        AnalyticsEventSender.SendCardUpgradedEvent(upgradeAnalyticsParam);
    }

    /// <summary>
    /// Runs in three phases: a 0.5 s pause, a roll of the shown value from current to current +
    /// delta over about one second, then a 1 s hold before deltaText shows +delta and the continue
    /// button appears. Each phase ends at once when _animationSkipped is set.
    /// </summary>
    IEnumerator DoStatsRollAnimation(int delta, int current, TextMeshProUGUI currentText, TextMeshProUGUI deltaText)
    {
        float progress = 0, accTime = 0, deltaGrow = 0, pressedUntil = 0;
        float turnDuration = 0.5f;
        while (pressedUntil < turnDuration && !_animationSkipped)
        {
            pressedUntil += Time.deltaTime;
            yield return null;
        }

        float speed = 1f;
        while (progress < 1)
        {
            progress += Time.deltaTime * speed;
            if (_animationSkipped)
                progress = 1;
            accTime = progress;

            // Example: with current 120 and delta 30, progress 0.5 shows 135; progress can pass 1
            // on the last frame, and Min keeps the final value at 150. The int cast drops
            // fractional steps.
            deltaGrow = delta * Mathf.Min(accTime, 1);
            deltaText.text = string.Empty;
            int growth = (int) (current + deltaGrow);
            currentText.text = growth.ToString();

            yield return null;
        }

        float waitDuration = 1f;
        pressedUntil = 0;
        while (pressedUntil < waitDuration && !_animationSkipped)
        {
            pressedUntil += Time.deltaTime;
            yield return null;
        }

        deltaText.text = string.Format("+{0}", delta);

        // Every roll coroutine runs this, so the button shows as soon as the first one finishes.
        if (tapToContinueButton != null)
            tapToContinueButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Does nothing until the player's battle deck has loaded. In the tutorial case the card is
    /// destroyed and the panel switched at once, without the End animation; otherwise
    /// WaitForEndAnimation finishes the close after the End trigger.
    /// </summary>
    public void Close()
    {
        if (!PlayerUnitsModule.PlayerUnitsManager.playerBattleDeckLoaded)
            return;

        //done upgrading, set any waiting tutorial to closed
        if (TutorialManager.Instance != null && TutorialManager.Instance.IsWaitingForCardCollectionMenu)
        {
            AnalyticsEventSender.SendTutorialStepEvent("Card upgraded", 17, 5);
            Destroy(CardItem.gameObject);
            GUIManager.instance.ChangeTo(GUIManager.Panel.ArmyPanel);
        }
        else
        {
            CardUpgrade.SetTrigger("End");
            StartCoroutine(WaitForEndAnimation());
        }
    }

    IEnumerator WaitForEndAnimation()
    {
        // 0.7 s of scaled time lets the End animation play before the effects are hidden and the
        // card clone removed.
        yield return new WaitForSeconds(0.7f);
        ShowUpgradeRays(false);
        ShowVFXContent(false);
        Destroy(CardItem.gameObject);

        GUIManager.instance.ChangeTo(GUIManager.Panel.ArmyPanel);
    }

    /// <summary>
    /// Points the tutorial indicator at the continue label, only while a tutorial is active and the
    /// label exists.
    /// </summary>
    public void TutorialPromptToContine()
    {
        if (TutorialManager.Instance == null || !TutorialManager.Instance.IsInTutorial())
            return;

        if (TapToContinueButtonLabl == null)
            return;

        UITutorialHelper temp = TutorialManager.Instance.TutorialHelper;
        if (temp != null)
            temp.ShowIndicatorOnRectTransform(TapToContinueButtonLabl.transform as RectTransform);
    }
}
