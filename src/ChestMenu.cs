/*
 * Drives the chest selection screen: it shows the name, price, unlock buttons and navigation
 * arrows for whichever ChestItem is held in the static ChestItem.m_SelectedItem. When the menu is
 * enabled, PopulateGrid pairs chest config entries with the scene's chest objects. Dragging, item
 * changes and free or daily chest events then change the selection and call Refresh, which
 * reconfigures the UI for the selected chest's currency. Company chests query the server and
 * finish their setup in CompanyChestProgressCallback. Several tutorial entry points scroll the
 * carousel and lock input while the tutorial is running.
 */
using System;
using System.Collections.Generic;

using I2.Loc;

using MadLevelManager;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using P31RestKit;

using TMPro;
using ChatModule;

public partial class ChestMenu : BaseWindow
{
    [Header("Chest Information")]
    public TextMeshProUGUI m_ItemNameLabel;

    /// <summary>
    /// Chest counter indicator. Refresh refreshes it for every chest, including once more after the
    /// per-currency switch.
    /// </summary>
    public FreeChestIndicator m_availableChestAmount;

    [Header("Non free chests button info")]
    public TextMeshProUGUI m_ChestCostLabel;
    public Image m_ChestCurrencySprite;
    public TextMeshProUGUI m_ChestCostLabelLocked;
    public Image m_ChestCurrencySpriteLocked;
    public Button m_ChestUnlockButton;

    /// <summary>
    /// Colours exposed to the inspector. Nothing in this class reads them.
    /// </summary>
    public Color m_OpenAvailableColor;
    public Color m_OpenUnavailableColor;

    [Header("Free chests button info")]
    public Button m_FreeChestUnlockButton;
    public TextMeshProUGUI m_CurrentFreeChestAmountAvailable;
 
    [Header("Chest scrolling")]
    public ScrollDragHandler ChestScrollDragHandler;
    public ChestScroll ChestScroll;

    [Header("Navigation")]
    public FreeChestIndicator LeftArrowIndicator;
    public FreeChestIndicator RightArrowIndicator;

    [Header("Tutorial")]
    public TutorialUIChestMenu TutorialInstance;

    /// <summary>
    /// Filled by PopulateGrid with the chest objects that received config data, in the order the
    /// config was enumerated.
    /// </summary>
    private List<ChestItem> Chests = new List<ChestItem>();

    /// <summary>
    /// Starts as true, so the company chest counts as already claimed until a server response for
    /// this player says otherwise.
    /// </summary>
    private bool _hasClaimed = true;
    private string endtime;
    private List<string> contributorsIds = new List<string>();
    internal static ChestMenu Instance { get; private set; }

    private int _tier3WinReq;
    private int _tier2WinReq;
    private int _tier1WinReq;
    private int _playerWinReq;
    private int _playerCurrentWins;
    /// <summary>
    /// Tier win thresholds in order tier1, tier2, tier3. The company chest callback rebuilds this
    /// list and counts how many thresholds have been reached.
    /// </summary>
    private List<int> _chestWinRequirements = new List<int>();
    private int _wins;
    public GameObject TutorialLockButton, LeftArrow, RightArrow, m_FreeLockedChestButton, m_DailyLockedChestBUtton, m_CurrentFreeChestAmountObject;
    public Button m_LockedChestButton;


    void Start()
    {
        Subscribe();
    }

    /// <summary>
    /// Maps the dragged chest type to a fixed slot in ChestVisualObjects.Chests (FREE 0, NORMAL 1,
    /// PREMIUM 2, DAILY 3), so that list must hold at least four chests in that order. The tutorial
    /// lock button shows only on the free and daily slots while a tutorial is active.
    /// </summary>
    public void RefreshOnDrag(ScrollDragHandler.ChestType type)
    {
        switch (type)
        {
            case ScrollDragHandler.ChestType.FREE:

                    ChestItem.m_SelectedItem = ChestVisualObjects.instance.Chests[0];

                ToolKit.SetActive(TutorialLockButton, (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial()));

                break;

            case ScrollDragHandler.ChestType.NORMAL:

                ChestItem.m_SelectedItem = ChestVisualObjects.instance.Chests[1];

                ToolKit.SetActive(TutorialLockButton, false);

                break;

            case ScrollDragHandler.ChestType.PREMIUM:

                ChestItem.m_SelectedItem = ChestVisualObjects.instance.Chests[2];

                ToolKit.SetActive(TutorialLockButton, false);

                break;

            case ScrollDragHandler.ChestType.DAILY:

                ChestItem.m_SelectedItem = ChestVisualObjects.instance.Chests[3];

                ToolKit.SetActive(TutorialLockButton, (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial()));

                break;

        }

        Refresh();
    }

