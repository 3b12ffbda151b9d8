/*
 * Collects gameplay, economy, tutorial and purchase facts and forwards them to analytics services.
 * Most Send methods copy fields from a parameter object, or read ProfileManager and StaminaManager
 * directly, into a deltaDNA GameEvent. They record it only when DDNA.Instance.HasStarted is true,
 * so an event raised earlier is dropped rather than queued. Several methods also map one value (a
 * package name, a tutorial step, a card rarity, a level or a chest currency) to a fixed Adjust
 * token and track that event. Static fields carry state between calls: CardSpawned counts cards
 * per side until ResetSpawnedCards, and SendBattleEndEvent reads those counts, so a match needs a
 * reset first, then its spawns, then its summary.
 */
using System.Collections.Generic;
using com.adjust.sdk;
using CharacterModule;
using DeltaDNA;
using Prime31;
using UnityEngine;

/// <summary>
/// All members are static, so the process has one shared set of spawn counters and timing fields,
/// and callers never need an instance.
/// </summary>
public class AnalyticsEventSender
{
	/// <summary>
	/// The tutorial step numbers that SendTutorialStepEvent reports, one per tutorial part.
	/// </summary>
	public static class AnalyticsGroup
	{
		public const int FTUE = 0, FirstCampaignBattle = 1, MainMenu = 2, MainMenuChestIndicator = 3, MainMenuHighlightChestUnlock = 4, MainMenuShowChest = 5;
	}

	public static class Step { public const int VisitCardCollectionMenu = 4; }

	/// <summary>
	/// Player-wide snapshot fields. Each Send method copies only the subset its event needs, so
	/// setting a property here does not put it into every event. For example, SendBattleStartEvent
	/// sends no key balances, while SendBattleEndEvent sends all four key fields.
	/// </summary>
	public class BaseEventParameters
	{
		/// <summary>
		/// SendBattleEndEvent sends this value under the key currentHero, and the other events send
		/// it under currentOfficer.
		/// </summary>
		public string CurrentOfficer
		{
			get;
			set;
		}

		public int CurrentOfficerLevel
		{
			get;
			set;
		}

		public int UserLevel
		{
			get;
			set;
		}

		public int UserScore
		{
			get;
			set;
		}

		public int UserXP
		{
			get;
			set;
		}

		/// <summary>
		/// SendTutorialStepEvent and SendLevelUpEvent fill this from
		/// ProfileManager.m_PlayerGoldenKeys, which SendIAPEvent also reads for its goldKeyBalance.
		/// </summary>
		public int PremiumCurrencyBalance
		{
			get;
			set;
		}

		public int GrindCurrencyBalance
		{
			get;
			set;
		}

		/// <summary>
		/// Only SendUIEvent, SendBattleStartEvent and SendBattleEndEvent read this property. The
		/// other events read StaminaManager directly and send 0 when its instance is null.
		/// </summary>
		public int FuelBalance
		{
			get;
			set;
		}

		/// <summary>
		/// The four key fields are read only by SendBattleEndEvent. SendIAPEvent and
		/// SendChestOpenenedEvent take key balances from ProfileManager instead.
		/// </summary>
		public int SilverKeyBalance
		{
			get;
			set;
		}

		public int SilverKeysEarned
		{
			get;
			set;
		}

		public int GoldKeyBalance
		{
			get;
			set;
		}

		public int GoldKeysEarned
		{
			get;
			set;
		}
	}

	/// <summary>
	/// SendRateMeEventSummary sends only the three answer strings from this bag. No inherited base
	/// field is read, and fuel comes from StaminaManager.
	/// </summary>
	public class RateMeParameters : AnalyticsEventSender.BaseEventParameters
	{
		public string DoesEnjoy
		{
			get;
			set;
		}

		public string WantsToRate
		{
			get;
			set;
		}

		public string WantsToLeaveFeedback
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Consumed by SendBattleEndEvent. Card-play counts are not held here because that method takes
	/// them from the static spawn counters.
	/// </summary>
	public class MatchSummaryParameters : AnalyticsEventSender.BaseEventParameters
	{
		public string DeckID
		{
			get;
			set;
		}

		public int FinalHeroHealth
		{
			get;
			set;
		}

		public int GrindCurrencyEarned
		{
			get;
			set;
		}

		public string GroupName
		{
			get;
			set;
		}

		public bool IsTutorial
		{
			get;
			set;
		}

		public int ItemsEarned
		{
			get;
			set;
		}

		public string MatchID
		{
			get;
			set;
		}

		public string MissionID
		{
			get;
			set;
		}

		public string MissionName
		{
			get;
			set;
		}

		public string MissionType
		{
			get;
			set;
		}

		public int Mmr
		{
			get;
			set;
		}

		public string OpponentID
		{
			get;
			set;
		}

		public int OpponentMMR
		{
			get;
			set;
		}

		public string Outcome
		{
			get;
			set;
		}

		public int PremiumCurrencyEarned
		{
			get;
			set;
		}

		public int Score
		{
			get;
			set;
		}

		/// <summary>
		/// Sent as noMansLandLeftStatus and noMansLandRightStatus.
		/// </summary>
		public string NMLLeftStatus
		{
			get;
			set;
		}

		public string NMLRightStatus
		{
			get;
			set;
		}

		/// <summary>
		/// Sent under the key enemyHeroHealth.
		/// </summary>
		public int EnemyHQHealth
		{
			get;
			set;
		}

