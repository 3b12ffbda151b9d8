/*
 * Hands out the game's sprites by name (cards, currencies, ranks, badges, officers, achievement
 * medals). The art is not shipped, so each name gets a blank sprite of its own, made once and kept.
 * Also keeps one rank insignia object per rank for the rank lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpriteManager : MonoBehaviour
{
	public class AchievementSprite
	{
		public Sprite medalSprite;
		public Sprite ribbonSprite;
	}

	public static SpriteManager Instance;

	public string[] badgeNames = { "Badge_01", "Badge_02", "Badge_03", "Badge_04", "Badge_05", "Badge_06" };
	public InsigniaSprite insigniaPrefab;

	readonly Dictionary<string, Sprite> _sprites = new Dictionary<string, Sprite>();
	readonly Dictionary<int, InsigniaSprite> _insignias = new Dictionary<int, InsigniaSprite>();

	void Awake()
	{
		Instance = this;
	}

	void OnDestroy()
	{
		if (Instance == this) Instance = null;
	}

	public Sprite GetSprite(string spriteName)
	{
		if (string.IsNullOrEmpty(spriteName)) return null;
		Sprite sprite;
		if (!_sprites.TryGetValue(spriteName, out sprite))
		{
			sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
			sprite.name = spriteName;
			_sprites.Add(spriteName, sprite);
		}
		return sprite;
	}

	public Sprite GetOfficerSprite(string officer)
	{
		return GetSprite("Officer_" + officer);
	}

	public Sprite GetBadgeSprite(string badge)
	{
		return GetSprite(badge);
	}

	public Sprite[] GetAllBadgeSprites()
	{
		Sprite[] sprites = new Sprite[badgeNames.Length];
		for (int i = 0; i < badgeNames.Length; i++)
			sprites[i] = GetSprite(badgeNames[i]);
		return sprites;
	}

	public Sprite GetRankInsignia(int rankLevel)
	{
		return GetSprite("RankInsignia_" + rankLevel);
	}

	public Sprite GetRankBackground(int rankLevel)
	{
		return GetSprite("RankBackground_" + rankLevel);
	}

	public Sprite GetRewardSprite(InGameCurrency currency)
	{
		return GetSprite("Reward_" + currency);
	}

	/// <summary>
	/// The text sprite tag that shows the currency's icon inside a label.
	/// </summary>
	public string GetUICurrencyIcon(InGameCurrency currency)
	{
		return "<sprite name=\"" + currency + "\">";
	}

	public AchievementSprite GetAchievementMedal(ProfileManager.ACHIEVEMENT_ID id, int step)
	{
		AchievementSprite result = new AchievementSprite();
		result.medalSprite = GetSprite("AchievementMedal_" + id + "_" + step);
		result.ribbonSprite = GetSprite("AchievementRibbon_" + id);
		return result;
	}

	/// <summary>
	/// The insignia object of a rank, made from the prefab the first time. Callers parent it where
	/// they show it and give it back with ReturnInsigniaSprite. Null without a prefab.
	/// </summary>
	public InsigniaSprite GetRankSpriteObject(int rankLevel)
	{
		InsigniaSprite insignia;
		if (_insignias.TryGetValue(rankLevel, out insignia) && insignia != null)
			return insignia;
		if (insigniaPrefab == null) return null;

		insignia = Instantiate(insigniaPrefab, transform);
		if (insignia.insigniaImage != null) insignia.insigniaImage.sprite = GetRankInsignia(rankLevel);
		if (insignia.bakcgroundImage != null) insignia.bakcgroundImage.sprite = GetRankBackground(rankLevel);
		_insignias[rankLevel] = insignia;
		return insignia;
	}

	public void ReturnInsigniaSprite(int rankLevel)
	{
		InsigniaSprite insignia;
		if (_insignias.TryGetValue(rankLevel, out insignia) && insignia != null)
			insignia.transform.SetParent(transform, false);
	}
}
