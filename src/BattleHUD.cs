/*
 * Drives the in-battle heads-up display. When enabled, it resets the display and fills it from
 * match and profile state: manpower, command points, HQ health bars, levels, names and officer
 * portraits. It also places the no-man's-land section indicators to suit the local player's team.
 * After that, other code pushes new values through the Refresh and Show methods. A single instance
 * is kept in the static Instance, and later copies destroy themselves in Awake. Coroutine handles
 * held in fields stop two manpower pulses or two "+N" hide timers from running at once. A tap on
 * the rally position is projected onto the ground plane and activates the pending order.
 */
using System.Collections;
using System.Collections.Generic;
using Officer;
using Orders;
using UnityEngine;
using UnityEngine.UI;

public partial class BattleHUD : MonoBehaviour {
    [Header("Content")]
    public Animator RevealAnimator;

    public RectTransform CommandPointsBarTransform;
    public TMPro.TextMeshProUGUI CommandPointGainedLabel;

    public TMPro.TextMeshProUGUI ManpowerPointLabel;
    public Image ManpowerResourceBar;
    public RectTransform ManpowerCostIndicator;
    public RectTransform ManpowerFrameWidthReference;
    public Color ManpowerBarFlashColor;
    public Color ManpowerBarNormalColor;

    [Header("Statistics")]
    public TMPro.TextMeshProUGUI PlayerLevelLabel;
    public TMPro.TextMeshProUGUI OpponentLevelLabel;

    public TMPro.TextMeshProUGUI PlayerNameLabel;
    public TMPro.TextMeshProUGUI OpponentNameLabel;

    public List<Image> PlayerOfficerPortraits;
    public List<Image> OpponentOfficerPortraits;

    public RectTransform PlayerHQHealthBarBackground;
    public RectTransform OpponentHQHealthBarBackground;
    public RectTransform PlayerHQHealthBar;
    public RectTransform OpponentHQHealthBar;

    [Header("Battle Event Announcer")]
    public BattleEventAnnouncer BattleEventAnnouncer;
    public RectTransform FirstNMLSectionPositionTransform;
    public RectTransform SecondNMLSectionPositionTransform;

    [Header("Officer")]
    public Image OfficerPortrait;
    public GameObject RallyPrompt, CommandPointGained, TimeLeftContent, TimerHeaderContent, FirstNMLSectionOwnerIndicator, SecondNMLSectionOwnerIndicator, BattleHUDContent;
    public List<GameObject> CommandPoints = new List<GameObject>();

    /// <summary>
    /// Cleared on every enable and set again only when OnRevealComplete runs.
    /// </summary>
    internal bool Deployed {
        get;
        private set;
    }

    public static BattleHUD Instance {
        get;
        private set;
    }

    /// <summary>
    /// Handle of the running full-bar colour pulse. Null means no pulse is running, and
    /// RefreshCurrentManpower checks this so it never starts a second one.
    /// </summary>
    private Coroutine manPowerFullRoutine = null;
    /// <summary>
    /// Handle of the pending timer that hides the "+N" label. ShowCommandPointGained stops it
    /// before starting a new one, so each call restarts the one-second countdown.
    /// </summary>
    private Coroutine _currentHideCommandPointGainRoutine = null;

    /// <summary>
    /// Denominator for both the manpower fill and the cost-frame width; OnEnable overwrites it with
    /// GameConfig.BASE_SUPPLY_CAP. For example, 5 manpower with a cap of 10 fills the bar to 0.5.
    /// </summary>
    private int _maximumManPower = 10;

    private void Awake() {
        // A second HUD destroys its whole GameObject and leaves the first registered as Instance.
        if (Instance != null && Instance != this) {
            Destroy(gameObject);
            return;
        }
        else {
            Instance = this;
        }
    }

