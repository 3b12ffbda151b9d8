/*
 * Builds a vertical list of stat rows from a prefab and animates upgrade previews on them. AddStat
 * creates a row, takes its image and labels from the row's CardInfoStatComponent, and keeps a Stat
 * record with a fixed FromValue and a target ToValue. RefreshUpgradeStats moves every record's
 * CurrentValue between those two values by a step from 0 to 1 and rewrites its labels. ClearStats
 * destroys the rows and drops the records, and should be called before rows for another card are
 * added.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class StatContainer : MonoBehaviour
{
    /// <summary>
    /// FromValue stays at the value passed to AddStat; only CurrentValue moves toward ToValue
    /// during a refresh.
    /// </summary>
    public class Stat
    {
        public StatType Type { get; set; }
        public float CurrentValue { get; set; }
        public float FromValue { get; set; }
        public float ToValue { get; set; }
        public float MultiplierValue { get; set; }

        public Image Sprite { get; set; }
        public Text CurrentLabel { get; set; }
        public Text UpgradeLabel { get; set; }
    }

    /// <summary>
    /// Records are kept in insertion order, and lookups by type return the first match, so only the
    /// first record of a type is found.
    /// </summary>
    private readonly List<Stat> _allInfoStats = new List<Stat>();
    public GameObject StatInfoPrefab;

    public void AddStat(StatType type, float currentValue, float toValue = 0.0f,
        float multiplierValue = 0.0f)
    {
        if (StatInfoPrefab == null)
        {
            return;
        }

        var newStat = Instantiate(StatInfoPrefab);
        // The row is attached before the component check; a prefab without a CardInfoStatComponent
        // is destroyed and no record is kept.
        newStat.transform.SetParent(transform, false);

        var stat = new Stat();
        stat.Type = type;
        stat.CurrentValue = currentValue;
        stat.FromValue = currentValue;
        stat.ToValue = toValue;
        stat.MultiplierValue = multiplierValue;

        var statComponent = newStat.GetComponent<CardInfoStatComponent>();
        if (statComponent == null)
        {
            Destroy(newStat);
            return;
        }

        stat.Sprite = statComponent.Sprite;
        stat.CurrentLabel = statComponent.CurrentLabel;
        stat.UpgradeLabel = statComponent.UpgradeLabel;

        SetStatSprite(stat.Sprite, stat.Type);
        SetCurrentLabel(stat);
        SetUpgradeLabel(stat, toValue);

        _allInfoStats.Add(stat);
    }

    public void RefreshUpgradeStats(float upgradeStep)
    {
        foreach (var stat in _allInfoStats)
        {
            RefreshUpgradeStat(stat.Type, upgradeStep);
        }
    }

    public void RefreshUpgradeStat(StatType type, float upgradeStep)
    {
        var stat = FindStatWithType(type);
        if (stat == null)
        {
            return;
        }

        // Lerp clamps the step to the range 0 to 1. For 100 to 150 at step 0.4, the current value
        // becomes 120, upValue becomes floor(30) = 30 and the label shows "+30".
        stat.CurrentValue = Mathf.Lerp(stat.FromValue, stat.ToValue, upgradeStep);
        var upValue = Mathf.FloorToInt(stat.ToValue - stat.CurrentValue);
        SetCurrentLabel(stat);
        SetUpgradeLabel(stat, upValue);
    }

    private Stat FindStatWithType(StatType statType)
    {
        foreach (var stat in _allInfoStats)
        {
            if (stat.Type == statType)
            {
                return stat;
            }
        }

        return null;
    }

    /// <summary>
    /// Destroys every child of this transform, not only the stat rows; the destruction is deferred
    /// until the end of the frame.
    /// </summary>
    public void ClearStats()
    {
        foreach (Transform child in transform)
        {
            Destroy(child.gameObject);
        }

        _allInfoStats.Clear();
    }

    private void SetUpgradeLabel(Stat stat, float value)
    {
        // upgrade is just visible if it was changed
        if (value != 0.0f && value != stat.ToValue)
        {
            var sign = "+";
            stat.UpgradeLabel.text = sign + value;
        }
        else
        {
            stat.UpgradeLabel.text = string.Empty;
        }
    }

    private void SetCurrentLabel(Stat stat)
    {
        var statType = stat.Type;

        // F0 rounds to a whole number. A DamageTimesX stat with multiplier 3 and value 45.6 shows
        // "3x 46". A HealthMultiplier of 20 shows "+20%", while -5 shows "-5%" and 0 shows "0%".
        switch (statType)
        {
            case StatType.Damage:
                stat.CurrentLabel.text = stat.CurrentValue.ToString("F0");
                break;
            case StatType.DamageTimesX:
                stat.CurrentLabel.text = stat.MultiplierValue + "x " + stat.CurrentValue.ToString("F0");
                break;
            case StatType.DamageOverTime:
                stat.CurrentLabel.text = stat.CurrentValue.ToString("F0") + "/s";
                break;
            case StatType.HealthMultiplier:
            case StatType.MovementSpeedMultiplier:
                stat.CurrentLabel.text = (stat.CurrentValue > 0 ? "+" : string.Empty) + stat.CurrentValue.ToString("F0") + "%";
                break;
            case StatType.HealPerSecond:
                stat.CurrentLabel.text = stat.CurrentValue.ToString("F0") + "/s";
                break;
            case StatType.Duration:
                stat.CurrentLabel.text = stat.CurrentValue.ToString("F0") + "s";
                break;
            default:
                stat.CurrentLabel.text = stat.CurrentValue.ToString("F0");
                break;
        }
    }

    private void SetStatSprite(Image image, StatType type)
    {
        if (image == null)
        {
            return;
        }

        var spriteName = GetSpriteNameByStatType(type);

        // Loads the texture by name from Resources and wraps the whole texture in a new centred
        // sprite at 100 pixels per unit. A missing image or texture leaves the sprite unchanged.
        var texture = Resources.Load<Texture2D>(spriteName);

        if (texture == null)
        {
            return;
        }

        Vector2 pivot = new Vector2(0.5f, 0.5f);
        var ppu = 100;
        Rect rect = new Rect(0, 0, texture.width, texture.height);

        var sprite = Sprite.Create(texture, rect, pivot, ppu);
        if (sprite == null)
        {
            return;
        }

        image.sprite = sprite;
    }

    private string GetSpriteNameByStatType(StatType type)
    {
        switch (type)
        {
            case StatType.Health:
            case StatType.HealthMultiplier:
                return "Stat_Health";
            case StatType.Damage:
            case StatType.DamageTimesX:
            case StatType.DamageOverTime:
                return "Stat_Damage";
            case StatType.Heal:
            case StatType.HealPerSecond:
                return "Stat_Heal";
            case StatType.MovementSpeed:
            case StatType.MovementSpeedMultiplier:
                return "Stat_Speed";
            case StatType.Range:
                return "Stat_Range";
            case StatType.Duration:
                return "Stat_Duration";
            // Types that are not listed fall back to the health icon.
            default:
                break;
        }

        return "Stat_Health";
    }
}
