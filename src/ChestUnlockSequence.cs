/*
 * Runs the chest-opening flow as a state machine whose stages follow the order of UnlockState. A
 * start click enters START, which hides the listed UI and moves to SERVER_REQUEST. The server's
 * JSON reply fills chestRewardInfo and the shared ChestVisualObjects.instance.CardRewards queue,
 * then advances to the animation. From there each stage shows one kind of reward, or skips itself
 * when that amount is zero, and adds a card to SummaryCards. END restores the menus and returns to
 * NONE. Stages that do not advance themselves wait for a public NextState call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CharacterModule;
using Dream;
using PlayerCommandsModule;
using PlayerUnitsModule;
using Raid.Events;
using UnityEngine;
using UnityEngine.UI;

public partial class ChestUnlockSequence : MonoBehaviour
{
    #region Static variables
    /// <summary>
    /// Assigned in Start, so it points at the most recently started component and is null until one
    /// has started.
    /// </summary>
    public static ChestUnlockSequence Instance;
    #endregion

    #region Properties
    public Text m_CollectGoldAmountLabel;
    public Button m_CollectGoldButton;

    [Header("Collect Unit")]
    public CardCollectionItem UnitCollectItem;
    public CardCollectionItem CommandCollectItem;
    public CardCollectionItem ResourceItem;
    public Text m_CollectGoldKeysAmountLabel;
    public Text m_CollectSilverKeysAmountLabel;
    public Button m_CollectKeysButton;

    public Animator m_ItemAnimator;
    public AudioClip m_SummaryItemAppear;

    /// <summary>
    /// Set true on entering START and false on END or when START fails its checks.
    /// </summary>
    internal bool IsUnlocking = false;

    /// <summary>
    /// The parsed reply from the latest open request. The gold, key and summary stages read their
    /// amounts from it, so it must be set before COLLECT_GOLD is entered.
    /// </summary>
    JSONObject chestRewardInfo;
    public GameObject ResourceCollect, CardCollect, m_SummaryPanel, m_EmptyPrefab, m_ResourceCardSummaryItem, RewardPanelGrid, m_UnitCardSummaryItem, m_CommandCardSummaryItem, m_SkipAnimationButton, m_dailyProgressPanel;
    /// <summary>
    /// Objects hidden for the duration of the sequence. EndChestUnlockSequence reactivates only the
    /// entries that are non-null and inactive in the hierarchy.
    /// </summary>
    public List<GameObject> UIToDisable = new List<GameObject>();
    /// <summary>
    /// Holds the inner summary item of each reward. Its parent is the wrapper made from
    /// m_EmptyPrefab, and that wrapper is what gets destroyed on the next start.
    /// </summary>
    private List<GameObject> SummaryCards;

    /// <summary>
    /// The declaration order is the flow order, because NextState takes the first value greater
    /// than the current one. Reordering members reorders the stages.
    /// </summary>
    enum UnlockState : int
    {
        NONE = 0,
        START,
        SERVER_REQUEST,
        UNLOCK_ANIM,
        COLLECT_GOLD,
        COLLECT_UNIT,
        COLLECT_KEYS_SILVER,
        COLLECT_KEYS_GOLD,
        SHOW_SUMMARY,
        SHOW_DAILY,
        END
    }

    /// <summary>
    /// Idle is NONE, and only from NONE does a start click take effect.
    /// </summary>
    UnlockState m_State = UnlockState.NONE;
    #endregion

    #region Private variables
    /// <summary>
    /// Cleared whenever a request is sent and set once a valid reply has been applied.
    /// </summary>
    bool m_ServerCallDone;
    /// <summary>
    /// Set by UnlockAnimSkip.
    /// </summary>
    bool m_SkipUnlockBoom;
    /// <summary>
    /// Key balances captured just before the reply overwrites them. EndChestUnlockSequence passes
    /// them as the "before" values to the spent-currency highlight.
    /// </summary>
    int _silverKeysPriorToChestOpen;
    int _goldenKeysPriorToChestOpen;
    #endregion

    #region Functions
    public ChestUnlockSequence()
    {
        SummaryCards = new List<GameObject>();
    }

    // Use this for initialization
    void Start()
    {
        Instance = this;
    }

    /// <summary>
    /// Entry point for a start click. Nothing happens unless the machine is idle and
    /// ProfileManager.Instance.OpenChest is true.
    /// </summary>
    public void OnChestUnlockStartClicked()
    {
        if (m_State != UnlockState.NONE)
            return;
        // Summary cards from the previous opening are destroyed after the state check, so a
        // running opening keeps its cards.
        for (int i = 0; i < SummaryCards.Count; i++)
            Destroy(SummaryCards[i].transform.parent.gameObject);
        SummaryCards.Clear();

        // The old summary cards are already cleared even when this check stops the start.
        if (ProfileManager.Instance.OpenChest == false)
        {
            return;
        }
        ChangeState(UnlockState.START);
    }

    /// <summary>
    /// Advances one stage in enum order. It does nothing at NONE or END, so a stray call while idle
    /// or finishing is ignored.
    /// </summary>
    public void NextState()
    {
        if (m_State == UnlockState.NONE ||
            m_State == UnlockState.END)
            return;

        // COLLECT_UNIT re-enters itself while cards remain queued. For example, with two cards
        // queued, the first call shows card A (2 left becomes 1), the next re-enters and shows
        // card B (1 becomes 0), and the one after moves on to COLLECT_KEYS_SILVER.
        if (m_State == UnlockState.COLLECT_UNIT)
        {
            if (ChestVisualObjects.instance != null &&
                ChestVisualObjects.instance.CardRewards.Count > 0)
            {
                ChangeState(UnlockState.COLLECT_UNIT);
            }
            else
            {
                // Enum.GetValues returns values sorted by their numeric value, so First picks the
                // next-numbered stage.
                ChangeState(Enum.GetValues(typeof(UnlockState)).Cast<UnlockState>()
                        .First(e => e > m_State));
            }
        }
        else
        {
            ChangeState(Enum.GetValues(typeof(UnlockState)).Cast<UnlockState>()
                        .First(e => e > m_State));
        }
    }

    /// <summary>
    /// Every transition runs the old stage's cleanup before the new stage's setup. A stage can also
    /// re-enter itself this way, which is how COLLECT_UNIT cycles.
    /// </summary>
    void ChangeState(UnlockState _state)
    {
        UnityEngine.Debug.Log("Chest Unlock Sequence: " + m_State.ToString() + " -> " + _state.ToString());
        // Cleanup of the old stage must run before m_State changes, because ExitState switches on
        // the value passed to it.
        ExitState(m_State);
        m_State = _state;
        EnterState(m_State);
    }

    /// <summary>
    /// Undoes what the matching stage displayed. The collect stages assume
    /// ChestVisualObjects.instance exists.
    /// </summary>
    void ExitState(UnlockState _state)
    {
        int childCount = 0;
        switch (_state)
        {
            case UnlockState.NONE: break;
            case UnlockState.START: break;
            case UnlockState.SERVER_REQUEST: break;
            case UnlockState.UNLOCK_ANIM: break;
            case UnlockState.SHOW_DAILY:
                ShowDailyProgression(false);
                break;
            case UnlockState.COLLECT_GOLD:
                // Children are destroyed from the last index down. Unity's Destroy takes effect at
                // the end of the frame, so the indices stay valid throughout the loop.
                childCount = ChestVisualObjects.instance.SpawnPosition.transform.childCount - 1;
                for (int i = childCount; i >= 0; i--)
                {
                    Destroy(ChestVisualObjects.instance.SpawnPosition.transform.GetChild(i).gameObject);
                }
                ToolKit.SetActive(ResourceCollect, false);
                ToolKit.SetActive(ResourceItem, false);
                break;
            case UnlockState.COLLECT_UNIT:
                childCount = ChestVisualObjects.instance.SpawnPosition.transform.childCount - 1;
                for (int i = childCount; i >= 0; i--)
                {
                    Destroy(ChestVisualObjects.instance.SpawnPosition.transform.GetChild(i).gameObject);
                }
                // Only the card stage stops the idle effect, which CollectCard starts for each
                // card.
                ChestVisualObjects.instance.StopIdleEffect();
                ToolKit.SetActive(CommandCollectItem, false);
                ToolKit.SetActive(UnitCollectItem, false);
                ToolKit.SetActive(CardCollect, false);
                break;
            case UnlockState.COLLECT_KEYS_SILVER:
                childCount = ChestVisualObjects.instance.SpawnPosition.transform.childCount - 1;
                for (int i = childCount; i >= 0; i--)
                {
                    Destroy(ChestVisualObjects.instance.SpawnPosition.transform.GetChild(i).gameObject);
                }
                ToolKit.SetActive(ResourceCollect, false);
                ToolKit.SetActive(ResourceItem, false);
                break;
            case UnlockState.COLLECT_KEYS_GOLD:
                childCount = ChestVisualObjects.instance.SpawnPosition.transform.childCount - 1;
                for (int i = childCount; i >= 0; i--)
                {
                    Destroy(ChestVisualObjects.instance.SpawnPosition.transform.GetChild(i).gameObject);
                }
                ToolKit.SetActive(ResourceCollect, false);
                ToolKit.SetActive(ResourceItem, false);
                break;
            case UnlockState.SHOW_SUMMARY:
                ToolKit.SetActive(m_SummaryPanel, false);
                break;
            case UnlockState.END: break;
        }
    }

    /// <summary>
    /// Runs the setup for the stage just entered. Several setups call NextState or ChangeState
    /// again from inside, so one transition can chain through several stages in a single call.
    /// </summary>
    void EnterState(UnlockState _state)
    {
        switch (_state)
        {
            case UnlockState.NONE: break;
            case UnlockState.START:
                // Set before StartChestUnlockSequence, which may reset it to false if its checks
                // fail.
                IsUnlocking = true;
                StartChestUnlockSequence();
                break;
            case UnlockState.SERVER_REQUEST:
                {
                    ServerRequest();
                }
                break;
            case UnlockState.UNLOCK_ANIM: ShowUnlockAnimation(); break;
            case UnlockState.COLLECT_GOLD: CollectGold(); break;
            case UnlockState.COLLECT_UNIT: CollectCard(); break;
            case UnlockState.COLLECT_KEYS_SILVER: CollectKeysSilver(); break;
            case UnlockState.COLLECT_KEYS_GOLD: CollectKeysGold(); break;
            case UnlockState.SHOW_DAILY:
                ShowDailyProgression(true);
                break;
            case UnlockState.SHOW_SUMMARY: ShowSummary(); break;
            // EndChestUnlockSequence calls ChangeState(NONE) from inside this transition, so once
            // the outer call returns, m_State is NONE rather than END.
            case UnlockState.END:
                IsUnlocking = false;
                EndChestUnlockSequence();
                break;
        }
    }
    /// <summary>
    /// Waits the given number of seconds, then advances a single stage.
    /// </summary>
    IEnumerator NextState(float delay)
    {
        yield return new WaitForSeconds(delay);
        NextState();
        yield return null;
    }

    /// <summary>
    /// Hides the listed UI and locks menu navigation, then moves straight on to SERVER_REQUEST.
    /// </summary>
    void StartChestUnlockSequence()
    {
        for (int i = 0; i < UIToDisable.Count; i++)
            ToolKit.SetActive(UIToDisable[i], false);
        // On failure, m_State is set directly rather than through ChangeState, so no exit or enter
        // handlers run.
        m_ServerCallDone = false;
        // Without the GUI manager or a selected chest the hidden UI is restored and the sequence
        // returns to idle at once.
        if (GUIManager.instance == null || ChestItem.m_SelectedItem == null)
        {
            for (int i = 0; i < UIToDisable.Count; i++)
                ToolKit.SetActive(UIToDisable[i], true);
            IsUnlocking = false;
            m_State = UnlockState.NONE;
            return;
        }
        // The skip button stays hidden until COLLECT_GOLD shows it.
        ShowSkipAnimationButton(false);
        GUIManager.instance.AllowedToGoToDifferentMenu = false;
        GUIManager.instance.ShowTopMenu(false);
        GUIManager.instance.ShowBottomMenu(false);
        NextState();
    }

    /// <summary>
    /// Sends the open request through the route that matches the chest's currency. The reply
    /// arrives later in OnChestOpenResponse, which advances the state.
    /// </summary>
    void ServerRequest()
    {
        // Marks the tutorial chest button as pressed the first time, while the main-menu tutorial
        // is not yet complete.
        if (!ProfileManager.m_TutorialMainMenuCompleted && TutorialManager.Instance != null && !TutorialManager.Instance.ChestButtonPressed)
        {
            TutorialManager.Instance.ChestButtonPressed = true;
        }
        ChestItem chestSelected = ChestItem.m_SelectedItem;
        string currency = chestSelected.m_Currency == InGameCurrency.GOLDEN_KEYS ? "Premium_Supply_Box_1" :
                          chestSelected.m_Currency == InGameCurrency.FREE ? "Free_Supply_Box_1" :
                          "Normal_Supply_Box_1";
        // Company chests use the chat module's claim call, raid chests the live event manager, and
        // every other currency, DAILY included, the open_v2 request. All three routes share
        // OnChestOpenResponse.
        if (chestSelected.m_Currency == InGameCurrency.COMPANY)
        {
            RequestCompanyChestOpen();
        }
        else if (chestSelected.m_Currency == InGameCurrency.RAID_CHEST)
        {
            // If the live event manager is gone, no request is sent and the sequence ends.
            if (LiveEventManager.IsAlive())
            {
                LiveEventManager.Instance.ClaimRewardChest(ProfileManager.m_PlayerId, OnChestOpenResponse);
            }
            else
            {
                ChangeState(UnlockState.END);
            }
        }
        else
        {
            RequestChestOpen();
        }
        // These notifications run as soon as the request is sent, before any reply has arrived.
        if (chestSelected.m_Currency == InGameCurrency.FREE)
        {
            FreeChestManager.ChestOpened();
        }
        if (chestSelected.m_Currency == InGameCurrency.DAILY)
        {
            DailyRewardManager.Instance.RewardClaimed();
        }
    }

    /// <summary>
    /// Plays the chest's open animation. It does not advance the state itself, so leaving
    /// UNLOCK_ANIM takes a later NextState call.
    /// </summary>
    void ShowUnlockAnimation()
    {
        if (ChestItem.m_SelectedItem == null || ChestItem.m_SelectedItem.ChestAnimator == null) return;
        ChestItem.m_SelectedItem.ChestAnimator.TrySetBool("Idle", false);
        ChestItem.m_SelectedItem.ChestAnimator.TrySetTrigger("Open");
    }

    /// <summary>
    /// Shows the gold reward, or skips straight to COLLECT_UNIT when the reply's gold is 0.
    /// </summary>
    void CollectGold()
    {
        // Shown before the zero check, so the skip button appears even when there is no gold.
        ShowSkipAnimationButton(true);
        if (chestRewardInfo.GetInt("gold") == 0)
        {
            NextState();
            return;
        }
        GUIManager.instance.ShowDialog(GUIManager.Dialog.CollectDialog);
        ToolKit.SetActive(ResourceCollect, true);
        ResourceItem.ShowResourceChestPreview(1, chestRewardInfo.GetInt("gold"));
        ToolKit.SetActive(ResourceItem, true);

        ChestVisualObjects.instance.ShowResourceObject("GoldCoin");

        // A summary card is only made when all three prefabs are assigned. Otherwise the reward is
        // shown but missing from the summary.
        if (m_EmptyPrefab && m_ResourceCardSummaryItem && RewardPanelGrid)
        {
            GameObject emptyPrefab = Instantiate(m_EmptyPrefab);
            GameObject summaryItem = Instantiate(m_ResourceCardSummaryItem);
            summaryItem.GetComponent<CardCollectionItem>().ShowSummaryResource(1, chestRewardInfo.GetInt("gold"));
            summaryItem.transform.SetParent(emptyPrefab.transform, false);
            emptyPrefab.transform.SetParent(RewardPanelGrid.transform, false);

            SummaryCards.Add(summaryItem);
        }
    }

    /// <summary>
    /// Displays a unit reward in the collect view and queues its summary card. A null reward shows
    /// nothing.
    /// </summary>
    void ShowUnitCard(ChestCardRewardObject rewardObject, bool animateBar = false)
    {
        if (rewardObject == null)
            return;

        bool isRaider = false;
        ToolKit.SetActive(UnitCollectItem, true);
        // The preview fills isRaider through ref, and the summary item below reuses that value, so
        // the preview must run first.
        UnitCollectItem.ShowUnitChestRewardPreview(rewardObject.SquadType, rewardObject.Amount, ref isRaider, animateBar);

        if (m_EmptyPrefab && m_UnitCardSummaryItem && RewardPanelGrid)
        {
            GameObject emptyPrefab = Instantiate(m_EmptyPrefab);
            GameObject summaryItem = Instantiate(m_UnitCardSummaryItem);
            summaryItem.GetComponent<CardCollectionItem>().ShowUnitSummaryPreview(rewardObject.SquadType, rewardObject.Amount, isRaider);
            summaryItem.transform.SetParent(emptyPrefab.transform, false);
            emptyPrefab.transform.SetParent(RewardPanelGrid.transform, false);

            SummaryCards.Add(summaryItem);
        }
    }

    void ShowCommandCard(ChestCardRewardObject rewardObject, bool animateBar = false)
    {
        if (rewardObject == null)
            return;

        bool isRaider = false;
        ToolKit.SetActive(CommandCollectItem, true);
        CommandCollectItem.ShowCommandChestRewardPreview(rewardObject.CommandType, rewardObject.Amount, ref isRaider, animateBar);

        if (m_EmptyPrefab && m_CommandCardSummaryItem && RewardPanelGrid)
        {
            GameObject emptyPrefab = Instantiate(m_EmptyPrefab);
            GameObject summaryItem = Instantiate(m_CommandCardSummaryItem);
            summaryItem.GetComponent<CardCollectionItem>().ShowCommandSummaryPreview(rewardObject.CommandType, rewardObject.Amount, isRaider);
            summaryItem.transform.SetParent(emptyPrefab.transform, false);
            emptyPrefab.transform.SetParent(RewardPanelGrid.transform, false);

            SummaryCards.Add(summaryItem);
        }
    }

    /// <summary>
    /// Shows the card at the head of the shared queue and removes it. When the queue is empty it
    /// advances, which from this stage moves on to silver keys.
    /// </summary>
    void CollectCard()
    {
        // An empty queue here can happen when the reply's bundle entries were all null.
        if (ChestVisualObjects.instance.CardRewards.Count == 0)
        {
            NextState();
            return;
        }

        // The head is read before RemoveAt below, and its rank is copied to
        // ChestVisualObjects.instance first.
        ChestCardRewardObject reward = ChestVisualObjects.instance.CardRewards[0];

        if (CardCollect)
        {
            CardCollect.SetActive(true);
        }
        GUIManager.instance.ShowDialog(GUIManager.Dialog.CollectDialog);
        // A unit type takes precedence. A command is only shown when the unit type is NONE.
        if (reward.SquadType != CharacterManager.SquadTypes.NONE)
        {
            ShowUnitCard(reward, true);
        }
        else if (reward.CommandType != CommandModule.CommandManager.CommandTypes.NONE)
        {
            ShowCommandCard(reward, true);
        }
        ChestVisualObjects.instance.Rank = reward.Rank;
        ChestVisualObjects.instance.CardRewards.RemoveAt(0);
        ChestVisualObjects.instance.PlayExplosionEffect();
        ChestVisualObjects.instance.PlayIdleEffecct();
        // Enum names are compared with "NONE", so the 3D reward object for each side is shown only
        // when that side is set.
        string unitId = reward.SquadType.ToString(),
                commandId = reward.CommandType.ToString();
        if (unitId != "NONE")
        {
            ChestVisualObjects.instance.ShowCharacterRewardObject(unitId);
        }

        if (commandId != "NONE")
        {
            ChestVisualObjects.instance.ShowCommandRewardObject(commandId);
        }
    }

    /// <summary>
    /// Same pattern as gold, for the silver_keys amount. It skips to COLLECT_KEYS_GOLD when that
    /// amount is 0.
    /// </summary>
    void CollectKeysSilver()
    {
        if (chestRewardInfo.GetInt("silver_keys") == 0)
        {
            NextState();
            return;
        }
        GUIManager.instance.ShowDialog(GUIManager.Dialog.CollectDialog);
        if (ResourceCollect)
        {
            ResourceCollect.SetActive(true);
        }
        ResourceItem.ShowResourceChestPreview(3, chestRewardInfo.GetInt("silver_keys"));
        if (ResourceItem.gameObject)
        {
            ResourceItem.gameObject.SetActive(true);
        }

        ChestVisualObjects.instance.ShowResourceObject("SilverKey");

        if (m_EmptyPrefab && m_ResourceCardSummaryItem && RewardPanelGrid)
        {
            GameObject emptyPrefab = Instantiate(m_EmptyPrefab);
            GameObject summaryItem = Instantiate(m_ResourceCardSummaryItem);
            summaryItem.GetComponent<CardCollectionItem>().ShowSummaryResource(3, chestRewardInfo.GetInt("silver_keys"));
            summaryItem.transform.SetParent(emptyPrefab.transform, false);
            emptyPrefab.transform.SetParent(RewardPanelGrid.transform, false);

            SummaryCards.Add(summaryItem);
        }
    }

    /// <summary>
    /// Same pattern for golden_keys. When that amount is 0 it skips on to SHOW_SUMMARY.
    /// </summary>
    void CollectKeysGold()
    {
        if (chestRewardInfo.GetInt("golden_keys") == 0)
        {
            NextState();
            return;
        }
        GUIManager.instance.ShowDialog(GUIManager.Dialog.CollectDialog);
        if (ResourceCollect)
        {
            ResourceCollect.SetActive(true);
        }
        ResourceItem.ShowResourceChestPreview(5, chestRewardInfo.GetInt("golden_keys"));
        if (ResourceItem.gameObject)
        {
            ResourceItem.gameObject.SetActive(true);
        }

        ChestVisualObjects.instance.ShowResourceObject("GoldKey");

        if (m_EmptyPrefab && m_ResourceCardSummaryItem && RewardPanelGrid)
        {
            GameObject emptyPrefab = Instantiate(m_EmptyPrefab);
            GameObject summaryItem = Instantiate(m_ResourceCardSummaryItem);
            summaryItem.GetComponent<CardCollectionItem>().ShowSummaryResource(5, chestRewardInfo.GetInt("golden_keys"));
            summaryItem.transform.SetParent(emptyPrefab.transform, false);
            emptyPrefab.transform.SetParent(RewardPanelGrid.transform, false);

            SummaryCards.Add(summaryItem);
        }
    }

    /// <summary>
    /// Opens the summary panel and reveals the queued cards one at a time. It does not advance, so
    /// SHOW_DAILY waits for a NextState call.
    /// </summary>
    void ShowSummary()
    {
        m_SummaryPanel.SetActive(true);
        StartCoroutine(DisplaySummaryCards());
        if (m_ItemAnimator)
        {
            m_ItemAnimator.SetTrigger("ShowSummary");
        }
    }
    /// <summary>
    /// Each summary item needs an Animator, since its "Show" trigger is set without a null check.
    /// </summary>
    IEnumerator DisplaySummaryCards()
    {
        for (int i = 0; i < SummaryCards.Count; i++)
        {
            SummaryCards[i].GetComponent<Animator>().SetTrigger("Show");
            if (m_SummaryItemAppear != null)
            {
                AudioManager.instance.PlayOneShot(m_SummaryItemAppear);
            }
            // Cards appear 0.25 seconds apart. With four cards, the last is triggered 0.75 seconds
            // after the first.
            yield return new WaitForSeconds(0.25f);
        }
    }

    /// <summary>
    /// Restores the UI hidden at START, resets the machine to NONE, and then runs tutorial,
    /// currency-highlight and chest-menu follow-ups.
    /// </summary>
    void EndChestUnlockSequence()
    {
        for (int i = 0; i < UIToDisable.Count; i++)
        {
            if (UIToDisable[i] != null && !UIToDisable[i].activeInHierarchy)
            {
                UIToDisable[i].SetActive(true);
            }
        }

        ShowSkipAnimationButton(false);
        GUIManager.instance.HideDialog(GUIManager.Dialog.CollectDialog);
        // Resetting to NONE here lets the next start click be accepted.
        ChangeState(UnlockState.NONE);
        GUIManager.instance.AllowedToGoToDifferentMenu = true;
        GUIManager.instance.ShowTopMenu(true);
        GUIManager.instance.ShowBottomMenu(true);

        TutorialCompleteMainMenuFTUE();
        // The highlight compares the balances saved before the reply with the current ones. For
        // example, 10 silver keys before and 7 after would show a spend of 3. Chest types other
        // than the three listed get no follow-up.
        switch ((ScrollDragHandler.ChestType)ChestVisualObjects.instance.SelectedChestId)
        {
            case ScrollDragHandler.ChestType.NORMAL:
                GUIManager.instance.ShowCurrencySpentHighlight(InGameCurrency.SILVER_KEYS, _silverKeysPriorToChestOpen, ProfileManager.m_PlayerSilverKeys);
                break;
            case ScrollDragHandler.ChestType.PREMIUM:
                GUIManager.instance.ShowCurrencySpentHighlight(InGameCurrency.GOLDEN_KEYS, _goldenKeysPriorToChestOpen, ProfileManager.m_PlayerGoldenKeys);
                break;
            case ScrollDragHandler.ChestType.RAID:
                ChestMenu.Instance.ChestScroll.Scroll(0);
                break;
        }
        TutorialFirstActMarkPremiumChestOpened();
        //animate the chest out
        ChestItem.m_SelectedItem.ChestAnimator.TrySetBool("Idle", true);
        ChestItem.m_SelectedItem.ChestAnimator.TrySetTrigger("MoveLeftSide");
        ProfileManager.Instance.UpdateAchievementProgress(ProfileManager.ACHIEVEMENT_ID.PURVEYOUR_CROSS, 1f);

        ChestMenu.Instance.Refresh();
    }

    /// <summary>
    /// Only raises a flag; the current stage does not change.
    /// </summary>
    public void UnlockAnimSkip()
    {
        m_SkipUnlockBoom = true;
    }

    void RequestCompanyChestOpen()
    {
        m_ServerCallDone = false;
        if (NetworkRequestManager.Instance != null)
        {
            ChatModule.ChatModuleRequests.SendCompanyChestClaim(NetworkRequestManager.Instance, OnChestOpenResponse);
        }
        else
        {
            Debug.LogError("*** ChestUnlockSequence.RequestCompanyChestOpen NetworkRequestManager.Instance Is Null");
        }
    }

    /// <summary>
    /// Requests the open for the selected chest; the path carries the player id and then the chest
    /// id.
    /// </summary>
    void RequestChestOpen()
    {
        m_ServerCallDone = false;
        if (NetworkRequestManager.Instance != null)
        {
            NetworkRequestManager.Instance.Request("/chest/open_v2/" + ProfileManager.m_PlayerId + "/" + ChestItem.m_SelectedItem.m_Id,
                                                    null, ProfileManager.GetWWWHeader(), OnChestOpenResponse);
        }
        else
        {
            Debug.LogError("*** ChestUnlockSequence.RequestChestOpen NetworkRequestManager.Instance Is Null");
        }
    }

    /// <summary>
    /// Applies the server's reply: it queues card rewards, updates balances and inventories, and
    /// then advances to the unlock animation.
    /// </summary>
    void OnChestOpenResponse(string jsonStr)
    {
        // Unity's equality operator makes a destroyed component compare equal to null, so a reply
        // that arrives after destruction is dropped.
        if (this == null)
            return;
        chestRewardInfo = new JSONObject(jsonStr);
        // A reply with a "msg" field is treated as a failure and ends a running sequence without
        // showing rewards.
        if (chestRewardInfo == null || chestRewardInfo.HasField("msg"))
        {
            if (m_State != UnlockState.NONE)
            {
                ChangeState(UnlockState.END);
            }
            return;
        }

        // A reply with no card bundle also ends the sequence, even if it carries gold or keys.
        JSONObject cardsBundle = chestRewardInfo.GetField("cardsBundle");
        if (cardsBundle == null || cardsBundle.Count == 0)
        {
            Debug.LogError("OnChestOpenResponse: json missing cardsBundle!");
            if (m_State != UnlockState.NONE)
            {
                ChangeState(UnlockState.END);
            }
            return;
        }
        for (int i = 0; i < cardsBundle.Count; i++)
        {
            JSONObject bundle = cardsBundle[i];
            if (bundle == null)
                continue;
            // Each bundle is appended to the shared queue that CollectCard consumes from the
            // front.
            ChestCardRewardObject card = new ChestCardRewardObject(bundle);
            ChestVisualObjects.instance.CardRewards.Add(card);

            // These fields are overwritten on each pass, so after the loop they hold the last
            // card's values.
            ChestVisualObjects.instance.UnitReward = card.SquadType;
            ChestVisualObjects.instance.CommandReward = card.CommandType;
            ChestVisualObjects.instance.Rank = card.Rank;
            ChestVisualObjects.instance.Amount = card.Amount;

            string cardId = string.Empty;
            string cardType = string.Empty;

            if (card.SquadType != CharacterManager.SquadTypes.NONE)
            {
                cardId = card.SquadType.ToString();
                cardType = CharacterManager.GetCardType(card.SquadType).ToString();

                // The held amount is read before all_units is loaded further down, so it reflects
                // the count from before this chest.
                card.OldAmount = PlayerUnitsModule.PlayerUnitsManager.GetUnitAmount(card.SquadType);
            }
            else if (card.CommandType != CommandModule.CommandManager.CommandTypes.NONE)
            {
                cardId = card.CommandType.ToString();
                cardType = "COMMAND";

                card.OldAmount = PlayerCommandsModule.PlayerCommandsManager.GetCommandAmount(card.CommandType);
            }

            // One analytics event is sent per card.
            SendAnalyticsCardGainedEvent(cardId, cardType, card.Rank, card.Level);
        }

        if (m_CollectGoldAmountLabel)
        {
            m_CollectGoldAmountLabel.text = "+" + chestRewardInfo.GetInt("gold");
        }
        if (m_CollectGoldKeysAmountLabel)
        {
            m_CollectGoldKeysAmountLabel.text = "+" + chestRewardInfo.GetInt("golden_keys");
        }
        if (m_CollectSilverKeysAmountLabel)
        {
            m_CollectSilverKeysAmountLabel.text = "+" + chestRewardInfo.GetInt("silver_keys");
        }

        // Saved before the balances are replaced below, for the spent highlight at END.
        _silverKeysPriorToChestOpen = ProfileManager.m_PlayerSilverKeys;
        _goldenKeysPriorToChestOpen = ProfileManager.m_PlayerGoldenKeys;

        // A missing balance field leaves the current value, since it is the default. The result is
        // clamped to 0 through 1,000,000,000, so a reported gold_balance of -5 becomes 0.
        ProfileManager.m_PlayerGold = Mathf.Clamp(chestRewardInfo.GetInt("gold_balance", ProfileManager.m_PlayerGold), 0, 1000000000);
        ProfileManager.m_PlayerSilverKeys = Mathf.Clamp(chestRewardInfo.GetInt("silver_key_balance", ProfileManager.m_PlayerSilverKeys), 0, 1000000000);
        ProfileManager.m_PlayerGoldenKeys = Mathf.Clamp(chestRewardInfo.GetInt("gold_key_balance", ProfileManager.m_PlayerGoldenKeys), 0, 1000000000);
        if (ProfileManager.OnProfileLoaded != null)
        {
            ProfileManager.OnProfileLoaded.Invoke();
        }

        // Inventories and the battle deck are reloaded only when the reply includes them.
        if (chestRewardInfo.HasField("all_units"))
        {
            PlayerUnitsManager.LoadPlayerUnitsFromJSON(chestRewardInfo.GetField("all_units"));
        }
        if (chestRewardInfo.HasField("all_commands"))
        {
            PlayerCommandsManager.LoadPlayerCommandsFromJSON(chestRewardInfo.GetField("all_commands"));
        }

        if (chestRewardInfo.HasField("battleDeck"))
        {
            PlayerUnitsManager.LoadPlayerBattleDeckFromJson(chestRewardInfo.GetField("battleDeck"));
        }
        
        if (SquadSelectionScreen.instance != null)
            SquadSelectionScreen.instance.InitPage();

        AnalyticsEventSender.SendChestTypeOpenedEvent(ChestItem.m_SelectedItem.m_Currency);

        // Advancing from SERVER_REQUEST enters UNLOCK_ANIM.
        m_ServerCallDone = true;
        NextState();
    }

    void TutorialFirstActMarkPremiumChestOpened()
    {
        if (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial()
            && !TutorialManager.Instance.PremiumChestUnlocked && TutorialManager.Instance.CurrentTutorialType == TutorialManager.TutorialType.FTUEFirstAct)
        {
            TutorialManager.Instance.PremiumChestUnlocked = true;
        }
    }

    void TutorialCompleteMainMenuFTUE()
    {
        if (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial()
            && !TutorialManager.Instance.ChestUnlocked && TutorialManager.Instance.CurrentTutorialType == TutorialManager.TutorialType.FTUEMainMenu)
        {
            TutorialManager.Instance.ChestUnlocked = true;

            ChestMenu chestMenu = GetComponent<ChestMenu>();

            if (chestMenu != null)
                chestMenu.ChestScrollDragHandler.DisablePlayerInput(false);
        }
    }

    void SendAnalyticsCardGainedEvent(string cardName, string cardType, int rank, int level)
    {
        AnalyticsEventSender.CardGainedParameters eventParams = new AnalyticsEventSender.CardGainedParameters();
        eventParams.CurrentOfficer = "N/A";
        eventParams.CurrentOfficerLevel = 0;
        eventParams.UserLevel = ProfileManager.m_PlayerRank;
        eventParams.UserScore = ProfileManager.m_PlayerMedals;
        eventParams.UserXP = ProfileManager.m_PlayerXP;
        eventParams.GrindCurrencyBalance = ProfileManager.m_PlayerGold;
        eventParams.PremiumCurrencyBalance = ProfileManager.m_PlayerGoldenKeys;
        eventParams.CardLevel = level;
        eventParams.CardName = cardName;
        eventParams.CardRank = rank;
        eventParams.CardSource = "CHEST";
        eventParams.CardType = cardType;
        eventParams.ChangeType = "ADDED";
        // A rank outside the table falls back to "COMMON". For example, rank -1, or a rank equal
        // to the table's length, both give "COMMON".
        eventParams.CardRarity = (rank < 0 || CharacterManager.RARITY_NAMES.Length <= rank) ? "COMMON" : CharacterManager.RARITY_NAMES[rank];

        AnalyticsEventSender.SendCardGainedEvent(eventParams);
    }

    /// <summary>
    /// Reports the chest open as a trade. Golden-key chests are tagged PREMIUM with "Gold key", and
    /// any other currency PREMIUM_GRIND with "Silver key".
    /// </summary>
    void SendAnalyticsIAPEvent(JSONObject json, CharacterManager.SquadTypes squadType)
    {
        if (json == null)
        {
            return;
        }

        string productCategory = (ChestItem.m_SelectedItem.m_Currency == InGameCurrency.GOLDEN_KEYS) ? "PREMIUM" : "PREMIUM_GRIND";
        string productCurrency = (ChestItem.m_SelectedItem.m_Currency == InGameCurrency.GOLDEN_KEYS) ? "Gold key" : "Silver key";
        string productTitle = "Chest unlock";
        string purchaseType = "TRADE";
        string productId = ChestItem.m_SelectedItem.m_Id;
        // Specific for this case
        string productIdSpecific = string.Empty;

        IAPProductCurrency chestCurrency = new IAPProductCurrency(productCategory, productCurrency, ChestItem.m_SelectedItem.m_Cost);
        IAPProductCurrency grindEarned = new IAPProductCurrency("GRIND", "Gold", json.GetInt("gold"));
        IAPProductCurrency premiumEarned = new IAPProductCurrency("PREMIUM", "Gold key", json.GetInt("golden_keys"));
        IAPProductCurrency rewardEarned = new IAPProductCurrency("Unit", squadType.ToString(), 1);
        // Send event
        AnalyticsEventSender.SendIAPEvent(productTitle, purchaseType, productIdSpecific, productId, grindEarned, premiumEarned, null, rewardEarned, chestCurrency);
    }

    void SendAnalyticsChestOpenedEvent(JSONObject json, CharacterManager.SquadTypes squadType)
    {
        if (json == null)
        {
            return;
        }

        AnalyticsEventSender.SendChestOpenenedEvent(ChestItem.m_SelectedItem.m_ChestName, ChestItem.m_SelectedItem.m_Id,
                                                       ChestItem.m_SelectedItem.m_Currency.ToString(), ChestItem.m_SelectedItem.m_Cost,
                                                       new IAPProductCurrency("GRIND", "Gold", json.GetInt("gold")),
                                                       new IAPProductCurrency("PREMIUM", "Gold key", json.GetInt("golden_keys")),
                                                       new IAPProductCurrency("Unit", squadType.ToString(), 1));
    }
    
    /// <summary>
    /// Changes the skip button only when its active state differs from the request, and does
    /// nothing if it is unassigned.
    /// </summary>
    void ShowSkipAnimationButton(bool visible)
    {
        if (m_SkipAnimationButton != null && m_SkipAnimationButton.activeSelf != visible)
        {
            m_SkipAnimationButton.SetActive(visible);
        }
    }

    /// <summary>
    /// Toggles the daily panel only when it is assigned and its state actually changes.
    /// </summary>
    void ShowDailyProgression(bool visible)
    {
        if (m_dailyProgressPanel != null && m_dailyProgressPanel.activeSelf != visible)
        {
            m_dailyProgressPanel.SetActive(visible);

            // For any chest other than DAILY, showing the panel advances at once, which ends the
            // sequence. ExitState then hides the panel again within the same call.
            if (ChestItem.m_SelectedItem.m_Currency != InGameCurrency.DAILY)
            {
                if (visible)
                {
                    NextState();
                }
            }
        }
    }
    #endregion
}
