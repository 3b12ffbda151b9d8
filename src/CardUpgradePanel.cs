/*
 * Shows one unit or command card for upgrading, lists the player's other cards as fusion material,
 * previews the level a merge would reach and performs the paid upgrade. Init or InitCommand picks
 * the card from the matching player manager, caches its type, level data and name, and rebuilds
 * the material grid without the card itself or any card in the battle deck. RefreshAll then runs
 * CalculateMergeStat before the label and bar refreshes, because those read the merge level,
 * leftover XP and static max-level flag it sets. While enabled, the panel listens to static
 * upgrade and selection events, and UpgradeClicked charges gold before handing the selected ids to
 * the player manager.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class CardUpgradePanel : MonoBehaviour
{
    protected IPlayerCard playerCard;
    protected IPlayerCard oldPlayerCard; // This is set to the playercard that is used to upgrade if upgrade occurs.

    /// <summary>
    /// Unit type of the shown card; it is NONE when a command card is shown or after OnDisable.
    /// </summary>
    private CharacterModule.CharacterManager.SquadTypes _cardType;
    protected string _cardName = "UNKNOWN";
    /// <summary>
    /// Command type of the shown card; it must be something other than NONE for commandCard to be
    /// true.
    /// </summary>
    private CommandModule.CommandManager.CommandTypes _commandType;
    /// <summary>
    /// Upgrade stats for the card's current level. Its AmountRequired is the XP needed to leave
    /// that level, and it must be set before CalculateMergeStat runs.
    /// </summary>
    protected UpgradeData upgradeData;
    /// <summary>
    /// Upgrade stats for the level the merge would reach, read by the XP label and the new-XP bar.
    /// </summary>
    protected UpgradeData mergeUpgradeData;
    /// <summary>
    /// XP left over inside the previewed level after every level-up has been paid for.
    /// </summary>
    protected int afterMergeXPTotal;
    protected int totalMergeXPRequired;
    /// <summary>
    /// XP the selected material would add. Init and InitCommand reset it to zero, and
    /// UpgradeClicked does nothing while it is zero or less.
    /// </summary>
    protected int mergeXPTotal;
    /// <summary>
    /// Gold the upgrade costs; it is compared with ProfileManager.m_PlayerGold to colour the cost
    /// label, gate the button and allow the charge.
    /// </summary>
    protected int mergeCostTotal;
    protected int mergeLevel;

    /// <summary>
    /// Selected material keyed by card id; its count alone decides whether the upgrade button shows
    /// and whether the manager upgrade call is made.
    /// </summary>
    protected Dictionary<string, Tuple<int, int>> selectedCards = new Dictionary<string, Tuple<int, int>>();
    /// <summary>
    /// The ids held here are the ones handed to PlayerUnitsManager.UpgradeUnit.
    /// </summary>
    protected Dictionary<string, Tuple<int, int>> selectedUnitCards = new Dictionary<string, Tuple<int, int>>();
    /// <summary>
    /// The ids held here are the ones handed to PlayerCommandsManager.UpgradeCommand.
    /// </summary>
    protected Dictionary<string, Tuple<int, int>> selectedCommandCards = new Dictionary<string, Tuple<int, int>>();

    protected int previousRankTotalXP;
    protected int _cardMaxLevel;
    protected int _cardCurrentAmount;
    /// <summary>
    /// Static, so every panel shares it and CommandSelectItem can read it through maxLevel to
    /// refuse new selections once the preview is capped.
    /// </summary>
    protected static bool _maxLevel;

    internal static bool maxLevel { get { return _maxLevel; } }

    [Header("Info data")]
    public Text cardName;

    public Text descriptionLabel;
    public Text levelLabel;

    public Image imageSprite;

    public CardStars cardStars;
    public Image cardTypeSprite;
    public Image CardRankBackground;

    public Text xpLabel;
    public Image newXpBarSprite;
    public Image xpBarSprite;
    public Text costLabel;

    public Text health;
    public Text movementSpeed;
    public Text attackRange;
    public Text damage;
    public Text deployCost;
    public Image CardDeployCostSprite;

    public GridLayoutGroup cardGridContainer;

    public Text upgradeButtonLabel;

    [Header("Upgrade rank stats")]
    public Text upgradeHealth;
    public Text upgradeMovementSpeed;
    public Text upgradeAttackRange;
    public Text upgradeDamage;
    public GameObject upgradeButtonContainer, cardContainer, statsContainer, upgradeStatsContainer, commandItemPrefab, cardItemPrefab;

    /// <summary>
    /// True only for a PlayerCommand with a real command type. Every card-kind branch in the panel
    /// follows this, so once OnDisable resets the type it reads as false.
    /// </summary>
    private bool commandCard { get { return playerCard is PlayerCommandsModule.PlayerCommand && _commandType != CommandModule.CommandManager.CommandTypes.NONE; } }

    /// <summary>
    /// Subscribes before refreshing so that selection and upgrade notifications reach this panel
    /// only while it is active. RefreshAll does nothing until a card has been set.
    /// </summary>
    void OnEnable()
    {
        PlayerUnitsModule.PlayerUnitsManager.onUnitUpdated += OnUnitUpgraded;
        PlayerCommandsModule.PlayerCommandsManager.onCommandUpdated += OnCommandUpgraded;
        CardSelectItem.onCardSelected += OnCardSelected;
        CommandSelectItem.onCardSelected += OnCommandCardSelected;
        RefreshAll();
    }

    /// <summary>
    /// Unsubscribes the handlers added in OnEnable and forgets the card and all selections, so the
    /// next opening starts with nothing selected.
    /// </summary>
    void OnDisable()
    {
        PlayerUnitsModule.PlayerUnitsManager.onUnitUpdated -= OnUnitUpgraded;
        PlayerCommandsModule.PlayerCommandsManager.onCommandUpdated -= OnCommandUpgraded;
        CardSelectItem.onCardSelected -= OnCardSelected;
        CommandSelectItem.onCardSelected -= OnCommandCardSelected;

        if (selectedCards != null)
        {
            selectedCards.Clear();
        }

        if (selectedUnitCards != null)
        {
            selectedUnitCards.Clear();
        }

        if (selectedCommandCards != null)
        {
            selectedCommandCards.Clear();
        }
        playerCard = null;
        _cardType = CharacterModule.CharacterManager.SquadTypes.NONE;
        _commandType = CommandModule.CommandManager.CommandTypes.NONE;
    }

    /// <summary>
    /// Reacts to any unit update; only an update to the shown card reloads it through Init.
    /// </summary>
    protected void OnUnitUpgraded(string unitID)
    {
        // Static events can still reach a destroyed panel, which Unity's overloaded null check
        // reports as null.
        if (this == null || playerCard == null)
        {
            return;
        }

        if (unitID == playerCard.Id)
        {
            Init(unitID);
        }

        // The list can change after any update, so it is rebuilt without the card being upgraded.
        // Deck cards are excluded as well.
        List<string> excludeList = new List<string>
        {
            playerCard.Id
        };
        // Which manager list supplies the deck ids depends on commandCard, not on which event
        // fired.
        AddDeckCardIds(excludeList);
        InitScroll(excludeList);
    }

    /// <summary>
    /// Command counterpart of OnUnitUpgraded: it reloads through InitCommand only for the shown
    /// command, then rebuilds the grid without that command and without deck commands.
    /// </summary>
    protected void OnCommandUpgraded(string commandID)
    {
        if (this == null || playerCard == null)
        {
            return;
        }

        if (commandID == playerCard.Id)
        {
            InitCommand(commandID);
        }

        List<string> excludeList = new List<string>
        {
            playerCard.Id
        };
        AddDeckCardIds(excludeList);
        InitScroll(excludeList);
    }

    /// <summary>
    /// Appends the id of each card whose BattleDeckPosition is above -1, meaning it sits in the
    /// battle deck. The ids come from the list that matches the shown card's kind.
    /// </summary>
    private void AddDeckCardIds(List<string> excludeList)
    {
        if (commandCard)
        {
            for (int i = 0; i < PlayerCommandsModule.PlayerCommandsManager._playercommands.Count; i++)
            {
                if (PlayerCommandsModule.PlayerCommandsManager._playercommands[i] != null && PlayerCommandsModule.PlayerCommandsManager._playercommands[i].BattleDeckPosition > -1)
                {
                    excludeList.Add(PlayerCommandsModule.PlayerCommandsManager._playercommands[i].Id);
                }
            }
        }
        else
        {
            for (int i = 0; i < PlayerUnitsModule.PlayerUnitsManager._playerunits.Count; i++)
            {
                if (PlayerUnitsModule.PlayerUnitsManager._playerunits[i] != null && PlayerUnitsModule.PlayerUnitsManager._playerunits[i].BattleDeckPosition > -1)
                {
                    excludeList.Add(PlayerUnitsModule.PlayerUnitsManager._playerunits[i].Id);
                }
            }
        }
    }

    /// <summary>
    /// Loads a command card into the panel by id and resets any previewed merge.
    /// </summary>
    internal void InitCommand(string commandCardID)
    {
        if (this == null)
        {
            return;
        }

        playerCard = PlayerCommandsModule.PlayerCommandsManager.GetPlayerCommand(commandCardID);
        // A missing card leaves the type at NONE, so commandCard is false when the grid below is
        // built.
        _commandType = playerCard != null ? ((PlayerCommandsModule.PlayerCommand)playerCard).Type : CommandModule.CommandManager.CommandTypes.NONE;

        List<string> excludeList = new List<string>
        {
            commandCardID,
        };

        for (int i = 0; i < PlayerCommandsModule.PlayerCommandsManager._playercommands.Count; i++)
        {
            if (PlayerCommandsModule.PlayerCommandsManager._playercommands[i] != null && PlayerCommandsModule.PlayerCommandsManager._playercommands[i].BattleDeckPosition > -1)
            {
                excludeList.Add(PlayerCommandsModule.PlayerCommandsManager._playercommands[i].Id);
            }
        }

        // The grid is rebuilt before the null check, so even for an unknown id it reflects the
        // current lists before BackClicked runs.
        InitScroll(excludeList);

        if (playerCard == null)
        {
            BackClicked();
            return;
        }

        // Clearing the merge totals means the preview starts from the card's own XP and costs
        // nothing.
        mergeXPTotal = 0;
        _cardCurrentAmount = playerCard.Amount;
        // Read before CalculateMergeStat, which caps the previewed level at this value.
        _cardMaxLevel = CommandModule.CommandManager.GetMaxLevel(_commandType);
        mergeCostTotal = 0;

        // Level data for commands is looked up through CharacterManager by command type.
        upgradeData = CharacterModule.CharacterManager.GetUpgradeStat(_commandType, playerCard.Level);
        // The display name is a localisation key made of Cards/ followed by the command type's
        // enum name.
        _cardName = ScriptLocalization.Get("Cards/" + _commandType);

        // When the panel is inactive, the refresh waits for OnEnable, which calls RefreshAll
        // itself.
        if (gameObject != null && gameObject.activeSelf)
        {
            RefreshAll();
        }
    }

    /// <summary>
    /// Unit counterpart of InitCommand: it loads the card by id, excludes it and deck units from
    /// the grid, resets merge totals and refreshes if active.
    /// </summary>
    internal void Init(string cardID)
    {
        if (this == null)
        {
            return;
        }

        playerCard = PlayerUnitsModule.PlayerUnitsManager.GetPlayerCard(cardID);
        // As with commands, a missing card leaves the type at NONE.
        _cardType = playerCard != null ? ((PlayerUnitsModule.PlayerCard)playerCard).Type : CharacterModule.CharacterManager.SquadTypes.NONE;

        List<string> excludeList = new List<string>
        {
            cardID,
        };

        for (int i = 0; i < PlayerUnitsModule.PlayerUnitsManager._playerunits.Count; i++)
        {
            if (PlayerUnitsModule.PlayerUnitsManager._playerunits[i] != null && PlayerUnitsModule.PlayerUnitsManager._playerunits[i].BattleDeckPosition > -1)
            {
                excludeList.Add(PlayerUnitsModule.PlayerUnitsManager._playerunits[i].Id);
            }
        }

        InitScroll(excludeList);

        if (playerCard == null)
        {
            BackClicked();
            return;
        }

        mergeXPTotal = 0;
        _cardCurrentAmount = playerCard.Amount;
        _cardMaxLevel = CharacterModule.CharacterManager.GetMaxLevel(_cardType);
        mergeCostTotal = 0;

        upgradeData = CharacterModule.CharacterManager.GetUpgradeStat(_cardType, playerCard.Level);
        // Unit names come from CharacterManager rather than from a localisation key.
        _cardName = CharacterModule.CharacterManager.GetName(_cardType);

        if (gameObject != null && gameObject.activeSelf)
        {
            RefreshAll();
        }
    }

    /// <summary>
    /// Handles CardSelectItem toggles. Unknown ids are ignored; otherwise the card's own level data
    /// is looked up and passed on.
    /// </summary>
    protected void OnCardSelected(bool selected, string ID)
    {
        if (this == null)
        {
            return;
        }

        PlayerUnitsModule.PlayerCard card = PlayerUnitsModule.PlayerUnitsManager.GetPlayerCard(ID);

        if (card == null)
        {
            return;
        }

        UpgradeData cardUpgradeData = CharacterModule.CharacterManager.GetUpgradeStat(card.Type, card.Level);
        OnCardSelectedCommon(selected, ID, card, cardUpgradeData);
    }

    /// <summary>
    /// Handles CommandSelectItem toggles the same way, with the command's level data.
    /// </summary>
    protected void OnCommandCardSelected(bool selected, string ID)
    {
        if (this == null)
        {
            return;
        }

        PlayerCommandsModule.PlayerCommand card = PlayerCommandsModule.PlayerCommandsManager.GetPlayerCommand(ID);

        if (card == null)
        {
            return;
        }

        UpgradeData cardUpgradeData = CharacterModule.CharacterManager.GetUpgradeStat(card.Type, card.Level);

        OnCardSelectedCommon(selected, ID, card, cardUpgradeData);
    }

    private void OnCardSelectedCommon(bool selected, string ID, IPlayerCard card, UpgradeData upgradeData)
    {
        if (card == null)
        {
            return;
        }
    }

    public void BackClicked()
    {
    }

    /// <summary>
    /// Order matters here: both refreshes read mergeLevel, afterMergeXPTotal, mergeUpgradeData and
    /// _maxLevel, which CalculateMergeStat sets.
    /// </summary>
    protected void RefreshAll()
    {
        if (playerCard == null)
        {
            return;
        }

        CalculateMergeStat();
        RefreshChangingInfo();
        RefreshPortraitMainInfo();
    }

    /// <summary>
    /// Sets the parts that depend only on the card's type, plus the deploy cost. Each widget is
    /// optional and is skipped when unassigned.
    /// </summary>
    protected void RefreshPortraitMainInfo()
    {
        if (imageSprite)
        {
            imageSprite.sprite = GetImageSprite();
        }

        if (cardTypeSprite)
        {
            cardTypeSprite.sprite = GetCardTypeSprite();
        }

        if (CardRankBackground != null)
        {
            CardRankBackground.sprite = GetCardRankBackground();
        }

        if (cardName != null)
        {
            cardName.text = _cardName.ToUpper();
        }

        if (descriptionLabel != null)
        {
            descriptionLabel.text = GetDescription();
        }

        if (deployCost != null)
        {
            deployCost.text = GetDeployCost().ToString();
        }

        if (CardDeployCostSprite != null)
        {
            CardDeployCostSprite.sprite = GetDeployCostSprite();
        }
    }

    /// <summary>
    /// Sprite last built by GetDeployCostSprite, kept so that the next call can destroy it.
    /// </summary>
    private Sprite _deployCostSprite;

    /// <summary>
    /// Builds a fresh sprite from a Resources texture on every call: the bullets icon for commands,
    /// the manpower icon for units.
    /// </summary>
    private Sprite GetDeployCostSprite()
    {
        // Sprite.Create makes a new object each time, so the previous one is destroyed first to
        // stop them piling up across refreshes.
        if (_deployCostSprite != null)
        {
            Destroy(_deployCostSprite);
            _deployCostSprite = null;
        }

        Texture2D tempSpritetexture = null;

        if (commandCard)
        {
            tempSpritetexture = Resources.Load<Texture2D>("Elements/UI_BulletsIcon");
        }
        else
        {
            tempSpritetexture = Resources.Load<Texture2D>("Elements/ManPowerIcon");
        }

        // A texture missing from Resources yields null, which clears the target image.
        if (!tempSpritetexture)
        {
            return null;
        }

        Rect rec = new Rect(0, 0, tempSpritetexture.width, tempSpritetexture.height);

        // The sprite covers the whole texture, with a centred pivot at 100 pixels per unit.
        _deployCostSprite = Sprite.Create(tempSpritetexture, rec, new Vector2(0.5f, 0.5f), 100);
        return _deployCostSprite;
    }

    /// <summary>
    /// Walks the level table forward while the combined XP covers the current level's requirement,
    /// spending that requirement at each step. Example: a level 3 card holding 5 XP with 20
    /// selected and 10 needed starts at 25. It reaches level 4 with 15 left; if level 4 needs 12,
    /// it reaches level 5 with 3 left, then stops if level 5 needs more than 3.
    /// </summary>
    private void CalculateMergeStat()
    {
        if (playerCard == null)
        {
            return;
        }

        // Cleared on each run, so a preview that falls back below the cap unblocks selection
        // again.
        _maxLevel = false;
        mergeLevel = playerCard.Level;
        mergeUpgradeData = upgradeData == null ? null : upgradeData;

        afterMergeXPTotal = 0;
        totalMergeXPRequired = 0;

        afterMergeXPTotal = mergeXPTotal + _cardCurrentAmount;

        // Requires upgradeData to be set; Init and InitCommand fill it before any refresh.
        totalMergeXPRequired = upgradeData.AmountRequired;

        while (afterMergeXPTotal >= totalMergeXPRequired)
        {
            mergeLevel++;

            if (mergeLevel <= _cardMaxLevel)
            {
                afterMergeXPTotal -= totalMergeXPRequired;
                mergeUpgradeData = (!commandCard ? CharacterModule.CharacterManager.GetUpgradeStat(_cardType, mergeLevel) : CharacterModule.CharacterManager.GetUpgradeStat(_commandType, mergeLevel));
                totalMergeXPRequired = mergeUpgradeData.AmountRequired;
                _maxLevel = false;
            }
            else
            {
                // Going past the cap clamps the level to the maximum, keeps the remaining XP
                // unspent and raises the shared max-level flag. A card already at its maximum with
                // enough XP lands here on the first pass.
                mergeLevel = _cardMaxLevel;
                _maxLevel = true;
                break;
            }
        }
    }

    /// <summary>
    /// Updates everything that changes with the selection: level, stars, XP, cost and the upgrade
    /// button.
    /// </summary>
    private void RefreshChangingInfo()
    {
        if (levelLabel && playerCard != null)
        {
            levelLabel.text = String.Format(ScriptLocalization.Get("MoW/LEVEL_1PARM"), mergeLevel);

            // Green when the merge would change the level, orange when it would not.
            if (mergeLevel != playerCard.Level)
            {
                levelLabel.color = new Color(0, 1, 0);
            }
            else
            {
                levelLabel.color = new Color(1, 0.6f, 0);
            }
        }

        // Stars follow the card type's rank, not the previewed level.
        cardStars.SetStars(GetRank(), 7);

        RefreshXPBarsAndLabels();

        if (costLabel != null)
        {
            // Formats with digit grouping and no decimals under a fixed culture, so the separator
            // does not follow the device locale.
            costLabel.text = mergeCostTotal.ToString("n0", System.Globalization.CultureInfo.CreateSpecificCulture("fi-FI"));
        }

        UpdateCostLabelColor((mergeCostTotal <= ProfileManager.m_PlayerGold));

        if (upgradeButtonContainer != null)
        {
            // Shown only when at least one piece of material is selected and there is enough gold;
            // gold exactly equal to the cost counts as enough.
            bool activateUpgradeButton = (selectedCards.Count > 0 && !(ProfileManager.m_PlayerGold < mergeCostTotal));
            upgradeButtonContainer.SetActive(activateUpgradeButton);
        }

        if (upgradeButtonLabel != null)
        {
            upgradeButtonLabel.text = ScriptLocalization.Get("MoW/UPGRADE");
        }

        if (cardContainer)
        {
            cardContainer.SetActive(true);
        }

        // In every case the material grid is shown and both stat panels are hidden.
        if (statsContainer)
        {
            statsContainer.SetActive(false);
        }

        if (upgradeStatsContainer)
        {
            upgradeStatsContainer.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the XP label and the two bars from the merge preview.
    /// </summary>
    private void RefreshXPBarsAndLabels()
    {
        if (xpLabel != null)
        {
            // At the cap, the numeric text gives way to a localised max-level message.
            if (_maxLevel)
            {
                xpLabel.text = ScriptLocalization.Get("MoW/MAX_LEVEL");
            }
            else
            {
                // Example: 3 XP left into a level needing 15 reads 3 / 15 XP.
                xpLabel.text = (afterMergeXPTotal.ToString() + " / " + (mergeUpgradeData.AmountRequired).ToString() + " XP");
            }

            // Green when the selected XP exceeds the XP the card already holds.
            if (mergeXPTotal > playerCard.Amount)
            {
                xpLabel.color = new Color(0, 1, 0);
            }
            else
            {
                xpLabel.color = new Color(1, 0.6f, 0);
            }
        }

        //---
        // SHOW CURRENT XP OF CARD ON BAR
        //---
        if (xpBarSprite != null)
        {
            // Once the preview crosses into a new level, the card's present XP belongs to the old
            // level, so the current bar empties.
            if (mergeLevel != playerCard.Level)
            {
                xpBarSprite.fillAmount = 0;
            }
            else
            {
                // Example: 5 XP held of 10 needed fills half the bar.
                xpBarSprite.fillAmount = ((float)playerCard.Amount / (float)upgradeData.AmountRequired);
            }
        }

        //---
        // SHOW ADDITIONAL XP ADDED BASED ON ALL CARDS SELECTED
        //---
        if (newXpBarSprite != null)
        {
            // The leftover is measured against the previewed level's requirement, so 3 of 15 fills
            // a fifth.
            if (afterMergeXPTotal != 0)
            {
                newXpBarSprite.fillAmount = ((float)afterMergeXPTotal / (float)mergeUpgradeData.AmountRequired);
            }
            else
            {
                newXpBarSprite.fillAmount = 0;
            }
        }
    }

    /// <summary>
    /// Runs the upgrade only when a card is shown, the cost is affordable and some XP is selected;
    /// otherwise it returns without charging.
    /// </summary>
    public void UpgradeClicked()
    {
        if (playerCard == null)
        {
            return;
        }

        // A negative cost counts as zero here and in the charge below, so this method never adds
        // gold.
        if (Mathf.Max(0, mergeCostTotal) > ProfileManager.m_PlayerGold) //Means can't afford
        {
            return;
        }

        if (mergeXPTotal <= 0) //if 0 means no cards selected. Can't upgrade
        {
            return;
        }

        // Gold is deducted before the card is handed to the manager upgrade.
        ProfileManager.m_PlayerGold -= Mathf.Max(0, mergeCostTotal);

        oldPlayerCard = playerCard;

        if (commandCard)
        {
            UpgradeCommandCard();
        }
        else
        {
            UpgradePlayerCard();
        }
    }

    /// <summary>
    /// Sends the ids in selectedCommandCards to the command manager as material for the shown
    /// command. It then switches to the card info upgrade panel whether or not that call was made.
    /// </summary>
    private void UpgradeCommandCard()
    {
        PlayerCommandsModule.PlayerCommand playerCommand = playerCard as PlayerCommandsModule.PlayerCommand;

        if (playerCommand == null)
        {
            return;
        }

        if (selectedCards != null && selectedCards.Count > 0)
        {
            PlayerCommandsModule.PlayerCommandsManager.UpgradeCommand(playerCommand.Id, selectedCommandCards.Keys.ToList<string>());
        }

        GUIManager.instance.ChangeTo(GUIManager.Panel.CardInfoUpgrade);
    }

    /// <summary>
    /// Unit counterpart: upgrades with the ids in selectedUnitCards, sends one analytics event
    /// about the first of them, then switches panels.
    /// </summary>
    private void UpgradePlayerCard()
    {
        PlayerUnitsModule.PlayerCard playerCard2 = playerCard as PlayerUnitsModule.PlayerCard;
        if (playerCard2 == null)
        {
            return;
        }

        if (selectedCards != null && selectedCards.Count > 0)
        {
            PlayerUnitsModule.PlayerUnitsManager.UpgradeUnit(playerCard2.Id, selectedUnitCards.Keys.ToList<string>());

            // Only the first selected id is described in the event, even when several cards were
            // fused.
            List<string> cardListUpdated = selectedUnitCards.Keys.ToList<string>();
            cardListUpdated.TrimExcess();
            if (cardListUpdated.Count > 0)
            {
                var cardInSelectedCardSlot = PlayerUnitsModule.PlayerUnitsManager.GetPlayerCard(cardListUpdated[0]);
                // Rank comes from the shown card's type, so the level-up does not change it.
                int currentCardRank = GetRank();
                if (cardInSelectedCardSlot != null)
                {
                    // CardLevel is read after the UpgradeUnit call. Rarity falls back to COMMON
                    // when the rank lies outside RARITY_NAMES, which keeps the array index in
                    // range.
                    AnalyticsEventSender.SendCardUpgradedEvent(new AnalyticsEventSender.CardUpgradedParameters
                    {
                        CurrentOfficer = "N/A",
                        CurrentOfficerLevel = 0,
                        UserLevel = ProfileManager.m_PlayerRank,
                        UserScore = ProfileManager.m_PlayerMedals,
                        UserXP = ProfileManager.m_PlayerXP,
                        GrindCurrencyBalance = ProfileManager.m_PlayerGold,
                        PremiumCurrencyBalance = ProfileManager.m_PlayerGoldenKeys,
                        CardLevel = playerCard2.Level,
                        CardName = _cardType.ToString(),
                        CardRank = currentCardRank,
                        CardType = CharacterModule.CharacterManager.GetCardType(_cardType).ToString(),
                        ChangeType = "ADDED",
                        FusedCard = cardInSelectedCardSlot.Type.ToString(),
                        FusedCardLevel = cardInSelectedCardSlot.Level,
                        FusedCardName = cardInSelectedCardSlot.Type.ToString(),
                        FusedCardRank = CharacterModule.CharacterManager.GetRank(cardInSelectedCardSlot.Type),
                        FusedCardType = CharacterModule.CharacterManager.GetCardType(cardInSelectedCardSlot.Type).ToString(),
                        CardRarity = (currentCardRank < 0 || currentCardRank >= CharacterModule.CharacterManager.RARITY_NAMES.Length ? "COMMON" : CharacterModule.CharacterManager.RARITY_NAMES[currentCardRank]),
                    });
                }
            }
        }

        GUIManager.instance.ChangeTo(GUIManager.Panel.CardInfoUpgrade);
    }

    /// <summary>
    /// Red when the player lacks the gold, green otherwise; does nothing without a cost label.
    /// </summary>
    private void UpdateCostLabelColor(bool canAfford)
    {
        if (costLabel)
        {
            costLabel.color = (!canAfford ? Color.red : Color.green);
        }
    }

    /// <summary>
    /// Rebuilds the material grid from a snapshot of the player's unit or command list, spawning
    /// one prefab for each card that is neither null nor excluded.
    /// </summary>
    private void InitScroll(List<string> excludeList)
    {
        ClearScrollView();

        bool exclude = false;
        // Counts spawned items and supplies their names.
        int itemsAdded = 0;
        GameObject row = null;
        List<IPlayerCard> cardList;

        // The shown card's kind picks both the source list and the prefab.
        if (commandCard)
        {
            int count = PlayerCommandsModule.PlayerCommandsManager._playercommands.Count;
            cardList = new List<IPlayerCard>(count);

            for (int i = 0; i < count; i++)
            {
                cardList.Add(PlayerCommandsModule.PlayerCommandsManager._playercommands[i]);
            }
        }
        else
        {
            int count = PlayerUnitsModule.PlayerUnitsManager._playerunits.Count;
            cardList = new List<IPlayerCard>(count);

            for (int i = 0; i < count; i++)
            {
                cardList.Add(PlayerUnitsModule.PlayerUnitsManager._playerunits[i]);
            }
        }

        for (int i = 0; i < cardList.Count; i++)
        {
            IPlayerCard card = cardList[i];

            if (card == null)
            {
                continue;
            }

            // A null exclude list keeps every card; null or empty ids inside the list are ignored.
            if (excludeList != null)
            {
                exclude = false;

                for (int j = 0; j < excludeList.Count; j++)
                {
                    string id = excludeList[j];

                    if (string.IsNullOrEmpty(id))
                    {
                        continue;
                    }

                    if (id == card.Id)
                    {
                        exclude = true;
                        break;
                    }
                }

                if (exclude)
                {
                    continue;
                }
            }

            if (cardGridContainer != null)
            {
                GameObject cardItem;

                if (commandCard)
                {
                    cardItem = Instantiate(commandItemPrefab);
                }
                else
                {
                    cardItem = Instantiate(cardItemPrefab);
                }

                if (cardItem != null)
                {
                    itemsAdded++;

                    if (cardItem.transform != null)
                    {
                        if (row != null)
                        {
                            cardItem.transform.parent = row.transform;
                        }
                        else if (cardGridContainer != null)
                        {
                            cardItem.transform.SetParent(cardGridContainer.transform);
                        }

                        // Parenting keeps the world transform, so local position and scale are
                        // reset to let the layout control placement at natural size.
                        cardItem.transform.localPosition = Vector3.zero;
                        cardItem.transform.localScale = Vector3.one;
                        // Names are the running count padded to four digits, so the 12th item
                        // becomes 0012 and names sort in spawn order.
                        cardItem.name = itemsAdded.ToString("0000");
                    }

                    if (commandCard)
                    {
                        // Each spawned item is bound to its card id through the drag item
                        // component that matches the card's kind.
                        CommandDragItem cd = cardItem.GetComponent<CommandDragItem>();

                        if (cd != null)
                        {
                            cd.Init(card.Id);
                        }
                    }
                    else
                    {
                        CardDragItem cd = cardItem.GetComponent<CardDragItem>();

                        if (cd != null)
                        {
                            cd.Init(card.Id);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Removes every spawned item. Destroy is deferred, so walking backwards by index sees a stable
    /// child list.
    /// </summary>
    private void ClearScrollView()
    {
        if (!cardGridContainer)
        {
            return;
        }

        for (int i = cardGridContainer.transform.childCount - 1; i >= 0; i--)
        {
            Destroy(cardGridContainer.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Rank, description, sprites and deploy cost each dispatch on commandCard to the command or
    /// unit managers.
    /// </summary>
    private int GetRank()
    {
        if (commandCard)
        {
            return CommandModule.CommandManager.GetRank(_commandType);
        }
        else
        {
            return CharacterModule.CharacterManager.GetRank(_cardType);
        }
    }

    private string GetDescription()
    {
        if (commandCard)
        {
            return CommandModule.CommandManager.GetDescription(_commandType);
        }
        else
        {
            return CharacterModule.CharacterManager.GetDescription(_cardType);
        }
    }

    private Sprite GetImageSprite()
    {
        if (commandCard)
        {
            return PlayerCommandsModule.PlayerCommandsManager.GetCardSprite(_commandType);
        }
        else
        {
            return PlayerUnitsModule.PlayerUnitsManager.GetCardSprite(_cardType);
        }
    }

    /// <summary>
    /// Commands have no insignia, so the type image is cleared.
    /// </summary>
    private Sprite GetCardTypeSprite()
    {
        if (commandCard)
        {
            return null;
        }
        else
        {
            return PlayerUnitsModule.PlayerUnitsManager.GetUnitInsigniaSprite(_cardType);
        }
    }

    private Sprite GetCardRankBackground()
    {
        if (commandCard)
        {
            return PlayerCommandsModule.PlayerCommandsManager.GetCommandRankSprite(_commandType);
        }
        else
        {
            return CharacterModule.CharacterManager.GetUnitRankSprite(_cardType);
        }
    }

    /// <summary>
    /// Command deploy cost depends on the card's level and falls back to 0 when no stats exist;
    /// unit cost depends only on the type.
    /// </summary>
    private int GetDeployCost()
    {
        if (commandCard)
        {
            CommandModule.CommandStat stats = CommandModule.CommandManager.GetCommandStats(_commandType, playerCard.Level);
            return stats == null ? 0 : stats.DeployCost;
        }
        else
        {
            return CharacterModule.CharacterManager.GetDeployCost(_cardType);
        }
    }
}
