#region Namespaces

using System;
using System.Collections.Generic;

using CharacterModule;

using PlayerCommandsModule;

using UnityEngine;

#endregion

namespace PlayerUnitsModule
{
	/// <summary>
	/// Static store of the player's unit cards and of the battle deck (units and commands), filled
	/// from server responses.
	/// </summary>
	public static class PlayerUnitsManager
	{
		internal static List<PlayerCard> _playerunits = new List<PlayerCard>();
		internal static List<PlayerCard> PlayerBattleDeckUnits = new List<PlayerCard>();

		public static Action<string> onUnitUpdated;
		public static Action RefreshNewUnitsIndicator = null;
		public static Action RefreshNewBottomIndicator = null;
		public static Action OnBattleDeckLoaded = null;
		public static bool playerUnitsLoaded = false;
		public static bool playerBattleDeckLoaded = false;

		internal static string currentUpgrade = String.Empty;

		// upgrade unit and load the returned data
		internal static void UpgradeUnit(string upgradeUnit, List<string> removableUnits)
		{
			if (String.IsNullOrEmpty(upgradeUnit) || removableUnits == null) return;
			removableUnits.TrimExcess();
			if (removableUnits.Count == 0) return;

			currentUpgrade = upgradeUnit;
			if (NetworkRequestManager.Instance)
				NetworkRequestManager.Instance.UpgradeCard(upgradeUnit, OnPlayerUnitUpgradeLoaded);
		}

		internal static void OnPlayerUnitUpgradeLoaded(string data)
		{
			JSONObject response = String.IsNullOrEmpty(data) ? null : new JSONObject(data, -2, false, false);

			// A "msg" field marks a failed upgrade; listeners are still told which card it was.
			if (response != null && !response.HasField("msg"))
			{
				ProfileManager.m_PlayerGold = response.GetInt("gold", ProfileManager.m_PlayerGold);

				JSONObject cards = response.GetField("cards");
				if (cards != null && cards.isContainer)
					LoadPlayerUnitsFromJSON(cards);
			}

			if (onUnitUpdated != null)
				onUnitUpdated(currentUpgrade);

			currentUpgrade = String.Empty;
		}

		// loads the player's cards from the server; the same list holds the commands
		internal static void LoadPlayerCards()
		{
			playerUnitsLoaded = false;
			if (NetworkRequestManager.Instance)
				NetworkRequestManager.Instance.GetPlayerUnits(OnPlayerCardsLoaded);
		}

		internal static void OnPlayerCardsLoaded(string data)
		{
			if (String.IsNullOrEmpty(data)) return;

			JSONObject cards = new JSONObject(data, -2, false, false);
			LoadPlayerUnitsFromJSON(cards);
			PlayerCommandsManager.LoadPlayerCommandsFromJSON(cards);
		}

		/// <summary>
		/// Rebuilds the unit list from scratch, keeping only the cards that name a unit type. Cards
		/// already in the battle deck are swapped for their new copies and keep their position.
		/// </summary>
		internal static void LoadPlayerUnitsFromJSON(JSONObject obj)
		{
			_playerunits.Clear();

			if (obj)
			{
				for (int i = 0; i < obj.Count; i++)
				{
					PlayerCard card = new PlayerCard(obj[i]);
					if (card.Type == CharacterManager.SquadTypes.NONE || String.IsNullOrEmpty(card.Id)) continue;

					card.BattleDeckPosition = -1;
					_playerunits.Add(card);
				}
				_playerunits.Sort(PlayerCard.Sort);
			}

			for (int i = PlayerBattleDeckUnits.Count - 1; i >= 0; i--)
			{
				PlayerCard old = PlayerBattleDeckUnits[i];
				PlayerCard card = old == null ? null : GetPlayerCard(old.Id);
				if (card == null)
				{
					PlayerBattleDeckUnits.RemoveAt(i);
					continue;
				}
				card.BattleDeckPosition = old.BattleDeckPosition;
				PlayerBattleDeckUnits[i] = card;
			}

			playerUnitsLoaded = true;

			if (RefreshNewUnitsIndicator != null)
				RefreshNewUnitsIndicator();
			if (RefreshNewBottomIndicator != null)
				RefreshNewBottomIndicator();
		}

		internal static void LoadPlayerBattleDeck()
		{
			playerBattleDeckLoaded = false;
			if (NetworkRequestManager.Instance)
				NetworkRequestManager.Instance.GetPlayerBattleDeck(OnPlayerBattleDeckLoaded);
		}

		/// <summary>
		/// Handles every reply that carries the battle deck (deck load, deck update, officer change).
		/// </summary>
		internal static void OnPlayerBattleDeckLoaded(string data)
		{
			if (String.IsNullOrEmpty(data)) return;

			LoadPlayerBattleDeckFromJson(new JSONObject(data, -2, false, false));
		}

