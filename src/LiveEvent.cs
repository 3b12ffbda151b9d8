/*
 * Abstract base for a timed live event built from a server JSON object. Initialize copies the
 * event's id, localized text, dates, entry fee, chest list and progress into fields, and
 * subclasses supply Update, completion and step logic. The integer progress also serves as an
 * index into the chests array, so the current chest is chestData[progress] and the next one is
 * chestData[progress + 1]. Card data for either chest is picked from its cardBundle list by
 * comparing xp with each bundle's xp_requirement.
 */
using I2.Loc;
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public abstract class LiveEvent
{
    internal string title;
    internal string description;
    internal string _id;
    internal DateTime startDate { get; private set; }
    internal DateTime endDate { get; private set; }
    internal DateTime lastUpdateReceived { get; private set; }
    internal int EntryFee { get; private set; }
    internal InGameCurrency EntryFeeCurrency { get; private set; }
    internal bool IsRewardChestOpened { get; private set; }

    protected int progress;
    protected int lastStep;

    protected JSONObject topRewards;
    protected JSONObject rewards;

    protected bool isStarted;
    protected JSONObject chestData;
    protected JSONObject content;

    public virtual void Initialize(JSONObject json)
    {
        _id = json.GetString("_id", string.Empty);
        title = GetLocalizedString(json, "title");
        description = GetLocalizedString(json, "description");
        topRewards = json.GetField("topChest");
        isStarted = json.GetBool("isStarted", false);
        chestData = json.GetField("chests");
        // Missing dates default to DateTime.MinValue. With end_date at MinValue, IsActive is
        // false, because now is always later than endDate.
        startDate = json.GetDate("start_date", DateTime.MinValue);
        endDate = json.GetDate("end_date", DateTime.MinValue);
        content = json.GetField("content");
        progress = json.GetInt("progress", 0);

        // The default is the enum's own name, so a missing field still parses to SILVER_KEYS
        // through the success branch.
        string eventEntryFeeCurrency = json.GetString("entry_fee_currency", InGameCurrency.SILVER_KEYS.ToString());
        InGameCurrency parsedCurrency = InGameCurrency.SILVER_KEYS;
        // If the currency string does not parse, EntryFeeCurrency is set to the SILVER_KEYS fallback.
        if (ToolKit.TryParseEnum(ref parsedCurrency, eventEntryFeeCurrency))
        {
            EntryFeeCurrency = parsedCurrency;
        }
        else
        {
            EntryFeeCurrency = InGameCurrency.SILVER_KEYS;
        }
        
        EntryFee = json.GetInt("entry_fee_amount", 0);
        IsRewardChestOpened = json.GetBool("rewardChestClaimed", false);
    }

    /// <summary>
    /// For a language other than English, this reads key_lang, such as "title_fr" for code "fr".
    /// English reads the bare key. An empty result in either case falls back to the bare key, so
    /// English reads the same field twice.
    /// </summary>
    protected string GetLocalizedString(JSONObject json, string key)
    {
        if (json == null || key == null)
        {
            Debug.LogError("Null values in live event localization");
            return string.Empty;
        }

        var lang = LocalizationManager.CurrentLanguageCode;
        string result = string.Empty;

        if (lang != "en")
        {
            result = json.GetString(string.Format("{0}_{1}", key, lang), string.Empty);
        }
        else
        {
            result = json.GetString(key, string.Empty);
        }

        if (string.IsNullOrEmpty(result))
        {
            Debug.LogWarning(string.Format("Missing {0} localization for {1}, reverting to default ", key, lang));
            result = json.GetString(key, string.Empty);
        }

        return result;
    }

    public abstract void Update();

    public abstract bool IsCompleted();
    public abstract int CurrentStep();
    public abstract float ProgressPercent();
    public abstract int MaxProgress();

    public virtual bool IsStarted()
    {
        return isStarted;
    }

    public bool IsActive()
    {
        // Both bounds are inclusive. The clock is UTC, and DateTime comparison ignores Kind, so
        // start_date and end_date are taken as UTC values.
        var time = DateTime.UtcNow;
        return time >= startDate && time <= endDate;
    }

    public JSONObject GetChestsData()
    {
        return chestData;
    }

    public JSONObject GetCurrentChest()
    {
        // Progress indexes the chest. With 3 chests, progress 2 returns chestData[2], and once
        // progress reaches 3 the result is null.
        if (chestData && chestData.IsArray && progress < chestData.Count)
        {
            return chestData[progress];
        }

        return null;
    }

    /// <summary>
    /// Picks the last bundle whose xp_requirement is at most xp, which assumes bundles sorted by
    /// requirement. It falls back to bundle 0, and returns null when GetCurrentChest returns null.
    /// </summary>
    public JSONObject GetCurrenctChestCardData(int xp)
    {
        var chest = GetCurrentChest();
        if (!chest)
        {
            return null;
        }
        var cardBundle = chest.GetField("cardBundle");
        int index = 0;

        // Example: requirements 0, 100 and 250 with xp 120. At i=0 and i=1 the requirement is met,
        // at i=2 it is not, so index ends at 1.
        for (int i = 0; i < cardBundle.Count; i++)
        {
            int requiredXP = cardBundle[i].GetInt("xp_requirement", 0);
            if (requiredXP <= xp)
            {
                index = i;
            }
        }

        return cardBundle[index].GetField("cards");
    }

    /// <summary>
    /// Uses the same bundle choice as GetCurrenctChestCardData, applied to the chest after the
    /// current one. Returns null when there is no next chest.
    /// </summary>
    public JSONObject GetNextChestCardData(int xp)
    {
        var chest = GetNextChest();

        if (chest)
        {
            var cardBundle = chest.GetField("cardBundle");
            int index = 0;

            for (int i = 0; i < cardBundle.Count; i++)
            {
                int requiredXP = cardBundle[i].GetInt("xp_requirement", 0);
                if (requiredXP <= xp)
                {
                    index = i;
                }
            }

            return cardBundle[index].GetField("cards");
        }

        return null;
    }

    public JSONObject GetNextChest()
    {
        // Requires progress + 1 < Count. With 3 chests, progress 1 returns chestData[2], and
        // progress 2 returns null.
        if (chestData && chestData.IsArray && progress + 1 < chestData.Count)
        {
            return chestData[progress + 1];
        }

        return null;
    }

    public JSONObject GetTopRewards()
    {
        return topRewards;
    }

    public int Progress
    {
        get { return progress; }
    }
}