    private void OnEnable() {
        this.Deployed = false;

        Officer.OfficerType opponentOfficer = Officer.OfficerType.KRUGER;

        // With no player squad, the player is treated as team 0.
        var playerTeam = Squad.playerInstance != null ? Squad.playerInstance.team : 0;
        if (MatchManager.instance != null) {
            // The opponent's officer belongs to the other team: a player on team 1 gets
            // Team0Officer. Without a MatchManager the default KRUGER is kept.
            opponentOfficer = (Officer.OfficerType)(playerTeam != 0 ? MatchManager.instance.Team0Officer : MatchManager.instance.Team1Officer);
        }        

        SetNMLOwnerIndicatorOrderByClientTeam();

        ShowOfficerPortrait();
        ShowPlayerOfficerPortrait();
        ShowOpponentOfficerPortrait(opponentOfficer);

        // The cap is reset before the first supply refresh so this first fill uses the current cap.
        // Coroutines stop while the HUD is disabled, so a pulse handle left from before is stale.
        _maximumManPower = GameConfig.BASE_SUPPLY_CAP;
        manPowerFullRoutine = null;
        RefreshCurrentManpower(GameConfig.GetConfigValue("PVP_START_SUPPLY", 4));
        RefreshCurrentCommandPoints(1);

        // Both HQ bars start full (1 of 1) until real health values are pushed.
        RefreshPlayerHQHealth(1, 1);
        RefreshOpponentHQHealth(1, 1);

        RefreshLevels();
        RefreshNames();

        ShowManpowerCostFrame(false, 0);

        // The timer is hidden while the first-time tutorial is active.
        bool tutorialIsActive = MatchManager.instance != null && MatchManager.instance.TutorialFTUEIsActive;
        ShowTimerContent(!tutorialIsActive);

        // A pulse stopped by disabling the HUD can leave the bar tinted partway toward the flash
        // colour, so the normal colour is restored here.
        if (ManpowerResourceBar != null) {
            ManpowerResourceBar.color = ManpowerBarNormalColor;
        }
    }

    internal void AnimationHideBattleHUD() {
        if (RevealAnimator != null) {
            RevealAnimator.TrySetTrigger("hide");
        }
    }

    public void OnRevealComplete() {
        this.Deployed = true;
    }

    public void OnRallyPositionTapped() {
        // Taps do nothing unless an order is waiting for a position.
        if (OrderFactory.m_preActivatedOrder == null) {
            return;
        }
        if (MatchManager.instance == null || !MatchManager.instance.matchStarted || MatchManager.instance.resultSequence) {
            return;
        }

        // The prompt is hidden before the threshold check, so even a tap that is then ignored
        // removes it.
        ToolKit.SetActive(RallyPrompt, false);
        // With no touch and no mouse release this frame, tapPos stays at zero, which falls below a
        // positive threshold and returns.
        Vector3 tapPos = Vector3.zero;
        if (Input.touchCount > 0) {            
            tapPos = Input.GetTouch(0).position;
        }
        else if (Input.GetMouseButtonUp(0)) {
            tapPos = Input.mousePosition;
        }

        // Taps whose screen y, measured from the bottom, is below this value (default 325) are
        // ignored.
        float heldItemPosThreshold = GameConfig.GetConfigValue("ui_position_threshold", 325f);
        if (tapPos.y < heldItemPosThreshold) {
            return;
        }

        Vector3 tapWorldPos = ScreenToWorldPlane(tapPos);
        OrderFactory.m_preActivatedOrder.Activate(tapWorldPos);
    }

    internal void ShowManpowerCostFrame(bool visible, int cost = 0) {
        if (ManpowerCostIndicator == null || ManpowerFrameWidthReference == null) {
            return;
        }

        ToolKit.SetActive(ManpowerCostIndicator.gameObject, visible);
        if (!visible) {
            return;
        }

        float frameWidth = ManpowerFrameWidthReference.sizeDelta.x;
        // Example: a cost of 3 with a cap of 10 and a frame 200 wide gives an indicator 60 wide.
        // Negative costs clamp to zero width.
        float frameScale = (float)cost / _maximumManPower;
        // Only change the width
        ManpowerCostIndicator.sizeDelta = new Vector2(Mathf.Max(0, frameWidth * frameScale), ManpowerCostIndicator.sizeDelta.y);
    }

