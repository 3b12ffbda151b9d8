/*
 * Shows a badge with the number of chests the player can open now. It adds up the categories
 * switched on by the public flags: free chests from FreeChestManager, daily rewards, and basic and
 * elite chests the player can afford with silver and golden keys. A refresh runs on each enable
 * and whenever FreeChestManager.onChestUpdated fires. The badge stays hidden until both manager
 * init flags are set. Key costs come from the chest config and are stored in static fields shared
 * by every instance.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class FreeChestIndicator : MonoBehaviour 
{
    public TextMeshProUGUI chestAmountLabel;
    public Image chestAmountBackground;

    public bool _countFreeChest = false;
    public bool _countBasicChest = false;
    public bool _countEliteChest = false;
    public bool _countDailyChest = false;
	public bool _countCompanyChest = false;
	/// <summary>
	/// Static, so one successful config lookup serves every indicator; GetChestCosts stops scanning
	/// once both flags are true.
	/// </summary>
	private static bool basicChestSet;
	private static bool eliteChestSet;
	
    /// <summary>
    /// These fallback costs stay in use until GetChestCosts finds a matching config entry. They are
    /// also the divisors for the affordable-chest counts.
    /// </summary>
    static int _basicChestCost = 3;
    static int _eliteChestCost = 5;

    bool initialized = false;

    /// <summary>
    /// The flag keeps repeated OnEnable calls from adding duplicate handlers. The handler stays
    /// subscribed while the object is disabled and is removed only in OnDestroy.
    /// </summary>
    void Init()
    {
        if (initialized)
        {
            return;
        }

        initialized = true;

        FreeChestManager.onChestUpdated += RefreshChestIndicator;
        RefreshChestIndicator();
    }

    void OnDestroy()
    {
        FreeChestManager.onChestUpdated -= RefreshChestIndicator;
    }

    void OnEnable()
    {
        Init();
        RefreshChestIndicator();
    }

    void OnDisable()
    {
    }

    public void SetChestCountType(bool free = false, bool basic = false, bool elite = false, bool daily = false, bool company = false)
    {
        _countFreeChest = free;
        _countBasicChest = basic;
        _countEliteChest = elite;
        _countDailyChest = daily;
		_countCompanyChest = company;
    }

    private bool IsInFTUE()
    {
        return ProfileManager.m_TutorialCompleted == false;
    }

    public void RefreshChestIndicator()
    {
        // this == null catches a destroyed component still reached through the static event,
        // because Unity's overloaded equality treats destroyed objects as null.
        if (this == null || !FreeChestManager.intervalInited || !FreeChestManager.chestStatusInited)
        {
            if (chestAmountBackground != null)
            {
                chestAmountBackground.enabled = false;
            }

            if (chestAmountLabel != null)
            {
                chestAmountLabel.enabled = false;
            }
            return;
        }

        GetChestCosts();

        // This is true while the tutorial is not completed, so the free and daily branches below
        // add their amounts only after ProfileManager.m_TutorialCompleted is set.
        bool isntFTUE = IsInFTUE();

        int indicatorAmount = 0;

        if (_countFreeChest && !isntFTUE)
        {
            indicatorAmount += GetFreeChestAmount;
        }

        if (_countBasicChest)
        {
            indicatorAmount += GetBasicChestAmount;
        }

        if (_countEliteChest)
        {
            indicatorAmount += GetEliteChestAmount;
        }

        if (_countDailyChest && !isntFTUE)
        {
            indicatorAmount += GetDailyChestAmount;
        }

		if (chestAmountLabel != null)
        {
			
			// The text is written even for zero, but a zero count leaves both the label and the
			// background hidden.
			chestAmountLabel.enabled = indicatorAmount > 0;
			chestAmountLabel.text = indicatorAmount.ToString();
        }

        if (chestAmountBackground != null)
        {
            chestAmountBackground.enabled = indicatorAmount > 0;
        }
    }

    public int GetFreeChestAmount
    {
        get { return FreeChestManager.currentChestAmount; }
    }
	public int GetBasicChestAmount
	{
		// Integer division rounds down: with the default cost of 3, 7 silver keys give 2 basic
		// chests and 2 keys give 0.
		get { return ProfileManager.m_PlayerSilverKeys / _basicChestCost; }
	}
	public int GetEliteChestAmount
	{
		get { return ProfileManager.m_PlayerGoldenKeys / _eliteChestCost; }
	}
	public int GetDailyChestAmount
	{
		get { return DailyRewardManager.Instance.currentRewardAmount; }
	}
	
	private int CalculateAvailableTotalChests
	{
		get { return GetFreeChestAmount + GetBasicChestAmount + GetFreeChestAmount; }
	}
	
	private void GetChestCosts()
	{
		//Load only once as this doesn't change.
		if (basicChestSet && eliteChestSet)
			return;
		
		// The first entry priced in each currency wins. If no entry uses one of the currencies,
		// its default cost stays and the scan repeats on every refresh.
		foreach (KeyValuePair<string, ChestData> pair in ConfigData.GetChestConfig().GetData())
		{
			//Check individual chest type to know which to save.
			if (!basicChestSet && pair.Value.Currency == InGameCurrency.SILVER_KEYS)//Basic chest
			{
				_basicChestCost = pair.Value.Cost;
				basicChestSet = true;
			}
			else if (!eliteChestSet && pair.Value.Currency == InGameCurrency.GOLDEN_KEYS)//Elite chest
			{
				_eliteChestCost = pair.Value.Cost;
				eliteChestSet = true;
			}
			
			if (basicChestSet && eliteChestSet)
				break;
		}
	}
}
