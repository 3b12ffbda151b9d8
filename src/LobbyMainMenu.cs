/*
 * Drives the lobby main menu: it shows profile data on labels, gates buttons by tutorial and
 * campaign progress, and sends taps to the campaign, ranked matchmaking, live event and
 * leaderboard panels. Enabling the window calls Refresh and starts five coroutines, each of which
 * waits until its manager is ready and then updates its own part of the menu. The
 * promotion/demotion coroutine also chains the post-login popups, so the achievement, live event
 * and daily popups open one after another. Locked features are shown by moving "Unavailable_"
 * placeholder objects between the LockedButtons holder and mainButtonsHolder. The static instance
 * and the event subscriptions are set up in Awake and OnEnable and removed in OnDestroy and
 * OnDisable.
 */
using DeltaDNA;
using I2.Loc;
using NG;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Lobby window; as an IPointerDownHandler it gets pointer-down events on this object, which it
/// uses to dismiss the current session tooltip and show the next one.
/// </summary>
public class LobbyMainMenu : BaseWindow, IPointerDownHandler
{
    // Static
    #region MEMBERS
    public static LobbyMainMenu instance;

    public TextMeshProUGUI playerNameInput;
    public TextMeshProUGUI m_PlayerRankLabel;
    public TextMeshProUGUI m_PlayerMedalsLabel;
    public TextMeshProUGUI m_PlayerClanLabel;
    public Image m_PlayerCompanyIcon;
    public TextMeshProUGUI RankedUnlocksLabel;
    public Button RankedPlayButton;
    public TextMeshProUGUI RankedButtonLabel;
    public Button CampaignPlayButton;
    public InputField InputField;
    public TextMeshProUGUI NewsIndicatorLabel;
    public TextMeshProUGUI NewsIndicatorAndroidLabel;
    /// <summary>
    /// Lets RefreshOffers jump to the chest menu at most once for the life of this component;
    /// nothing shown sets it back to true.
    /// </summary>
    bool FirstOpen = true;

    [Header("Buttons")]
    public Button ProfileMenuButton;
    public Button NewsButton;
    public Button SettingsButton;
    public Button InsigniaButton;
    public Button AchievementsMenuButton;
    public Button QuestsMenuButton;
    public Button LeaderboardsMenuButton;
    public Button DailyRewardsButton;
    public Button EventButton;
    public Button OfferingsButton;
    public TextMeshProUGUI DailyNotificationLabel;
    public TextMeshProUGUI AchievementNotificationLabel;

    [Header("Labels")]
    public TextMeshProUGUI CampaignButtonLabel;
    public TextMeshProUGUI TutorialPlayerNameLabel;
    public TMP_InputField TutorialInputField;

    /// <summary>
    /// Counts the session tooltips this component has created; ShowSessionTooltip stops creating
    /// them once it reaches 2.
    /// </summary>
    private int _sessionTooltipsShown;
    /// <summary>
    /// LockedButtons parks the "Unavailable_" placeholders while they are unused, and
    /// mainButtonsHolder is where a placeholder goes while it stands in for a locked button.
    /// RankedLocked carries the tutorial ProgressBar, and MenuOverlay blocks the menu during
    /// tutorial steps.
    /// </summary>
    public GameObject menuCamera, mainButtonsHolder, LockedButtons, LiveEventButtonAvailable, LiveEventButtonUnavailable, VFX_Sparkles, TooltipPrefab, DailyNotification, AchievementNotification, Tutorial, Android, iOS, NewsIndicatorAndroid, NameYourselfLayer, RankedLocked, MenuOverlay;
    /// <summary>
    /// The tooltip on screen now, if any; it is destroyed before a new one is created, so at most
    /// one exists at a time.
    /// </summary>
    private GameObject _currentTooltipObject;

    #endregion

    #region UNITY_METHODS
    /// <summary>
    /// Subscribes to profile and live-event notifications for the whole lifetime of the object
    /// rather than per enable. Refresh then reruns whenever a profile finishes loading, even while
    /// the window is hidden.
    /// </summary>
    void Awake()
    {
        instance = this;
        // Refresh and HandleLiveButton are both unsubscribed in OnDestroy.
        ProfileManager.OnProfileLoaded += Refresh;
        LiveEventManager.Instance.OnLiveEventLoaded += HandleLiveButton;
    }

    /// <summary>
    /// Asks the DeltaDNA SDK for the "Enter To Mainmenu" engagement, but only once the SDK has
    /// started. If the response's "parameters" dictionary holds an "offer_id", that string is
    /// passed to IapOfferManager as a special offer.
    /// </summary>
    void Start()
    {
        if (DDNA.Instance != null)
        {
            if (DDNA.Instance.HasStarted == true)
            {
                Engagement engagement = new Engagement("Enter To Mainmenu");
                DDNA.Instance.RequestEngagement(engagement, (response) =>
                {
                    if (response != null && response.ContainsKey("parameters"))
                    {
                        var responseParams = (Dictionary<string, object>)response["parameters"];
                        if (responseParams.ContainsKey("offer_id"))
                        {
                            IapOfferManager.Instance.RequestDeltaSpecial((string)responseParams["offer_id"]);
                        }
                    }
                });
            }
        }
    }

    /// <summary>
    /// LiveEventManager is checked with IsAlive before unsubscribing, so that teardown does not
    /// reach into a manager that may already be gone.
    /// </summary>
    void OnDestroy()
    {
        instance = null;
        ProfileManager.OnProfileLoaded -= Refresh;
        if (LiveEventManager.IsAlive())
        {
            LiveEventManager.Instance.OnLiveEventLoaded -= HandleLiveButton;
        }
    }

