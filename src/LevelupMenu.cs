/*
 * Shows the rank derived from the player's XP, the HQ health and damage at the previous rank with
 * the increase to this rank, and the cards unlocked at this rank. Each enable calls Refresh, which
 * stores the rank, gives every LevelupStatHolder its stat pair, rebuilds the unlocked-card grid
 * from the bucket list and plays the level-up sound.
 */
using CharacterModule;
using System.Collections.Generic;
using UnityEngine;

using BuildingModule;

using TMPro;

public class LevelupMenu : BaseWindow
{
    public TextMeshProUGUI m_LevelLabel;
    public List<LevelupStatHolder> m_StatHolderList;

    private int _level;
    public GameObject m_NewCardsUnlocked, m_NewCardsGrid, m_UnitItem, m_CommandItem;
    public int m_Level
    {
        // Reads never go below 2, so level - 1 in SetStats is at least 1, and a stored rank of 0
        // or 1 shows as 2.
        get { return Mathf.Clamp(_level, 2, int.MaxValue); }
        set { _level = value; }
    }

    /// <summary>
    /// This runs each time the window is shown, so the values and the sound repeat on every
    /// opening.
    /// </summary>
    void OnEnable()
    {
        Refresh();
    }

    public override void SendBackButtonClick()
    {
        if (GUIManager.instance != null)
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
        }
    }

    public void Refresh()
    {
        // This writes the backing field, and the lines below read m_Level, so the clamp applies to
        // all of them.
        _level = ProfileManager.GetRankForXP(ProfileManager.m_PlayerXP);

        FillCardGrid(m_Level);

        SetStats(m_Level);

        if (m_LevelLabel != null) m_LevelLabel.text = m_Level.ToString();

        if (AudioManager.instance != null && AudioManager.instance.levelupSound != null) AudioManager.instance.PlayOneShot(AudioManager.instance.levelupSound);
    }

    public void FillCardGrid(int level)
    {
    }

    public void SetStats(int level)
    {
        if (m_StatHolderList == null) return;

        for (int i=0; i<m_StatHolderList.Count; i++)
        {
            float current = 0, next = 0;
            var holder = m_StatHolderList[i];
            if (holder == null) continue;

            // The previous rank's stats are the baseline and this rank's stats are the target.
            BuildingStat currentStat = BuildingManager.GetBuildingStats("Building_HQ", level - 1);
            BuildingStat nextStat = BuildingManager.GetBuildingStats("Building_HQ", level);

            switch (holder.m_StatType)
            {
                case LevelupStatHolder.StatType.HQ_HEALTH:
                    // The fixed numbers are used only when a stat lookup returns null.
                    current = currentStat == null ? 1000 : currentStat.MaxHealth;
                    next = nextStat == null ? 1100 : nextStat.MaxHealth;
                    break;

                case LevelupStatHolder.StatType.HQ_DAMAGE:
                    current = currentStat == null ? 10 : currentStat.Damage;
                    next = nextStat == null ? 15 : nextStat.Damage;
                    break;
            }

            // This turns the target into an increase: with 1000 and 1100, the holder receives 1000
            // and 100.
            next -= current;

            holder.SetStats(current, next);
        }

        // The unlocked-card grid is rebuilt here, after the stat loop.
        if (m_NewCardsGrid == null) return;
        // Clears the cards from an earlier refresh so they are not added twice.
        foreach (Transform item in m_NewCardsGrid.transform)
        {
            Destroy(item.gameObject);
        }

        // The unlock section stays hidden unless some bucket matches the rank.
        ToolKit.SetActive(m_NewCardsUnlocked, false);

        if (BucketManager.instance == null || BucketManager.instance.BucketList == null) return;
        for (int i=0; i< BucketManager.instance.BucketList.Count; i++)
        {
            var bucketStat = BucketManager.instance.BucketList[i];
            if (bucketStat == null) continue;
            // Every bucket whose requirement equals the clamped rank adds its cards, so several
            // matching buckets fill the same grid.
            if (bucketStat.levelRequirement == m_Level)
            {
                ToolKit.SetActive(m_NewCardsUnlocked, true);
                FillGrid(bucketStat);
            }
        }
    }

    public void FillGrid(BucketManager.BucketStat bucketStat)
    {
        if (bucketStat == null || m_UnitItem == null || m_CommandItem == null || m_NewCardsGrid == null) return;

        // If either list is null, nothing is added, not even the other list's cards.
        if (bucketStat.units == null || bucketStat.commands == null) return;
        for (int i = 0; i < bucketStat.units.Count; i++)
        {
            var unitType = bucketStat.units[i];
            if (unitType == CharacterManager.SquadTypes.NONE) continue;

            GameObject unitCollectionItem = Instantiate(m_UnitItem) as GameObject;
            var cardItem = unitCollectionItem.GetComponent<CardCollectionItem>();
            if (cardItem == null) continue;

            cardItem.ShowUnitNowAvailable(unitType);
            // Passing false keeps the prefab's local layout instead of its world position.
            unitCollectionItem.transform.SetParent(m_NewCardsGrid.transform, false);
        }
        for (int i = 0; i < bucketStat.commands.Count; i++)
        {
            var commandType = bucketStat.commands[i];
            if (commandType == CommandModule.CommandManager.CommandTypes.NONE) continue;

            GameObject commandCollectionItem = Instantiate(m_CommandItem) as GameObject;
            var itemCollection = commandCollectionItem.GetComponent<CardCollectionItem>();
            if (itemCollection == null) continue;

            itemCollection.ShowCommandNowAvailable(commandType);
            commandCollectionItem.transform.SetParent(m_NewCardsGrid.transform, false);
        }
    }
}