		public int TimeRemaining
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Consumed by SendBattleStartEvent, which records it as a missionStarted event.
	/// </summary>
	public class MatchStartedParameters : AnalyticsEventSender.BaseEventParameters
	{
		public string DeckID
		{
			get;
			set;
		}

		public bool IsTutorial
		{
			get;
			set;
		}

		public string MissionID
		{
			get;
			set;
		}

		public string MissionName
		{
			get;
			set;
		}

		public int Mmr
		{
			get;
			set;
		}

		public string OpponentID
		{
			get;
			set;
		}

		public int OpponentMMR
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Card fields shared by the cardGained, deckChanged, cardUpgraded and companyDonation events.
	/// Each event sends a different subset of them.
	/// </summary>
	public class CardEventParameters : AnalyticsEventSender.BaseEventParameters
	{
		public int CardLevel
		{
			get;
			set;
		}

		public string CardName
		{
			get;
			set;
		}

		public int CardRank
		{
			get;
			set;
		}

		public string CardType
		{
			get;
			set;
		}

		public string ChangeType
		{
			get;
			set;
		}

        /// <summary>
        /// SendCardGainedEvent compares this value exactly against five uppercase strings to pick
        /// an Adjust token. The deckChanged event does not send it.
        /// </summary>
        public string CardRarity
        {
            get;
            set;
        }
	}

	/// <summary>
	/// Sent only by SendCardGainedEvent, under cardSource.
	/// </summary>
	public class CardGainedParameters : AnalyticsEventSender.CardEventParameters
	{
		public string CardSource
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Sent under deckID by SendDeckChangedEvent.
	/// </summary>
	public class DeckChangedParameters : AnalyticsEventSender.CardEventParameters
	{
		public string DeckID
		{
			get;
			set;
		}
	}

	/// <summary>
	/// Each Fused* value is sent next to the main card fields in the cardUpgraded event, under its
	/// own fusedCard key.
	/// </summary>
	public class CardUpgradedParameters : AnalyticsEventSender.CardEventParameters
	{
		public string FusedCard
		{
			get;
			set;
		}

		public int FusedCardLevel
		{
			get;
			set;
		}

		public string FusedCardName
		{
			get;
			set;
		}

		public int FusedCardRank
		{
			get;
			set;
		}

		public string FusedCardType
		{
			get;
			set;
		}
	}

    /// <summary>
    /// SendCompanyCardDonationEvent sends only the officer pair, the two flags, card name, rarity
    /// and company id. CardLevel, CardRank, CardType and ChangeType are not sent.
    /// </summary>
    public class CompanyCardDonationParameters : AnalyticsEventSender.CardEventParameters
    {
        public bool RequestCard
        {
            get;
            set;
        }

        public bool DonateCard
        {
            get;
            set;
        }

        public string CompanyId
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Consumed by SendFriendlyMatchStartedEvent. It sends none of the balance fields, only the
    /// officer pair and these four values.
    /// </summary>
    public class FriendlyMatchStartedParameters : AnalyticsEventSender.BaseEventParameters
    {
        public int SearchTime
        {
            get;
            set;
        }

        public bool MatchMade
        {
            get;
            set;
        }

        public string CompanyId
        {
            get;
            set;
        }

        /// <summary>
        /// Used as it stands, and sent under the key opponentID.
        /// </summary>
        public string OpponendId
        {
            get;
            set;
        }
    }

    public class FriendlyMatchSearchedParameters : AnalyticsEventSender.BaseEventParameters
    {
        public string CompanyId
        {
            get;
            set;
        }
    }


    /// <summary>
    /// SendUIEvent sends these three strings under the capitalised keys UIAction, UIName and
    /// UIType, together with the officer pair and FuelBalance.
    /// </summary>
    public class UIEventParameters : AnalyticsEventSender.BaseEventParameters
    {
        public string UIAction
        {
            get;
            set;
        }

        public string UIName
        {
            get;
            set;
        }

        public string UIType
        {
            get;
            set;
        }
    }

	/// <summary>
	/// Written together by StartLoading and read by EndLoading. Only one loading span is held at a
	/// time, so a second StartLoading before EndLoading replaces the first span's start and labels.
	/// </summary>
	private static string _loadingStepName;

	/// <summary>
	/// Time.realtimeSinceStartup is in real seconds and is not affected by Time.timeScale, so a
	/// paused or slowed game does not shorten the measured span.
	/// </summary>
	private static float _loadingStartTime;

	private static string _loadingPoint;

	/// <summary>
	/// Index 0 counts the player's spawns and index 1 the opponent's. The length of 2 matches the
	/// two slots CardSpawned picks from.
	/// </summary>
	private static int[] _cardsSpawned = new int[2];

	private static float _matchmakingStartTime;

    /// <summary>
    /// Maps a store package name, as passed in SendIAPEvent's packageName, to its Adjust event
    /// token. Lookup uses the default case-sensitive string comparer. A package missing from this
    /// table still gets its deltaDNA transaction event but no Adjust event.
    /// </summary>
    private static Dictionary<string, string> AdjustIAPTokens = new Dictionary<string, string>
    {
        {
            "pack1_gold_key",
            "n2sddw"
        },
        {
            "pack2_gold_key",
            "3zc0sq"
        },
        {
            "pack3_gold_key",
            "5edfvw"
        },
        {
            "pack1_silver_key",
            "rkkhf1"
        },
        {
            "pack2_silver_key",
            "9m34ff"
        },
        {
            "pack3_silver_key",
            "sa0kij"
        },
        {
            "pack1_gold",
            "5yckp9"
        },
        {
            "pack2_gold",
            "dtcixk"
        },
        {
            "pack3_gold",
            "esxk52"
        },
        {
            "pack1_energy",
            "v6i9ij"
        },
        {
            "pack2_energy",
            "p9t9qp"
        },
        {
            "pack3_energy",
            "tkyflx"
        },
		{
			"spoils_of_warland",
			"395dri"
		},
		{
			"treasures_of_warland",
			"h6u7u1"
		},
		{
			"warland_cache",
			"ox99eq"
		},
		{
			"warland_riches",
			"h22xwk"
		},
		{
			"warland_fortune",
			"u06qrl"
		}
    };


