/*
 * Holds one owned unit card. The starter constructor fills in fixed defaults, while the JSON
 * constructor reads server fields with clamped fallbacks, and both derive the card type from the
 * squad type. Level reads are capped by the squad type's maximum, and Sort orders cards by rank,
 * then level descending, then type.
 */
using Assets.Scripts.Models;
using CharacterModule;
using System;
using UnityEngine;

namespace PlayerUnitsModule
{
	public class PlayerCard : IPlayerCard
	{

		internal string _id = string.Empty;
		private int _amount;
		internal int _rank = 1;
		internal int _level = 1;
		internal bool _new = false;
		internal int _battleDeckPosition = -1;
		internal CharacterModule.CharacterManager.SquadTypes _type;
		private CardType _cardType;

		// default card for when this is in the initial deck
		internal PlayerCard(CharacterModule.CharacterManager.SquadTypes type)
		{
			_id = "TutorialUnit";
			_level = 1;
			_amount = 1;
			_battleDeckPosition = -1;
			_type = type;
			_cardType = CharacterModule.CharacterManager.GetCardType(type);
		}


		// load from json
		internal PlayerCard(JSONObject data)
		{
			// On null or non-container data the fields keep their initial values, so the card has
			// an empty id and an amount of zero.
			if (!data)
				return;

			if (!data.isContainer)
				return;

			_id = data.GetString("_id", _id);
			// Level and rank are raised to at least 1 (a stored 0 becomes 1), while amount is only
			// kept from going negative.
			_level = Mathf.Max(1, data.GetInt("level", 1));
			_rank = Mathf.Max(1, data.GetInt("rank", _rank));
			_amount = Mathf.Max(0, data.GetInt("amount", 1));
			_battleDeckPosition = data.GetInt("battle_deck_position", -1);
			_type = data.GetEnum<CharacterModule.CharacterManager.SquadTypes>("card", CharacterModule.CharacterManager.SquadTypes.NONE);
			_new = data.GetBool("is_new", false);
			_cardType = CharacterModule.CharacterManager.GetCardType(_type);
		}


		/// <summary>
		/// Any non-null instance converts to true, which lets callers write `if (card)`.
		/// </summary>
		public static implicit operator bool(PlayerCard o)
		{
			return !ReferenceEquals(o, null);
		}


		public string Id { get { return _id; } }
		/// <summary>
		/// The stored level can exceed the cap: with a stored 12 and a maximum of 10 this returns
		/// 10, but _level stays 12.
		/// </summary>
		public int Level { get { return Mathf.Min(CharacterModule.CharacterManager.GetMaxLevel(_type), _level); } }
		public int MaxLevel { get { return CharacterModule.CharacterManager.GetMaxLevel(_type); } }
		public int Amount { get { return _amount; } set { _amount = value; } }
		public int BattleDeckPosition { get { return _battleDeckPosition; } set { _battleDeckPosition = value; } }
		public CharacterModule.CharacterManager.SquadTypes Type { get { return _type; } }
		public CardType CardType { get { return _cardType; } }


		// sorts by rank, then by level (highest first), then by type
		public static int Sort(PlayerCard a, PlayerCard b)
		{
			// Sort overwrites each card's stored rank with the rank looked up from its type,
			// replacing any rank read from the server.
			a._rank = CharacterManager.GetRank(a.Type);
			b._rank = CharacterManager.GetRank(b.Type);
			if (a._rank != b._rank)
			{
				return a._rank.CompareTo(b._rank);
			}

			if (a.Level != b.Level)
			{
				// Comparing b to a puts higher levels first: for levels 3 and 5 this returns a
				// positive value, so b goes first.
				return b.Level.CompareTo(a.Level);
			}

			return a._type.CompareTo(b._type);
		}
	}
}