    /// <summary>
    /// Refreshes the labels at once and fades the music into the menu track. It then starts several
    /// independent coroutines, each polling until its manager is loaded, so they may finish in any
    /// order.
    /// </summary>
    void OnEnable()
    {
        Refresh();

        if (AudioManager.instance != null)
        {
            AudioManager.instance.StartCoroutine(AudioFadeOut.FadeOutMusic(AudioManager.instance.musicSource, 0.5f, AudioManager.instance.menuMusic, false));
        }

        if (menuCamera != null)
        {
            menuCamera.SetActive(true);
        }

        // TUTORIALS
        if (TutorialManager.Instance == null
            || TutorialManager.Instance.IsInTutorial() == false
            || TutorialManager.Instance.CurrentTutorialType == TutorialManager.TutorialType.FTUECampaignMenu)
        {
            TutorialSetOverlayVisibility(false);
        }

        StartCoroutine(TutorialWaitForProfile());
        StartCoroutine(WaitForNews());
        StartCoroutine(PromotionDemotionWaitForProfile());
        StartCoroutine(WaitForProfile());
        StartCoroutine(RefreshOffers());

        // The bottom menu highlights the main menu entry only outside a tutorial.
        if (TutorialManager.Instance != null && !TutorialManager.Instance.IsInTutorial())
        {
            GUIManager.instance.bottomMenu.GetComponent<BottomMenuPanel>().SetItemActive(GUIManager.Panel.MainMenu);
        }

        // Subscribed per enable and removed in OnDisable, so a raid that ends while the window is
        // hidden does not change the button.
        LiveEventManager.OnRaidEventEnded += OnRaidEventEnded;
    }

    /// <summary>
    /// When a raid ends, the live-event slot shows the "new event soon" placeholder text.
    /// </summary>
    void OnRaidEventEnded()
    {
        SetLiveEventButtonLocked(ScriptLocalization.Get("MoW/NEW_EVENT_SOON"));
    }

    /// <summary>
    /// The back button on this window quits the application; Helpshift is notified first.
    /// </summary>
    public override void SendBackButtonClick()
    {
        Helpshift.HelpshiftSdk.getInstance().onApplicationQuit();
        Application.Quit();
    }

    /// <summary>
    /// Waits for IapOfferManager before refreshing offers, then waits until live events are loaded.
    /// GetType equality means only an exact LiveEventRaid, not a subclass, can trigger the chest
    /// jump.
    /// </summary>
    IEnumerator RefreshOffers()
    {
        while (IapOfferManager.Instance == null)
        {
            yield return null;
        }

        IapOfferManager.Instance.RefreshOffers();

        while (LiveEventManager.Instance == null || LiveEventManager.Instance.EventsLoaded == false)
        {
            yield return null;
        }

        LiveEvent liveEvent = LiveEventManager.Instance.activeEvent;

        if (liveEvent != null)
        {
            if (liveEvent.GetType() == typeof(LiveEventRaid))
            {
                LiveEventRaid lvr = (LiveEventRaid)liveEvent;
                if (liveEvent.IsActive() == false || liveEvent.IsCompleted() == true)
                {
                    // The jump happens only for an ended or completed raid with progress above 0
                    // and an unopened reward chest. It is also skipped when the player just came
                    // from the chest menu, and it happens only on the first pass (FirstOpen).
                    if (liveEvent.Progress > 0 && !liveEvent.IsRewardChestOpened)
                    {
                        if (GUIManager.PreviousPanel != GUIManager.Panel.ChestMenu && FirstOpen)
                        {
                            GUIManager.instance.ChangeTo(GUIManager.Panel.ChestMenu);
                            ChestMenu.Instance.GetComponent<ChestMenu>().ChestScroll.Scroll(5);
                            GUIManager.instance.bottomMenu.GetComponent<BottomMenuPanel>().SetItemActive(GUIManager.Panel.ChestMenu);
                            FirstOpen = false;
                        }
                    }
                }
            }

            // The live-event button state is updated for any active event, raid or not.
            HandleLiveButton(liveEvent);
        }
    }

    /// <summary>
    /// Picks one of three button states from UTC now. If there is no event, or it is inactive but
    /// starts in the future, the locked text counts down; for example, a start 2 hours ahead gives
    /// "Next available: " plus ParseTime of that 2-hour span. An inactive event with no future
    /// start, or no event at all, gets "new event soon". An active event unlocks the button.
    /// </summary>
    private void HandleLiveButton(LiveEvent data)
    {
        DateTime dtNow = DateTime.UtcNow;

        if (data == null || !data.IsActive())
        {
            // The countdown is shown only when an event object exists, so a null event falls
            // through to the generic text.
            if (data != null && dtNow < data.startDate)
            {
                TimeSpan ts = data.startDate - dtNow;
                string dt = ProfileManager.Instance.ParseTime(ts);
                string next = ScriptLocalization.Get("MoW/NEXT") + " " + ScriptLocalization.Get("MoW/AVAILABLE") + ": ";
                string description = next + dt;
                SetLiveEventButtonLocked(description);
            }
            else
            {
                SetLiveEventButtonLocked(ScriptLocalization.Get("MoW/NEW_EVENT_SOON"));
            }
        }
        else
        {
            SetLiveEventButtonUnlocked();
        }
    }

    /// <summary>
    /// The eventData argument is not read; the call always unlocks the live-event button.
    /// </summary>
    public void SetEventButton(JSONObject eventData = null)
    {
        SetLiveEventButtonUnlocked();
    }