    /// <summary>
    /// Must come before EndLoading. It stores the start time and the two labels, so the span runs
    /// from this call to that one.
    /// </summary>
    public static void StartLoading(string stepName, string stepPoint)
	{
		_loadingStartTime = Time.realtimeSinceStartup;
		_loadingStepName = stepName;
		_loadingPoint = stepPoint;
	}

	/// <summary>
	/// Reads whatever StartLoading last stored. Without a prior StartLoading the labels are null
	/// and the start time is 0.
	/// </summary>
	public static void EndLoading()
	{
		SendLoadingEvent(_loadingStepName, _loadingStartTime, Time.realtimeSinceStartup, _loadingPoint);
	}

	private static void SendLoadingEvent(string stepName, float startTime, float endTime, string loadingPoint)
	{
	}

	/// <summary>
	/// Call once per card placed during a match: true adds to slot 0 and false to slot 1. Counts
	/// grow until ResetSpawnedCards. For example, three player spawns and two opponent spawns leave
	/// [3, 2], which SendBattleEndEvent then reports.
	/// </summary>
	public static void CardSpawned(bool player)
	{
		int slot;
		if (player)
		{
			slot = 0;
		}
		else
		{
			slot = 1;
		}
		_cardsSpawned[slot]++;
	}

	/// <summary>
	/// Zeroes both counters in the same array. Call it before a match's first spawn so the summary
	/// does not include counts from an earlier match.
	/// </summary>
	public static void ResetSpawnedCards()
	{
		for (int i = 0; i < _cardsSpawned.Length; i++)
		{
			_cardsSpawned[i] = 0;
		}
	}

	public static void SendLobbyEvent()
	{
	}

	/// <summary>
	/// The parameter object is read before any check, so it must be non-null. The event is built in
	/// full even when deltaDNA has not started, and is then discarded.
	/// </summary>
	public static void SendCompanyCardDonationEvent(CompanyCardDonationParameters cardDonationParams)
	{
		GameEvent gameEvent = new GameEvent("companyDonation");
		gameEvent.AddParam("currentOfficer", cardDonationParams.CurrentOfficer).AddParam("currentOfficerLevel", cardDonationParams.CurrentOfficerLevel).AddParam("requestCard", cardDonationParams.RequestCard).AddParam("donateCard", cardDonationParams.DonateCard).AddParam("cardName", cardDonationParams.CardName).AddParam("cardRarity", cardDonationParams.CardRarity).AddParam("companyID", cardDonationParams.CompanyId);

        // Recording is skipped, not deferred, when the SDK has not started. Every deltaDNA event
        // in this class follows this same pattern.
        if (DDNA.Instance.HasStarted)
        {
            DDNA.Instance.RecordEvent(gameEvent);
        }
    }

    /// <summary>
    /// Recorded as friendlymatchStarted. Of the base fields, only the officer pair is sent.
    /// </summary>
    public static void SendFriendlyMatchStartedEvent(FriendlyMatchStartedParameters friendlyMatchStartedParams)
    {
        GameEvent gameEvent = new GameEvent("friendlymatchStarted");
        gameEvent.AddParam("currentOfficer", friendlyMatchStartedParams.CurrentOfficer).AddParam("currentOfficerLevel", friendlyMatchStartedParams.CurrentOfficerLevel).AddParam("searchTime", friendlyMatchStartedParams.SearchTime).AddParam("matchMade", friendlyMatchStartedParams.MatchMade).AddParam("companyID", friendlyMatchStartedParams.CompanyId).AddParam("opponentID", friendlyMatchStartedParams.OpponendId);

        if (DDNA.Instance.HasStarted)
        {
            DDNA.Instance.RecordEvent(gameEvent);
        }
    }

    /// <summary>
    /// Recorded as friendlymatchSearched, carrying only the officer pair and the company id.
    /// </summary>
    public static void SendFriendlyMatchSearchedEvent(FriendlyMatchSearchedParameters friendlyMatchSearchedParams)
    {
        GameEvent gameEvent = new GameEvent("friendlymatchSearched");
        gameEvent.AddParam("currentOfficer", friendlyMatchSearchedParams.CurrentOfficer).AddParam("currentOfficerLevel", friendlyMatchSearchedParams.CurrentOfficerLevel).AddParam("companyID", friendlyMatchSearchedParams.CompanyId);

        if (DDNA.Instance.HasStarted)
        {
            DDNA.Instance.RecordEvent(gameEvent);
        }
    }

    public static void SendUIEvent(UIEventParameters uiEventParams)
    {
        GameEvent gameEvent = new GameEvent("uiInteraction");
        // Unlike most events here, these three UI keys start with capitals. A dashboard must use
        // the keys exactly as written.
        gameEvent.AddParam("currentOfficer", uiEventParams.CurrentOfficer).AddParam("currentOfficerLevel", uiEventParams.CurrentOfficerLevel).AddParam("UIAction", uiEventParams.UIAction).AddParam("UIName", uiEventParams.UIName).AddParam("UIType", uiEventParams.UIType).AddParam("fuelBalance", uiEventParams.FuelBalance);

        if (DDNA.Instance.HasStarted)
        {
            DDNA.Instance.RecordEvent(gameEvent);
        }
    }

