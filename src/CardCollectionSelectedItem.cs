/*
 * Drives the popup shown for the card the player has selected in the collection. ShowUnit or
 * ShowCommand fills the portrait, deploy cost, rank edge, legendary art and upgrade button from
 * the card's type and the player's gold. The popup's buttons forward clicks to the selected
 * collection item. Two static fields hold the one open popup and its card; ClearCurrentSelection
 * destroys the popup and resets both.
 */
using PlayerCommandsModule;
using PlayerUnitsModule;
using UnityEngine;
using UnityEngine.UI;


public class CardCollectionSelectedItem : MonoBehaviour
{
    #region PROPERTIES

    /// <summary>
    /// Set at the end of ShowUnit and ShowCommand from the menu that asked for the popup.
    /// </summary>
    private CardCollectionMenu CardCollectionMenu { get; set; }
    

    #region static
    /// <summary>
    /// The popup instance currently open, shared across all instances so that ClearCurrentSelection
    /// can find and destroy it.
    /// </summary>
    internal static CardCollectionSelectedItem CurrentActiveSelectItem;
    /// <summary>
    /// The collection card the popup belongs to. Button handlers and the upgrade checks in ShowUnit
    /// and ShowCommand read it instead of their own arguments, so it must be set before either
    /// populate method runs.
    /// </summary>
    internal static CardCollectionItem SelectedCardCollectionItem;
    #endregion    

    #endregion


    #region PUBLIC MEMBERS

    [Header("Visual Info")]
    public Image CardPortraitSprite;

    public Image LegendaryStarImage;
    public Image LegendaryBackground;

    public TMPro.TextMeshProUGUI CardCostLabel;
    public TMPro.TextMeshProUGUI CardLevelLabel;
    
    /// <summary>
    /// One edge image per rank, ordered so that element i is shown for rank i + 1.
    /// </summary>
    public System.Collections.Generic.List<Image> CardRankEdges;

    [Header("Visuals")]
    public TMPro.TextMeshProUGUI UpgradeCostLabel;

    [Header("Buttons")]
    public Button UseButton;
    public Button InfoButton;
    public Button UpgradeButton;

    #endregion


    #region MONOBEHAVIOUR

    private void OnEnable()
    {
        // With no card selected yet, the Use button keeps whatever state it already had.
        if (SelectedCardCollectionItem == null)
            return;

        // The Use button is visible only while the selected card sits in a deck slot.
        var show = SelectedCardCollectionItem.IsOnSlot;
        ShowUseButton(show);
    }

    #endregion


    #region EXTERNAL USE

    internal void ShowUseButton(bool visible)
    {
        ToolKit.SetActive(UseButton, visible);
    }

    internal static void ClearCurrentSelection()
    {
        // The selected card is reset only when a popup exists, so a card selected without a popup
        // keeps its selection here.
        if (CurrentActiveSelectItem != null)
        {
            Destroy(CurrentActiveSelectItem.gameObject);
            CurrentActiveSelectItem = null;
            SelectedCardCollectionItem = null;
        }
    }

    #endregion


    #region BUTTONS

    /// <summary>
    /// Called when use button within this object is clicked
    /// </summary>
    public void OnUse()
    {
        if (SelectedCardCollectionItem != null)
        {
            SelectedCardCollectionItem.OnUseClicked();
        }
    }

    /// <summary>
    /// Called when upgrade button within this object is clicked
    /// </summary>
    public void OnUpgrade()
    {
        if (SelectedCardCollectionItem != null)
        {
            SelectedCardCollectionItem.OnInfoClicked();
        }
    }

    /// <summary>
    /// Called when info button within this object is clicked
    /// </summary>
    public void OnInfo()
    {
        if (SelectedCardCollectionItem != null)
        {
            SelectedCardCollectionItem.OnInfoClicked();
        }
    }

    #endregion


    #region POPULATE

    public void ShowUnit(PlayerCard playerCard, CardCollectionMenu cardCollectionMenu)
    {
        // A null card leaves every label and image as it was and does not record the menu.
        if (playerCard == null)
            return;

        CardPortraitSprite.sprite = PlayerUnitsManager.GetCardSprite(playerCard.Type);
        
        CardCostLabel.text = CharacterModule.CharacterManager.GetDeployCost(playerCard.Type).ToString();

        var rank = CharacterModule.CharacterManager.GetRank(playerCard.Type);
        ShowRankEdge(rank);
        // Rank 5 counts as legendary and turns on both the background and the star. Any other rank
        // turns both off.
        ToolKit.SetActive(LegendaryBackground, rank == 5);
        ToolKit.SetActive(LegendaryStarImage, rank == 5);

        ShowUpgradeButton(CanUpgrade(SelectedCardCollectionItem.CurrentPlayerCard), SelectedCardCollectionItem.CurrentPlayerCard);
        this.CardCollectionMenu = cardCollectionMenu;
    }

    public void ShowCommand(PlayerCommand commandCard, CardCollectionMenu cardCollectionMenu)
    {
        if (commandCard == null)
            return;


        CardPortraitSprite.sprite = PlayerCommandsManager.GetCardSprite(commandCard.Type);
        CardCostLabel.text = CommandModule.CommandManager.GetDeployCost(commandCard.Type).ToString();

        var rank = CommandModule.CommandManager.GetRank(commandCard.Type);
        ShowRankEdge(rank);
        ToolKit.SetActive(LegendaryBackground, rank == 5);
        ToolKit.SetActive(LegendaryStarImage, rank == 5);

        ShowUpgradeButton(CanUpgrade(SelectedCardCollectionItem.CurrentPlayerCommand), SelectedCardCollectionItem.CurrentPlayerCommand);
        this.CardCollectionMenu = cardCollectionMenu;
    }