    /// <summary>
    /// Locks a feature button by finding the placeholder in LockedButtons named "Unavailable_" plus
    /// the button's name. The placeholder is moved into mainButtonsHolder, the real button is
    /// hidden and the placeholder shown, and the placeholder's label takes the given text.
    /// RemoveLockedButton reverses this.
    /// </summary>
    public void SetLockedButton(Button button, string text)
    {
        Transform tr = LockedButtons.transform;

        Transform child = null;
        string name = string.Empty;

        for (int i = 0; i < tr.childCount; ++i)
        {
            child = tr.GetChild(i);
            name = child.name;

            // A match needs an exact, case-sensitive name; CompareTo returns 0 only for identical
            // strings.
            if (name.CompareTo("Unavailable_" + button.name) == 0)
            {
                child.SetParent(mainButtonsHolder.transform);
                ToolKit.SetActive(button, false);
                ToolKit.SetActive(child.gameObject, true);

                TextMeshProUGUI label = child.GetComponentInChildren<TextMeshProUGUI>();
                if (label != null)
                {
                    label.text = text;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Swaps the live-event slot to its placeholder. If the placeholder has no TextMeshProUGUI
    /// child, it is reparented but the active states of both objects are left unchanged.
    /// </summary>
    public void SetLiveEventButtonLocked(string text)
    {
        if (LiveEventButtonUnavailable == null || mainButtonsHolder == null)
            return;

        LiveEventButtonUnavailable.transform.SetParent(mainButtonsHolder.transform);

        TextMeshProUGUI label = LiveEventButtonUnavailable.GetComponentInChildren<TextMeshProUGUI>();
        if (label == null)
            return;
        label.text = text;

        ToolKit.SetActive(LiveEventButtonUnavailable, true);
        ToolKit.SetActive(LiveEventButtonAvailable, false);
    }

    /// <summary>
    /// Reverse of SetLiveEventButtonLocked: the placeholder is hidden and parked back under
    /// LockedButtons, and the real live-event button is shown.
    /// </summary>
    public void SetLiveEventButtonUnlocked()
    {
        if (LiveEventButtonUnavailable == null || LockedButtons == null)
            return;

        ToolKit.SetActive(LiveEventButtonUnavailable, false);
        LiveEventButtonUnavailable.transform.SetParent(LockedButtons.transform);

        ToolKit.SetActive(LiveEventButtonAvailable, true);
    }

    /// <summary>
    /// Undoes SetLockedButton for the given button. It searches mainButtonsHolder for its
    /// "Unavailable_" placeholder, sends it back to LockedButtons, and makes the real button
    /// visible again.
    /// </summary>
    public void RemoveLockedButton(Button button)
    {
        Transform tr = mainButtonsHolder.transform;

        Transform child = null;
        string name = string.Empty;

        for (int i = 0; i < tr.childCount; ++i)
        {
            child = tr.GetChild(i);
            name = child.name;

            if (name.CompareTo("Unavailable_" + button.name) == 0)
            {
                child.SetParent(LockedButtons.transform);
                ToolKit.SetActive(button, true);
                ToolKit.SetActive(child.gameObject, false);
            }
        }
    }

    /// <summary>
    /// The sparkles are switched off here and switched on again only when WaitForNews finishes
    /// after the next enable.
    /// </summary>
    void OnDisable()
    {
        ToolKit.SetActive(VFX_Sparkles, false);
        LiveEventManager.OnRaidEventEnded -= OnRaidEventEnded;
    }

    /// <summary>
    /// Routes the tap by the event's state: a started event whose reward chest is still unopened
    /// goes to the raid progress panel, and any other state goes to the entry panel.
    /// </summary>
    public void OnLiveEventButtonClicked()
    {
        if (!LiveEventManager.IsAlive())
            return;

        DateTime dtNow = DateTime.UtcNow;
        TimeSpan ts = LiveEventManager.Instance.activeEvent.endDate - dtNow;

        if (LiveEventManager.Instance.activeEvent.IsStarted() && !LiveEventManager.Instance.activeEvent.IsRewardChestOpened)
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.RaidProgressPanel);
        }
        else
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.RaidEntryPanel);
        }
    }

    /// <summary>
    /// After the profile loads, applies the tutorial-completed flag to the buttons, offers a
    /// session tooltip, and fills the clan label and the ranked fuel cost.
    /// </summary>
    IEnumerator WaitForProfile()
    {
        while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
        {
            yield return null;
        }

        bool state = ProfileManager.m_TutorialCompleted;

        ShowTutorialState(state);
        ShowSessionTooltip(state);

        UpdateClanNameLabel(ProfileManager.m_clanName);
        SetRankedCostLabel();
    }

    /// <summary>
    /// Unity's overloaded == makes this true for a component that has already been destroyed, so a
    /// late pointer event does nothing. Otherwise a tap removes the open tooltip and asks
    /// ShowSessionTooltip for the next one.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (this == null)
        {
            return;
        }