	public static void SendRateMeEventSummary(RateMeParameters rateMeParams)
	{
		GameEvent gameEvent = new GameEvent("rateMe");
		// fuelBalance is 0 when StaminaManager.instance is null, and otherwise the current stamina
		// amount. The same fallback appears in each event that reads stamina directly.
		gameEvent.AddParam("doesEnjoy", rateMeParams.DoesEnjoy).AddParam("wantsToRate", rateMeParams.WantsToRate).AddParam("wantsToLeaveFeedback", rateMeParams.WantsToLeaveFeedback).AddParam("fuelBalance", (!(StaminaManager.instance != null)) ? 0 : StaminaManager.instance.currentStaminaAmount);

		if (DDNA.Instance.HasStarted)
		{
			DDNA.Instance.RecordEvent(gameEvent);
		}
	}

	/// <summary>
	/// Recorded as missionStarted. It sends balances and MMR for both sides, but no key balances
	/// and no card counts.
	/// </summary>
	public static void SendBattleStartEvent(MatchStartedParameters matchParams)
	{
		GameEvent gameEvent = new GameEvent("missionStarted");
		gameEvent.AddParam("currentOfficer", matchParams.CurrentOfficer).AddParam("currentOfficerLevel", matchParams.CurrentOfficerLevel).AddParam("deckID", matchParams.DeckID).AddParam("grindCurrencyBalance", matchParams.GrindCurrencyBalance).AddParam("isTutorial", matchParams.IsTutorial).AddParam("missionID", matchParams.MissionID).AddParam("missionName", matchParams.MissionName).AddParam("mmr", matchParams.Mmr).AddParam("opponentID", matchParams.OpponentID).AddParam("opponentMMR", matchParams.OpponentMMR).AddParam("premiumCurrencyBalance", matchParams.PremiumCurrencyBalance).AddParam("userLevel", matchParams.UserLevel).AddParam("userScore", matchParams.UserScore).AddParam("userXP", matchParams.UserXP).AddParam("fuelBalance", matchParams.FuelBalance);

		if (DDNA.Instance.HasStarted)
		{
			DDNA.Instance.RecordEvent(gameEvent);
		}
	}

	public static void SendBattleEndEvent(MatchSummaryParameters matchParams)
	{
		GameEvent gameEvent = new GameEvent("missionSummary");
		// cardCount and numberOfCardsPlayed both report _cardsSpawned[0], and opponentCardsPlayed
		// reports _cardsSpawned[1]. The counters are not cleared here, so the caller must reset
		// them before the next match.
		gameEvent.AddParam("cardCount", _cardsSpawned[0]).AddParam("currentHero", matchParams.CurrentOfficer).AddParam("currentHeroLevel", matchParams.CurrentOfficerLevel).AddParam("deckID", matchParams.DeckID).AddParam("finalHeroHealth", matchParams.FinalHeroHealth).AddParam("grindCurrencyBalance", matchParams.GrindCurrencyBalance).AddParam("grindCurrencyEarned", matchParams.GrindCurrencyEarned).AddParam("groupName", matchParams.GroupName).AddParam("isTutorial", matchParams.IsTutorial).AddParam("itemsEarned", matchParams.ItemsEarned).AddParam("matchID", matchParams.MatchID).AddParam("missionID", matchParams.MissionID).AddParam("missionName", matchParams.MissionName).AddParam("missionType", matchParams.MissionType).AddParam("mmr", matchParams.Mmr).AddParam("numberOfCardsPlayed", _cardsSpawned[0]).AddParam("opponentCardsPlayed", _cardsSpawned[1]).AddParam("opponentID", matchParams.OpponentID).AddParam("opponentMMR", matchParams.OpponentMMR).AddParam("outcome", matchParams.Outcome).AddParam("premiumCurrencyBalance", matchParams.PremiumCurrencyBalance).AddParam("premiumCurrencyEarned", matchParams.PremiumCurrencyEarned).AddParam("score", matchParams.Score).AddParam("userLevel", matchParams.UserLevel).AddParam("userScore", matchParams.UserScore).AddParam("userXP", matchParams.UserXP).AddParam("fuelBalance", matchParams.FuelBalance).AddParam("silverKeyBalance", matchParams.SilverKeyBalance).AddParam("goldKeyBalance", matchParams.GoldKeyBalance).AddParam("silverKeysEarned", matchParams.SilverKeysEarned).AddParam("goldKeysEarned", matchParams.GoldKeysEarned).AddParam("noMansLandLeftStatus", matchParams.NMLLeftStatus).AddParam("noMansLandRightStatus", matchParams.NMLRightStatus).AddParam("enemyHeroHealth", matchParams.EnemyHQHealth).AddParam("timeRemaining", matchParams.TimeRemaining);

		if (DDNA.Instance.HasStarted)
		{
			DDNA.Instance.RecordEvent(gameEvent);
		}
	}

	public static void MatchmakingStarted()
	{
		_matchmakingStartTime = Time.realtimeSinceStartup;
	}

	public static void SendMatchmakingEvent(string association)
	{
	}