    internal void RefreshCurrentCommandPoints(int availablePointsAmount) {
        for (int i = 0; i < CommandPoints.Count; i++) {
            // Point i is shown when the amount is at least i+1. An amount of 2 shows the first two
            // points, zero or less hides them all, and amounts beyond the list size just show
            // every point.
            ToolKit.SetActive(CommandPoints[i], availablePointsAmount >= (i + 1));
        }
    }

    internal void RefreshCurrentManpower(float availableManpowerAmount) {
        if (ManpowerResourceBar == null || ManpowerPointLabel == null) {
            return;
        }

        // Image.fillAmount clamps to the 0..1 range, so overflow still reads as full. The label
        // floors the value, so 3.7 shows "3".
        float fillAmount = availableManpowerAmount / _maximumManPower;
        ManpowerResourceBar.fillAmount = fillAmount;
        ManpowerPointLabel.text = Mathf.FloorToInt(availableManpowerAmount).ToString();

        // The pulse starts once the bar reaches full, and only if no pulse is already running.
        if (ManpowerResourceBar.fillAmount >= 1 && manPowerFullRoutine == null) {
            manPowerFullRoutine = StartCoroutine(ShowManPowerFullBar());
        }
    }

    IEnumerator ShowManPowerFullBar() {
        // t moves 2 units per second, so each fade toward or away from the flash colour takes
        // about half a second. Color.Lerp clamps any overshoot of t past 0 or 1, and the direction
        // flips at each end.
        float lerpTime = 2;

        float direction = 1;
        float t = 0.0f;
        // The pulse ends as soon as the fill drops below full.
        while (ManpowerResourceBar != null && ManpowerResourceBar.fillAmount >= 1) {
            t += Time.deltaTime * lerpTime * direction;
            ManpowerResourceBar.color = Color.Lerp(ManpowerBarNormalColor, ManpowerBarFlashColor, t);
            if (t >= 1) {
                direction *= -1;
            }
            else if (t <= 0) {
                direction *= -1;
            }

            yield return null;
        }

        // Clearing the handle lets the next full bar start a new pulse.
        ManpowerResourceBar.color = ManpowerBarNormalColor;
        manPowerFullRoutine = null;
    }

    internal void ShowCommandPointGained(bool visible, int amount) {
        if (CommandPointGained == null || CommandPointGainedLabel == null) {
            return;
        }

        ToolKit.SetActive(CommandPointGained, visible);
        // The text is also updated when hiding, so the hide timer's call sets it to "+0".
        CommandPointGainedLabel.text = string.Format("+{0}", amount);

        // Only one hide timer is kept, so a burst of gains keeps the label up until one second
        // after the last call.
        if (_currentHideCommandPointGainRoutine != null) {
            StopCoroutine(_currentHideCommandPointGainRoutine);
            _currentHideCommandPointGainRoutine = null;
        }

        _currentHideCommandPointGainRoutine = StartCoroutine(HideGainedCommandPointRoutine());
    }

    private IEnumerator HideGainedCommandPointRoutine() {
        // Waits one second of scaled game time, then hides the label.
        float hideTime = 1f;
        float timeElapsed = 0f;
        while (timeElapsed < hideTime) {
            timeElapsed += Time.deltaTime;
            yield return null;
        }

        ShowCommandPointGained(false, 0);
    }

    internal void RefreshNames() {
        if (MatchManager.instance == null || Squad.playerInstance == null) {
            return;
        }

        // Team 1 swaps the two names. Any team other than 0 or 1 leaves both labels unchanged.
        if (Squad.playerInstance.team == 1) {
            RefreshPlayerName(MatchManager.instance.team1name);
            RefreshOpponentName(MatchManager.instance.team0name);
        }
        else if (Squad.playerInstance.team == 0) {
            RefreshPlayerName(MatchManager.instance.team0name);
            RefreshOpponentName(MatchManager.instance.team1name);
        }
    }

