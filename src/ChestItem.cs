/*
 * Holds one shop chest's display data, currency and cost, copied from a ChestData by
 * PopulateFromData, and reports whether the player can afford it. CanAfford treats FREE, DAILY and
 * NONE as always affordable, compares gold and key balances from the profile against m_Cost, and
 * rejects every other currency. ChestCardRewardObject parses one card reward from JSON and decides
 * between unit and command by whether the unit field parses to a squad type.
 */
using UnityEngine;
using System.Text;
using UnityEngine.UI;
using Utils;
using TMPro;
using DG.Tweening;

/// <summary>
/// Behaviour for ChestItem.
/// </summary>
public partial class ChestItem : MonoBehaviour
{
	public string m_Id = string.Empty;
	public string m_ChestName = string.Empty;
	public string m_ContentDescription = string.Empty;

    public Animator ChestAnimator;

    public InGameCurrency m_Currency;
	public int m_Cost;

	internal static ChestItem m_SelectedItem;
	public GameObject freeChestAmountIndicator;
	internal Vector3 BasePosition;

	void Awake ()
	{
        BasePosition = this.transform.localPosition;
	}

	void Start ()
	{
        // The canvas scaler and graphic raycaster are removed one second after Start.
        Destroy(GetComponent<CanvasScaler>(), 1.0f);
        Destroy(GetComponent<GraphicRaycaster>(), 1.0f);
    }

	internal void PopulateFromData(ChestData data)
	{
		// An object named Chest5 ignores the data and gets fixed mystery-chest values with
		// RAID_CHEST currency and zero cost. It returns before m_Id is set or the free-amount
		// indicator is updated.
		if (this.name == "Chest5")
		{
			print ("TEST: Mystery chest test populate");
			m_ChestName = "Mystery";
			m_ContentDescription = "Mystery Chest content description";
			m_Currency = InGameCurrency.RAID_CHEST;
			m_Cost = 0;
			return;
		}

		m_Id = data.Id;
		m_ChestName = data.Name;
		m_ContentDescription = data.ContentDescription;
		m_Currency = data.Currency;
		m_Cost = data.Cost;

		if (freeChestAmountIndicator != null)
		{
			// The free-amount indicator is visible only for chests priced in FREE currency.
			freeChestAmountIndicator.SetActive (m_Currency == InGameCurrency.FREE);
		}
	}

	internal bool CanAfford()
	{
		bool result = false;

		switch (m_Currency)
		{
			case InGameCurrency.FREE:
				result = true;
				break;
			case InGameCurrency.DAILY:
				result = true;
				break;
			case InGameCurrency.GOLD:	
				// Equality is enough here: with 100 gold and a cost of 100, the chest is
				// affordable.
				result = ProfileManager.m_PlayerGold >= m_Cost;
				break;
			case InGameCurrency.GOLDEN_KEYS:
				result = ProfileManager.m_PlayerGoldenKeys >= m_Cost;
				break;
			case InGameCurrency.SILVER_KEYS:
                result = ProfileManager.m_PlayerSilverKeys >= m_Cost;
				break;
            case InGameCurrency.NONE:
                result = true;
                break;
            // Any currency not listed above, including RAID_CHEST, counts as unaffordable.
            default:
				result = false;
				break;
		}

		return result;
	}
}

public class ChestCardRewardObject
{
    public ChestCardRewardObject(JSONObject jsonCardObj)
    {
        this.SquadType = jsonCardObj.GetEnum<CharacterModule.CharacterManager.SquadTypes>("unit", CharacterModule.CharacterManager.SquadTypes.NONE);
        this.CommandType = jsonCardObj.GetEnum<CommandModule.CommandManager.CommandTypes>("command", CommandModule.CommandManager.CommandTypes.NONE);

        // A reward whose unit field is missing or unparsable is treated as a command and takes its
        // rank from CommandManager. Otherwise the unit's rank is used.
        this.Rank = (SquadType == CharacterModule.CharacterManager.SquadTypes.NONE)?CommandModule.CommandManager.GetRank(this.CommandType) : CharacterModule.CharacterManager.GetRank(this.SquadType);

        this.Level = 1;
        // Amount defaults to 1 when the field is absent. Level always starts at 1 and OldAmount at
        // 0.
        this.Amount = jsonCardObj.GetInt("amount", 1);
        this.OldAmount = 0;

        // CardName holds the raw JSON string of whichever field decided the card type.
        if (SquadType != CharacterModule.CharacterManager.SquadTypes.NONE)
            this.CardName = jsonCardObj.GetString("unit", string.Empty);
        else
            this.CardName = jsonCardObj.GetString("command", string.Empty);
    }

    internal CharacterModule.CharacterManager.SquadTypes SquadType { get; set; }
    internal CommandModule.CommandManager.CommandTypes CommandType { get; set; }
    internal string CardName { get; set; }
    internal int Rank { get; set; }
    internal int Level { get; set; }
    internal int Amount { get; set; }
    internal int OldAmount { get; set; }
}
