/*
 * Progress screen for the active raid. UpdateUI runs on each enable and again after a reward
 * claim's animation settles. It rebuilds a horizontal row of mission cards from every act, fills
 * the current mission's rewards and the progress, cost and chest labels, then toggles the act,
 * claim and completed layers. The event's Progress value is treated as the index of the current
 * mission, counted across all acts in order. Claiming asks the live event manager for the mission
 * reward; its callback plays the reward animation and waits for the idle state before refreshing.
 * The static raid-ended event greys out the attack button while the panel is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using System.Text;
public class RaidProgressPanel : BaseWindow
{
    public Transform m_CampaignGrid;
    public ScrollRect ScrollView;
    public Button attackButton;
    public TextMeshProUGUI titleLabel;
    public UIRewardItem[] battleRewards;
    public TextMeshProUGUI timerLabel;
    public TextMeshProUGUI currentProgressLabel;
    public TextMeshProUGUI maxProgressLabel;
    public TextMeshProUGUI battleCostLabel;
    public TextMeshProUGUI currentChestLabel;
    public TextMeshProUGUI actOpenLabel;
    public Button collectPrizeButton;
    public Animator battleRewardsAnim;
    /// <summary>
    /// CheckCanPlayerCollect sets this, and DoClaimRewards clears it after sending a request, so
    /// further claim presses return early.
    /// </summary>
    bool PrizeCollectable = true;
    public GameObject CampaignItemPrefab, raidActiveLayer, raidActNotActiveLayer, raidCompletedLayer, claimChestButton, blackVeil;
    /// <summary>
    /// Each mission becomes one card placed 190 units to the right of the previous one, starting at
    /// 190, and the grid is then widened by three more card widths. Example: acts of 3 and 2
    /// missions place cards at 190 through 950 and set the width to 1520.
    /// </summary>
    private void PopulateGrid()
    {
        // Each missing dependency logs an error and returns, leaving the existing cards in place.
        if (null == m_CampaignGrid)
        {
            Debug.LogError(string.Format("RaidProgressPanel.PopulateGrid: m_CampaignGrid is missing!"), 0);
            return;
        }
        if (null == CampaignItemPrefab)
        {
            Debug.LogError(string.Format("RaidProgressPanel.PopulateGrid: CampaignItemPrefab is missing!"), 0);
            return;
        }
        if (null == LiveEventManager.Instance)
        {
            Debug.LogError(string.Format("RaidProgressPanel.PopulateGrid: LiveEventManager is missing!"), 0);
            return;
        }
        if (LiveEventManager.Instance.activeEvent == null)
        {
            Debug.LogError(string.Format("RaidProgressPanel.PopulateGrid: Active event is missing!"), 0);
            return;
        }
        LiveEventRaid raid = (LiveEventRaid)LiveEventManager.Instance.activeEvent;
        if (raid == null)
        {
            Debug.LogError(string.Format("RaidProgressPanel.PopulateGrid: Raid is missing!"), 0);
            return;
        }
        LiveEventRaid.RaidAct[] acts = raid.GetRaidActs();
        if (acts == null)
        {
            Debug.LogError(string.Format("RaidProgressPanel.PopulateGrid: Raid acts are missing!"), 0);
            return;
        }
        // Destroy the existing campaign items
        for (int iCampaignTransforms = 0; iCampaignTransforms < m_CampaignGrid.childCount; iCampaignTransforms++)
        {
            // Destroy removes the object only after the current update, so childCount does not
            // shrink during this loop and every old card is visited.
            Transform transform = m_CampaignGrid.GetChild(iCampaignTransforms);
            if (transform)
            {
                Destroy(transform.gameObject);
            }
        }
        // Progress is compared with missionIndex, which keeps counting across acts. With acts of 3
        // and 2 missions, progress 4 selects the second mission of the second act.
        int maxProgress = LiveEventManager.Instance.activeEvent.MaxProgress();
        int progress = LiveEventManager.Instance.activeEvent.Progress;
        int totalWidth = 0;
        int missionIndex = 0;
        for (int j = 0; j < acts.Length; j++)
        {
            var act = acts[j];
            for (int i = 0; i < act.missions.Length; i++)
            {
                totalWidth += 190;
                GameObject gameObject = Instantiate(CampaignItemPrefab);
                // break leaves only this act's mission loop, so later acts are still built;
                // continue skips the rest of this card's setup.
                if (!gameObject) break;
                CampaignItem campaignItem = gameObject.GetComponent<CampaignItem>();
                if (!campaignItem) continue;
                LiveEventRaid.RaidMission mission = act.missions[i];
                DateTime actStart = act.start_date;
                // True once the act's start time has passed. It decides whether the act's first
                // card gets a countdown and whether the attack button is made usable.
                bool isOver = actStart <= DateTime.UtcNow;
                // Only the first mission of an act carries the act title, mission name and
                // description. For an act that has not started, the title also gets the time left
                // until it starts.
                if (i == 0)
                {
                    campaignItem.m_BattleTitle = act.title;
                    campaignItem.m_BattleName = mission.name;
                    campaignItem.m_BattleDescription = mission.description;
                    campaignItem.m_TitleText = act.title;
                    if (isOver == false)
                    {
                        TimeSpan temp = actStart - DateTime.UtcNow;
                        StringBuilder c = new StringBuilder();
                        ToolKit.TimeLeftToString(temp, ref c,3);
                        campaignItem.m_BattleTitle = string.Format("{0} {1}", campaignItem.m_BattleTitle, c);
                    }
                }
                // Completed missions show unlocked with a white connector line; all others stay
                // locked, and the current one is marked as selected below.
                if (mission.isCompleted)
                {
                    campaignItem.SetLocked(false);
                    campaignItem.m_ItemLine.color = Color.white;

                }
                else
                {
                    campaignItem.SetLocked(true);
                }

                // The attack button is set only when a card matches progress. If progress equals
                // the total mission count, no card matches and the button keeps its earlier state.
                if (progress == missionIndex)
                {
                    campaignItem.SetSelected(true);
                    campaignItem.m_ItemLine.color = Color.white;
                    if (isOver)
                    {
                        attackButton.interactable = true;
                        attackButton.GetComponent<Image>().color = Color.white;

                    }
                    else
                    {
                        attackButton.interactable = false;
                        attackButton.GetComponent<Image>().color = Color.gray;
                    }
                }

                campaignItem.m_BattleButton = null;
                campaignItem.m_BattleButtonImage = null;
                campaignItem.ScrollView = ScrollView;

                // Fix to card backs being interactable
                Button button = campaignItem.GetComponent<Button>();
                if (button)
                {
                    button.interactable = false;
                }

                // Setup the transform
                Transform transformGameObject = gameObject.transform;
                transformGameObject.SetParent(m_CampaignGrid);
                transformGameObject.localScale = Vector3.one;
                // The card is parented before being positioned, so localPosition is relative to
                // the grid; x is the running total, so the first card sits at 190 rather than 0.
                transformGameObject.localPosition = new Vector3(totalWidth, -300, 0.0f);

                missionIndex++;
            }
        }

        // Move the first child further back in the sibling order on each pass
        for (int iCampaignItem = 0; iCampaignItem < m_CampaignGrid.childCount; ++iCampaignItem)
        {
            Transform transform = m_CampaignGrid.GetChild(0);
            if (transform == null)
            {
                continue;
            }

            // Each pass reads whichever transform is child 0 at that moment and moves it to
            // childCount minus the pass number, so the target slot shifts one step toward the
            // front on each pass.
            transform.SetSiblingIndex(m_CampaignGrid.childCount - iCampaignItem);
        }

        // Three extra card widths are added after the last card is placed, so the grid extends
        // past the final card.
        totalWidth += 190;
        totalWidth += 190;
        totalWidth += 190;
        RectTransform rectTransform = m_CampaignGrid.GetComponent<RectTransform>();
        rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, totalWidth);
    }
    private void OnEnable()
    {
        if (LiveEventManager.IsAlive() == false)
        {
            return;
        }
        if (titleLabel != null)
        {
            titleLabel.text = LiveEventManager.Instance.activeEvent.title;
        }
        battleRewardsAnim.enabled = false;
        // The static event is subscribed on each enable that passes the manager check and removed
        // in OnDisable, so a hidden panel stops reacting.
        LiveEventManager.OnRaidEventEnded += OnRaidEventEnded;
        UpdateUI();
    }

    void OnDisable()
    {
        LiveEventManager.OnRaidEventEnded -= OnRaidEventEnded;
    }

    /// <summary>
    /// Only the attack button changes; the rest of the screen stays as it was until the next
    /// UpdateUI.
    /// </summary>
    void OnRaidEventEnded()
    {
        attackButton.interactable = false;
        attackButton.GetComponent<Image>().color = Color.gray;
    }

    private void UpdateUI()
    {
        // WaitAndChangeRewards calls this again, so each claim rebuilds every card and label from
        // the event's current data.
        PopulateGrid();
        ShowBattleRewards();
        UpdateProgressLabel();
        UpdateBattleCostLabel();
        UpdateCurrentChestLabel();
        CheckIfRaidActIsOpen();
        CheckCanPlayerCollect();
        CheckIfRaidIsCompleted();
        if (timerLabel != null)
        {
            StringBuilder sb = new StringBuilder();
            DateTime currentTime = DateTime.UtcNow;
            LiveEvent activeEvent = LiveEventManager.Instance.activeEvent;
            TimeSpan item = activeEvent.endDate - currentTime;
            ToolKit.TimeLeftToString(item,ref sb,3);
            timerLabel.text = sb.ToString();
        }


    }
    void CheckIfRaidActIsOpen()
    {
        DateTime currentTime = DateTime.UtcNow;

        LiveEventRaid raid = (LiveEventRaid)LiveEventManager.Instance.activeEvent;
        LiveEventRaid.RaidAct currentAct = raid.GetCurrentAct();
        // A completed raid hides both act layers whatever the dates; otherwise the current act's
        // start time chooses between the active layer and the countdown layer.
        if (raid.IsCompleted() == false)
        {
            if (currentAct.start_date <= currentTime)
            {
                ToolKit.SetActive(raidActiveLayer, true);
                ToolKit.SetActive(raidActNotActiveLayer, false);

            }
            else
            {
                ToolKit.SetActive(raidActiveLayer, false);
                ToolKit.SetActive(raidActNotActiveLayer, true);
                TimeSpan temp = currentAct.start_date - currentTime;
                StringBuilder sb = new StringBuilder();
                ToolKit.TimeLeftToString(temp, ref sb,3);
                // The act number follows the localized act word directly, with no space between
                // them.
                actOpenLabel.text = ScriptLocalization.Get("MoW/ACT") + currentAct.actNumber + " " + ScriptLocalization.Get("MoW/STARTS_IN") + " " + sb.ToString();
            }
        }
        else
        {
            ToolKit.SetActive(raidActiveLayer, false);
            ToolKit.SetActive(raidActNotActiveLayer, false);
        }
    }

    void CheckIfRaidIsCompleted()
    {
        if (LiveEventManager.IsAlive() == false) { return; }
        LiveEventRaid raid = (LiveEventRaid)LiveEventManager.Instance.activeEvent;
        // Progress must also be above zero, so a raid reported as completed with progress 0 keeps
        // the completed layer and the chest button hidden.
        if (raid.IsCompleted() == true && raid.Progress > 0)
        {
            ToolKit.SetActive(raidCompletedLayer, true);
            ToolKit.SetActive(claimChestButton, true);
        }
        else
        {
            ToolKit.SetActive(raidCompletedLayer, false);
            ToolKit.SetActive(claimChestButton, false);
        }
    }

    /// <summary>
    /// Switches to the chest menu, scrolls its chest list and marks the chest entry in the bottom
    /// menu as selected.
    /// </summary>
    public void ShowRewardChest()
    {
        GUIManager.instance.ChangeTo(GUIManager.Panel.ChestMenu);
        ChestMenu.Instance.GetComponent<ChestMenu>().ChestScroll.Scroll(5);
        GUIManager.instance.bottomMenu.GetComponent<BottomMenuPanel>().SetItemActive(GUIManager.Panel.ChestMenu);
    }
    void CheckCanPlayerCollect()
    {
        LiveEventRaid raid = (LiveEventRaid)LiveEventManager.Instance.activeEvent;
        if (raid != null)
        {
            // The mission returned for -1 decides the claim state: the veil and collect button
            // show only when that mission is completed and its rewards are unclaimed, and a null
            // result hides both.
            LiveEventRaid.RaidMission completedMission = raid.GetMissionByProgress(-1);
            if (completedMission == null)
            {
                ToolKit.SetActive(blackVeil, false);
                ToolKit.SetActive(collectPrizeButton, false);
                PrizeCollectable = false;
                return;
            }
            if (completedMission.isCompleted == true && completedMission.hasClaimedRewards == false)
            {
                ToolKit.SetActive(blackVeil, true);
                ToolKit.SetActive(collectPrizeButton, true);
                PrizeCollectable = true;
            }
            else
            {
                ToolKit.SetActive(blackVeil, false);
                ToolKit.SetActive(collectPrizeButton, false);
                PrizeCollectable = false;
            }
        }
        else
        {
            ToolKit.SetActive(blackVeil, false);
            ToolKit.SetActive(collectPrizeButton, false);
            PrizeCollectable = false;
        }
    }

    public void DoClaimRewards()
    {
        // The flag and button are cleared right after the request is sent, before any reply, so a
        // second press while it is pending returns here.
        if (PrizeCollectable == false)
        {
            return;
        }
        JSONObject id = new JSONObject();
        id.AddField("event_id", LiveEventManager.Instance.activeEvent._id);
        JSONObject postdata = new JSONObject();
        postdata.AddField("bundle", id);
        // The animation and the later refresh run only inside the callback given to the manager;
        // until it runs, the collect button stays hidden.
        LiveEventManager.Instance.RequestRaidMissionReward(() =>
        {
            battleRewardsAnim.enabled = true;
            battleRewardsAnim.Play("_RaidProgressScreen_Rewards_Init");
            StartCoroutine(WaitAndChangeRewards());
        });
        PrizeCollectable = false;
        ToolKit.SetActive(collectPrizeButton, false);
    }
    IEnumerator WaitAndChangeRewards()
    {
        bool changeRewards = false;
        // Let the animator update once so the state read below is the one started by Play.
        yield return null;
        // Polls once per frame until layer 0 of the animator reaches the idle state, then rebuilds
        // the screen so the new mission's rewards appear after the animation.
        while (changeRewards == false)
        {
            AnimatorStateInfo info = battleRewardsAnim.GetCurrentAnimatorStateInfo(0);
            if (info.IsName("_RaidProgressScreen_Rewards_Idle"))
            {
                changeRewards = true;
            }
            yield return null;
        }
        UpdateUI();
    }
    public void ChangeRewards()
    {
        UnityEngine.Debug.Log("Claim REWARDS DONE ");
    }
    private void UpdateBattleCostLabel()
    {
        if (battleCostLabel != null)
        {
            LiveEventRaid raid = (LiveEventRaid)LiveEventManager.Instance.activeEvent;
            battleCostLabel.text = raid.battleCost.amount.ToString();
        }
    }
    private void UpdateCurrentChestLabel()
    {
        if (currentChestLabel != null)
        {
            // Shows the next chest number, one above progress, so progress 0 shows 1.
            currentChestLabel.text = (LiveEventManager.Instance.activeEvent.Progress + 1).ToString();
        }
    }

    private void UpdateProgressLabel()
    {
        if (currentProgressLabel != null)
        {
            currentProgressLabel.text = LiveEventManager.Instance.activeEvent.Progress.ToString();
        }
        if (maxProgressLabel != null)
        {
            // With the slash prefix, the two labels read as progress out of the maximum, for
            // example 3 and /10.
            maxProgressLabel.text = "/" + LiveEventManager.Instance.activeEvent.MaxProgress().ToString();
        }
    }

    /// <summary>
    /// Fills reward slots by position from the current mission. Rewards beyond the number of slots
    /// are not shown, and a null reward or null slot leaves that slot's previous content.
    /// </summary>
    public void ShowBattleRewards()
    {
        LiveEventRaid raid = (LiveEventRaid)LiveEventManager.Instance.activeEvent;
        LiveEventRaid.RaidMission currentMission = raid.GetMissionByProgress(raid.Progress);
        if (currentMission == null)
        {
            return;
        }
        for (int i = 0; i < currentMission.rewards.Length; i++)
        {
            if (currentMission.rewards[i] == null)
            {
                continue;
            }
            if (i < battleRewards.Length)
            {
                if (battleRewards[i] == null)
                {
                    continue;
                }
                battleRewards[i].SetPrize(currentMission.rewards[i].amount.ToString(), currentMission.rewards[i].currency);
            }
        }
    }

    public void BattleButtonClicked()
    {
        LiveEventRaid item = (LiveEventRaid)LiveEventManager.Instance.activeEvent;
        LiveEventRaid.RaidMission currentMission = item.GetMissionByProgress(-1);
        // Stamina is checked against the battle cost. The usage is then reported, and the same
        // amount is taken from the local stamina value before the raid match is set up.
        if (StaminaManager.instance.currentStaminaAmount >= item.GetBattleCost().amount)
        {
            StaminaManager.instance.UsePlayerEnergy("LIVE_EVENT", LiveEventManager.Instance.activeEvent._id);
            StaminaManager.instance.currentStaminaAmount -= item.GetBattleCost().amount;
            GUIManager.instance.ShowCurrencySpentHighlight(InGameCurrency.ENERGY, 0, 0);
            GUIManager.instance.ShowConnectingScreen(MatchCategory.RankedMatch);
            StartCoroutine(AudioFadeOut.FadeOutMusic(AudioManager.instance.musicSource, 0.5f, AudioManager.instance.enterBattleSound, false));
            NGNetworkManager.instance.SetupRaidMatch();
        }
        else
        {
            // Without enough stamina the player is sent to the out-of-fuel panel with a localized
            // message.
            GUIManager.instance.ChangeTo(GUIManager.Panel.OutOfFuelPanel);
            if (GUIManager.instance.OutOfFuelPanel != null)
            {
                OutOfFuelPanel panel = GUIManager.instance.OutOfFuelPanel.GetComponent<OutOfFuelPanel>();
                if (panel != null)
                {
                    panel.SetText(ScriptLocalization.Get("MoW/OUT_OF_FUEL"));
                }
            }
        }
    }
    public void ShowRewardPanel()
    {
        GUIManager.instance.ShowDialog(GUIManager.Dialog.RaidRewardDialog, true);
    }
}
