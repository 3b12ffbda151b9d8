/*
 * Fills a profile screen for either the local player or a friend. Refresh reads the local player
 * from ProfileManager and the deck managers, and RefreshFriend reads a FriendInfo looked up by
 * Facebook id. The currentFriendInfo field decides which one runs: OnEnable refreshes local data
 * only when no friend is set, and otherwise clears the friend so the next enable shows the local
 * player. The friend view hides the name-change buttons and deck slots, blanks the card count and
 * donations, and sends the back button to the friends panel. Refresh and SetActiveDeck undo each
 * of those changes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using PlayerUnitsModule;
using PlayerCommandsModule;
using CommandModule;
using CharacterModule;
using I2.Loc;
using Officer;


public partial class PlayerProfilePanel : BaseWindow
{
    /// <summary>
    /// Non-null while a friend's profile is shown; set by SetPlayerProfileUserByFacebookId and
    /// cleared by the next OnEnable.
    /// </summary>
    private FriendInfo currentFriendInfo;

    [Header("Player Info")]
    public PlayerInfo playerInfoScript;
    [Header("Player Rank")]
    public PlayerRank playerRankScript;

    [Header("Player Info Labels")]
    public TextMeshProUGUI AmountWonLabel = null;
    public TextMeshProUGUI AmountLostLabel = null;
    public TextMeshProUGUI RequiredXPLabel = null;    
    public TextMeshProUGUI CardsFoundLabel = null;
    public TextMeshProUGUI FavoriteCardLabel = null;
    public TextMeshProUGUI HighestMedalRankLabel;
    public TextMeshProUGUI HighestMedalCountLabel;
    public TextMeshProUGUI CompanyDonationsDoneLabel;

    [Header("HQ Info Labels")]
    public TextMeshProUGUI LevelLabel;
    public TextMeshProUGUI HitpointsLabel;
    public TextMeshProUGUI WeaponDamageLabel;
    public TextMeshProUGUI WeaponFireRateLabel;
    public TextMeshProUGUI ArtilleryDamageLabel;
    public TextMeshProUGUI ArtilleryFireRateLabel;

    [Header("Active Deck")]
    public RectTransform UnitSlots;
    public RectTransform CommandSlots;


    public BackButton PlayerProfileBackButtonScript;
    public GameObject PlayerChangeNameButton, PlayerChangeNameNotAvailable;

    private void OnEnable()
    {
        if (this.currentFriendInfo == null)
        {
            this.Refresh();
        }
        else
        {
            // clear current data so we don't show players profile when we come back from stats
            this.currentFriendInfo = null;
        }
    }

    /// <summary>
    /// An empty id is ignored. An id with no matching friend sets currentFriendInfo to null and
    /// leaves the panel's current contents as they were, since no refresh runs.
    /// </summary>
    public void SetPlayerProfileUserByFacebookId(string playerFacebookId)
    {
        if(playerFacebookId != string.Empty)
        {
            this.currentFriendInfo = SocialManager.Instance.GetFriendInfoByFacebookId(playerFacebookId);
            if(this.currentFriendInfo != null)
            {
                this.RefreshFriend();
            }            
        }
    }

    /// <summary>
    /// Goes to the main menu, and does nothing when no GUIManager instance exists.
    /// </summary>
    public override void SendBackButtonClick()
    {
        if (GUIManager.instance != null)
        {
			GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);            
        }
    }

    void RefreshFriend()
    {
        if (this.currentFriendInfo != null)
        {
            this.PlayerChangeNameButton.SetActive(false);
            this.PlayerChangeNameNotAvailable.SetActive(false);
            this.PlayerProfileBackButtonScript.SetReturnPanel(GUIManager.Panel.CompanyFriendsPanel);
            this.playerInfoScript.RefreshWithFriendInfo(this.currentFriendInfo);
            this.playerRankScript.RefreshFriendRank(this.currentFriendInfo);

            // The rank comes from the friend's XP and drives the XP label, the level label and the
            // HQ stats lookup.
            int PlayerRank = ProfileManager.GetRankForXP(this.currentFriendInfo.XP);

            if (this.RequiredXPLabel != null)
            {
                // The first figure is the span between this rank and the next minus what the friend
                // still needs, so it shows progress inside the rank: a span of 500 with 120 still
                // needed shows "380 / 500xp".
                this.RequiredXPLabel.text = string.Format("{0} / {1}xp",
                        ProfileManager.GetExperienceRequiredBetweenRanks(PlayerRank, PlayerRank + 1) - Math.Max(0, ProfileManager.GetXPForRank(PlayerRank + 1) - this.currentFriendInfo.XP),
                        ProfileManager.GetExperienceRequiredBetweenRanks(PlayerRank, PlayerRank + 1)
                        );

                // Reversal is applied after formatting, to the whole string including the digits
                // and the "xp" suffix.
                if (LocalizationManager.IsRight2Left)
                {
                    this.RequiredXPLabel.text = LocalizationManager.ReverseText(this.RequiredXPLabel.text);
                }
            }

            if (this.AmountWonLabel != null)
            {
                this.AmountWonLabel.text = this.currentFriendInfo.MatchesWon.ToString();
            }

            if (this.AmountLostLabel != null)
            {
                this.AmountLostLabel.text = this.currentFriendInfo.MatchesLost.ToString();
            }

            // The card ratio is built only from the local player's collections, so it is blanked
            // for a friend.
            if (this.CardsFoundLabel != null)
            {
                this.CardsFoundLabel.text = string.Empty;
            }

            // So is the battle deck, so the deck slots are hidden.
            ToolKit.SetActive(this.UnitSlots, false);
            ToolKit.SetActive(this.CommandSlots, false);

            // HQ stats are looked up by the friend's rank, so the figures shown are those of an HQ
            // at that rank.
            BuildingModule.BuildingStat HQStat = BuildingModule.BuildingManager.GetBuildingStats("Building_HQ", PlayerRank);

            if (this.LevelLabel != null)
            {
                this.LevelLabel.text = PlayerRank.ToString();
            }
            if (this.HitpointsLabel != null)
            {
                this.HitpointsLabel.text = HQStat.MaxHealth.ToString();
            }

            if (this.WeaponDamageLabel != null)
            {
                this.WeaponDamageLabel.text = HQStat.Damage.ToString();
            }

            if (this.WeaponFireRateLabel != null)
            {
                this.WeaponFireRateLabel.text = HQStat.RateOfFire.ToString();
            }

            if (this.ArtilleryDamageLabel != null)
            {
                this.ArtilleryDamageLabel.text = HQStat.ArtilleryDamage.ToString();
            }

            if (this.ArtilleryFireRateLabel != null)
            {
                this.ArtilleryFireRateLabel.text = HQStat.ArtilleryLoadingTime.ToString();
            }

            if(this.HighestMedalRankLabel != null)
            {
                // Unlike ShowHighestEverMedalRank, an unknown medal rank here blanks the label
                // rather than keeping its old text, which could belong to a previously shown
                // profile.
                Tuple<string, GameConfig.MedalRank> medalRankData = GameConfig.GetMedalRank(this.currentFriendInfo.HighestEverMedalRank);
                if(medalRankData != null)
                {
                    this.HighestMedalRankLabel.text = medalRankData.Second.rankName;
                }
                else
                {
                    this.HighestMedalRankLabel.text = string.Empty;
                }
            }

            if(this.HighestMedalCountLabel != null)
            {
                this.HighestMedalCountLabel.text = this.currentFriendInfo.HighestEverMedals.ToString();
            }

            // The empty case is handled here because ShowFavoriteCard treats an empty argument as
            // a request for the local player's favourite, and would put the wrong player's card on
            // a friend's profile.
            if (this.currentFriendInfo.FavoriteCard == string.Empty)
            {
                if (this.FavoriteCardLabel != null)
                {
                    this.FavoriteCardLabel.text = "To Be Decided";
                }
            }
            else
            {
                this.ShowFavoriteCard(this.currentFriendInfo.FavoriteCard);
            }
            // no company participation either
            this.CompanyDonationsDoneLabel.text = string.Empty;
        }
    }

    void Refresh()
    {
        // A key count below the cost shows only the unavailable marker. An equal count is enough:
        // with a cost of 100 and 100 keys, the button is shown.
        if (ProfileManager.m_PlayerSilverKeys < GameConfig.NAME_CHANGE_COST)
        {
            this.PlayerChangeNameButton.SetActive(false);
            this.PlayerChangeNameNotAvailable.SetActive(true);
        }
        else
        {
            this.PlayerChangeNameButton.SetActive(true);
            this.PlayerChangeNameNotAvailable.SetActive(false);
        }

        // Restores the main-menu return target, which RefreshFriend switches to the friends panel.
        this.PlayerProfileBackButtonScript.SetReturnPanel(GUIManager.Panel.MainMenu);

        // m_PlayerRank feeds only the XP label; the level label and HQ stats use a rank recomputed
        // from m_PlayerXP.
        int PlayerRank = ProfileManager.m_PlayerRank;

        if (this.RequiredXPLabel != null)
        {
            // This is the same in-rank progress as the friend view, but the remaining XP comes
            // from GetPlayerNextRankLevelExperienceRequired without the Math.Max floor at zero.
            this.RequiredXPLabel.text = string.Format("{0} / {1}xp",
                    ProfileManager.GetExperienceRequiredBetweenRanks(PlayerRank, PlayerRank + 1) - ProfileManager.GetPlayerNextRankLevelExperienceRequired(),
                    ProfileManager.GetExperienceRequiredBetweenRanks(PlayerRank, PlayerRank + 1)
                    );

            if (LocalizationManager.IsRight2Left)
            {
                this.RequiredXPLabel.text = LocalizationManager.ReverseText(this.RequiredXPLabel.text);
            }
        }

        if (this.AmountWonLabel != null)
        {
            this.AmountWonLabel.text = ProfileManager.MatchesWon.ToString();
        }

        if (this.AmountLostLabel != null)
        {
            this.AmountLostLabel.text = ProfileManager.MatchesLost.ToString();
        }

        // Formatted as owned over total, for example "8 / 40".
        if (this.CardsFoundLabel != null)
        {
            this.CardsFoundLabel.text = this.GetOwnedAndUnownedCardsRatioAsString();
        }

        BuildingModule.BuildingStat HQStat = BuildingModule.BuildingManager.GetBuildingStats("Building_HQ", ProfileManager.GetRankForXP(ProfileManager.m_PlayerXP));

        if (this.LevelLabel != null)
        {
            this.LevelLabel.text = ProfileManager.GetRankForXP(ProfileManager.m_PlayerXP).ToString();
        }
        if (this.HitpointsLabel != null)
        {
            this.HitpointsLabel.text = HQStat.MaxHealth.ToString();
        }

        if (this.WeaponDamageLabel != null)
        {
            this.WeaponDamageLabel.text = HQStat.Damage.ToString();
        }

        if (this.WeaponFireRateLabel != null)
        {
            this.WeaponFireRateLabel.text = HQStat.RateOfFire.ToString();
        }

        if (this.ArtilleryDamageLabel != null)
        {
            this.ArtilleryDamageLabel.text = HQStat.ArtilleryDamage.ToString();
        }

        if (this.ArtilleryFireRateLabel != null)
        {
            this.ArtilleryFireRateLabel.text = HQStat.ArtilleryLoadingTime.ToString();
        }

        // These helpers read ProfileManager directly. ShowFavoriteCard is called with no argument
        // so that it falls back to the local favourite.
        this.ShowHighestEverMedalRank();
        this.ShowHighestEverMedals();
        this.ShowFavoriteCard();
        this.ShowDonationsSent();

        // Must run on every local refresh, because the friend view deactivates both slot
        // containers.
        this.SetActiveDeck();

        this.ShowAchievementMedals();

        var CahngeNamePopup = new ChangeNameButton();        
    }

    void SetActiveDeck()
    {
        // The active deck is filled only for the local player; a friend's profile hides the slots.
        ToolKit.SetActive(this.UnitSlots, true);
        ToolKit.SetActive(this.CommandSlots, true);
        // Filling runs after activation, and each populate method returns early when its container
        // is missing.
        this.PopulatePlayersBattleUnitSlots();

        this.PopulatePlayersBattleCommandSlots();
    }

    /// <summary>
    /// Deck unit i goes into child slot i, and the loop stops at the first index with no child. A
    /// null unit, a slot without a PlayerProfileCardItem or one without a portrait is skipped and
    /// keeps its previous content. Slots beyond the deck's count are not touched.
    /// </summary>
    void PopulatePlayersBattleUnitSlots()
    {
        if (this.UnitSlots == null)
        {
            return;
        }

        // fiill slots
        for (int i = 0; i < PlayerUnitsManager.PlayerBattleDeckUnits.Count; i++)
        {
            if (this.UnitSlots.childCount <= i)
            {
                break;
            }

            PlayerCard playerUnit = PlayerUnitsManager.PlayerBattleDeckUnits[i];
            if (playerUnit == null)
            {
                continue;
            }

            Transform slot = this.UnitSlots.GetChild(i);
            if (slot == null)
            {
                continue;
            }

            PlayerProfileCardItem slotItem = slot.GetComponent<PlayerProfileCardItem>();
            if (slotItem == null || slotItem.CardPortrait == null)
            {
                continue;
            }

            slotItem.SetCardPortrait(PlayerUnitsManager.GetCardSprite(playerUnit.Type));

            // Set the rank
            int rank = CharacterManager.GetRank(playerUnit.Type);
            // SetCardEdge turns on only the edge at index rank-1. With five edges, rank 3 shows
            // only the third edge. A rank of zero turns every edge off, and a rank past the list's
            // end leaves the edges as they were.
            slotItem.SetCardEdge(rank);
            // Rank 5 counts as legendary, and the star and background are always switched
            // together.
            slotItem.ShowLegendaryStatus(rank == 5);

            // Set the insignia
            Officer.OfficerType officerType = CharacterManager.GetPreconditionOfficer(playerUnit.Type);
            // The officer block is shown only for a type other than NONE. SetOfficerInsignia
            // ignores a null sprite, so a missing icon keeps the previous insignia.
            slotItem.ShowOfficerContent(officerType != Officer.OfficerType.NONE);
            slotItem.SetOfficerInsignia(OfficerManager.GetOfficerIcon(officerType));
        }

    }

    /// <summary>
    /// Mirrors the unit slot filling but uses the command deck and CommandManager for rank and
    /// officer lookups.
    /// </summary>
    void PopulatePlayersBattleCommandSlots()
    {
        if (this.CommandSlots == null)
        {
            return;
        }

        // fiill slots
        for (int i = 0; i < PlayerCommandsManager.PlayerBattleDeckCommands.Count; i++)
        {
            if (this.CommandSlots.childCount <= i)
            {
                break;
            }

            PlayerCommandsModule.PlayerCommand playerCommand = PlayerCommandsManager.PlayerBattleDeckCommands[i];
            if (playerCommand == null)
            {
                continue;
            }

            Transform slot = this.CommandSlots.GetChild(i);
            if (slot == null)
            {
                continue;
            }

            PlayerProfileCardItem slotItem = slot.GetComponent<PlayerProfileCardItem>();
            if (slotItem == null || slotItem.CardPortrait == null)
            {
                continue;
            }

            slotItem.SetCardPortrait(PlayerCommandsManager.GetCardSprite(playerCommand.Type));

            // Set the rank
            int rank = CommandManager.GetRank(playerCommand.Type);
            slotItem.SetCardEdge(rank);

            // Enable the legendary star and background if the rank is legendary
            slotItem.ShowLegendaryStatus(rank == 5);

            // Set the insignia
            Officer.OfficerType officerType = CommandManager.GetPreconditionOfficer(playerCommand.Type);
            slotItem.ShowOfficerContent(officerType != Officer.OfficerType.NONE);
            slotItem.SetOfficerInsignia(OfficerManager.GetOfficerIcon(officerType));
        }
    }

    void ShowAchievementMedals()
    {
        Dictionary<ProfileManager.ACHIEVEMENT_ID, ProfileManager.Achievement> Achievements = ProfileManager.AchievementList;
    }

    /// <summary>
    /// The card string is tried as a command type first and then as a squad type, so a name found
    /// in both enums is shown as a command. A string matching neither leaves "To Be Decided".
    /// </summary>
    void ShowFavoriteCard(string FavoriteCard = "")
    {
        if (this.FavoriteCardLabel == null)
        {
            return;
        }

        // The empty default means "use the local player's favourite".
        if(FavoriteCard == string.Empty)
        {
            FavoriteCard = ProfileManager.FavoriteCard;
        }

        string favoriteCardName = "To Be Decided";
        CommandModule.CommandManager.CommandTypes commandType = CommandModule.CommandManager.CommandTypes.NONE;
        CharacterModule.CharacterManager.SquadTypes squadType = CharacterModule.CharacterManager.SquadTypes.NONE;

        if(ToolKit.TryParseEnum<CommandModule.CommandManager.CommandTypes>(ref commandType, FavoriteCard))
        {
            // Command names are localized through a "Cards/" key built from the enum name, while
            // squad names come from CharacterManager.GetName.
            favoriteCardName = I2.Loc.ScriptLocalization.Get("Cards/" + commandType.ToString());
        }
        else if(ToolKit.TryParseEnum<CharacterModule.CharacterManager.SquadTypes>(ref squadType, FavoriteCard))
        {
            favoriteCardName = CharacterManager.GetName(squadType);
        }

        this.FavoriteCardLabel.text = favoriteCardName;
    }

    /// <summary>
    /// When the medal rank is unknown, returns early and leaves whatever text the label already
    /// held.
    /// </summary>
    void ShowHighestEverMedalRank()
    {
        if(this.HighestMedalRankLabel == null)
        {
            return;
        }

        Tuple<string, GameConfig.MedalRank> medalRankData = GameConfig.GetMedalRank(ProfileManager.HighestEverMedalRank);
        if(medalRankData == null)
        {
            return;
        }

        this.HighestMedalRankLabel.text = medalRankData.Second.rankName;
    }

    void ShowHighestEverMedals()
    {
        if (this.HighestMedalCountLabel != null)
        {
            this.HighestMedalCountLabel.text = ProfileManager.HighestEverMedals.ToString();
        }
    }

    void ShowDonationsSent()
    {
        if(this.CompanyDonationsDoneLabel != null)
        {
            this.CompanyDonationsDoneLabel.text = ProfileManager.PlayerCompanyDonationsSent.ToString();
        }
    }

    /// <summary>
    /// Counts distinct owned command and unit types against a total built from slices of the two
    /// enums. Only the owned counts and that total reach the returned string.
    /// </summary>
    string GetOwnedAndUnownedCardsRatioAsString()
    {
        int totalUnitCards = 0;
        int ownedUnitCards = 0;
        int ownedCommandCards = 0;

        List<CharacterManager.SquadTypes> unOwnedUnits = new List<CharacterManager.SquadTypes>();
        List<CharacterManager.SquadTypes> ownedUnits = new List<CharacterManager.SquadTypes>();
        List<CommandManager.CommandTypes> unOwnedCommands = new List<CommandManager.CommandTypes>();
        List<CommandManager.CommandTypes> ownedCommands = new List<CommandManager.CommandTypes>();

        // owned commands
        for (int i = 0; i < PlayerCommandsManager._playercommands.Count; i++)
        {
            PlayerCommand ownedCommand = PlayerCommandsManager._playercommands[i];
            // Duplicate cards of one type count once, so three copies of one command add 1.
            if(!ownedCommands.Contains(ownedCommand.Type))
            {
                ownedCommands.Add(ownedCommand.Type);
                ownedCommandCards++;
            }
        }

        // owned squad
        for (int i = 0; i < PlayerUnitsManager._playerunits.Count; i++)
        {
            PlayerCard ownedUnit = PlayerUnitsManager._playerunits[i];
            if (!ownedUnits.Contains(ownedUnit.Type))
            {
                ownedUnits.Add(ownedUnit.Type);
                ownedUnitCards++;
            }
        }

        // unowned squad
        int SquadMinNum = 0;
        // Only squad names at positions 1 through 23 of Enum.GetNames, which orders names by
        // value, are counted, and CARD_SQUAD is skipped among them.
        int SquadMaxNum = 24;
        string[] squadTypes = Enum.GetNames(typeof(CharacterManager.SquadTypes));
        CharacterManager.SquadTypes squadType = CharacterManager.SquadTypes.NONE;
        for (int i=0; i<squadTypes.Length; i++)
        {
            if(i <= SquadMinNum || i >= SquadMaxNum)
            {
                continue;
            }

            if(!ToolKit.TryParseEnum<CharacterManager.SquadTypes>(ref squadType, squadTypes[i]))
            {
                continue;
            }

            if(squadType == CharacterManager.SquadTypes.CARD_SQUAD)
            {
                continue;
            }
           
            unOwnedUnits.Add(squadType);
            totalUnitCards++;
        }

        // The loop runs backwards so that removals do not shift entries it has yet to visit; the
        // unowned lists never reach the result.
        for(int i=unOwnedUnits.Count - 1; i>=0; i--)
        {
            CharacterManager.SquadTypes cardType = unOwnedUnits[i];
            if(ownedUnits.Contains(cardType))
            {
                unOwnedUnits.Remove(cardType);
            }
        }
       
        int CommandsMinNum = 0;
        // Command names at positions 1 through 18 are added to the same running total as squads,
        // so the total covers both card kinds.
        int CommandsMaxNum = 19;
        string[] commandsTypes = Enum.GetNames(typeof(CommandManager.CommandTypes));
        CommandManager.CommandTypes commandType = CommandManager.CommandTypes.NONE;

        for (int i = 0; i < commandsTypes.Length; i++)
        {
            if (i <= CommandsMinNum || i >= CommandsMaxNum)
            {
                continue;
            }

            if (ToolKit.TryParseEnum(ref commandType, commandsTypes[i]))
            {
                unOwnedCommands.Add(commandType);
                totalUnitCards++;
            }
        }

        for (int i = unOwnedCommands.Count - 1; i >= 0; i--)
        {
            CommandManager.CommandTypes cardType = unOwnedCommands[i];
            if (ownedCommands.Contains(cardType))
            {
                unOwnedCommands.Remove(cardType);
            }
        }


        // For example, 3 owned command types, 5 owned unit types and a total of 40 give "8 / 40".
        // Owned types outside the counted positions still add to the first figure.
        return string.Format("{0} / {1}", ownedUnitCards + ownedCommandCards, totalUnitCards);
    }

}
