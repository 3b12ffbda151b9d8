/*
 * Entry screen for the active raid. Each enable fills in the event text, the fee and its currency
 * icon, each act's opening time and the raid's remaining time, and enables entry only if the
 * player can pay the fee. Pressing entry may first ask for confirmation, then asks the live event
 * manager to activate the event. The loaded-event callback deducts the fee and switches to the
 * bought panel, and it is subscribed only for that one activation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using System.Text;
public class RaidEntryPanel : BaseWindow
{
    public TextMeshProUGUI title;
    public TextMeshProUGUI description;
    public TextMeshProUGUI costLabel;
    public Image resourceIcon;
    private LiveEvent activeEvent;
    public RaidActInfo[] raidLabels;
    public TextMeshProUGUI raidEndLabel;
    public Button entryButton;
    public Image entryButtonImage;
    public Sprite insufficientFundsSprite;
    public Sprite sufficientFundsSprite;
    static Action cvv;
    public GameObject completedButton;
    private void OnEnable()
    {
        // With no live event manager there is no event to read, so the panel leaves for the main
        // menu.
        if (LiveEventManager.IsAlive() == false)
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
            return;
        }

        DateTime currentTime = DateTime.UtcNow;
        activeEvent = LiveEventManager.Instance.activeEvent;
        if (title != null)
        {
            title.text = activeEvent.title;
        }
        if (description != null)
        {
            description.text = activeEvent.description;
        }
        if (costLabel != null)
        {
            costLabel.text = (activeEvent.EntryFee.ToString());
        }

        resourceIcon.sprite = SpriteManager.Instance.GetRewardSprite(activeEvent.EntryFeeCurrency);
        LiveEventRaid raid = (LiveEventRaid)LiveEventManager.Instance.activeEvent;
        // Act i is told it opens i days after the raid start; acts beyond the number of label
        // slots get no label.
        for (int i = 0; i < raid.GetRaidActs().Length; i++)
        {
            if (i < raidLabels.Length)
            {
                raidLabels[i].CheckIsActive(raid.startDate, i, raid.GetRaidActs().Length);
            }
        }
        if (raidEndLabel != null)
        {
            TimeSpan temp = activeEvent.endDate - currentTime;
            StringBuilder b = new StringBuilder();
            ToolKit.TimeLeftToString(temp, ref b, 3);
            raidEndLabel.text = b.ToString();
        }
        // Affordability is checked only when the panel is enabled, so the button reflects the
        // balances at that moment.
        if (!HasEntryFee())
        {
            entryButton.interactable = false;
            entryButtonImage.sprite = insufficientFundsSprite;
            costLabel.color = Color.red;
        }
        else
        {
            entryButton.interactable = true;
            entryButtonImage.sprite = sufficientFundsSprite;
            costLabel.color = Color.white;
        }

        // Only a completed raid whose reward chest is already opened swaps the entry button for
        // the completed button; a completed raid with its chest unopened still shows the entry
        // button.
        if (activeEvent.IsCompleted() && activeEvent.IsRewardChestOpened)
        {
            ToolKit.SetActive(completedButton, true);
            ToolKit.SetActive(entryButton, false);
        }
        else
        {
            ToolKit.SetActive(completedButton, false);
            ToolKit.SetActive(entryButton, true);
        }
        
    }
   
    public void EntryButtonClicked()
    {
        if (LiveEventManager.IsAlive() == false)
        {
            return;
        }
        if (LiveEventManager.Instance.activeEvent.IsCompleted())
        {
            return;
        }
        //Confirm if raid ends within 1 hour
        LiveEvent l = LiveEventManager.Instance.activeEvent;
        DateTime now = DateTime.UtcNow;
        TimeSpan end = l.endDate - now;
        // TotalHours covers the whole span, while end.Minutes is only the minutes part: 45 minutes
        // 30 seconds left shows 45, and exactly one hour left shows 0.
        if (end.TotalHours <= 1)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("The Raid will End in ");
            sb.Append("<color=red>");
            sb.Append(end.Minutes.ToString());
            sb.Append("</color>");
            sb.Append(" minutes. Are you sure you want to purchase an Entry ?");
            GUIManager.instance.dialog.Show(LiveEventManager.Instance.activeEvent.title,
           sb.ToString(),
           () => {
               StartEvent();
               GUIManager.instance.dialog.Close();
               return;
           }, "YES", () => {
               GUIManager.instance.dialog.Close();
               return;
           }, "NO");
        }
        else
        {
            StartEvent();
        }
    }
    void StartEvent()
    {
        if (HasEntryFee())
        {

            // Removing before adding keeps at most one subscription, so repeated presses do not
            // stack handlers that would each deduct the fee.
            LiveEventManager.Instance.OnLiveEventLoaded -= EventActivated;
            LiveEventManager.Instance.OnLiveEventLoaded += EventActivated;
            LiveEventManager.Instance.TryActivateEvent(ProfileManager.m_PlayerId);
        }
    }
    bool HasEntryFee()
    {
        LiveEvent e = LiveEventManager.Instance.activeEvent;
        if (e == null) { return false; }
        // Currencies other than these three fall through and count as affordable. Example: a fee
        // of 50 with 40 golden keys returns false, and with 50 keys it returns true, because only
        // a larger fee fails.
        switch (e.EntryFeeCurrency)
        {
            case InGameCurrency.GOLDEN_KEYS:
                if (e.EntryFee > ProfileManager.m_PlayerGoldenKeys) { return false; }
                break;
            case InGameCurrency.GOLD:
                if (e.EntryFee > ProfileManager.m_PlayerGold) { return false; }
                break;
            case InGameCurrency.SILVER_KEYS:
                if (e.EntryFee > ProfileManager.m_PlayerSilverKeys) { return false; }
                break;
        }
        return true;
    }
    void OnDisable()
    {
        if (LiveEventManager.IsAlive() == false)
        {
            return;
        }
        LiveEventManager.Instance.OnLiveEventLoaded -= EventActivated;
    }
    void EventActivated(LiveEvent e)
    {
        // The local balance is reduced only once the manager reports the event loaded, in the same
        // currency that HasEntryFee checked.
        switch (e.EntryFeeCurrency)
        {
            case InGameCurrency.GOLDEN_KEYS:
                ProfileManager.m_PlayerGoldenKeys -= e.EntryFee;
                break;
            case InGameCurrency.GOLD:
                ProfileManager.m_PlayerGold -= e.EntryFee;
                break;
            case InGameCurrency.SILVER_KEYS:
                ProfileManager.m_PlayerSilverKeys -= e.EntryFee;
                break;
        }
        // Unsubscribing here makes the handler fire once per activation request.
        LiveEventManager.Instance.OnLiveEventLoaded -= EventActivated;

        if (e != null)
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.RaidBoughPanel);
        }

    }

    public void ShowTopRewards()
    {
        GUIManager.instance.ShowDialog(GUIManager.Dialog.RaidRewardTopDialog, true);
    }
}