		/// <summary>
		/// The deck is a list of cards, units and commands, each with its "battle_deck_position". Cards
		/// are matched by id with the loaded collections; a card the player doesn't own is skipped.
		/// </summary>
		internal static void LoadPlayerBattleDeckFromJson(JSONObject obj)
		{
			if (obj == null || !obj.isContainer) return;

			for (int i = 0; i < _playerunits.Count; i++)
				_playerunits[i].BattleDeckPosition = -1;
			for (int i = 0; i < PlayerCommandsManager._playercommands.Count; i++)
				PlayerCommandsManager._playercommands[i].BattleDeckPosition = -1;
			PlayerBattleDeckUnits.Clear();
			PlayerCommandsManager.PlayerBattleDeckCommands.Clear();

			for (int i = 0; i < obj.Count; i++)
			{
				JSONObject cObj = obj[i];
				string id = cObj.GetString("_id", String.Empty);
				int position = cObj.GetInt("battle_deck_position", -1);
				if (String.IsNullOrEmpty(id) || position < 0) continue;

				PlayerCard card = GetPlayerCard(id);
				if (card != null)
				{
					card.BattleDeckPosition = position;
					PlayerBattleDeckUnits.Add(card);
					continue;
				}

				PlayerCommand com = PlayerCommandsManager.GetPlayerCommand(id);
				if (com != null)
				{
					com.BattleDeckPosition = position;
					PlayerCommandsManager.PlayerBattleDeckCommands.Add(com);
				}
			}
			PlayerBattleDeckUnits.Sort((a, b) => a.BattleDeckPosition.CompareTo(b.BattleDeckPosition));
			PlayerCommandsManager.PlayerBattleDeckCommands.Sort((a, b) => a.BattleDeckPosition.CompareTo(b.BattleDeckPosition));

			playerBattleDeckLoaded = true;
			PlayerCommandsManager.playerCommandsLoaded = true;

			if (OnBattleDeckLoaded != null)
				OnBattleDeckLoaded();
		}

		/// <summary>
		/// Takes out of the deck the units whose required officer is not the active one.
		/// </summary>
		internal static void RemoveInvalidUnitsFromBattleDeck()
		{
			for (int i = PlayerBattleDeckUnits.Count - 1; i >= 0; i--)
			{
				PlayerCard card = PlayerBattleDeckUnits[i];
				if (card == null)
					continue;

				Officer.OfficerType officer = CharacterManager.GetPreconditionOfficer(card.Type);
				if (officer == Officer.OfficerType.NONE || officer == ProfileManager.PlayersActiveOfficer)
					continue;

				card.BattleDeckPosition = -1;
				PlayerBattleDeckUnits.RemoveAt(i);
			}
		}

		/// <summary>
		/// The loaded flag stays false until the battle deck reply is handled.
		/// </summary>
		internal static void UpdateBattleDeck(PlayerCard addUnit, PlayerCard removeUnit, int position)
		{
			playerBattleDeckLoaded = false;

			if (NetworkRequestManager.Instance)
				NetworkRequestManager.Instance.UpdatePlayerUnitBattleDeck(addUnit, removeUnit, position, OnPlayerBattleDeckLoaded);
		}

		/// <summary>
		/// Returns the first card with this id, or null.
		/// </summary>
		internal static PlayerCard GetPlayerCard(string unitID)
		{
			for (int i = 0; i < _playerunits.Count; i++)
			{
				PlayerCard card = _playerunits[i];
				if (card != null && card.Id == unitID)
					return card;
			}
			return null;
		}

		/// <summary>
		/// Returns the first card of this type, or null.
		/// </summary>
		internal static PlayerCard GetPlayerCard(CharacterManager.SquadTypes type)
		{
			for (int i = 0; i < _playerunits.Count; i++)
			{
				PlayerCard card = _playerunits[i];
				if (card != null && card.Type == type)
					return card;
			}
			return null;
		}

		/// <summary>
		/// Returns the battle deck card of this type, or null.
		/// </summary>
		internal static PlayerCard GetPlayerUnitInBattle(CharacterManager.SquadTypes type)
		{
			for (int i = 0; i < PlayerBattleDeckUnits.Count; i++)
			{
				PlayerCard card = PlayerBattleDeckUnits[i];
				if (card != null && card.Type == type)
					return card;
			}
			return null;
		}

		internal static int GetBattleDeckAmount()
		{
			int bdAmount = 0;
			for (int i = 0; i < _playerunits.Count; i++)
			{
				PlayerCard card = _playerunits[i];
				if (card != null && card.BattleDeckPosition != -1)
					bdAmount = bdAmount + 1;
			}
			return bdAmount;
		}

		/// <summary>
		/// Returns 0 when the player has no card of this type.
		/// </summary>
		public static int GetUnitAmount(CharacterManager.SquadTypes type)
		{
			PlayerCard card = GetPlayerCard(type);
			return card != null ? card.Amount : 0;
		}

		public static Sprite GetCardSprite(CharacterManager.SquadTypes type)
		{
			return SpriteManager.Instance.GetSprite("UnitIcon_" + type.ToString());
		}

		/// <summary>
		/// The insignia of the card's kind (unit or building).
		/// </summary>
		public static Sprite GetUnitInsigniaSprite(CharacterManager.SquadTypes type)
		{
			return SpriteManager.Instance.GetSprite("UnitInsignia_" + CharacterManager.GetCardType(type).ToString());
		}
	}
}