    void RefreshPlayerName(string name) {
        // Before the tutorial is completed, a profile name that is still the device name or
        // "<unknown>" is replaced by the localized "MoW/YOU" entry.
        if (!ProfileManager.m_TutorialCompleted) {
            if (ProfileManager.m_PlayerName == SystemInfo.deviceName || ProfileManager.m_PlayerName == "<unknown>") {
                name = I2.Loc.ScriptLocalization.Get("MoW/YOU");
            }
        }

        if (PlayerNameLabel != null) {
            PlayerNameLabel.text = name;
        }
    }

    void RefreshOpponentName(string name) {
        if (OpponentNameLabel != null) {
            OpponentNameLabel.text = name;
        }
    }

    internal void ShowPlayerOfficerPortrait() {
        if (PlayerOfficerPortraits == null) {
            return;
        }

        for (int i = 0; i < PlayerOfficerPortraits.Count; i++) {
            var portraitImage = PlayerOfficerPortraits[i];
            if (portraitImage == null) {
                continue;
            }

            var identity = portraitImage.GetComponent<OfficerIdentity>();
            if (identity == null) {
                continue;
            }

            // Only the portrait whose OfficerIdentity matches the active officer stays active.
            // Images without an OfficerIdentity are left as they are.
            ToolKit.SetActive(portraitImage, identity.Officer == ProfileManager.PlayersActiveOfficer);
        }
    }

    internal void ShowOpponentOfficerPortrait(Officer.OfficerType officer) {
        if (OpponentOfficerPortraits == null) {
            return;
        }

        for (int i = 0; i < OpponentOfficerPortraits.Count; i++) {
            var portraitImage = OpponentOfficerPortraits[i];
            if (portraitImage == null) {
                continue;
            }

            var identity = portraitImage.GetComponent<OfficerIdentity>();
            if (identity == null) {
                continue;
            }

            ToolKit.SetActive(portraitImage, identity.Officer == officer);
        }
    }

    internal void RefreshPlayerHQHealth(int newAmount, int maxAmount) {
        if (PlayerHQHealthBar == null || PlayerHQHealthBarBackground == null) {
            return;
        }

        float healthFrameWidth = PlayerHQHealthBarBackground.sizeDelta.x;
        // Example: 30 of 120 health on a background 400 wide gives a bar 100 wide. Negative health
        // clamps to zero width.
        float fillAmount = (float)newAmount / (float)maxAmount;
        // Only change the width
        PlayerHQHealthBar.sizeDelta = new Vector2(Mathf.Max(0, healthFrameWidth * fillAmount), PlayerHQHealthBar.sizeDelta.y);
    }

    internal void RefreshOpponentHQHealth(int newAmount, int maxAmount) {
        if (OpponentHQHealthBar == null || OpponentHQHealthBarBackground == null) {
            return;
        }

        float healthFrameWidth = OpponentHQHealthBarBackground.sizeDelta.x;
        float fillAmount = (float)newAmount / (float)maxAmount;
        // Only change the width
        OpponentHQHealthBar.sizeDelta = new Vector2(Mathf.Max(0, healthFrameWidth * fillAmount), OpponentHQHealthBar.sizeDelta.y);
    }

    internal void RefreshLevels() {
        if (Squad.playerInstance == null) {
            return;
        }

        if (PlayerLevelLabel == null || OpponentLevelLabel == null) {
            return;
        }

        // In assassination missions the player label always shows the team 0 HQ level, and the
        // opponent label shows the bot boss level.
        if (!MatchManager.IsAssassinationMission) {
            RefreshLevelsByTeam(Squad.playerInstance.team);
        }
        else {
            if (Building_HQ.team0 != null) {
                PlayerLevelLabel.text = Building_HQ.team0.Level.ToString();
            }
            OpponentLevelLabel.text = BotAI.BossLevel.ToString();
        }
    }

    private void RefreshLevelsByTeam(int playerTeam) {
        // Team 0 reads the HQs directly, team 1 swaps them, and any other team changes neither
        // label.
        if (playerTeam == 0) {
            if (Building_HQ.team0 != null) {
                PlayerLevelLabel.text = Building_HQ.team0.Level.ToString();
            }
            if (Building_HQ.team1 != null) {
                OpponentLevelLabel.text = Building_HQ.team1.Level.ToString();
            }
        } else if (playerTeam == 1) {
            if (Building_HQ.team0 != null) {
                OpponentLevelLabel.text = Building_HQ.team0.Level.ToString();
            }
            if (Building_HQ.team1 != null) {
                PlayerLevelLabel.text = Building_HQ.team1.Level.ToString();
            }
        }
    }