	/// <summary>
	/// Sends to Facebook and Tenjin rather than deltaDNA. True becomes 1 (1f for Facebook, "1" for
	/// Tenjin) and false becomes 0. The Tenjin instance is fetched with Loader._TenjinAPIKey on
	/// every call.
	/// </summary>
	public static void SendRateGameEvent(bool rateUp)
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
        FacebookCombo.logEvent("fb_mobile_rate", (!rateUp) ? 0f : 1f, null);
        Tenjin.getInstance(Loader._TenjinAPIKey).SendEvent("rate_up", (!rateUp) ? "0" : "1");
	}

	public static void SendLobbyCreationEvent()
	{
	}

	public static void SendGuestCreationEvent()
	{
	}

	private static int SessionCount()
	{
		return 0;
	}

	private static string NetworkType()
	{
		string result = "UNKNOWN";
		switch (Application.internetReachability)
		{
		case NetworkReachability.ReachableViaCarrierDataNetwork:
			result = "CARRIER";
			break;
		case NetworkReachability.ReachableViaLocalAreaNetwork:
			result = "WIFI";
			break;
		case NetworkReachability.NotReachable:
			result = "OFFLINE";
			break;
		}
		return result;
	}

	/// <summary>
	/// Records one deltaDNA transaction and, for a package with a token, one Adjust event.
	/// currentOfficer is fixed at NONE with level 0. Fuel and key balances are read at call time,
	/// so call this after the purchase has changed them if the event should show post-purchase
	/// balances.
	/// </summary>
	public static void SendIAPEvent(string transactionName, string transactionType, string packageName = "", string chestName = "", IAPProductCurrency currencyReceived = null, IAPProductCurrency goldKeyReceived = null, IAPProductCurrency silverKeyReceived = null, IAPProductCurrency unitReceived = null, IAPProductCurrency virtualCurrencySpent = null, IAPProductCurrency realCurrencySpent = null, IAPProductCurrency energyReceived = null, string receipt = null, string transactionId = null, string transactionServer = null)
	{
		GameEvent gameEvent = new GameEvent("transaction");
		gameEvent.AddParam("transactionName", transactionName).AddParam("transactionType", transactionType).AddParam("currentOfficer", "NONE").AddParam("currentOfficerLevel", 0).AddParam("fuelBalance", (!(StaminaManager.instance != null)) ? 0 : StaminaManager.instance.currentStaminaAmount).AddParam("silverKeyBalance", ProfileManager.m_PlayerSilverKeys).AddParam("goldKeyBalance", ProfileManager.m_PlayerGoldenKeys);
		// A null or empty string leaves its key out of the event altogether, rather than sending
		// it as an empty value.
		if (!string.IsNullOrEmpty(packageName))
		{
			gameEvent.AddParam("productID", packageName);
		}
		if (!string.IsNullOrEmpty(chestName))
		{
			gameEvent.AddParam("chestName", chestName);
		}
		// transactionID and transactionReceipt are added only when transactionServer is also
		// present. A receipt or id passed without a server never reaches deltaDNA.
		if (!string.IsNullOrEmpty(transactionServer))
		{
			gameEvent.AddParam("transactionServer", transactionServer);
			if (!string.IsNullOrEmpty(transactionId))
			{
				gameEvent.AddParam("transactionID", transactionId);
			}
			if (!string.IsNullOrEmpty(receipt))
			{
				gameEvent.AddParam("transactionReceipt", receipt);
			}
		}
		// Currency goes in as virtual currency, while gold keys, silver keys and energy go in as
		// items. A reward that is null, or has an amount of 0 or less, adds nothing. For example,
		// goldKeyReceived with amount 0 leaves no gold-key entry.
		Product product = new Product();
		if (currencyReceived != null)
		{
			if (currencyReceived.GetProcutAmount > 0)
			{
				product.AddVirtualCurrency(currencyReceived.GetProductName, currencyReceived.GetProductType, currencyReceived.GetProcutAmount);
			}
		}
		if (goldKeyReceived != null)
		{
			if (goldKeyReceived.GetProcutAmount > 0)
			{
				product.AddItem(goldKeyReceived.GetProductName, goldKeyReceived.GetProductType, goldKeyReceived.GetProcutAmount);
			}
		}
		if (silverKeyReceived != null)
		{
			if (silverKeyReceived.GetProcutAmount > 0)
			{
				product.AddItem(silverKeyReceived.GetProductName, silverKeyReceived.GetProductType, silverKeyReceived.GetProcutAmount);
			}
		}
		if (energyReceived != null)
		{
			if (energyReceived.GetProcutAmount > 0)
			{
				product.AddItem(energyReceived.GetProductName, energyReceived.GetProductType, energyReceived.GetProcutAmount);
			}
		}
		if (unitReceived != null)
		{
			CharacterManager.SquadTypes squadTypes = CharacterManager.SquadTypes.NONE;
			// A unit is added only when its product name parses as a CharacterManager.SquadTypes
			// name. A name that does not parse drops the unit from productsReceived.
			if (ToolKit.TryParseEnum<CharacterManager.SquadTypes>(ref squadTypes, unitReceived.GetProductName))
			{
				product.AddItem(unitReceived.GetProductName, unitReceived.GetProductType, unitReceived.GetProcutAmount);
			}
		}
		// Spent values are added whenever their object is non-null, with no amount check. For real
		// currency, the product type is passed as the currency type.
		Product product2 = new Product();
		if (virtualCurrencySpent != null)
		{
			product2.AddVirtualCurrency(virtualCurrencySpent.GetProductName, virtualCurrencySpent.GetProductType, virtualCurrencySpent.GetProcutAmount);
		}
		if (realCurrencySpent != null)
		{
			product2.SetRealCurrency(realCurrencySpent.GetProductType, realCurrencySpent.GetProcutAmount);
		}
		// Both product objects are always attached, even when nothing was added to them.
		gameEvent.AddParam("productsSpent", product2);
		gameEvent.AddParam("productsReceived", product);
		if (DDNA.Instance.HasStarted)
		{
			DDNA.Instance.RecordEvent(gameEvent);
		}
		// This part runs whether or not deltaDNA has started. Revenue uses the real-world price
		// rather than GetProcutAmount, and the transaction id is attached only together with
		// revenue. For example, pack1_gold with realCurrencySpent tracks an event with revenue,
		// while the same package with only virtualCurrencySpent tracks one without revenue.
		if (!string.IsNullOrEmpty(packageName))
		{
			string adjustToken = string.Empty;
			if (AdjustIAPTokens.ContainsKey(packageName))
			{
				adjustToken = AdjustIAPTokens[packageName];
			}
			if (adjustToken != string.Empty)
			{
				AdjustEvent adjustEvent = new AdjustEvent(adjustToken);
				if (realCurrencySpent != null)
				{
					adjustEvent.setRevenue(realCurrencySpent.GetProductRealWorldPrice, realCurrencySpent.GetProductType);
					if (!string.IsNullOrEmpty(transactionId))
					{
						adjustEvent.setTransactionId(transactionId);
					}
				}
				Adjust.trackEvent(adjustEvent);
			}
		}
	}

