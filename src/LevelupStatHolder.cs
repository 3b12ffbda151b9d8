/*
 * Displays one HQ stat, chosen by m_StatType, as a base value and an increase.
 */
using CharacterModule;
using UnityEngine;

using BuildingModule;

using TMPro;

public class LevelupStatHolder : MonoBehaviour
{
    public enum StatType { HQ_HEALTH, HQ_DAMAGE }
    public StatType m_StatType;
    public TextMeshProUGUI m_CurrentStat;
    public TextMeshProUGUI m_StatAddition;

    public void SetStats(float currentStat, float nextStat)
    {
        m_CurrentStat.text = currentStat.ToString();
        // The second argument arrives as the increase, hence the plus sign.
        m_StatAddition.text = "+" + nextStat.ToString();
    }
}