        if (_currentTooltipObject != null)
        {
            Destroy(_currentTooltipObject);
            _currentTooltipObject = null;

            ShowSessionTooltip(ProfileManager.m_TutorialCompleted);
        }
    }

    /// <summary>
    /// Tooltips appear one per tap, in order, for sessions 2 and 3 only. WaitForProfile shows the
    /// campaign one and raises the count to 1. The next tap destroys it and shows the ranked one
    /// (count 2). The tap after that reaches the limit branch and only clears. The count rises only
    /// after all guards pass, so skipped calls do not use up a slot.
    /// </summary>
    void ShowSessionTooltip(bool canInstantiate)
    {
        // Max 2
        if (_sessionTooltipsShown >= 2)
        {
            if (_currentTooltipObject != null)
            {
                Destroy(_currentTooltipObject);
                _currentTooltipObject = null;
            }
            return;
        }

        if (canInstantiate == false || TooltipPrefab == null)
        {
            return;
        }

        // Only play these in session 2 and 3
        if (ProfileManager.m_sessions < 2 ||  ProfileManager.m_sessions > 3)
        {
            return;
        }

        if (RankedPlayButton == null || CampaignPlayButton == null)
        {
            return;
        }

        if (_currentTooltipObject != null)
        {
            Destroy(_currentTooltipObject);
            _currentTooltipObject = null;
        }

        GameObject tooltipObject = Instantiate(TooltipPrefab);
        _currentTooltipObject = tooltipObject;

        InformationTooltip informationTooltip = tooltipObject.GetComponent<InformationTooltip>();
        // TapDestroy lets the tooltip remove itself when tapped; OnPointerDown handles taps
        // elsewhere on the window.
        informationTooltip.TapDestroy = true;
        switch (_sessionTooltipsShown)
        {
            case 0:
                informationTooltip.SetDescriptionLabel("Battle against the Renegades in Campaign and earn Rewards");
                // SetParent with worldPositionStays false keeps the prefab's local layout relative
                // to the button it is attached to.
                tooltipObject.transform.SetParent(CampaignPlayButton.transform, false);
                break;

            case 1:
                informationTooltip.SetDescriptionLabel("Battle against other Players in Ranked Battles and earn fame and fortune!");
                tooltipObject.transform.SetParent(RankedPlayButton.transform, false);
                break;

            default:
                break;
        }

        _sessionTooltipsShown++;
    }

    #endregion

    #region TUTORIALS

    /// <summary>
    /// The argument is the tutorial-completed flag. True enables and shows the lobby's secondary
    /// buttons and hides the LockedButtons holder; false disables them and shows the holder.
    /// </summary>
    internal void ShowTutorialState(bool state)
    {
        VisualizeButtons(state);
        ShowAvailableButtons(state);
        SetCampaignMenuButtonName(state);

        LockedButtons.SetActive(!state);
    }

    /// <summary>
    /// Does nothing until the tutorial is completed; the count label is written even when the badge
    /// is being hidden.
    /// </summary>
    internal void ShowDailyMissionsAmountNotification(bool visible, int amount = 0)
    {
        if (!ProfileManager.m_TutorialCompleted)
            return;

        ToolKit.SetActive(DailyNotification, visible);
        if (DailyNotificationLabel != null)
        {
            DailyNotificationLabel.text = amount.ToString();
        }
    }

    /// <summary>
    /// Same rule as the daily badge: nothing is shown before the tutorial is completed.
    /// </summary>
    internal void ShowAchievementMedalsAmountNotificaiton(bool visible, int amount = 0)
    {
        if (!ProfileManager.m_TutorialCompleted)
            return;
        ToolKit.SetActive(AchievementNotification, visible);
        if (AchievementNotificationLabel != null)
        {
            AchievementNotificationLabel.text = amount.ToString();
        }
    }

    /// <summary>
    /// The Tutorial/Android/iOS objects follow ProfileManager.m_TutorialCompleted directly, not the
    /// argument, and iOS is switched off in both branches. The argument only sets whether the nine
    /// buttons below are interactable.
    /// </summary>
    void VisualizeButtons(bool visible)
    {
        if (ProfileManager.m_TutorialCompleted == true)
        {
            if (Tutorial != null)
            {
                Tutorial.SetActive(false);
            }

            if (Android != null)
            {
                Android.SetActive(true);
            }

            if (iOS != null)
            {
                iOS.SetActive(false);
            }
        }
        else
        {
            if (Tutorial != null)
            {
                Tutorial.SetActive(true);
            }

            if (Android != null)
            {
                Android.SetActive(false);
            }

            if (iOS != null)
            {
                iOS.SetActive(false);
            }
        }

        if (ProfileMenuButton != null)
        {
            ProfileMenuButton.interactable = visible;
        }
        if (NewsButton != null)
        {
            NewsButton.interactable = visible;
        }
        if (InsigniaButton != null)
        {
            InsigniaButton.interactable = visible;
        }
        if (AchievementsMenuButton != null)
        {
            AchievementsMenuButton.interactable = visible;
        }
        if (QuestsMenuButton != null)
        {
            QuestsMenuButton.interactable = visible;
        }
        if (LeaderboardsMenuButton != null)
        {
            LeaderboardsMenuButton.interactable = visible;
        }
        if (DailyRewardsButton != null)
        {
            DailyRewardsButton.interactable = visible;
        }
        if (EventButton != null)
        {
            EventButton.interactable = visible;
        }
        if (OfferingsButton != null)
        {
            OfferingsButton.interactable = visible;
        }
    }

    /// <summary>
    /// Shows or hides six secondary buttons together; the settings and insignia buttons are not
    /// part of this group.
    /// </summary>
    void ShowAvailableButtons(bool visible)
    {
        ToolKit.SetActive(NewsButton, visible);
        ToolKit.SetActive(DailyRewardsButton, visible);
        ToolKit.SetActive(LeaderboardsMenuButton, visible);
        ToolKit.SetActive(AchievementsMenuButton, visible);
        ToolKit.SetActive(QuestsMenuButton, visible);
        ToolKit.SetActive(OfferingsButton, visible);
    }

    void ShowAvailableNotifications(bool visible)
    {
        ToolKit.SetActive(DailyNotification, visible);
        ToolKit.SetActive(AchievementNotification, visible);
    }

    /// <summary>
    /// True gives the STORY label and false gives the TRAINING label. ShowTutorialState passes the
    /// tutorial-completed flag here.
    /// </summary>
    void SetCampaignMenuButtonName(bool isInTutorial)
    {
        if (CampaignButtonLabel == null)
            return;
        if (!isInTutorial)
        {
            CampaignButtonLabel.text = ScriptLocalization.Get("MoW/TRAINING");
        }
        else
        {
            CampaignButtonLabel.text = ScriptLocalization.Get("MoW/STORY");
        }
    }

    [Header("Fuel Cost Label")]
    public TextMeshProUGUI RankedCostLabel;

    public InsigniaSprite insigniaSpriteObject;

    void OpenInsigniaWindow()
    {
        GUIManager.instance.ChangeTo(GUIManager.Panel.InsigniaPanel);
    }

    /// <summary>
    /// Builds the rank shield from the rank derived from the current medal count. Listeners are
    /// cleared before OpenInsigniaWindow is added, because this runs on every enable and would
    /// otherwise stack duplicate handlers.
    /// </summary>
    void SetupRankShield()
    {
        insigniaSpriteObject.ShowPrize(false);
        insigniaSpriteObject.HideOverLays();
        insigniaSpriteObject.SetAlpha(1f);
        insigniaSpriteObject.HasEnoughMedals(true);

        insigniaSpriteObject.insigniaImage.sprite = SpriteManager.Instance.GetRankInsignia(GameConfig.GetRankFromMedals(ProfileManager.m_PlayerMedals).rankLevel);
        insigniaSpriteObject.bakcgroundImage.sprite = SpriteManager.Instance.GetRankBackground(GameConfig.GetRankFromMedals(ProfileManager.m_PlayerMedals).rankLevel);
        Button insigniaButton = insigniaSpriteObject.GetComponentInChildren<Button>();
        if (insigniaButton != null)
        {
            insigniaButton.enabled = true;
            insigniaButton.onClick.RemoveAllListeners();
            insigniaButton.onClick.AddListener(OpenInsigniaWindow);
        }

        // If no insignia button was assigned in the inspector, the shield's own button is used, so
        // the later interactable toggles still reach a button.
        if (InsigniaButton == null)
        {
            InsigniaButton = insigniaButton;
        }
    }

    public TextMeshProUGUI FieldName;

    /// <summary>
    /// After the profile loads, asks the server about a promotion or otherwise a demotion, never
    /// both, and shows the rank panel if the reply confirms one. It then opens the post-login
    /// popups strictly in order: achievements, then live ops, then live events, then daily
    /// operations. Each step waits for the previous panel to close.
    /// </summary>
    IEnumerator PromotionDemotionWaitForProfile()
    {
        while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
        {
            yield return null;
        }

        bool rankCheckPending = false;
        if (ProfileManager.HasPlayerPromoted())
        {
            Dictionary<string, string> headers = ProfileManager.GetWWWHeader();

            // Set before the request and cleared inside the callback; the wait loop after
            // SetupRankShield depends on this flag.
            rankCheckPending = true;
            NetworkRequestManager.Instance.Request("/player/checkPromotion/" + ProfileManager.m_PlayerId, (string reply) =>
            {
                rankCheckPending = false;
                // Set for any reply, including a null one, before the reply is parsed.
                ProfileManager.IsResultScreenWaiting = true;
                if (reply != null)
                {
                    JSONObject response = new JSONObject(reply);
                    JSONObject player = response.GetField("player");
                    bool isRankUpdated = response.GetBool("isRankUpdated", false);
                    int reward = response.GetInt("reward", 0);

                    if (isRankUpdated)
                    {
                        ProfileManager.m_CurrentMedalRank = player.GetInt("currentMedalRank", 0);
                        ProfileManager.m_LastEarnedMedalRank = player.GetInt("lastEarnedMedalRank", 0);
                        // The highest-ever rank only rises; a lower current rank leaves it as it
                        // was.
                        if (ProfileManager.HighestEverMedalRank < ProfileManager.m_CurrentMedalRank)
                        {
                            ProfileManager.HighestEverMedalRank = ProfileManager.m_CurrentMedalRank;
                        }
                        int goldenKeyGot = player.GetInt("golden_keys", 0);
                        // Golden keys are overwritten only by a positive value, so a missing or
                        // zero field keeps the local count.
                        if (goldenKeyGot > 0)
                            ProfileManager.m_PlayerGoldenKeys = goldenKeyGot;

                        Tuple<string, GameConfig.MedalRank> p = GameConfig.GetMedalRank(ProfileManager.m_CurrentMedalRank);
                        GUIManager.instance.promotionDemotionPanel.GetComponent<RankPromoteDemote>().Setup(p.Second, true);
                        GUIManager.instance.ChangeTo(GUIManager.Panel.PromotionDemotionPanel);
                    }

                }
            });
        }
        else if (ProfileManager.HasPlayerDemoted())
        {
            rankCheckPending = true;
            NetworkRequestManager.Instance.Request("/player/checkDemotion/" + ProfileManager.m_PlayerId, (string reply) =>
            {
                rankCheckPending = false;
                ProfileManager.IsResultScreenWaiting = true;
                if (reply != null)
                {
                    JSONObject response = new JSONObject(reply);
                    JSONObject currentValues = response.GetField("values");
                    bool isDemoted = response.GetBool("isDemoted", false);


                    if (isDemoted)
                    {
                        ProfileManager.m_CurrentMedalRank = currentValues.GetInt("currentMedalRank", 0);
                        ProfileManager.m_DemotionFailSafeCounter = currentValues.GetInt("demotionFailSafeCounter", 0);

                        Tuple<string, GameConfig.MedalRank> p = GameConfig.GetMedalRank(ProfileManager.m_CurrentMedalRank);
                        
                        GUIManager.instance.promotionDemotionPanel.GetComponent<RankPromoteDemote>().Setup(p.Second, false);

                        GUIManager.instance.ChangeTo(GUIManager.Panel.PromotionDemotionPanel);
                    }
                }
            });
        }

        // Runs while the rank request may still be pending, so the shield shows the medal-based
        // rank as it stands at this point.
        SetupRankShield();

        // This waits for the network reply above, if one was requested, and then until the
        // promotion or demotion panel is closed.
        while (rankCheckPending || GUIManager.instance.currentPanel == GUIManager.instance.promotionDemotionPanel)
        {
            yield return null;
        }

        // A short pause after the rank panel closes, before the achievement popups start.
        yield return new WaitForSeconds(0.5f);

        Dictionary<ProfileManager.ACHIEVEMENT_ID, ProfileManager.Achievement> alist = ProfileManager.AchievementList;
        int achievementsCompleted = 0;

        foreach (KeyValuePair<ProfileManager.ACHIEVEMENT_ID, ProfileManager.Achievement> kvp in alist)
        {
            if (kvp.Value.IsCompleted())
            {
                achievementsCompleted++;
            }
        }

        // Waiting achievements and live events are not shown during a tutorial, but live ops and
        // daily operations are still checked.
        if (TutorialManager.Instance.IsInTutorial() == false)
        {
            ProfileManager.Instance.CheckAchievementWaitingList();
        }

        while (GUIManager.instance.currentPanel == GUIManager.instance.achievementReceivedPanel)
        {
            yield return null;
        }

        ProfileManager.Instance.CheckLiveOps();

        // CheckLiveOps loads asynchronously; the live-event check waits for it to finish.
        while (ProfileManager.Instance.isLoadingLiveOps == true)
        {
            yield return null;
        }

        if (TutorialManager.Instance.IsInTutorial() == false)
        {
            ProfileManager.Instance.CheckLiveEventWaitingList();
        }

        while (GUIManager.instance.currentPanel == GUIManager.instance.liveEventReceivedPanel)
        {
            yield return null;
        }

        ProfileManager.Instance.CheckDailyOperations();
    }


    /// <summary>
    /// Once the profile is loaded and the tutorial is unfinished, this fills the progress bar and
    /// starts the first tutorial that is still pending. The order is main menu, then card
    /// collection, then campaign menu, then the first act while campaign progress is at most 1020.
    /// The last two start only when no tutorial is already running.
    /// </summary>
    IEnumerator TutorialWaitForProfile()
    {
        while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
        {
            yield return null;
        }

        if (!ProfileManager.m_TutorialCompleted)
        {
            var tutorialBar = GetTutorialProgressBar();

            if (tutorialBar != null && TutorialManager.Instance.CurrentTutorial == null)
            {
                var maxValue = 4;
                // One step per tutorial battle won, shown out of 4: up to progress 1000 the bar
                // holds 1, 1010 gives 2 and 1020 gives 3, the bar the first act's tutorial fills
                // from; later progress shows it full.
                var currentValue = Mathf.Clamp(((ProfileManager.m_CampaignProgress - 1000) / 10) + 1, 1, maxValue);

                tutorialBar.SetProgressBarValues(currentValue, maxValue);
            }

            if (!ProfileManager.m_TutorialMainMenuCompleted)
            {
                TutorialManager.Instance.StartTutorial(TutorialManager.TutorialType.FTUEMainMenu);
            }
            else if (!ProfileManager.m_TutorialUnitUpgradedCompleted)
            {
                TutorialManager.Instance.StartTutorial(TutorialManager.TutorialType.FTUECardCollectionMenu);
            }
            else if (!ProfileManager.m_TutorialCampaignMenuCompleted && TutorialManager.Instance.CurrentTutorial == null)
            {
                TutorialManager.Instance.StartTutorial(TutorialManager.TutorialType.FTUECampaignMenu);
            }
            else if (ProfileManager.m_CampaignProgress <= 1020 && TutorialManager.Instance.CurrentTutorial == null)
            {
                TutorialManager.Instance.StartTutorial(TutorialManager.TutorialType.FTUEFirstAct);
            }
        }
    }

    /// <summary>
    /// Waits until both news and messages are loaded. The badge shows their combined unread count,
    /// only after the tutorial and only when it is above 0; for example, 2 news plus 1 message
    /// shows "3".
    /// </summary>
    IEnumerator WaitForNews()
    {
        while (SocialManager.Instance == null || (!SocialManager.Instance.NewsLoaded || !SocialManager.Instance.MessagesLoaded))
        {
            yield return null;
        }

        int unReadNewsAmount = SocialManager.Instance.GetUnreadNewsAmount();
        int unreadMessagesAmount = SocialManager.Instance.GetUnReadMessagesAmount();

        if ((ProfileManager.m_TutorialCompleted) && (unReadNewsAmount + unreadMessagesAmount) > 0)
        {
            if (NewsIndicatorAndroidLabel)
            {
                NewsIndicatorAndroidLabel.text = (unReadNewsAmount + unreadMessagesAmount).ToString();
            }

            if (NewsIndicatorAndroid)
            {
                NewsIndicatorAndroid.SetActive(true);
            }
        }
        else if (NewsIndicatorAndroid)
        {
            NewsIndicatorAndroid.SetActive(false);
        }

        // The sparkles come on only after news loading finishes, whatever the unread count.
        VFX_Sparkles.SetActive(true);
    }

    /// <summary>
    /// Enables or disables the five main actions together and shows the tutorial overlay whenever
    /// they are disabled. Each button is written only when its state differs.
    /// </summary>
    internal void SetMainMenuInteractableState(bool state)
    {
        if (RankedPlayButton != null && RankedPlayButton.interactable != state)
        {
            RankedPlayButton.interactable = state;
        }

        if (CampaignPlayButton != null && CampaignPlayButton.interactable != state)
        {
            CampaignPlayButton.interactable = state;
        }

        if (AchievementsMenuButton != null && AchievementsMenuButton.interactable != state)
        {
            AchievementsMenuButton.interactable = state;
        }

        if (QuestsMenuButton != null && QuestsMenuButton.interactable != state)
        {
            QuestsMenuButton.interactable = state;
        }

        if (LeaderboardsMenuButton != null && LeaderboardsMenuButton.interactable != state)
        {
            LeaderboardsMenuButton.interactable = state;
        }

        TutorialSetOverlayVisibility(!state);
    }

    /// <summary>
    /// The argument is inverted: true makes every listed button non-interactable while leaving
    /// CampaignPlayButton untouched, so only the campaign button stays usable. False makes them
    /// interactable again. The overlay is not changed here.
    /// </summary>
    internal void TutorialSetCampaignMenuButtonInteractableOnly(bool state)
    {
        state = !state;

        if (RankedPlayButton != null && RankedPlayButton.interactable != state)
        {
            RankedPlayButton.interactable = state;
        }

        if (NewsButton != null && NewsButton.interactable != state)
        {
            NewsButton.interactable = state;
        }

        if (SettingsButton != null && SettingsButton.interactable != state)
        {
            SettingsButton.interactable = state;
        }

        if (InsigniaButton != null && InsigniaButton.interactable != state)
        {
            InsigniaButton.interactable = state;
        }

        if (AchievementsMenuButton != null && AchievementsMenuButton.interactable != state)
        {
            AchievementsMenuButton.interactable = state;
        }

        if (QuestsMenuButton != null && QuestsMenuButton.interactable != state)
        {
            QuestsMenuButton.interactable = state;
        }

        if (LeaderboardsMenuButton != null && LeaderboardsMenuButton.interactable != state)
        {
            LeaderboardsMenuButton.interactable = state;
        }

        if (ProfileMenuButton != null && ProfileMenuButton.interactable != state)
        {
            ProfileMenuButton.interactable = state;
        }
    }

    /// <summary>
    /// Mirror of the campaign variant: RankedPlayButton is left out, so passing true leaves only
    /// the ranked button usable.
    /// </summary>
    internal void TutorialSetRenkedMenuButtonInteractableOnly(bool state)
    {
        state = !state;

        if (CampaignPlayButton != null && CampaignPlayButton.interactable != state)
        {
            CampaignPlayButton.interactable = state;
        }

        if (NewsButton != null && NewsButton.interactable != state)
        {
            NewsButton.interactable = state;
        }

        if (SettingsButton != null && SettingsButton.interactable != state)
        {
            SettingsButton.interactable = state;
        }

        if (InsigniaButton != null && InsigniaButton.interactable != state)
        {
            InsigniaButton.interactable = state;
        }

        if (AchievementsMenuButton != null && AchievementsMenuButton.interactable != state)
        {
            AchievementsMenuButton.interactable = state;
        }

        if (QuestsMenuButton != null && QuestsMenuButton.interactable != state)
        {
            QuestsMenuButton.interactable = state;
        }

        if (LeaderboardsMenuButton != null && LeaderboardsMenuButton.interactable != state)
        {
            LeaderboardsMenuButton.interactable = state;
        }

        if (ProfileMenuButton != null && ProfileMenuButton.interactable != state)
        {
            ProfileMenuButton.interactable = state;
        }
    }

    #endregion



    #region PANELS
    /// <summary>
    /// Runs on enable and on each profile load. It updates the medals label, clamping negatives to
    /// 0 for display, and the player name. It replaces the finish-training placeholder text with
    /// "new event soon" once the tutorial is done. The ranked button is refreshed unless the
    /// tutorial boss was beaten this session.
    /// </summary>
    void Refresh()
    {
        if (m_PlayerMedalsLabel)
        {
            m_PlayerMedalsLabel.text = Mathf.Max(0, ProfileManager.m_PlayerMedals).ToString();
        }

        TextMeshProUGUI liveEventButtonText = LiveEventButtonUnavailable.GetComponentInChildren<TextMeshProUGUI>();
        if (ProfileManager.m_TutorialCompleted
            && null != liveEventButtonText && liveEventButtonText.text == ScriptLocalization.Get("MoW/FINNISH_TRAINING_FEATURE"))
        {
            SetLiveEventButtonLocked(ScriptLocalization.Get("MoW/NEW_EVENT_SOON"));
        }

        // && binds tighter than ||, so "you" is shown when the tutorial is unfinished and the name
        // equals the device name, or whenever the name is "<unknown>".
        if (!ProfileManager.m_TutorialCompleted && ProfileManager.m_PlayerName == SystemInfo.deviceName || ProfileManager.m_PlayerName == "<unknown>")
        {
            playerNameInput.text = ScriptLocalization.Get("MoW/YOU");
        }
        else
        {
            playerNameInput.text = LocalizationManager.TreatAsName(ProfileManager.m_PlayerName);
        }

        if (TutorialManager.Instance == null || (!TutorialManager.Instance.CompletedTutorialBossInThisSession))
        {
            RefreshRankedButton();
        }
    }

    /// <summary>
    /// Only acts during a tutorial. When showing the name layer it copies the current name into the
    /// label and focuses the input field so the keyboard can open at once.
    /// </summary>
    internal void TutorialShowNameInputField(bool visible)
    {
        if (TutorialManager.Instance == null || !TutorialManager.Instance.IsInTutorial())
            return;

        ToolKit.SetActive(NameYourselfLayer, visible);

        if (!visible)
            return;

        if (TutorialPlayerNameLabel != null)
        {
            // This sets the label's displayed text.
            TutorialPlayerNameLabel.text = ProfileManager.m_PlayerName;
        }

        if (TutorialInputField)
        {
            TutorialInputField.Select();
            TutorialInputField.ActivateInputField();
        }
    }

    /// <summary>
    /// Lets tutorial steps force a ranked-button refresh that Refresh may have skipped after the
    /// tutorial boss.
    /// </summary>
    internal void TutorialRefreshRankedButton()
    {
        if (TutorialManager.Instance == null || !TutorialManager.Instance.IsInTutorial())
            return;

        RefreshRankedButton();
    }

    /// <summary>
    /// The unlock depends only on campaign progress reaching 1020. At 1010 the button is disabled,
    /// its label drawn at alpha 0.5, and RankedLocked (with the tutorial progress bar) is shown. At
    /// 1020 the button is enabled and RankedLocked is hidden.
    /// </summary>
    void RefreshRankedButton()
    {
        if (RankedPlayButton == null || RankedButtonLabel == null)
            return;



        int rank = ProfileManager.m_PlayerRank;
        int rankRequired = (int)GameConfig.GetConfigValue("RANKED_UNLOCKS_AT_LEVEL", 1f);

        bool unlocked = ProfileManager.m_CampaignProgress >= 1020;

        ToolKit.SetActive(RankedLocked, !unlocked);

        RankedPlayButton.interactable = unlocked;

        Color color = RankedButtonLabel.color;
        RankedButtonLabel.color = new Color(color.r, color.g, color.b, unlocked ? 1f : 0.5f);
    }

    public void OnClickLeaderboard()
    {
        GUIManager.instance.ChangeTo(GUIManager.Panel.LeaderBoards);
    }

    /// <summary>
    /// After the tutorial, the campaign menu opens only with a complete deck; HasEnoughCards shows
    /// the error itself. During the tutorial the deck check is skipped, and an analytics step is
    /// sent when progress is exactly 1000 or 1010.
    /// </summary>
    public void OnClickCampaignMenu()
    {
        if (ProfileManager.m_TutorialCompleted && !HasEnoughCards())
        {
            return;
        }

        if (!ProfileManager.m_TutorialCompleted)
        {
            if (ProfileManager.m_CampaignProgress == 1000)
            {
                AnalyticsEventSender.SendTutorialStepEvent("Campaign tapped", 18, 9);
            }
            else if (ProfileManager.m_CampaignProgress == 1010)
            {
                AnalyticsEventSender.SendTutorialStepEvent("Campaign tapped", 18, 17);
            }
        }

        GUIManager.instance.ChangeTo(GUIManager.Panel.CampaignMenu);
    }

    /// <summary>
    /// Checks the unit deck first and then the command deck, and returns false at the first one
    /// below its configured minimum. With showError, it switches to the army panel, highlights it
    /// in the bottom menu, and then opens the error panel with the required count. The unit error
    /// also requires the deck to be loaded, while the command error does not. With showError false
    /// the check is silent.
    /// </summary>
    public static bool HasEnoughCards(bool showError = true)
    {
        int currentBattledeckCount = PlayerUnitsModule.PlayerUnitsManager.GetBattleDeckAmount();
        if (currentBattledeckCount < GameConfig.CardAmountNeeded)
        {
            if (showError == true && PlayerUnitsModule.PlayerUnitsManager.playerBattleDeckLoaded == true)
            {
                GUIManager.instance.ChangeTo(GUIManager.Panel.ArmyPanel);

                if (GUIManager.instance.bottomMenu != null)
                {
                    BottomMenuPanel bmp = null;
                    bmp = GUIManager.instance.bottomMenu.GetComponent<BottomMenuPanel>();
                    if (bmp != null)
                    {
                        bmp.SetItemActive(GUIManager.Panel.ArmyPanel);
                    }
                }

                GUIManager.instance.ChangeTo(GUIManager.Panel.ErrorPanel);
                GUIManager.instance._errorPanel.GetComponentInChildren<TextMeshProUGUI>().text = string.Format(ScriptLocalization.Get("MoW/INSUFFICIENT_UNITS"), GameConfig.CardAmountNeeded);
            }

            return false;
        }

        int currentBattledeckCommandCount = PlayerCommandsModule.PlayerCommandsManager.GetBattleDeckAmount();
        if (currentBattledeckCommandCount < GameConfig.CommandAmountNeeded)
        {
            if (showError)
            {
                GUIManager.instance.ChangeTo(GUIManager.Panel.ArmyPanel);

                if (GUIManager.instance.bottomMenu != null)
                {
                    BottomMenuPanel bmp = null;
                    bmp = GUIManager.instance.bottomMenu.GetComponent<BottomMenuPanel>();
                    if (bmp != null)
                    {
                        bmp.SetItemActive(GUIManager.Panel.ArmyPanel);
                    }
                }

                GUIManager.instance.ChangeTo(GUIManager.Panel.ErrorPanel);
                GUIManager.instance._errorPanel.GetComponentInChildren<TextMeshProUGUI>().text = string.Format(ScriptLocalization.Get("MoW/INSUFFICIENT_COMMANDS"), GameConfig.CommandAmountNeeded);
            }

            return false;
        }

        return true;
    }

    void OnJoinMatch()
    {
    }

    public void OnClickTutorial()
    {
    }

    /// <summary>
    /// A non-empty clan name is shown in green with the company badge from CompanyManager's current
    /// company. A null or empty name shows the "not in company" text in white and hides the icon.
    /// </summary>
    public void UpdateClanNameLabel(string wantedClanName)
    {
        if (m_PlayerClanLabel == null) return;

        if (!string.IsNullOrEmpty(wantedClanName))
        {
            m_PlayerClanLabel.text = LocalizationManager.TreatAsName(wantedClanName);
            m_PlayerClanLabel.color = Color.green;

            if (m_PlayerCompanyIcon)
            {
                m_PlayerCompanyIcon.enabled = true;
                m_PlayerCompanyIcon.sprite = SpriteManager.Instance.GetBadgeSprite(CompanyModule.CompanyManager._myCompany._icon);
            }
        }
        else
        {
            m_PlayerClanLabel.text = ScriptLocalization.Get("MoW/NOT_IN_COMPANY");
            m_PlayerClanLabel.color = Color.white;

            if (m_PlayerCompanyIcon != null)
            {
                m_PlayerCompanyIcon.enabled = false;
            }
        }
    }

    /// <summary>
    /// Shows the stamina cost of a ranked match; it is skipped until StaminaManager exists.
    /// </summary>
    internal void SetRankedCostLabel()
    {
        if (StaminaManager.instance != null && RankedCostLabel != null)
        {
            RankedCostLabel.text = StaminaManager.instance.pvpCost.ToString();
        }
    }

    /// <summary>
    /// The comparison uses activeInHierarchy, so when a parent is inactive a request for true still
    /// calls SetActive(true) on the overlay itself.
    /// </summary>
    internal void TutorialSetOverlayVisibility(bool state)
    {
        if (MenuOverlay != null && MenuOverlay.activeInHierarchy != state)
        {
            MenuOverlay.SetActive(state);
        }
    }

    /// <summary>
    /// The tutorial progress bar is a component on the ranked-locked overlay, so it is visible only
    /// while ranked is locked.
    /// </summary>
    internal ProgressBar GetTutorialProgressBar()
    {
        if (RankedLocked == null)
        {
            return null;
        }

        return RankedLocked.GetComponent<ProgressBar>();
    }

    /// <summary>
    /// A ranked match needs a full deck and enough stamina for pvpCost; otherwise the out-of-fuel
    /// panel opens with its message.
    /// </summary>
    public void OnBattleClicked()
    {
        if (!HasEnoughCards())
        {
            return;
        }
        

        var canPlay = StaminaManager.instance.currentStaminaAmount >= StaminaManager.instance.pvpCost;
        if (!canPlay)
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.OutOfFuelPanel);

            if (GUIManager.instance.OutOfFuelPanel != null)
            {
                OutOfFuelPanel ofp = GUIManager.instance.OutOfFuelPanel.GetComponent<OutOfFuelPanel>();
                if (ofp != null)
                {
                    ofp.SetText(ScriptLocalization.Get("MoW/OUT_OF_FUEL"));
                }
            }

            return;
        }

        // The match settings are fixed before matchmaking begins: a non-friendly ranked category,
        // and a Training match type replaced by DestroyHQ. The chosen type is saved in PlayerPrefs
        // under "ranked_match_type".
        MatchManager.FriendlyPvP = false;
        NGNetworkManager.instance._matchCategory = MatchCategory.RankedMatch;

        if (NGNetworkManager.instance._matchType == MatchType.Training)
        {
            NGNetworkManager.instance._matchType = MatchType.DestroyHQ;
        }

        PlayerPrefs.SetString("ranked_match_type", NGNetworkManager.instance._matchType.ToString());
        PlayerPrefs.Save();

        GUIManager.instance.ShowConnectingScreen(MatchCategory.RankedMatch);

        // The music fades into the enter-battle sound while the connecting screen is up and
        // matchmaking starts.
        StartCoroutine(AudioFadeOut.FadeOutMusic(AudioManager.instance.musicSource, .5f, AudioManager.instance.enterBattleSound, true));

        NG.GameServer.Instance.m_MatchMaker.BeginDedicatedBattle();
    }
    #endregion

    public void OnApllyTRTL()
    {
        if (LocalizationManager.IsRight2Left == true)
        {

        }
    }

}