	/// <summary>
	/// Balances are read from ProfileManager at call time, with the officer fixed at N/A. The step
	/// name is built as number.substep name, so step 3, substep 0, name Intro gives "3.0 Intro". An
	/// omitted substep therefore shows as .0.
	/// </summary>
	public static void SendTutorialStepEvent(string tutorialStepName, int tutorialStepNumber, int tutorialSubstepNumber = 0)
	{
		BaseEventParameters baseEventParameters = new BaseEventParameters
		{
			CurrentOfficer = "N/A",
			CurrentOfficerLevel = 0,
			UserLevel = ProfileManager.m_PlayerRank,
			UserScore = ProfileManager.m_PlayerMedals,
			UserXP = ProfileManager.m_PlayerXP,
			GrindCurrencyBalance = ProfileManager.m_PlayerGold,
			PremiumCurrencyBalance = ProfileManager.m_PlayerGoldenKeys
		};
		string ftueStepName = string.Format("{0}.{1} {2}", tutorialStepNumber, tutorialSubstepNumber, tutorialStepName);
		GameEvent gameEvent = new GameEvent("ftueStepCompleted");
		gameEvent.AddParam("currentOfficer", baseEventParameters.CurrentOfficer).AddParam("currentOfficerLevel", baseEventParameters.CurrentOfficerLevel).AddParam("ftueStepName", ftueStepName).AddParam("grindCurrencyBalance", baseEventParameters.GrindCurrencyBalance).AddParam("premiumCurrencyBalance", baseEventParameters.PremiumCurrencyBalance).AddParam("userLevel", baseEventParameters.UserLevel).AddParam("userScore", baseEventParameters.UserScore).AddParam("userXP", baseEventParameters.UserXP);
		if (DDNA.Instance.HasStarted)
		{
			DDNA.Instance.RecordEvent(gameEvent);
		}
		string adjustToken = string.Empty;
		// Only four exact step and substep pairs have Adjust events: 13.0, 18.7, 18.13 and 23.0.
		// Every other pair, such as 18.0, reaches deltaDNA only.
		if (tutorialStepNumber == 13 && tutorialSubstepNumber == 0)
		{
			adjustToken = "fzdpev";
		}
		else if (tutorialStepNumber == 18 && tutorialSubstepNumber == 7)
		{
			adjustToken = "bt8dpw";
		}
		else if (tutorialStepNumber == 18 && tutorialSubstepNumber == 13)
		{
			adjustToken = "bu267k";
		}
		else if (tutorialStepNumber == 23 && tutorialSubstepNumber == 0)
		{
			adjustToken = "fvqmka";
		}
		if (adjustToken != string.Empty)
		{
			AdjustEvent adjustEvent = new AdjustEvent(adjustToken);
			Adjust.trackEvent(adjustEvent);
		}
	}

	/// <summary>
	/// Recorded as cardGained with cardSource, cardRarity and fuel read from StaminaManager. It
	/// then tracks one Adjust event for each recognised rarity.
	/// </summary>
	public static void SendCardGainedEvent(CardGainedParameters eventData)
	{
		GameEvent gameEvent = new GameEvent("cardGained");
		gameEvent.AddParam("currentOfficer", eventData.CurrentOfficer).AddParam("currentOfficerLevel", eventData.CurrentOfficerLevel).AddParam("grindCurrencyBalance", eventData.GrindCurrencyBalance).AddParam("premiumCurrencyBalance", eventData.PremiumCurrencyBalance).AddParam("userLevel", eventData.UserLevel).AddParam("userScore", eventData.UserScore).AddParam("userXP", eventData.UserXP).AddParam("cardLevel", eventData.CardLevel).AddParam("cardName", eventData.CardName).AddParam("cardRank", eventData.CardRank).AddParam("cardSource", eventData.CardSource).AddParam("cardType", eventData.CardType).AddParam("changeType", eventData.ChangeType).AddParam("fuelBalance", (!(StaminaManager.instance != null)) ? 0 : StaminaManager.instance.currentStaminaAmount).AddParam("cardRarity", eventData.CardRarity);

		if (DDNA.Instance.HasStarted)
		{
			DDNA.Instance.RecordEvent(gameEvent);
		}
		string adjustToken = string.Empty;
		// The match is exact and case-sensitive. Rare in lower case, or a null rarity, matches
		// none of the branches, so no Adjust event is tracked.
		if (eventData.CardRarity == "COMMON")
		{
			adjustToken = "h5j4mw";
		}
		else if (eventData.CardRarity == "UNCOMMON")
		{
			adjustToken = "kl7hxs";
		}
		else if (eventData.CardRarity == "RARE")
		{
			adjustToken = "lm8a47";
		}
		else if (eventData.CardRarity == "EPIC")
		{
			adjustToken = "6eq5gq";
		}
		else if (eventData.CardRarity == "LEGENDARY")
		{
			adjustToken = "ankfve";
		}
		if (adjustToken != string.Empty)
		{
			AdjustEvent adjustEvent = new AdjustEvent(adjustToken);
			Adjust.trackEvent(adjustEvent);
		}
	}