    private void ShowTimerContent(bool visible) {
        ToolKit.SetActive(TimeLeftContent, visible);
        ToolKit.SetActive(TimerHeaderContent, visible);
    }

    private void ShowOfficerPortrait() {
        // The sprite is chosen only once a ProfileManager instance exists.
        if (ProfileManager.Instance == null) {
            return;
        }
        if (OfficerPortrait != null) {
            OfficerPortrait.sprite = OfficerManager.GetOfficerRenderSprite(ProfileManager.PlayersActiveOfficer);
        }
    }

    private void SetNMLOwnerIndicatorOrderByClientTeam() {
        if (Squad.playerInstance == null) {
            return;
        }

        if (FirstNMLSectionOwnerIndicator == null || SecondNMLSectionOwnerIndicator == null) {
            return;
        }

        // Team 0 keeps each indicator in its matching slot, while team 1 swaps the two slots.
        // Reparenting passes false, so each indicator keeps its local layout under the new slot.
        if (Squad.playerInstance.team == 0) {
            // Parents are compared first, so repeated enables skip needless reparenting.
            if (FirstNMLSectionOwnerIndicator.transform.parent != FirstNMLSectionPositionTransform) {
                FirstNMLSectionOwnerIndicator.transform.SetParent(FirstNMLSectionPositionTransform, false);
            }
            if (SecondNMLSectionOwnerIndicator.transform.parent != SecondNMLSectionPositionTransform) {
                SecondNMLSectionOwnerIndicator.transform.SetParent(SecondNMLSectionPositionTransform, false);
            }
        }
        if (Squad.playerInstance.team == 1) {
            if (FirstNMLSectionOwnerIndicator.transform.parent != SecondNMLSectionPositionTransform) {
                FirstNMLSectionOwnerIndicator.transform.SetParent(SecondNMLSectionPositionTransform, false);
            }
            if (SecondNMLSectionOwnerIndicator.transform.parent != FirstNMLSectionPositionTransform) {
                SecondNMLSectionOwnerIndicator.transform.SetParent(FirstNMLSectionPositionTransform, false);
            }
        }
    }

    internal void ShowCommandPointsBar(bool visible) {
        if (CommandPointsBarTransform != null) {
            ToolKit.SetActive(CommandPointsBarTransform.gameObject, visible);
        }
    }

    internal void ShowNMLOwnerIndicator(bool state) {
        ToolKit.SetActive(FirstNMLSectionOwnerIndicator, state);
        ToolKit.SetActive(SecondNMLSectionOwnerIndicator, state);
    }

    private void Update() {
        // Indicator visibility stays as last set during the result sequence and the first-time
        // tutorial; otherwise it is set every frame.
        if (MatchManager.instance == null || MatchManager.instance.resultSequence) {
            return;
        }

        if (TutorialManager.Instance.IsInFTUETutorial()) {
            return;
        }

        // Indicators are shown each frame except in assassination missions.
        ShowNMLOwnerIndicator(!MatchManager.IsAssassinationMission);
    }

    Vector3 ScreenToWorldPlane(Vector3 pos) {
        if (Squad.PlayerCamera == null) {
            // Without a player camera, every tap maps to the world origin.
            return Vector3.zero;
        }

        Vector3 result = Vector3.zero;
        // Casts against a horizontal plane through the origin. If the ray is parallel to the plane
        // or points away from it, the result stays at zero.
        Plane plane = new Plane(Vector3.up, Vector3.zero);
        Ray ray = Squad.PlayerCamera.ScreenPointToRay(pos);
        float distance = 0f;
        if (plane.Raycast(ray, out distance)) {
            result = ray.GetPoint(distance);
        }

        return result;
    }
}