    /// <summary>
    /// Shows or hides the Upgrade button and, when shown, writes the next level's gold cost. The
    /// cost turns to the unavailable colour when it exceeds the player's current gold, for example
    /// a cost of 500 against 300 gold.
    /// </summary>
    private void ShowUpgradeButton(bool visible, PlayerUnitsModule.PlayerCard playerUnitCard)
    {
        ToolKit.SetActive(UpgradeButton, visible);
        // A hidden button, or a popup without a cost label, needs no cost text.
        if (visible == false || UpgradeCostLabel == null)
            return;

        // A card at its maximum level shows an empty cost rather than a next-level price.
        if (playerUnitCard.Level == playerUnitCard.MaxLevel)
        {
            UpgradeCostLabel.text = string.Empty;
            return;
        }

        // The next level is Level + 1, clamped to MaxLevel. With Level 2 and MaxLevel 5, the stat
        // for level 3 is looked up.
        var upgradeStat = CharacterModule.CharacterManager.GetUpgradeStat(playerUnitCard.Type, Mathf.Min(playerUnitCard.Level + 1, playerUnitCard.MaxLevel));
        // With no upgrade data for that level, the label keeps its previous text and colour.
        if (upgradeStat == null)
            return;

        UpgradeCostLabel.text = upgradeStat.GoldCost.ToString() + " <sprite index=0>";
        if (upgradeStat.GoldCost > ProfileManager.m_PlayerGold)       UpgradeCostLabel.color = ColorManager.Instance.UnavailableGoldColor;
        else                                                          UpgradeCostLabel.color = ColorManager.Instance.AvailableGoldColor;
    }

    private void ShowUpgradeButton(bool visible, PlayerCommand playerCommandCard)
    {
        ToolKit.SetActive(UpgradeButton, visible);
        if (visible == false || UpgradeCostLabel == null)
            return;

        if (playerCommandCard.Level == playerCommandCard.MaxLevel)
        {
            UpgradeCostLabel.text = string.Empty;
            return;
        }

        var upgradeStat = CharacterModule.CharacterManager.GetUpgradeStat(playerCommandCard.Type, Mathf.Min(playerCommandCard.Level + 1, playerCommandCard.MaxLevel));
        if (upgradeStat == null)
            return;

        UpgradeCostLabel.text = upgradeStat.GoldCost.ToString() + " <sprite index=0>";
        if (upgradeStat.GoldCost > ProfileManager.m_PlayerGold)       UpgradeCostLabel.color = ColorManager.Instance.UnavailableGoldColor;
        else                                                          UpgradeCostLabel.color = ColorManager.Instance.AvailableGoldColor;
    }

    /// <summary>
    /// Activates only the edge at index rank - 1 and hides the rest. Rank 3 turns on element 2;
    /// rank 0, or a rank above the list's count, hides every edge.
    /// </summary>
    private void ShowRankEdge(int rank)
    {
        if (CardRankEdges == null)
            return;

        for (var i = 0; i < CardRankEdges.Count; i++)
        {
            var image = CardRankEdges[i];
            // Unassigned entries in the list are skipped without ending the loop.
            if (image == null)
                continue;

            ToolKit.SetActive(image, rank - 1 == i);
        }
    }

    #endregion


    #region EXTERNAL

    /// <summary>
    /// Returns null when the button is unassigned or its transform is not a RectTransform.
    /// </summary>
    internal RectTransform GetUseButtonRectTransform()
    {
        return UseButton != null ? UseButton.transform as RectTransform : null;
    }

    internal RectTransform GetInfoButtonRectTransform()
    {
        return InfoButton != null ? InfoButton.transform as RectTransform : null;
    }

    internal RectTransform GetUpgradeButtonRectTransform()
    {
        return UpgradeButton != null ? UpgradeButton.transform as RectTransform : null;
    }

    /// <summary>
    /// True only when the card is below its squad's maximum level, upgrade data exists for the next
    /// level, and the owned amount meets that level's requirement. For example, 10 owned against 10
    /// required gives true.
    /// </summary>
    private bool CanUpgrade(PlayerUnitsModule.PlayerCard playerUnitCard)
    {
        if (playerUnitCard == null)
            return false;

        var squadStat = CharacterModule.CharacterManager.GetSquadStatBySquadType(playerUnitCard.Type);
        if (squadStat == null)
            return false;

        var maximumLevel = squadStat.MaximumLevel;
        var nextLevel = playerUnitCard.Level + 1;
        // Exact equality is tested, so a level already above the maximum still goes on to the
        // upgrade data lookup.
        if (playerUnitCard.Level == maximumLevel)
            return false;

        var upgradeData = CharacterModule.CharacterManager.GetUpgradeStat(playerUnitCard.Type, nextLevel);
        if (upgradeData == null)
            return false;

        return playerUnitCard.Amount >= upgradeData.AmountRequired;
    }

    /// <summary>
    /// Same rule as the unit overload, except the maximum level comes from the command's stat
    /// entry.
    /// </summary>
    private bool CanUpgrade(PlayerCommand playerCommandCard)
    {
        if (playerCommandCard == null)
            return false;

        var commandStat = CommandModule.CommandManager.GetCommandStatByType(playerCommandCard.Type);
        if (commandStat == null)
            return false;

        var maximumLevel = commandStat.MaximumLevel;
        var nextLevel = playerCommandCard.Level + 1;
        if (playerCommandCard.Level == maximumLevel)
            return false;

        var upgradeData = CharacterModule.CharacterManager.GetUpgradeStat(playerCommandCard.Type, nextLevel);
        if (upgradeData == null)
            return false;

        return playerCommandCard.Amount >= upgradeData.AmountRequired;
    }

    #endregion
}