	/// <summary>
	/// Recorded as deckChanged. Unlike cardGained and cardUpgraded, it sends deckID and no
	/// cardRarity.
	/// </summary>
	public static void SendDeckChangedEvent(DeckChangedParameters eventData)
	{
		GameEvent gameEvent = new GameEvent("deckChanged");
		gameEvent.AddParam("currentOfficer", eventData.CurrentOfficer).AddParam("currentOfficerLevel", eventData.CurrentOfficerLevel).AddParam("grindCurrencyBalance", eventData.GrindCurrencyBalance).AddParam("premiumCurrencyBalance", eventData.PremiumCurrencyBalance).AddParam("userLevel", eventData.UserLevel).AddParam("userScore", eventData.UserScore).AddParam("userXP", eventData.UserXP).AddParam("cardLevel", eventData.CardLevel).AddParam("cardName", eventData.CardName).AddParam("cardRank", eventData.CardRank).AddParam("cardType", eventData.CardType).AddParam("changeType", eventData.ChangeType).AddParam("deckID", eventData.DeckID).AddParam("fuelBalance", (!(StaminaManager.instance != null)) ? 0 : StaminaManager.instance.currentStaminaAmount);

		if (DDNA.Instance.HasStarted)
		{
			DDNA.Instance.RecordEvent(gameEvent);
		}
	}

	/// <summary>
	/// Recorded as cardUpgraded, with the main card's fields followed by the Fused* fields and the
	/// rarity. No Adjust event is tracked for upgrades.
	/// </summary>
	public static void SendCardUpgradedEvent(CardUpgradedParameters eventData)
	{
		GameEvent gameEvent = new GameEvent("cardUpgraded");
		gameEvent.AddParam("currentOfficer", eventData.CurrentOfficer).AddParam("currentOfficerLevel", eventData.CurrentOfficerLevel).AddParam("grindCurrencyBalance", eventData.GrindCurrencyBalance).AddParam("premiumCurrencyBalance", eventData.PremiumCurrencyBalance).AddParam("userLevel", eventData.UserLevel).AddParam("userScore", eventData.UserScore).AddParam("userXP", eventData.UserXP).AddParam("cardLevel", eventData.CardLevel).AddParam("cardName", eventData.CardName).AddParam("cardRank", eventData.CardRank).AddParam("cardType", eventData.CardType).AddParam("changeType", eventData.ChangeType).AddParam("fusedCard", eventData.FusedCard).AddParam("fusedCardLevel", eventData.FusedCardLevel).AddParam("fusedCardName", eventData.FusedCardName).AddParam("fusedCardRank", eventData.FusedCardRank).AddParam("fusedCardType", eventData.FusedCardType).AddParam("fuelBalance", (!(StaminaManager.instance != null)) ? 0 : StaminaManager.instance.currentStaminaAmount).AddParam("cardRarity", eventData.CardRarity);

		if (DDNA.Instance.HasStarted)
		{
			DDNA.Instance.RecordEvent(gameEvent);
		}
	}

	/// <summary>
	/// userLevel comes from ProfileManager.m_PlayerRank, not from the level argument. The two can
	/// differ if the profile has not yet been updated when this runs.
	/// </summary>
	public static void SendLevelUpEvent(int level)
	{
		BaseEventParameters baseEventParameters = new BaseEventParameters
		{
			CurrentOfficer = "N/A",
			CurrentOfficerLevel = 0,
			UserLevel = ProfileManager.m_PlayerRank,
			UserScore = ProfileManager.m_PlayerMedals,
			UserXP = ProfileManager.m_PlayerXP,
			GrindCurrencyBalance = ProfileManager.m_PlayerGold,
			PremiumCurrencyBalance = ProfileManager.m_PlayerGoldenKeys
		};
		GameEvent gameEvent = new GameEvent("levelUp");
		// The 000 format pads to at least three digits: level 7 gives LevelReached_007, 12 gives
		// LevelReached_012, and 1234 gives LevelReached_1234.
		gameEvent.AddParam("currentOfficer", baseEventParameters.CurrentOfficer).AddParam("currentOfficerLevel", baseEventParameters.CurrentOfficerLevel).AddParam("grindCurrencyBalance", baseEventParameters.GrindCurrencyBalance).AddParam("premiumCurrencyBalance", baseEventParameters.PremiumCurrencyBalance).AddParam("userLevel", baseEventParameters.UserLevel).AddParam("userScore", baseEventParameters.UserScore).AddParam("userXP", baseEventParameters.UserXP).AddParam("levelUpName", "LevelReached_" + level.ToString("000")).AddParam("fuelBalance", (!(StaminaManager.instance != null)) ? 0 : StaminaManager.instance.currentStaminaAmount);

		if (DDNA.Instance.HasStarted)
		{
			DDNA.Instance.RecordEvent(gameEvent);
		}
		string adjustToken = string.Empty;
		// Only levels 5, 10, 15 and 20 have Adjust events. Any other level is reported to deltaDNA
		// only.
		if (level == 5)
		{
			adjustToken = "9x5nrz";
		}
		else if (level == 10)
		{
			adjustToken = "1uqrbh";
		}
		else if (level == 15)
		{
			adjustToken = "r7w9qd";
		}
		else if (level == 20)
		{
			adjustToken = "rel84e";
		}
		if (adjustToken != string.Empty)
		{
			AdjustEvent adjustEvent = new AdjustEvent(adjustToken);
			Adjust.trackEvent(adjustEvent);
		}
	}

