/*
 * Draws a screen-space health bar and badge that follow a world target with health. Start sets up
 * the badge from the target's type: a boss skull or a level, plus the team color. Each LateUpdate
 * destroys the bar once the target is dead, runs the auto-hide countdown, and places the bar above
 * the target or its squad leader. It then passes the current health percentage to UpdateBar.
 * UpdateBar reacts only to a changed fill: it shows the bar and restarts a five-second countdown,
 * so the bar hides after health has stayed the same that long. ShowBar and HideBar switch between
 * the bar and the no-bar badge, and toggle the rank stars.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HealthBar : NGBehaviour
{
    #region Inspector

    public Image healthBar;
    public Image emptyBar;
    /// <summary>
    /// Base color remembered by SetColor so that SetHighlight can blend away from it and back.
    /// </summary>
    Color _standardColor;
    public Image typeSprite;
    public Image SkullSprite;
    public Image SkullSpriteNoBar;
    public CardStars stars;
    public UnityEngine.UI.Text playerName;
    public TMPro.TextMeshProUGUI levelText; //Level Text with Green background
    public TMPro.TextMeshProUGUI levelTextNoBar; //Level Text with Red background
    public Image badgeBackground;       //background of badge when healthbar if visible
    public Image badgeBackgroundNoBar;  //background of badge when healthbar if not visible

    public bool destroy;
    public BuildingIndicator buildingIndicator;
    #endregion

    #region Members

    /// <summary>
    /// Assigned from code after instantiation rather than in the inspector.
    /// </summary>
    [NonSerialized]
    public Transform    target;
    [NonSerialized]
    public IHealth      targetHealth;
    bool                selected;
    /// <summary>
    /// Seconds left before auto-hide, counted in unscaled time and reset to 5 whenever the fill
    /// changes.
    /// </summary>
    float               _displayTime = 5.0f;

    #endregion

    public bool bAutoHide = true;
    public bool healthBarEnabledAtAllTime;
    public bool rankEnabledAtAllTime;

    RectTransform _cachedRectTransform;
    public GameObject NmlIndic;

    /// <summary>
    /// Turning auto-hide off shows the bar at once; turning it back on does not hide it until the
    /// countdown runs out.
    /// </summary>
    public void SetAutoHide(bool b)
    {
        bAutoHide = b;

        if (!b)
        {
            ShowBar();
        }
    }

    #region Unity
    void Awake()
    {
        _cachedRectTransform = transform as RectTransform;

        // The no-man's-land indicator starts hidden until ShowNmlIndic turns it on.
        if (NmlIndic)
            NmlIndic.SetActive(false);
    }

    void Start()
    {
        if (healthBar != null)
            healthBar.fillAmount = 1.0f;


        Character currentChar = targetHealth as Character;
        Building currentBuilding = targetHealth as Building;

        if (currentChar != null)
        {
            SetCharacterHealthBar(targetHealth);
        }

        else if (currentBuilding != null)
        {
            SetBuildingHealthBar(currentBuilding);
        }
    }

    private void SetBuildingHealthBar(Building ownerBuilding)
    {
        if (ownerBuilding != null)
        {
            SetBadgeColor(ownerBuilding.team);
        }
    }

    private void SetCharacterHealthBar(IHealth targetHealth)
    {
        var squad = targetHealth as Squad;
        if (squad != null)
        {
            selected = squad.isSelected;
            UpdateBarAlpha(selected);
        }

        var character = targetHealth as Character;
        if (character == null)
        {
            return;
        }

        // Bosses never auto-hide and show a skull in place of the level number.
        if (character.isBoss)
        {
            bAutoHide = false;
            SetBadgeSkullTarget();
        }
        else
        {
            //SET CHARACTER BADGE LEVEL
            SetBadgeLevel(character.characterLevel);
        }

        //SET CHARACTER BADGE COLOR
        SetBadgeColor(character.team);       
    }

    /// <summary>
    /// Swaps both badge variants from the level text to the skull.
    /// </summary>
    internal void SetBadgeSkullTarget()
    {
        ToolKit.SetActive(levelText, false);
        ToolKit.SetActive(levelTextNoBar, false);

        ToolKit.SetActive(SkullSprite, true);
        ToolKit.SetActive(SkullSpriteNoBar, true);
    }

    internal void SetBadgeLevel(int level)
    {
        if (levelText)
        {
            levelText.SetText(level.ToString());
        }

        if (levelTextNoBar)
        {
            levelTextNoBar.SetText(level.ToString());
        }
    }

    /// <summary>
    /// Both badge variants get the same team color, so switching between them keeps the color.
    /// </summary>
    internal void SetBadgeColor(int targetTeam)
    {
        Color targetColor = MatchManager.GetTeamColor(targetTeam);

        if(badgeBackground != null)
        {
            badgeBackground.color = targetColor;
        }

        if(badgeBackgroundNoBar != null)
        {
            badgeBackgroundNoBar.color = targetColor;
        }
    }

    void LateUpdate()
    {
        if (targetHealth != null)
        {
            // A dead target destroys this bar's own object, and the return skips positioning it on
            // the same frame.
            if (!targetHealth.isAlive)
            {
                GameObject.Destroy(cachedGameObject);
                return;
            }
        }

        // timeout drawing
        if (bAutoHide)
        {
            // Unscaled time keeps the countdown running while the game's time scale is slowed or
            // stopped.
            _displayTime -= Time.unscaledDeltaTime;
            // Hiding happens only when the bar is still active, so HideBar is not repeated every
            // frame.
            if (_displayTime < 0.0f && healthBar.gameObject.activeSelf)
            {
                HideBar(false);
            }
        }

        // recalculate bar position
        var squad = targetHealth as Squad;

        if (target)
        {
            Vector3 targetPos = target.position;
            if (squad)
            {
                // Squads are tracked by their leader's position; a squad with no leader puts the
                // bar at the world origin.
                targetPos = !squad.leaderCharacter
                    ? Vector3.zero : squad.leaderCharacter.cachedTransform.position;
            }

            Vector3 pos = ToolKit.GetPositionOnScreenWithWantedCamera(targetPos, Squad.PlayerCamera);
            Vector3 WorldPos = ToolKit.GetPositionOnScreen(targetPos);

            // At full health the bar sits 80 units above the target; when damaged it also shifts
            // left by its own width, so with a width of 100 and a screen x of 500 it lands at x
            // 400.
            if (targetHealth == null || targetHealth.healthPercentage >= 1.0f)
                cachedTransform.localPosition = new Vector3(pos.x, pos.y + 80.0f, 0.0f);
            else
                cachedTransform.localPosition = new Vector3(pos.x - _cachedRectTransform.sizeDelta.x, pos.y + 80.0f, 0.0f);
        }

        if (targetHealth != null)
            UpdateBar(targetHealth.healthPercentage);

        if (squad == null) return;

        // The child images are only recolored when the squad's selection state changes.
        if (squad.isSelected == selected) return;

        selected = squad.isSelected;
        UpdateBarAlpha(selected);
    }

    /// <summary>
    /// Touches every child Image except those named SquadBackground or Background, keeping each
    /// one's RGB values.
    /// </summary>
    private void UpdateBarAlpha(bool isSelected)
    {
        var images = GetComponentsInChildren<Image>();
        foreach (var item in images)
        {
            if (item.name != "SquadBackground" && item.name != "Background")
            {
                var prevCol = item.color;
                item.color = new Color(prevCol.r, prevCol.g, prevCol.b, isSelected ? 1 : 1);
            }
        }
    }

    // used by GUIShortcutSquad
    public void UpdateBar(float fValue)
    {
        if (healthBar == null)
            return;

        // Unchanged health returns here without resetting the countdown, which is what lets a
        // stable bar auto-hide.
        if (healthBar.fillAmount == fValue)
            return;

        healthBar.fillAmount = fValue;

        ShowBar();

        _displayTime = 5.0f;
    }

    public void ShowBar()
    {
        var building = targetHealth as Building;
        // A building that is not visible stays hidden unless it is the HQ.
        if (building && !building.isVisible && !building.IsHq)
        {
            return;
        }
        Show(healthBar, true);
        Show(emptyBar, true);

        if (stars != null)
        {
            foreach (var v in stars.starSprites)
            {
                if (v != null)
                    v.enabled = true;
            }
        }
    }

    /// <summary>
    /// Besides toggling the given image, every call hides the no-bar badge; HideBar re-shows that
    /// badge afterwards.
    /// </summary>
    void Show(Image bar, bool status)
    {
        if (bar == null)
        {
            return;
        }

        if (bar.gameObject.activeSelf != status)
        {
            bar.gameObject.SetActive(status);
        }


        if (badgeBackgroundNoBar != null && badgeBackgroundNoBar.gameObject != null && badgeBackgroundNoBar.gameObject.activeSelf)
        {
            badgeBackgroundNoBar.gameObject.SetActive(false);
        }

    }

    public void HideBar(bool HideBadge = false)
    {

        // A bar enabled at all times ignores hide requests, including the auto-hide countdown.
        if (healthBarEnabledAtAllTime)
            return;

        Show(healthBar, false);
        Show(emptyBar, false);

        // Reached after Show has hidden the no-bar badge; it is shown again unless the caller
        // asked to hide the badge too.
        if (badgeBackgroundNoBar != null && badgeBackgroundNoBar.gameObject != null && badgeBackgroundNoBar.gameObject.activeSelf == false && !HideBadge)
            badgeBackgroundNoBar.gameObject.SetActive(true);

        // With rankEnabledAtAllTime the stars stay visible after the bar is hidden.
        if (rankEnabledAtAllTime)
            return;

        if (stars != null)
        {
            foreach (var v in stars.starSprites)
            {
                if (v != null)
                    v.enabled = false;
            }
        }
    }

    public void SetColor(Color color)
    {
        _standardColor = color;
        if (healthBar != null)
            healthBar.color = color;
    }

    public void SetHighlight(Color c, float value)
    {
        value = Mathf.Clamp01(value);
        if (healthBar == null)
            return;

        // The clamped value blends from the standard color to c: 0 gives the standard color, 1
        // gives c, and 0.5 gives the midpoint.
        healthBar.color = Color32.Lerp(_standardColor, c, value);
    }
#endregion

    #region Actions
    public void OnClick()
    {
        var squad = targetHealth as Squad;
        // Only squads on the player's team can be selected by clicking their bar.
        if (squad && squad.team == Squad.playerInstance.team)
        {
            squad.SetSelected(true);
        }
    }

    public void AddTutorialComponents(bool player)
    {
        var desc = new TutorialElementDescriptor();
        // A true argument tags this bar as the ENEMY element, and false tags it as FRIEND.
        desc.element = player ? eHLElement.ENEMY : eHLElement.FRIEND;
        TutorialElement comp = gameObject.AddComponent<TutorialElement>();
        comp.descriptor = desc;
    }
    #endregion

    public void SetCharacterType(CharacterModule.CharacterManager.CharacterTypes type)
    {
        if (!typeSprite)
            return;
    }

    public void SetStars(int count)
    {
        if (stars == null)
            return;

        // The star row is activated before being filled, in case it starts hidden.
        stars.gameObject.SetActive(true);
        stars.SetStars(count, 7, false);
    }

    /// <summary>
    /// Returns quietly when there is no match, target, indicator or indicator script; otherwise it
    /// updates the section number before toggling visibility.
    /// </summary>
    public void ShowNmlIndic(bool val)
    {
        if (MatchManager.instance == null)
            return;
        if (targetHealth == null)
            return;

        if (NmlIndic == null)
            return;
        var script = NmlIndic.GetComponent<NoMansLandIndic>();
        if (script == null)
            return;

        script.RelativeCaptureAreaNumber
            = MatchManager.instance.GetOccupiedNoMansLandSection(targetHealth);
        NmlIndic.SetActive(val);
    }

    public bool IsNmlIndicatorActive()
    {
        return NmlIndic && NmlIndic.activeSelf;
    }


    /// <summary>
    /// These two methods touch only the no-bar badge and require it to be assigned.
    /// </summary>
    public void HideBadge()
    {
        badgeBackgroundNoBar.gameObject.SetActive(false);
    }

    public void ShowBadge()
    {
        badgeBackgroundNoBar.gameObject.SetActive(true);
    }
}
