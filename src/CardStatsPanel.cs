/*
 * Shows a card's level, rarity, deploy cost and stat rows with next-level gains, renders a 3D
 * preview into a RawImage, and sends the upgrade request. Init (unit cards) and InitCommand
 * (command cards) look the card up and fill the shared level, rank, amount and stat fields through
 * InitUnitStats or InitCommandStats. Those spawn the preview under an offscreen camera and call
 * Refresh if the panel is active. Refresh, also run by OnEnable, sets labels and upgrade buttons
 * and rebuilds the rows in SetStats, which records improving stats in upgradedStats. UpgradeClick
 * passes those to the CardInfoUpgrade panel after the server reply.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PlayerUnitsModule;
using CharacterModule;
using CommandModule;
using BuildingModule;
using PlayerCommandsModule;
using P31RestKit;

public class CardStatsPanel : BaseWindow {

    /// <summary>
    /// Inspector entry giving the local pose of a squad type's preview model relative to the
    /// preview camera; looked up by GetPreviewConfig(SquadTypes).
    /// </summary>
    [System.Serializable]
    public class PreviewConfig {
        public CharacterManager.SquadTypes type;
        public Vector3 position;
        public Vector3 eulerRotation;
    }

    /// <summary>
    /// Same pose data as PreviewConfig but keyed by command type, used for building and
    /// reinforcement previews in InitCommandStats.
    /// </summary>
    [System.Serializable]
    public class CommandConfig {
        public CommandManager.CommandTypes type;
        public Vector3 position;
        public Vector3 eulerRotation;
    }

    /// <summary>
    /// Searched linearly by type; a type with no entry keeps the prefab's own local pose.
    /// </summary>
    public PreviewConfig[] previewConfig;
    public CommandConfig[] PreviewCommandConfig;
    public RectTransform CardLoc;

    [Header("Something")]
    public Button modelActivatorButton;
    public UpgradeCardButton enabledUpgrade;
    public UpgradeCardButton disabledUpgrade;
    public TextMeshProUGUI cardName;
    public TextMeshProUGUI descriptionLabel;
    public TextMeshProUGUI currentLevelLabel;
    public TextMeshProUGUI maxLevelLabel;
    public TextMeshProUGUI cardTypeLabel;
    public TextMeshProUGUI deployCost;
    public TextMeshProUGUI CurrentPortraitLevel;
    /// <summary>
    /// Taken from the spawned preview object; after that object is destroyed, Unity's overloaded
    /// null check makes this compare equal to null, so ActivateModelShootAnimation does nothing.
    /// </summary>
    private CardPreviewController modelAnimator;
    public Camera targetCamera;
    public RenderTexture targetRenderTexture;
    public RawImage targetTexture;


    public GridLayoutGroup statsGrid;
    public Slider AmountBar;
    public TextMeshProUGUI ProgressAmount;

    /// <summary>
    /// Set by Init for unit cards; UpgradeClick uses it, together with _currentUnitStat, to choose
    /// the unit upgrade request over the command one.
    /// </summary>
    private PlayerCard _playerUnit;
    private CharacterManager.SquadTypes _unitType;
    private CommandManager.CommandTypes _commandType;
    private PlayerCommand _playerCommand;
    private CommandStat _currentCommandStat;
    private CommandStat _nextCommandStat;
    private BuildingStat _currentBuildingStats;
    private BuildingStat _nextBuildingStats;
    private CharacterStat _currentUnitStat;
    private CharacterStat _nextUnitStat;
    private UpgradeData _nextUpgradeData;
    private CardCollectionItem _thisCardItem;

    /// <summary>
    /// Level, rank and owned amount of the shown card; filled by InitUnitStats or InitCommandStats
    /// and read by Refresh and UpgradeClick. ClearData zeroes level and rank but not the max level
    /// or amount.
    /// </summary>
    private int _cardLevel;
    private int _cardMaxLevel;
    private int _cardRank;
    private int _cardAmount;
    private string _cardName = "UNKNOWN";
    private int stackSize;
    private int howManyToSell;
    private List<StatsLabel> statLabels = new List<StatsLabel>();

    /// <summary>
    /// Maps a stat key to [current value, gain] for every stat that improves at the next level;
    /// rebuilt by SetStats and handed to the upgrade panel. ClearData does not reset it, only
    /// SetStats does.
    /// </summary>
    private Dictionary<string, List<int>> upgradedStats = new Dictionary<string, List<int>>();
    /// <summary>
    /// True while an upgrade request is in flight; back navigation is ignored until the reply
    /// arrives.
    /// </summary>
    private bool upgradeOngoing;
    private int defaultLayerNumber;

    private string cardID = string.Empty;

    /// <summary>
    /// Each row pairs a display label with a stat key.
    /// </summary>
    private string[,] InfrantryStats = {{"Damage", "damage"},
            {"Speed", "speed"},
            {"Health", "max_health"},
            {"Range", "range"},
            {"Healing", "healing_amount"},
            {"Movement", "movement_speed"}};

    private string[,] CommandStats = {{"Heal", "heal_amount"},
            {"Damage", "damage_of_agents"},
            {"Damage", "damage_over_time"},
            {"Speed", "movement_speed_multiplier"},
            {"Duration", "duration"},
            {"Radius", "radius"}};

    private string[,] BuildingStats = {{"Health", "max_health"},
            {"Damage", "damage"},
            {"Build time", "time_to_build"}
    };

    /// <summary>
    /// Static, so the panel to return to is shared and kept between openings; BackClicked navigates
    /// here.
    /// </summary>
    internal static GUIManager.Panel previousPanel = GUIManager.Panel.ArmyPanel;
    public GameObject UnitCardPrefab, CommandCardPrefab, UpgradeButton, UpgradeArrow, NextLabelObject, loadinIndicator, modelCanvas, modelViewer, statsLabelPrefab;
    /// <summary>
    /// The spawned 3D preview, parented under the preview camera; replaced on each Init and
    /// destroyed on disable.
    /// </summary>
    private GameObject _objToRender;

    /// <summary>
    /// Returns the first entry whose type matches, or null when none does.
    /// </summary>
    private PreviewConfig GetPreviewConfig(CharacterManager.SquadTypes type) {
        for (int i = 0; i < previewConfig.Length; i++) {
            if (previewConfig[i].type == type) {
                return previewConfig[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Command-type overload of the same first-match lookup; null when the type has no entry.
    /// </summary>
    private CommandConfig GetPreviewConfig(CommandManager.CommandTypes type) {
        for (int i = 0; i < PreviewCommandConfig.Length; i++) {
            if (PreviewCommandConfig[i].type == type) {
                return PreviewCommandConfig[i];
            }
        }
        return null;
    }

    private void Awake() {
        // Cached layer index used in the preview camera's culling mask in InitUnitStats.
        defaultLayerNumber = LayerMask.NameToLayer("Default");
    }
    private void OnEnable() {
        // Redraws from whatever card data is currently held, since OnDisable may have kept it when
        // leaving for the upgrade or error panel.
        Refresh();
    }
    private void OnMarkPlayerUnitsViewedResponse(string response) {
        // Static callback; invoked only when something has subscribed to it.
        if (PlayerUnitsManager.RefreshNewUnitsIndicator != null) {
            PlayerUnitsManager.RefreshNewUnitsIndicator();
        }
    }
    public void ActivateModelShootAnimation() {
        if (modelAnimator != null) {
            modelAnimator.PlayShootAnimation();
        }
    }
    private void OnDisable() {
        // Keeping the data here lets the panel come back with the same card after the upgrade or
        // error panel closes.
        if (GUIManager.CurrentPanel != GUIManager.Panel.CardInfoUpgrade && GUIManager.CurrentPanel != GUIManager.Panel.ErrorPanel) {//no refresh when going to upgrade panel
            ClearData();
        }
        // The preview is always destroyed and the model canvas hidden, even when the card data is
        // kept; Refresh shows the canvas again.
        if (_objToRender != null) {
            Destroy(_objToRender);
        }
        modelCanvas.SetActive(false);
    }
    #region Tutorial
    [Header("Tutorial")]
    public Button BackButton;
    public Button ConfirmationNoButton;
    public Button ConfirmationYesButton;
    internal void TutorialSetBackButtonInteractibilityState(bool state) {
        // These tutorial setters do nothing outside the tutorial, so normal play never changes
        // button states through them.
        if (TutorialManager.Instance == null || !TutorialManager.Instance.IsInTutorial()) {
            return;
        }
        // Writes only when the state differs, so repeated calls leave the button untouched.
        if (BackButton != null && BackButton.interactable != state) {
            BackButton.interactable = state;
        }
    }
    internal void TutorialSetSellButtonInteractibilityState(bool state) {
        if (TutorialManager.Instance == null || !TutorialManager.Instance.IsInTutorial()) {
            return;
        }
    }
    internal void TutorialSetUpgradeButtonInteractibilityState(bool state) {
        if (TutorialManager.Instance == null || !TutorialManager.Instance.IsInTutorial()) {
            return;
        }
        if (UpgradeButton == null) {
            return;
        }

        // UpgradeButton is a GameObject, so the Button component is fetched each time; a missing
        // component ends the call quietly.
        Button upgradeButton = UpgradeButton.GetComponent<Button>();
        if (upgradeButton == null) {
            return;
        }
        if (upgradeButton.interactable != state) {
            upgradeButton.interactable = state;
        }
    }
    #endregion
    internal void Init(string cardID) {
        // Unity's overloaded equality makes a destroyed panel compare equal to null, so calls
        // arriving after destruction stop here.
        if (this == null) {
            return;
        }
        // An unknown card id closes the panel through CloseForcefully instead of showing empty
        // data.
        _playerUnit = PlayerUnitsManager.GetPlayerCard(cardID);
        this.cardID = cardID;
        if (_playerUnit == null) {
            CloseForcefully();
            return;
        }
        if (_playerUnit) {
            InitUnitStats(_playerUnit.Type, _playerUnit.Level, CharacterManager.GetRank(_playerUnit.Type), cardID);
        }

        // Reads _thisCardItem, which InitUnitStats just set when UnitCardPrefab is assigned.
        if (AmountBar) {
            AmountBar.value = _thisCardItem.GetProgressFillAmount(_playerUnit);
        }

        if (ProgressAmount) {
            ProgressAmount.text = _thisCardItem.GetProgressAmountRatioString(_playerUnit);
        }
    }

    private void SetStats() {
        // Removes the previous rows back to front so indices stay valid, using DestroyImmediate so
        // the old rows leave the grid before new ones are added.
        for (int i = statLabels.Count - 1; i >= 0; i--) {
            DestroyImmediate(statLabels[i].gameObject);
            statLabels.RemoveAt(i);
        }
        upgradedStats.Clear();
        // Three layouts: character stats (unit cards, or reinforcement commands that show the
        // squad they summon), building stats, and plain command stats.
        if (_currentUnitStat != null || (_currentCommandStat != null && CommandManager.IsReinforcements(_currentCommandStat.CommandType))) {
            if (_currentCommandStat != null) {
                // The squad type and its level come from the command's own stats; a missing level
                // falls back to the command card's level, and the next level's stats give the
                // upgrade preview.
                CharacterManager.SquadTypes cloneType = _currentCommandStat.GetEnum<CharacterManager.SquadTypes>("reinforcements_squad_type", CharacterManager.SquadTypes.NONE);
                int cloneLevel = _currentCommandStat.GetInt("reinforcements_level", _currentCommandStat.Level);
                int cloneNextLevel = _nextCommandStat.GetInt("reinforcements_level", _nextCommandStat.Level);

                // This overwrites _currentUnitStat on a command card, which later makes Refresh
                // pick the unit description, and makes UpgradeClick check _playerUnit first.
                _currentUnitStat = CharacterManager.GetCharacterStats(cloneType, cloneLevel);
                _nextUnitStat = CharacterManager.GetCharacterStats(cloneType, cloneNextLevel);
            }
            // Only stats with a positive current value get a row, so stats the unit lacks are
            // skipped.
            Dictionary<string, string> stats = _currentUnitStat.GetStatNameList();
            foreach (KeyValuePair<string, string> kvp in stats) {
                float currentStat = _currentUnitStat.GetFloat(kvp.Key, 0);
                if (currentStat > 0) {
                    float nextStat = (_nextUnitStat == null ? 0 : _nextUnitStat.GetFloat(kvp.Key, 0));

                    // Each row is spawned under the grid, then given unit scale and z = 0 so it
                    // lies flat in the UI plane.
                    GameObject clone = Instantiate(statsLabelPrefab, statsGrid.transform);
                    StatsLabel statLabel = clone.GetComponent<StatsLabel>();
                    clone.transform.localScale = Vector3.one;
                    Vector3 vect = clone.transform.localPosition;
                    vect.z = 0;
                    clone.transform.localPosition = vect;

                    statLabel.statNow.text = currentStat.ToString();

                    // Drops are clamped to zero and shown as an empty next field. Example: damage
                    // 12 going to 15 gives delta 3, text "+3" and the highlight on; 15 going to 12
                    // gives an empty field and no highlight.
                    float delta = nextStat < currentStat ? 0 : nextStat - currentStat;
                    if (delta > 0 && delta < 1) {
                        statLabel.statNext.text = "+" + delta.ToString("0.##");
                    } else {
                        statLabel.statNext.text = delta == 0 ? string.Empty : "+" + delta.ToString("0.##");
                    }
                    statLabel.Highlight.SetActive(!string.IsNullOrEmpty(statLabel.statNext.text));

                    statLabel.statName.text = I2.Loc.ScriptLocalization.Get("MoW/" + kvp.Value);

                    // Stored as whole numbers, so a fractional gain truncates. Example: 1.2 going
                    // to 1.5 shows "+0.3" but records [1, 0]. Only the first occurrence of a key
                    // is kept.
                    if (delta > 0 && !upgradedStats.ContainsKey(kvp.Value)) {
                        upgradedStats.Add(kvp.Value, new List<int>() { (int)currentStat, (int)delta });
                    }
                    statLabels.Add(statLabel);
                }
            }
        } else if (_currentCommandStat.IsBuilding && _currentBuildingStats != null) {
            // Building rows read the building stats loaded in InitCommandStats for the current and
            // next level.
            Dictionary<string, string> stats = _currentBuildingStats.GetStatsNameList();
            foreach (KeyValuePair<string, string> kvp in stats) {
                float currentStat = _currentBuildingStats.GetFloat(kvp.Key, 0);
                if (currentStat > 0) {
                    float nextStat = _nextBuildingStats.GetFloat(kvp.Key, 0);

                    GameObject clone = Instantiate(statsLabelPrefab, statsGrid.transform);
                    clone.transform.localScale = Vector3.one;
                    Vector3 vect = clone.transform.localPosition;
                    vect.z = 0;
                    clone.transform.localPosition = vect;

                    StatsLabel statLabel = clone.GetComponent<StatsLabel>();
                    statLabel.statNow.text = currentStat.ToString();
                    statLabel.statName.text = I2.Loc.ScriptLocalization.Get("MoW/" + kvp.Value);

                    // As for units, a drop is clamped to zero and leaves the next field empty.
                    float delta = nextStat < currentStat ? 0 : nextStat - currentStat;
                    Debug.Log("Upgraded Stat " + kvp.Value + " DELTA " + delta);
                    if (delta > 0) {
                        // Fractions between 0 and 1 are shown as a percentage of the remainder.
                        // Example: 0.5 going to 0.6 gives delta 0.1, then 10, then 100 − 10 = 90,
                        // shown as "+90%".
                        if (currentStat > 0 && currentStat < 1) {
                            delta *= 100;
                            delta = 100 - delta;
                            statLabel.statNext.text = delta == 0 ? string.Empty : "+" + delta.ToString("0.##") + "%";
                            statLabel.Highlight.SetActive(!string.IsNullOrEmpty(statLabel.statNext.text));
                        } else {
                            statLabel.statNext.text = delta == 0 ? string.Empty : "+" + delta.ToString("0.##");
                            statLabel.Highlight.SetActive(!string.IsNullOrEmpty(statLabel.statNext.text));
                        }
                        // Unlike the other two layouts, building entries are keyed by the
                        // localized label text rather than the stat key.
                        if (delta > 0 && !upgradedStats.ContainsKey(statLabel.statName.text)) {
                            upgradedStats.Add(statLabel.statName.text, new List<int>() { (int)currentStat, (int)delta });
                        }
                    } else {
                        statLabel.statNext.text = string.Empty;
                    }
                    statLabels.Add(statLabel);
                }
            }
        } else {
            // Plain commands list their own stats; the next-level stats may be missing, in which
            // case every next value reads as 0.
            Dictionary<string, string> stats = _currentCommandStat.GetStatNameList();
            foreach (KeyValuePair<string, string> kvp in stats) {
                float currentStat = _currentCommandStat.GetFloat(kvp.Key, 0);

                if (currentStat > 0) {
                    Debug.Log("Key " + kvp.Key);
                    float nextStat = (_nextCommandStat == null ? 0 : _nextCommandStat.GetFloat(kvp.Key, 0));

                    GameObject clone = Instantiate(statsLabelPrefab, statsGrid.transform);
                    clone.transform.localScale = Vector3.one;
                    Vector3 vect = clone.transform.localPosition;
                    vect.z = 0;
                    clone.transform.localPosition = vect;
                    StatsLabel statLabel = clone.GetComponent<StatsLabel>();
                    // Here delta is the absolute difference, so a drop also produces a gain value.
                    float delta = nextStat < currentStat ? (currentStat - nextStat) : nextStat - currentStat;

                    // Fractions are shown as the remainder percentage. Example: 0.8 going to 0.7
                    // makes the current value 20 and delta about 10.
                    if (currentStat < 1) {
                        currentStat *= 100; currentStat = 100 - currentStat;
                        delta *= 100;
                    }

                    statLabel.statNow.text = currentStat.ToString();


                    // The sign test uses the possibly converted current value. Example: raw next
                    // 0.7 against converted 20 is negative, giving "+10%"; 10 going to 8 gives
                    // "+2%". Unity's Mathf.Sign(0) is 1, so equal values take the else branch with
                    // an empty field.
                    if (Mathf.Sign(nextStat - currentStat) < 0) {
                        statLabel.statNext.text = delta == 0 ? string.Empty : "+" + delta.ToString("0") + "%";
                        statLabel.Highlight.SetActive(!string.IsNullOrEmpty(statLabel.statNext.text));
                    } else {
                        // Small gains get two decimals; larger ones use the default float text.
                        // Example: 5 going to 7.5 shows "+2.5".
                        if (delta < 1) {
                            statLabel.statNext.text = delta == 0 ? string.Empty : "+" + delta.ToString("0.##");
                        } else {
                            statLabel.statNext.text = delta == 0 ? string.Empty : "+" + delta;
                        }
                        statLabel.Highlight.SetActive(!string.IsNullOrEmpty(statLabel.statNext.text));
                    }
                    statLabel.statName.text = I2.Loc.ScriptLocalization.Get("MoW/" + kvp.Value);

                    Debug.Log("Upgraded Stat " + kvp.Value + " from " + statLabel.statNow.text + " to " + statLabel.statNext.text);
                    // Records the converted value and the gain rounded to the nearest integer, so
                    // the example above stores [20, 10].
                    if (delta > 0 && !upgradedStats.ContainsKey(kvp.Value)) {
                        upgradedStats.Add(kvp.Value, new List<int>() { (int)currentStat, Mathf.RoundToInt(delta) });
                    }

                    statLabels.Add(statLabel);
                }
            }
        }
    }

    internal void InitCommand(string cardID) {
        if (this == null) {
            return;
        }
        // An unknown command id closes the panel instead of showing stale data.
        _playerCommand = PlayerCommandsManager.GetPlayerCommand(cardID);
        if (_playerCommand == null) {
            CloseForcefully();
            return;
        }
        // The viewer starts hidden; InitCommandStats shows it again only when a building or
        // reinforcement preview prefab is found.
        ToolKit.SetActive(modelViewer, false);
        this.cardID = cardID;
        InitCommandStats(_playerCommand.Type, _playerCommand.Level, CommandManager.GetRank(_playerCommand.Type), cardID);

        if (AmountBar) {
            AmountBar.value = _thisCardItem.GetProgressFillAmount(_playerCommand);
        }

        if (ProgressAmount) {
            ProgressAmount.text = _thisCardItem.GetProgressAmountRatioString(_playerCommand);
        }
    }
    internal void InitUnitStats(CharacterManager.SquadTypes type, int level, int rank, string id) {
        if (this == null) {
            return;
        }
        // A fresh card item is spawned under CardLoc on every call; ClearData destroys the one
        // held in _thisCardItem.
        if (UnitCardPrefab) {
            GameObject clone = Instantiate(UnitCardPrefab);
            clone.SetActive(true);
            _thisCardItem = clone.GetComponent<CardCollectionItem>();
            _thisCardItem.ShowUnit(id, null);
            _thisCardItem.ShowProgressBar(true);
            clone.transform.SetParent(CardLoc, false);
        }

        _unitType = type;
        _cardLevel = level;
        _cardRank = rank;
        if (_playerUnit != null) {
            _cardAmount = _playerUnit.Amount;
        } else {
            _cardAmount = 0;
        }

        _currentCommandStat = null;
        // Current and next level stats, the next upgrade cost and the max level feed Refresh and
        // SetStats; _currentCommandStat is nulled so SetStats picks the character layout.
        _currentUnitStat = CharacterManager.GetCharacterStats(_unitType, _cardLevel);
        _nextUnitStat = CharacterManager.GetCharacterStats(_unitType, _cardLevel + 1);
        _nextUpgradeData = CharacterManager.GetUpgradeStat(_unitType, _cardLevel + 1);
        _cardMaxLevel = CharacterManager.GetMaxLevel(_unitType);
        _cardName = CharacterManager.GetName(type);

        // Without stats for this level there is nothing to show, so the panel closes.
        if (_currentUnitStat == null) {
            CloseForcefully();
            return;
        }

        _playerCommand = null;

        int unitCount = 0;
        for (int i = 0; i < PlayerUnitsManager._playerunits.Count; i++) {
            var playerUnit = PlayerUnitsManager._playerunits[i];
            if (playerUnit.Type == type) {
                unitCount++;
            }
        }

        if (_objToRender != null) {
            DestroyImmediate(_objToRender);
        }
        // The preview prefab name is the enum name with its first five characters removed; a name
        // shorter than five characters would make Remove throw.
        string cardName = _unitType.ToString().Remove(0, 5);

        GameObject prefabToRender = Resources.Load<GameObject>("Characters/UIPreviews/" + cardName + "_UIPreview");
        if (prefabToRender != null) {
            ToolKit.SetActive(modelViewer, true);
            // The camera is created once when none is assigned. It stays disabled, so it renders
            // only when Update calls RTImage, and it draws into targetRenderTexture.
            if (targetCamera == null) {
                GameObject camHolder = new GameObject("UIPreviewCamera");
                targetCamera = camHolder.AddComponent<Camera>();
                targetCamera.clearFlags = CameraClearFlags.SolidColor;
                Debug.Log("defaultLayerNumber: " + defaultLayerNumber);
                // Culling mask covering the Default and Character layers, so only preview models
                // on those layers are drawn.
                targetCamera.cullingMask = 1 << defaultLayerNumber | 1 << LayerMask.NameToLayer("Character");
                targetCamera.farClipPlane = 18;
                targetCamera.allowHDR = false;
                targetCamera.allowMSAA = false;
                targetCamera.useOcclusionCulling = true;
                targetCamera.targetTexture = targetRenderTexture;
                targetCamera.enabled = false;
            }

            // Spawned as a child of the camera, so the configured position and rotation are
            // relative to the camera's view.
            _objToRender = Instantiate(prefabToRender, targetCamera.transform);
            if (_objToRender != null) {
                
                modelAnimator = _objToRender.GetComponent<CardPreviewController>();
                PreviewConfig preview = GetPreviewConfig(_unitType);
                if (preview != null) {
                    _objToRender.transform.localPosition = preview.position;
                    _objToRender.transform.localRotation = Quaternion.Euler(preview.eulerRotation.x, preview.eulerRotation.y, preview.eulerRotation.z);
                }
                _objToRender.transform.SetParent(targetCamera.transform);
            }
        } else {
            ToolKit.SetActive(modelViewer, false);
        }
        // An inactive panel skips the redraw here; OnEnable performs it when the panel is shown.
        if (this.gameObject != null) {
            if (this.gameObject.activeSelf) {
                Refresh();
            }
        }

    }
    /// <summary>
    /// Reused readback target, created once at the size of the camera's target texture on the first
    /// frame.
    /// </summary>
    private Texture2D renderTexture;
    private Texture2D RTImage(Camera cam) {
        // The Render Texture in RenderTexture.active is the one
        // that will be read by ReadPixels.
        var currentRT = RenderTexture.active;
        if (cam == null) {
            return null;
        }
        // ReadPixels copies from RenderTexture.active, so the camera's target is made active
        // before rendering.
        RenderTexture.active = cam.targetTexture;

        // Render the camera's view.
        cam.Render();

        if (cam.targetTexture != null) {
            // Created only once; a later change in the target texture's size is not picked up.
            if (renderTexture == null) {
                renderTexture = new Texture2D(cam.targetTexture.width, cam.targetTexture.height);
            }

            // Read pixels from the current Render Texture
            renderTexture.ReadPixels(
            new Rect(
            0f,
            0f,
            cam.targetTexture.width,
            cam.targetTexture.height
            ),
            0,
            0
         );
            // Apply uploads the copied pixels so the RawImage shows the new frame.
            renderTexture.Apply();
            // Restore previously active render texture
            RenderTexture.active = currentRT;

            Destroy(currentRT);
            return renderTexture;
        }
        return null;
    }

    private void Update() {
        // Runs every frame while enabled, rendering the preview camera and handing the copied
        // texture to the RawImage; a null camera leaves the RawImage with no texture.
        if (targetTexture != null) {
            targetTexture.texture = RTImage(targetCamera);
        }
    }

    private void ClearData() {
        _playerUnit = null;
        _playerCommand = null;
        _currentUnitStat = null;
        _currentCommandStat = null;
        _nextUpgradeData = null;
        _currentBuildingStats = null;
        _nextBuildingStats = null;

        _unitType = CharacterManager.SquadTypes.NONE;
        _commandType = CommandManager.CommandTypes.NONE;
        _cardLevel = 0;
        _cardRank = 0;

        // Destroys the spawned card item and all stat rows; the next InitUnitStats or
        // InitCommandStats spawns fresh ones.
        if (_thisCardItem && _thisCardItem.gameObject) {
            Destroy(_thisCardItem.gameObject);
        }
        for (int i = statLabels.Count - 1; i >= 0; i--) {
            DestroyImmediate(statLabels[i].gameObject);
            statLabels.RemoveAt(i);
        }
    }

    public void UpgradeClick() {
        // At max level the click does nothing; Refresh also hides both upgrade buttons in that
        // case.
        if (_cardLevel >= _cardMaxLevel) {
            return;
        }
        // Shows the loading indicator when one exists, otherwise blocks repeated clicks by
        // disabling the upgrade button until the reply arrives.
        if (loadinIndicator != null) {
            loadinIndicator.SetActive(true);
        } else {
            UpgradeButton.GetComponent<Button>().interactable = false;
        }

        if (_playerUnit == null && _playerCommand == null) {
            return;
        }

        if (GUIManager.instance == null || GUIManager.instance.cardInfoUpgradePanel == null) {
            return;
        }

        // Set before the request so SendBackButtonClick and BackClicked ignore back presses until
        // the callback clears it.
        upgradeOngoing = true;

        // A unit upgrade needs both the unit stats and the player card; any other case goes
        // through the command branch with _playerCommand.
        if (_currentUnitStat != null && _playerUnit != null) {

            PlayerUnitsModuleRequests.UpgradeCard(NetworkRequestManager.Instance, _playerUnit.Id, reply => {
                upgradeOngoing = false;
                if (loadinIndicator != null) {
                    loadinIndicator.SetActive(false);
                } else {
                    UpgradeButton.GetComponent<Button>().interactable = true;
                }
                if (reply != null) {
                    // The reply may carry the updated card list and gold total; each is applied
                    // only when its field is present, and the battle deck is reloaded after the
                    // cards.
                    JSONObject json = new JSONObject(reply);
                    if (json.HasField("cards")) {
                        PlayerUnitsManager.LoadPlayerUnitsFromJSON(json.GetField("cards"));
                        PlayerUnitsManager.LoadPlayerBattleDeck();
                    }
                    if (json.HasField("gold")) {
                        ProfileManager.m_PlayerGold = json.GetInt("gold");
                    }

                    CardInfoUpgrade panel = GUIManager.instance.cardInfoUpgradePanel.GetComponent<CardInfoUpgrade>();
                    // During the tutorial step that waits for this button, the step is marked
                    // done, saved, and the tutorial moves on to wait for the card collection menu.
                    if (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial()) {
                        if (TutorialManager.Instance.IsWaitingForUpgradeButtonPress) {
                            TutorialManager.Instance.IsWaitingForUpgradeButtonPress = false;
                            AnalyticsEventSender.SendTutorialStepEvent("Card info upgrade tapped", 17, AnalyticsEventSender.Step.VisitCardCollectionMenu);
                            ProfileManager.m_TutorialUnitUpgradedCompleted = true;
                            ProfileManager.Instance.SavePlayer();
                            TutorialManager.Instance.IsWaitingForCardCollectionMenu = true;
                        }
                    }

                    // The upgrade panel is opened before ClearData runs, and receives the card id,
                    // rank and the stat gains SetStats recorded for this card.
                    GUIManager.instance.ChangeTo(GUIManager.Panel.CardInfoUpgrade);
                    panel.InitPlayerUnit(cardID, _cardRank, upgradedStats);
                    ClearData();
                }
            });
        } else {
            // Command cards use the same upgrade request with the command's id, and their reply
            // updates the command list instead of the unit list.
            PlayerUnitsModuleRequests.UpgradeCard(NetworkRequestManager.Instance, _playerCommand.Id, reply => {
                upgradeOngoing = false;

                if (loadinIndicator != null) {
                    loadinIndicator.SetActive(false);
                } else {
                    UpgradeButton.GetComponent<Button>().interactable = true;
                }

                JSONObject json = new JSONObject(reply);
                if (json.HasField("cards")) {
                    PlayerCommandsManager.LoadPlayerCommandsFromJSON(json.GetField("cards"));
                    PlayerUnitsManager.LoadPlayerBattleDeck();
                }
                if (json.HasField("gold")) {
                    ProfileManager.m_PlayerGold = json.GetInt("gold");
                }
                CardInfoUpgrade panel = GUIManager.instance.cardInfoUpgradePanel.GetComponent<CardInfoUpgrade>();

                GUIManager.instance.ChangeTo(GUIManager.Panel.CardInfoUpgrade);
                panel.InitPlayerCommand(_playerCommand.Id, _cardRank, upgradedStats);
                ClearData();
            });
        }
    }

    /// <summary>
    /// Groups the material icon and the material and currency cost labels for an upgrade.
    /// </summary>
    [System.Serializable]
    public class UpgradeCostInfo {
        public Image upgradeMaterial;
        public TextMeshProUGUI materialCostLabel;
        public TextMeshProUGUI currencyCostLabel;
    }

    public UpgradeCostInfo upgradeCostInfo;

    internal void InitCommandStats(CommandManager.CommandTypes type, int level, int rank, string id) {
        if (this == null) {
            return;
        }
        if (UnitCardPrefab) {
            GameObject clone = Instantiate(CommandCardPrefab);
            clone.SetActive(true);
            _thisCardItem = clone.GetComponent<CardCollectionItem>();
            _thisCardItem.ShowCommand(id, null);
            _thisCardItem.ShowProgressBar(true);
            clone.transform.SetParent(CardLoc, false);
        }

        _commandType = type;
        _cardLevel = level;
        _cardRank = rank;
        if (_playerCommand != null) {
            _cardAmount = _playerCommand.Amount;
        } else {
            _cardAmount = 0;
        }

        _currentUnitStat = null;
        // Mirrors InitUnitStats for commands; _currentUnitStat is nulled so SetStats picks a
        // command layout, unless the command is reinforcements.
        _currentCommandStat = CommandManager.GetCommandStats(type, _cardLevel);
        _nextCommandStat = CommandManager.GetCommandStats(type, _cardLevel + 1);
        _nextUpgradeData = CharacterManager.GetUpgradeStat(type, _cardLevel + 1);
        _cardMaxLevel = CommandManager.GetMaxLevel(_commandType);
        if (_currentCommandStat == null) {
            CloseForcefully();
            return;
        }

        int unitCount = 0;
        for (int i = 0; i < PlayerCommandsManager._playercommands.Count; i++) {
            var playerUnit = PlayerCommandsManager._playercommands[i];
            if (playerUnit.Type == type) {
                unitCount++;
            }
        }

        // For buildings, the command name with spaces removed is the key into the building stats
        // for this and the next level.
        if (_currentCommandStat.IsBuilding) {
            string cloneName = _currentCommandStat.Name.Replace(" ", string.Empty);
            _currentBuildingStats = BuildingManager.GetBuildingStats(cloneName, _cardLevel);
            _nextBuildingStats = BuildingManager.GetBuildingStats(cloneName, _cardLevel + 1);
        }

        // The card title is the localized name stored under the command type.
        string name = I2.Loc.ScriptLocalization.Get("Cards/" + _currentCommandStat.CommandType);
        _cardName = name;


        if (_objToRender != null) {
            DestroyImmediate(_objToRender);
        }

        // Only buildings and reinforcements have a 3D preview; every other command keeps the
        // viewer hidden.
        if (_currentCommandStat.IsBuilding || CommandManager.IsReinforcements(_commandType)) {

            string cardName = _commandType.ToString();
            // The prefab name is the enum name with its first eight characters removed.
            cardName = _commandType.ToString().Remove(0, 8);
            GameObject prefabToRender = Resources.Load<GameObject>("CommandAgents/UIPreviews/" + cardName + "_UIPreview");
            if (prefabToRender != null) {
                modelViewer.SetActive(true);
                if (targetCamera == null) {
                    GameObject camHolder = new GameObject("UIPreviewCamera");
                    targetCamera = camHolder.AddComponent<Camera>();
                    targetCamera.clearFlags = CameraClearFlags.SolidColor;
                    targetCamera.targetTexture = targetRenderTexture;
                    targetCamera.enabled = false;
                }
                if (targetCamera != null) {
                    _objToRender = Instantiate(prefabToRender, targetCamera.transform);
                }
                if (_objToRender != null) {

                    modelAnimator = _objToRender.GetComponent<CardPreviewController>();
                    CommandConfig preview = GetPreviewConfig(_commandType);
                    if (preview != null) {
                        _objToRender.transform.localPosition = preview.position;
                        _objToRender.transform.localRotation = Quaternion.Euler(preview.eulerRotation.x, preview.eulerRotation.y, preview.eulerRotation.z);
                    }
                    _objToRender.transform.SetParent(targetCamera.transform);
                }
            } else {
                ToolKit.SetActive(modelViewer, false);
            }

        } else {
            ToolKit.SetActive(modelViewer, false);
        }
        if (this.gameObject != null) {
            if (this.gameObject.activeSelf) {
                Refresh();
            }
        }
    }

    private void CloseForcefully() {
        // When this panel is the current one, normal back navigation is used; otherwise the object
        // is just deactivated.
        if (GUIManager.CurrentPanel == GUIManager.Panel.CardStatsPanel) {
            BackClicked();
        } else {
            if (this.gameObject != null) {
                this.gameObject.SetActive(false);
            }
        }
    }
    public override void SendBackButtonClick() {
        // Hardware or system back presses are ignored while an upgrade request is pending.
        if (!upgradeOngoing) {
            BackClicked();
        }
    }

    public void BackClicked() {
        if (GUIManager.instance != null && !upgradeOngoing) {
            GUIManager.instance.ChangeTo(previousPanel); // it could've been accessed from different panels
        }
    }

    void ShowCardSoldWindow() {
    }

    void Refresh() {
        modelCanvas.SetActive(true);

        if (cardName != null) {
            cardName.text = _cardName.ToUpper();
        }

        if (enabledUpgrade == null || disabledUpgrade == null) {
            return;
        }

        // Upgrading needs both enough copies and enough gold. Example: 8 owned against 10 required
        // shows the disabled button, whatever the gold; the arrow shows whenever the copies
        // suffice.
        if (_cardLevel < _cardMaxLevel && _nextUpgradeData != null) {
            bool isCardAmountEnough = _cardAmount >= _nextUpgradeData.AmountRequired;
            bool isGoldAmountEnough = ProfileManager.m_PlayerGold >= _nextUpgradeData.GoldCost;

            if (isCardAmountEnough && isGoldAmountEnough) {
                ToolKit.SetActive(enabledUpgrade, true);
                ToolKit.SetActive(disabledUpgrade, false);
            } else {
                ToolKit.SetActive(enabledUpgrade, false);
                ToolKit.SetActive(disabledUpgrade, true);
            }
            ToolKit.SetActive(UpgradeArrow, _cardAmount >= _nextUpgradeData.AmountRequired);

            enabledUpgrade.Init(_nextUpgradeData.GoldCost);
            disabledUpgrade.Init(_nextUpgradeData.GoldCost);

        } else if (_cardLevel >= _cardMaxLevel) {
            // At max level both buttons and the next-level label are hidden.
            ToolKit.SetActive(enabledUpgrade, false);
            ToolKit.SetActive(disabledUpgrade, false);
            ToolKit.SetActive(NextLabelObject, false);
        } else {
            // Below max level but with no upgrade data, the disabled button is shown.
            ToolKit.SetActive(enabledUpgrade, false);
            ToolKit.SetActive(disabledUpgrade, true);
        }

        if (currentLevelLabel != null) {
            currentLevelLabel.text = _cardLevel + "";
        }
        if (CurrentPortraitLevel != null) {
            CurrentPortraitLevel.text = string.Format("Level {0}", _cardLevel);
        }
        if (maxLevelLabel != null) {
            maxLevelLabel.text = _cardMaxLevel + "";
        }

        if (cardTypeLabel != null) {
            // Rarity text is set only for ranks inside the rarity name table, while the rank color
            // is applied in every case.
            if (_cardRank < CharacterManager.RARITY_NAMES.Length) {
                cardTypeLabel.text = CharacterManager.GetRarity(_cardRank);
            }
            cardTypeLabel.color = ColorManager.Instance.GetRankColor(_cardRank);
        }

        if (descriptionLabel != null) {
            // Unit description wins whenever unit stats are held, including the case where both
            // unit and command stats are set.
            if (_currentUnitStat != null && _currentCommandStat != null) {
                descriptionLabel.text = CharacterManager.GetDescription(_unitType);
            } else if (_currentUnitStat != null) {
                descriptionLabel.text = CharacterManager.GetDescription(_unitType);
            } else if (_currentCommandStat != null) {
                descriptionLabel.text = CommandManager.GetDescription(_commandType);
            }
        }

        SetStats();

        if (deployCost != null) {
            if (_currentUnitStat != null || _currentCommandStat != null) {
                // Command cards show the command's deploy cost; unit cards ask CharacterManager
                // for the squad type's cost.
                deployCost.text = _currentCommandStat != null ? _currentCommandStat.DeployCost.ToString() : CharacterManager.GetDeployCost(_unitType).ToString();
            }
        }

    }
    private Sprite GetDeployCostSprite() {
        Sprite sprite = null;
        // Command cards use the bullets icon and unit cards the manpower icon; null when the
        // sprite is not found.
        if (_playerCommand != null) {
            sprite = SpriteManager.Instance.GetSprite("UI_BulletsIcon");
        } else {
            sprite = SpriteManager.Instance.GetSprite("ManPowerIcon");
        }

        if (!sprite) {
            return null;
        }

        return sprite;
    }
}