	/// <summary>
	/// Sends only to Adjust and the Tellevik social action, with no deltaDNA event. Any chest currency
	/// other than these four sends nothing.
	/// </summary>
	public static void SendChestTypeOpenedEvent(InGameCurrency chestCurrency)
	{
		// The token and the social action are set in the same branch, so each currency sets both
		// or neither. The two checks below still test them separately.
		string adjustToken = string.Empty;
		// NONE marks that no Tellevik action applies, and is checked below before anything is sent.
		Tellevik.ACTION action = Tellevik.ACTION.NONE;
		if (chestCurrency == InGameCurrency.DAILY)
		{
			adjustToken = "5s2fro";
			action = Tellevik.ACTION.DAILY_CHEST_OPEN;
		}
		else if (chestCurrency == InGameCurrency.FREE)
		{
			adjustToken = "u9sw9l";
			action = Tellevik.ACTION.FREE_SUPPLY_CHEST_OPEN;
		}
		else if (chestCurrency == InGameCurrency.SILVER_KEYS)
		{
			adjustToken = "hhq4nu";
			action = Tellevik.ACTION.BASIC_SUPPLY_CHEST_OPEN;
		}
		else if (chestCurrency == InGameCurrency.GOLDEN_KEYS)
		{
			adjustToken = "xe8x9p";
			action = Tellevik.ACTION.ELITE_SUPPLY_CHEST_OPEN;
		}

        // The Adjust event is tracked before the social action is sent.
        if (adjustToken != string.Empty)
		{
			AdjustEvent adjustEvent = new AdjustEvent(adjustToken);
			Adjust.trackEvent(adjustEvent);
		}
		if (action != Tellevik.ACTION.NONE)
		{
			SocialManager.Instance.SendTellevikAction(action);
		}
	}

	/// <summary>
	/// isTutorial is always false and the officer is fixed at NONE. keysUsed is sent under
	/// keysRequired. premiumCurrencyBalance and goldKeyBalance both read m_PlayerGoldenKeys.
	/// </summary>
	public static void SendChestOpenenedEvent(string chestName, string chestType, string keyType, int keysUsed, IAPProductCurrency currencyReceived = null, IAPProductCurrency goldKeyReceived = null, IAPProductCurrency unitReceived = null)
	{
		GameEvent gameEvent = new GameEvent("chestOpened");
		gameEvent.AddParam("currentOfficer", "NONE").AddParam("currentOfficerLevel", 0).AddParam("grindCurrencyBalance", ProfileManager.m_PlayerGold).AddParam("premiumCurrencyBalance", ProfileManager.m_PlayerGoldenKeys).AddParam("isTutorial", false).AddParam("keysRequired", keysUsed).AddParam("chestType", chestType).AddParam("silverKeyBalance", ProfileManager.m_PlayerSilverKeys).AddParam("goldKeyBalance", ProfileManager.m_PlayerGoldenKeys).AddParam("keyType", keyType);
		Product product = new Product();
		if (currencyReceived != null)
		{
			if (currencyReceived.GetProcutAmount > 0)
			{
				product.AddVirtualCurrency(currencyReceived.GetProductName, currencyReceived.GetProductType, currencyReceived.GetProcutAmount);
			}
		}
		// Gold keys from a chest go in as virtual currency, whereas SendIAPEvent adds received
		// gold keys as items.
		if (goldKeyReceived != null)
		{
			if (goldKeyReceived.GetProcutAmount > 0)
			{
				product.AddVirtualCurrency(goldKeyReceived.GetProductName, goldKeyReceived.GetProductType, goldKeyReceived.GetProcutAmount);
			}
		}
		if (unitReceived != null)
		{
			CharacterManager.SquadTypes squadTypes = CharacterManager.SquadTypes.NONE;
			if (ToolKit.TryParseEnum<CharacterManager.SquadTypes>(ref squadTypes, unitReceived.GetProductName))
			{
				product.AddItem(unitReceived.GetProductName, unitReceived.GetProductType, unitReceived.GetProcutAmount);
			}
		}
		// The reward is nested: one reward parameter holds the chest name and the product, instead
		// of a top-level productsReceived as in SendIAPEvent. It is attached even when the product
		// is empty.
		gameEvent.AddParam("reward", new Params().AddParam("rewardName", chestName).AddParam("rewardProducts", product));
		// No Adjust event is tracked here. The Adjust side of chest opening is handled by
		// SendChestTypeOpenedEvent.
		if (DDNA.Instance.HasStarted)
		{
			DDNA.Instance.RecordEvent(gameEvent);
		}
	}
}