    #region Unity callbacks
    /// <summary>
    /// Keeps one live ChestMenu. A second instance destroys its whole GameObject and leaves
    /// Instance pointing at the first, which the static callbacks and tutorial code use.
    /// </summary>
    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(this.gameObject);
            return;
        }
        else
        {
            Instance = this;
        }
    }

    void OnDestroy()
    {
        UnSubscribe();
    }

    void OnEnable()
    {
        // Records only that the chest menu has been opened during the tutorial. The flag is set
        // once and never cleared here.
        if (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial())
        {
            if (!TutorialManager.Instance.ChestMenuOpened)
            {                
                TutorialManager.Instance.ChestMenuOpened = true;
            }
        }

        GUIManager.SetLobbyCamera(true);
        Refresh();
        // These handlers are attached here and detached in OnDisable, so each enable/disable pair
        // leaves exactly one subscription and indicators stay current while the menu is visible.
        FreeChestManager.onChestUpdated += UpdateIndicatorVisibility;
        DailyRewardManager.Instance.onChestUpdated += UpdateIndicatorVisibility;

        PopulateGrid();

        // While in the tutorial with campaign progress below 1020, the carousel is moved with
        // Scroll(1) and the UI is refreshed again to match the new selection.
        if (TutorialManager.Instance.IsInTutorial())
        {
            if (ProfileManager.m_CampaignProgress < 1020)
            {
                ChestScroll.Scroll(1);
                Refresh();
            }
        }
    }

    void OnDisable()
    {
        GUIManager.SetLobbyCamera(false);
        FreeChestManager.onChestUpdated -= UpdateIndicatorVisibility;
        DailyRewardManager.Instance.onChestUpdated -= UpdateIndicatorVisibility;
    }

    #endregion

    #region Event handling
    void Subscribe()
    {
        UnSubscribe();
    }

    void UnSubscribe()
    {
    }
    #endregion

    /// <summary>
    /// Goes back to the main menu panel. It does nothing when no GUIManager exists.
    /// </summary>
    public override void SendBackButtonClick()
    {
        if (GUIManager.instance != null)
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
            return;
        }
    }

    /// <summary>
    /// Pairs config entries with chest objects by position. The i-th dictionary entry fills the
    /// i-th ChestItem, and the loop stops as soon as there is no slot or the slot is null. With 5
    /// entries and 4 chest objects, 4 are populated and the fifth entry ends the loop.
    /// </summary>
    private void PopulateGrid()
    {
        int i = 0;

        // Returns early without data or visuals, so the selection and the Chests list are left
        // unchanged.
        if (ChestVisualObjects.instance == null || ChestVisualObjects.instance.Chests == null || ChestVisualObjects.instance.Chests.Count == 0)
        {
            return;
        }

        ChestConfig chestConfig = ConfigData.GetChestConfig();
        if (chestConfig == null)
        {
            return;
        }

        Dictionary<string, ChestData> dataCollection = chestConfig.GetData();

        if (dataCollection == null || dataCollection.Count == 0)
        {
            return;
        }

        foreach (KeyValuePair<string, ChestData> entry in dataCollection)
        {
            GameObject goNew = null;
            ChestItem chestItem;

            if (i < ChestVisualObjects.instance.Chests.Count)
            {
                chestItem = ChestVisualObjects.instance.Chests[i];

                if (chestItem != null)
                {
                    goNew = chestItem.gameObject;
                }
            }


            if (goNew == null)
            {
                break;
            }

            ChestItem px = goNew.GetComponent<ChestItem>();

            // The continue skips i++, so the next config entry is tried against the same slot.
            if (px == null)
            {
                continue;
            }

            px.PopulateFromData(entry.Value);

            

            if (ChestItem.m_SelectedItem == null)
            {
                ChestItem.m_SelectedItem = px;
            }

            Chests.Add(px);

            i++;
        }

        // The final selection always comes from SelectedChestId, overriding the first-item default
        // set in the loop. It is then shown right away.
        ChestItem.m_SelectedItem = ChestVisualObjects.instance.Chests[ChestVisualObjects.instance.SelectedChestId];

        Refresh();
    }

    /// <summary>
    /// Called with a carousel object. It selects that object's ChestItem and redraws.
    /// </summary>
    public void OnItemChanged(GameObject obj)
    {
        ChestItem.m_SelectedItem = obj.GetComponent<ChestItem>();
        Refresh();
    }

    /// <summary>
    /// Rebuilds the menu for the selected chest and returns early when nothing is selected. First
    /// the switch sets the arrows and indicators by currency. Then the chest's group picks the
    /// buttons: free, daily, raid and company chests go through UpdateIndicatorVisibility, while
    /// key-priced chests show cost labels and the unlock or locked button.
    /// </summary>
    internal void Refresh()
    {
        if (!ChestItem.m_SelectedItem)
        {
            return;
        }

        ChestItem chestItem = ChestItem.m_SelectedItem;

        // The localized name is looked up as "MoW/" plus the chest id, and the chest's own name is
        // used when the lookup comes back empty.
        string localizedChestName = ScriptLocalization.Get("MoW/" + chestItem.m_Id);
        m_ItemNameLabel.text = string.IsNullOrEmpty(localizedChestName) ? chestItem.m_ChestName : localizedChestName;

        switch (chestItem.m_Currency)
        {
            case InGameCurrency.NONE:
                break;

            // Free chest: only the right arrow is shown, and its indicator is set with this flag
            // pattern before refreshing.
            case InGameCurrency.FREE:
                if (LeftArrow != null)
                {
                    if (LeftArrow.activeInHierarchy)
                    {
                        LeftArrow.SetActive(false);
                    }
                }

                if (RightArrow != null)
                {
                    if (!RightArrow.activeInHierarchy)
                    {
                        RightArrow.SetActive(true);
                    }
                }

                if (RightArrowIndicator)
                {
                    RightArrowIndicator.SetChestCountType(false, true, true, true, false);

                    RightArrowIndicator.RefreshChestIndicator();
                }

                break;

            // Silver key chest: both arrows are shown. The left and right indicators get flag sets
            // that share no true position.
            case InGameCurrency.SILVER_KEYS:
                if (m_availableChestAmount)
                {
                    m_availableChestAmount.RefreshChestIndicator();
                }

                if (RightArrow != null)
                {
                    if (!RightArrow.activeInHierarchy)
                    {
                        RightArrow.SetActive(true);
                    }
                }

                if (LeftArrow != null)
                {
                    if (!LeftArrow.activeInHierarchy)
                    {
                        LeftArrow.SetActive(true);
                    }
                }

                if (LeftArrowIndicator)
                {
                    LeftArrowIndicator.SetChestCountType(true, false, false, false, false);

                    LeftArrowIndicator.RefreshChestIndicator();
                }

                if (RightArrowIndicator)
                {
                    RightArrowIndicator.SetChestCountType(false, false, true, true, false);

                    RightArrowIndicator.RefreshChestIndicator();
                }

                break;

            // Golden key chest: both arrows are shown, with their own flag sets for the left and
            // right indicators.
            case InGameCurrency.GOLDEN_KEYS:
                if (m_availableChestAmount)
                {
                    m_availableChestAmount.RefreshChestIndicator();
                }

                if (RightArrow != null)
                {
                    if (!RightArrow.activeInHierarchy)
                    {
                        RightArrow.SetActive(true);
                    }
                }

                if (LeftArrow != null)
                {
                    if (!LeftArrow.activeInHierarchy)
                    {
                        LeftArrow.SetActive(true);
                    }
                }

                if (LeftArrowIndicator)
                {
                    LeftArrowIndicator.SetChestCountType(true, true, false, false, false);

                    LeftArrowIndicator.RefreshChestIndicator();
                }

                if (RightArrowIndicator)
                {
                    RightArrowIndicator.SetChestCountType(false, false, false, true, false);

                    RightArrowIndicator.RefreshChestIndicator();
                }
                break;

            // Daily chest: only the left arrow is shown.
            case InGameCurrency.DAILY:
                if (m_availableChestAmount)
                {
                    m_availableChestAmount.RefreshChestIndicator();
                }

                if (RightArrow != null)
                {
                    ToolKit.SetActive(RightArrow, false);
                }

                if (LeftArrow != null)
                {   
                    if (!LeftArrow.activeInHierarchy)
                    {
                        LeftArrow.SetActive(true);
                    }
                }

                if (LeftArrowIndicator)
                {
                    LeftArrowIndicator.SetChestCountType(true, true, true, false, false);

                    LeftArrowIndicator.RefreshChestIndicator();
                }

                break;

            // Company chest: arrows and free/daily buttons are hidden, and the request below
            // starts. Its callback later decides the label and whether the claim button shows.
            case InGameCurrency.COMPANY:
                m_FreeLockedChestButton.gameObject.SetActive(false);
                m_DailyLockedChestBUtton.gameObject.SetActive(false);
                m_FreeChestUnlockButton.gameObject.SetActive(false);
                RightArrow.SetActive(false);
                LeftArrow.SetActive(false);
                GetCompanyChestCanAfford();
                m_CurrentFreeChestAmountObject.SetActive(false);
                break;

            // Raid chest: arrows are hidden and the free unlock button is shown.
            // GetMysteryChestCanAfford then sets the label right away.
            case InGameCurrency.RAID_CHEST:
                Debug.Log("Chest menu: Mystery box");
                m_FreeLockedChestButton.gameObject.SetActive(false);
                m_DailyLockedChestBUtton.gameObject.SetActive(false);
                m_FreeChestUnlockButton.gameObject.SetActive(true);
                RightArrow.SetActive(false);
                LeftArrow.SetActive(false);
                GetMysteryChestCanAfford();
                m_CurrentFreeChestAmountObject.SetActive(false);
                break;
            default:
                break;
        }

        m_availableChestAmount.RefreshChestIndicator();

        // Chests not paid with keys keep the paid unlock and locked buttons hidden. Their buttons
        // come from UpdateIndicatorVisibility or the company/mystery paths.
        if (chestItem.m_Currency == InGameCurrency.FREE || chestItem.m_Currency == InGameCurrency.DAILY || chestItem.m_Currency == InGameCurrency.RAID_CHEST || chestItem.m_Currency == InGameCurrency.COMPANY)
        {
            UpdateIndicatorVisibility();
            m_ChestUnlockButton.gameObject.SetActive(false);
            m_LockedChestButton.gameObject.SetActive(false);
        }
        else
        {
            m_CurrentFreeChestAmountObject.SetActive(false);
            m_FreeLockedChestButton.SetActive(false);
            m_FreeChestUnlockButton.gameObject.SetActive(false);
            m_DailyLockedChestBUtton.gameObject.SetActive(false);

            if (m_ChestCostLabel)
            {
                m_ChestCostLabel.text = chestItem.m_Cost.ToString();
            }

            if (m_ChestCostLabelLocked)
            {
                m_ChestCostLabelLocked.text = chestItem.m_Cost.ToString();
            }

            // Any currency other than GOLDEN_KEYS uses the silver key sprite, on both the normal
            // and the locked cost display.
            if (m_ChestCurrencySprite)
            {
                string ss;

                if (chestItem.m_Currency == InGameCurrency.GOLDEN_KEYS)
                {
                    ss = "KeyGold_256";
                }
                else
                {
                    ss = "KeySilver_256";
                }

                m_ChestCurrencySprite.sprite = SpriteManager.Instance.GetSprite(ss);
                m_ChestCurrencySpriteLocked.sprite = SpriteManager.Instance.GetSprite(ss);
            }

            // Exactly one of the paid unlock button and the locked button is shown, chosen by
            // CanAfford.
            if (m_ChestUnlockButton)
            {
                m_ChestUnlockButton.gameObject.SetActive(chestItem.CanAfford());
                m_LockedChestButton.gameObject.SetActive(!chestItem.CanAfford());
            }
        }
    }

    /// <summary>
    /// Sets the free-style buttons for the selected chest. It is also the handler for
    /// FreeChestManager and DailyRewardManager chest updates while the menu is enabled. During a
    /// running unlock sequence the free and daily branches leave the buttons as they are, so the
    /// sequence's own button state is kept.
    /// </summary>
    private void UpdateIndicatorVisibility()
    {
        if (ChestItem.m_SelectedItem.m_Currency == InGameCurrency.FREE)
        {
            // With a positive free chest count the counter text and the free unlock button are
            // shown. At zero the locked free button replaces them.
            if (FreeChestManager.currentChestAmount > 0)
            {
                if (!ChestUnlockSequence.Instance || ChestUnlockSequence.Instance && !ChestUnlockSequence.Instance.IsUnlocking)
                {
                    m_CurrentFreeChestAmountAvailable.text = FreeChestManager.currentChestAmount.ToString();
                    ToolKit.SetActive(m_CurrentFreeChestAmountObject, true);

                    m_FreeLockedChestButton.gameObject.SetActive(false);
                    m_FreeChestUnlockButton.gameObject.SetActive(true);
                    m_DailyLockedChestBUtton.SetActive(false);
                }
            }
            else
            {
                if (!ChestUnlockSequence.Instance || ChestUnlockSequence.Instance && !ChestUnlockSequence.Instance.IsUnlocking)
                {
                    m_FreeLockedChestButton.gameObject.SetActive(true);
                    m_FreeChestUnlockButton.gameObject.SetActive(false);
                    m_CurrentFreeChestAmountObject.SetActive(false);
                    m_DailyLockedChestBUtton.SetActive(false);
                }
            }
        }
        else if (ChestItem.m_SelectedItem.m_Currency == InGameCurrency.DAILY)
        {
            ToolKit.SetActive(m_CurrentFreeChestAmountObject, false);
            
            // Daily chest: the unlock button is shown when a reward is available, otherwise the
            // daily locked button.
            if (DailyRewardManager.Instance.currentRewardAmount > 0)
            {
                if (!ChestUnlockSequence.Instance || ChestUnlockSequence.Instance && !ChestUnlockSequence.Instance.IsUnlocking)
                {
                    m_FreeChestUnlockButton.gameObject.SetActive(true);
                    m_FreeLockedChestButton.gameObject.SetActive(false);
                    m_FreeLockedChestButton.SetActive(false);
                    m_DailyLockedChestBUtton.SetActive(false);
                }
            }
            else
            {
                if (!ChestUnlockSequence.Instance || ChestUnlockSequence.Instance && !ChestUnlockSequence.Instance.IsUnlocking)
                {
                    m_FreeChestUnlockButton.gameObject.SetActive(false);
                    m_FreeLockedChestButton.gameObject.SetActive(false);
                    m_FreeLockedChestButton.SetActive(false);
                    m_DailyLockedChestBUtton.SetActive(true);
                }
            }
        }
        else if (ChestItem.m_SelectedItem.m_Currency == InGameCurrency.COMPANY)
        {
            ToolKit.SetActive(m_CurrentFreeChestAmountObject, false);

            m_FreeLockedChestButton.SetActive(false);
            m_FreeLockedChestButton.gameObject.SetActive(false);
        }
        else if (ChestItem.m_SelectedItem.m_Currency == InGameCurrency.RAID_CHEST)
        {
            ToolKit.SetActive(m_CurrentFreeChestAmountObject, false);

            m_FreeLockedChestButton.SetActive(false);
            m_FreeLockedChestButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sets both unlock buttons to the same interactable state and writes only when the value
    /// differs.
    /// </summary>
    public void SetUnlockButtonInteractableState(bool state)
    {
        if(m_FreeChestUnlockButton != null && m_FreeChestUnlockButton.interactable != state)
        {
            m_FreeChestUnlockButton.interactable = state;
        }

        if (m_ChestUnlockButton != null && m_ChestUnlockButton.interactable != state)
        {
            m_ChestUnlockButton.interactable = state;
        }
    }

    /// <summary>
    /// Tutorial step: it exits when a tutorial manager exists and no tutorial is running, when
    /// there is no scroll, or once the tutorial campaign battle is done. A missing TutorialManager
    /// does not stop it. Input is locked first, then the carousel goes to slot 0 and steps right
    /// once.
    /// </summary>
    internal void TutorialShowChest()
    {
        if (TutorialManager.Instance != null && !TutorialManager.Instance.IsInTutorial())
        {
            return;
        }
        if (ChestScroll == null)
        {
            return;
        }
        if (ProfileManager.m_TutorialCampaignBattleCompleted)
        {
            return;
        }

        EnableInput(false);

        ChestScroll.Scroll(0);
        ChestScroll.TutorialScrollToTheRight(); //for normal chest
    }


    /// <summary>
    /// The argument is passed straight on as the enable flag. True makes the unlock buttons
    /// interactable and gives scrolling back to the player.
    /// </summary>
    internal void TutorialEnableInput(bool disable)
    {
        if (TutorialManager.Instance != null && !TutorialManager.Instance.IsInTutorial())
        {
            return;
        }

        EnableInput(disable);
    }

    /// <summary>
    /// Keeps the buttons and scroll input in step: enable=true means interactable buttons and no
    /// scroll block.
    /// </summary>
    private void EnableInput(bool enable)
    {
        SetUnlockButtonInteractableState(enable);
        ChestScroll.DisablePlayerInput(!enable);
    }

    /// <summary>
    /// Like TutorialShowChest but steps right twice and skips the campaign-battle-completed check.
    /// </summary>
    internal void TutorialShowChestGold()
    {
        if (TutorialManager.Instance != null && !TutorialManager.Instance.IsInTutorial())
        {
            return;
        }
        if (ChestScroll == null)
        {
            return;
        }

        EnableInput(false);

        ChestScroll.Scroll(0);
        ChestScroll.TutorialScrollToTheRight(); //for normal chest
        ChestScroll.TutorialScrollToTheRight(); //for premium chest
    }

    /// <summary>
    /// Same guards as TutorialShowChest, then applies the state to the buttons and the scroll lock
    /// without scrolling.
    /// </summary>
    internal void TutorialSetChestMenuInteractibility(bool state)
    {
        if (TutorialManager.Instance != null && !TutorialManager.Instance.IsInTutorial())
        {
            return;
        }
        if (ChestScroll == null)
        {
            return;
        }
        if (ProfileManager.m_TutorialCampaignBattleCompleted)
        {
            return;
        }

        SetUnlockButtonInteractableState(state);
        ChestScroll.DisablePlayerInput(!state);
    }

    /// <summary>
    /// Also takes into account the case when the chest is being animated
    /// </summary>
    public bool CanUnlockThisChest()
    {
        // Any running chest coroutine blocks unlocking.
        if (ChestVisualObjects.instance.CurrentlyRunningCoroutine != null)
        {
            return false;
        }

        // Free and daily chests return true only with a positive count and no unlock in progress.
        // Every other free or daily case, including a running unlock, reaches the final return
        // false.
        if (ChestItem.m_SelectedItem.m_Currency == InGameCurrency.FREE)
        {
            if (FreeChestManager.currentChestAmount > 0)
            {
                if (!ChestUnlockSequence.Instance || ChestUnlockSequence.Instance && !ChestUnlockSequence.Instance.IsUnlocking)
                {
                    return true;
                }
            }
            else
            {
                if (!ChestUnlockSequence.Instance || ChestUnlockSequence.Instance && !ChestUnlockSequence.Instance.IsUnlocking)
                {
                    return false;
                }
            }
        }
        else if (ChestItem.m_SelectedItem.m_Currency == InGameCurrency.DAILY)
        {
            if (DailyRewardManager.Instance.currentRewardAmount > 0)
            {
                if (!ChestUnlockSequence.Instance || ChestUnlockSequence.Instance && !ChestUnlockSequence.Instance.IsUnlocking)
                {
                    return true;
                }
            }
            else
            {
                if (!ChestUnlockSequence.Instance || ChestUnlockSequence.Instance && !ChestUnlockSequence.Instance.IsUnlocking)
                {
                    return false;
                }
            }
        }
        else
        {
            // Chests of any other currency follow CanAfford alone.
            return ChestItem.m_SelectedItem.CanAfford();
        }

        return false;
    }

    #region CompanyChest

    private string playerId
    {
        get { return ProfileManager.m_PlayerId; }
    }

    /// <summary>
    /// Requires all four: the team's wins reach tier 1, the player is listed as a contributor, the
    /// player's own wins meet the player requirement, and no claim has been made yet. Example:
    /// tier1 5, wins 7, player listed with 2 wins against a requirement of 1, hasClaimed false,
    /// gives true.
    /// </summary>
    public bool IsCompanyChestUnlockable
    {
        get
        {
            if (_wins >= _tier1WinReq && contributorsIds.Contains(playerId) && _playerCurrentWins >= _playerWinReq && !_hasClaimed)
            {
                return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Wins the player still needs, clamped at zero. A requirement of 3 with 1 win gives 2, and
    /// with 4 wins gives 0.
    /// </summary>
    private int GetPlayerWinsNeeded

    {
        get
        {
            if (_playerWinReq - _playerCurrentWins <= 0)
            {
                return 0;
            }
            return (_playerWinReq - _playerCurrentWins);
        }
    }
    #endregion

    #region Mystery Chest

    /// <summary>
    /// Makes no request. It calls the callback directly, so the raid chest label is set within the
    /// same Refresh.
    /// </summary>
    public void GetMysteryChestCanAfford()
    {
        Debug.Log("GetMysteryChestCanAfford");
        MysteryChestProgressCallback("Mystery");
    }

    private void MysteryChestProgressCallback(string data)
    {
        Debug.Log("MysteryChestProgressCallback");
        // Unity's overloaded equality makes a destroyed component compare equal to null, so a late
        // call stops before touching UI.
        if (this == null)
        {
            return;
        }
        // The label is written through the static Instance, which Awake sets to the surviving
        // menu.
        Instance.m_ItemNameLabel.text = ScriptLocalization.Get("MoW/RAID") + " " + ScriptLocalization.Get("MoW/CHEST");
        Instance.m_FreeChestUnlockButton.gameObject.SetActive(true);
    }

    #endregion

    #region Company Chest

    public void GetCompanyChestCanAfford()
    {
        // Asynchronous. The company chest label, claim button and scroll lock are set only when
        // CompanyChestProgressCallback runs.
        ChatModuleRequests.SendCompanyChestGetRequest(NetworkRequestManager.Instance, CompanyChestProgressCallback);
    }

    /// <summary>
    /// Handles the company chest response. Only a response with a "status" field is processed. It
    /// reads team wins, end time, contributors and tier config, then either shows the tier label
    /// and claim button or sends the carousel back to slot 0.
    /// </summary>
    private void CompanyChestProgressCallback(string data)
    {
        if (this == null)
        {
            return;
        }

        JSONObject json = new JSONObject(data);
        if (json != null && json.HasField("status"))
        {
            bool status = json.GetBool("status");
            _wins = json.GetInt("wins");
            
            endtime = json.GetString("end_time");

            // Player wins and the contributor list are reset before the loop, so a player missing
            // from this response counts 0 wins and is not a contributor. _hasClaimed changes only
            // when the player's entry is found.
            _playerCurrentWins = 0;
            contributorsIds = new List<string>();

            for (int i = 0; i < json["contributors"].Count; i++)
            {
                string contributorId = json["contributors"][i].GetString("contributorId");
                contributorsIds.Add(contributorId);

                if (playerId == contributorId)
                {
                    _hasClaimed = json["contributors"][i].GetBool("hasClaimed");
                    _playerCurrentWins = json["contributors"][i].GetInt("wins");
                }
            }


            if (json.HasField("config"))
            {
                _tier3WinReq = json["config"].GetInt("tier3WinRequirement");
                _tier2WinReq = json["config"].GetInt("tier2WinRequirement");
                _tier1WinReq = json["config"].GetInt("tier1WinRequirement");
                // The player requirement defaults to 1 when the config leaves it out.
                _playerWinReq = json["config"].GetInt("playerWinRequirement", 1);

                _chestWinRequirements = new List<int>() { _tier1WinReq, _tier2WinReq, _tier3WinReq };
            }

            if (IsCompanyChestUnlockable)
            {

                int i = 0;

                // Counts the thresholds the team wins reach. Example: requirements
                // 5/10/20 with 12 wins give i=2, shown as tier 2. Exactly 10 wins also gives tier 2.
                foreach (var item in _chestWinRequirements)
                {
                    if (_wins >= item)
                    {
                        i++;
                    }
                }

                // Math.Max keeps the tier shown at 1 or more.
                Instance.m_ItemNameLabel.text = ScriptLocalization.Get("MoW/CHEST_COMPANY_TIER") + " " + Math.Max(i, 1);
                Instance.m_FreeChestUnlockButton.gameObject.SetActive(true);

                // Scrolling is blocked while the claimable company chest is shown, so the player
                // stays on it.
                Instance.ChestScroll.DisablePlayerInput(true);
            }
            else
            {
                Instance.ChestScroll.DisablePlayerInput(false);
                Instance.GetComponent<ChestMenu>().ChestScroll.Scroll(0);
            }
        }
    }
    #endregion
}
