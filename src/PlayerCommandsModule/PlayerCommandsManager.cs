/*
 * Keeps the player's owned commands and battle deck in static lists shared by every caller, and
 * keeps them in step with the server through NetworkRequestManager requests whose replies return
 * to the On...Loaded callbacks. A full load replaces the owned list, sorts it, refreshes the
 * new-card indicator, prunes the battle deck and then raises OnCommandsLoaded. An upgrade reply
 * also updates gold and reports the upgraded id through onCommandUpdated. The remaining helpers
 * search the owned list by id or type, or map a command type to its sprites.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Linq;

using CommandModule;

using PlayerUnitsModule;

using UnityEngine;

#endregion

namespace PlayerCommandsModule
{
	public static class PlayerCommandsManager
	{
		public const int MIN_COMMANDS = 3;

		/// <summary>
		/// Owned commands, sorted by PlayerCommand.Sort after each load; the lookups below return
		/// the first match in this order.
		/// </summary>
		internal static List<PlayerCommand> _playercommands = new List<PlayerCommand>();
		internal static List<PlayerCommand> PlayerBattleDeckCommands = new List<PlayerCommand>();

		public static Action<string> onCommandUpdated;
		public static Action RefreshNewCommandsIndicator = null;
		/// <summary>
		/// False while a load or deck update is pending; set true at the end of
		/// LoadPlayerCommandsFromJSON.
		/// </summary>
		public static bool playerCommandsLoaded = false;

		/// <summary>
		/// Id of the upgrade in flight, held so the reply handler can pass it to onCommandUpdated
		/// before clearing it.
		/// </summary>
		internal static string currentUpgrade = String.Empty;

		// upgrade command and load the returned data
		internal static void UpgradeCommand(string upgradeCommand, List<string> removableCommands)
		{
			// A null or empty removable list stops the upgrade before any request; TrimExcess only
			// shrinks capacity and leaves Count unchanged.
			if (String.IsNullOrEmpty(upgradeCommand) || removableCommands == null) return;
			removableCommands.TrimExcess();
			if (removableCommands.Count == 0) return;

			currentUpgrade = upgradeCommand;
			if (NetworkRequestManager.Instance)
				NetworkRequestManager.Instance.UpgradeCard(upgradeCommand, OnPlayerCommandUpgradeLoaded);
		}

		internal static void OnPlayerCommandUpgradeLoaded(string data)
		{
			if (!String.IsNullOrEmpty(data))
				LoadCommandUpgradeFromJSON(new JSONObject(data, -2, false, false));
		}

		private static void LoadCommandUpgradeFromJSON(JSONObject obj)
		{
			// A missing object or a reply with a "msg" field skips the gold and unit updates, but
			// listeners are still told the id, so they cannot assume the upgrade succeeded.
			if (obj == null || obj.HasField("msg"))
			{
				if (onCommandUpdated != null)
					onCommandUpdated(currentUpgrade);

				currentUpgrade = String.Empty;
				return;
			}

			ProfileManager.m_PlayerGold = obj.GetInt("gold", ProfileManager.m_PlayerGold);

			JSONObject units = obj.GetField("units");
			// Only a container "units" field reloads the owned list, and that reload also runs
			// deck validation and raises OnCommandsLoaded.
			if (units != null && units.isContainer)
				LoadPlayerCommandsFromJSON(units);

			if (onCommandUpdated != null)
				onCommandUpdated(currentUpgrade);

			currentUpgrade = String.Empty;
		}

		internal static Action OnCommandsLoaded = null;

		// loads the player's commands from the server
		internal static void LoadPlayerCommands()
		{
			playerCommandsLoaded = false;
			if (NetworkRequestManager.Instance)
				NetworkRequestManager.Instance.GetPlayerCommands(OnPlayerCommandsLoaded);
		}

		internal static void OnPlayerCommandsLoaded(string data)
		{
			if (String.IsNullOrEmpty(data)) return;

			LoadPlayerCommandsFromJSON(new JSONObject(data, -2, false, false));
		}

		internal static void LoadPlayerCommandsFromJSON(JSONObject obj)
		{
			// The list is cleared first, so an object that tests false leaves no owned commands
			// while the indicator, validation and loaded flag still run.
			_playercommands.Clear();

			if (obj)
			{
				for (int i = 0; i < obj.Count; i++)
				{
					JSONObject cObj = obj[i];

					string cType = cObj.GetString("card", String.Empty);
					// Entries with no card type, or whose type name contains "CARD", are left out
					// of the owned list.
					if (String.IsNullOrEmpty(cType) || cType.Contains("CARD")) continue;

					PlayerCommand com = PlayerCommand.CreateFromJSON(cObj);
					if (com == null) continue;

					// Deck positions are not taken from this payload; every loaded command starts
					// outside the deck.
					com.BattleDeckPosition = -1;

					_playercommands.Add(com);
				}
				_playercommands.Sort(PlayerCommand.Sort);
			}

			if (RefreshNewCommandsIndicator != null)
				RefreshNewCommandsIndicator();

			// Validation runs before the loaded flag is set and OnCommandsLoaded fires, so
			// listeners see the pruned deck.
			ValidateBattleDeck();

			playerCommandsLoaded = true;
			if (OnCommandsLoaded != null)
				OnCommandsLoaded();
		}

		// ensure we only have commands with a matching officer and no duplicate types in our battle deck
		// also, ensure we don't have more than 3 commands (why would we have more?)
		private static void ValidateBattleDeck()
		{
			List<PlayerCommand> invalidCommands = new List<PlayerCommand>();
			List<CommandManager.CommandTypes> checkedTypes = new List<CommandManager.CommandTypes>();

			// Walks backward so that Remove during the loop does not shift entries still to be
			// visited; entries with no stat are kept and not counted toward duplicate types.
			for (int i = PlayerBattleDeckCommands.Count - 1; i >= 0; i--)
			{
				PlayerCommand com = PlayerBattleDeckCommands[i];
				if (com == null)
					continue;

				if (com.BattleDeckPosition > (GameConfig.CommandAmountNeeded - 1)) // Not > 2, because we start counting from zero... make sense?
				{
					com.BattleDeckPosition = -1;
					invalidCommands.Add(com);
					PlayerBattleDeckCommands.Remove(com);
					continue;
				}

				CommandStat comStat = CommandManager.GetCommandStatByType(com.Type);
				if (comStat == null)
					continue;

				// A command tied to an officer stays only while that officer is the player's
				// active one; NONE means no such condition.
				if (comStat.PreconditionOfficer != Officer.OfficerType.NONE
				    && comStat.PreconditionOfficer != ProfileManager.PlayersActiveOfficer)
				{
					com.BattleDeckPosition = -1;
					invalidCommands.Add(com);
					PlayerBattleDeckCommands.Remove(com);
					continue;
				}

				// Because the walk is backward, the entry at the highest index keeps its type and
				// earlier duplicates are removed.
				if (!checkedTypes.Contains(com.Type))
				{
					checkedTypes.Add(com.Type);
				}
				else
				{
					com.BattleDeckPosition = -1;
					invalidCommands.Add(com);
					PlayerBattleDeckCommands.Remove(com);
				}

			}
		
			// All dropped entries go to the server in one request, sent only when at least one was
			// dropped; the reply is only logged.
			if (NetworkRequestManager.Instance && invalidCommands.Count > 0)
				NetworkRequestManager.Instance.RemovePlayerCommandsFromDeck(invalidCommands, ValidateBattleDeckCallback);
				
		}

		private static void ValidateBattleDeckCallback(string response)
		{
			Debug.Log("PlayerCommandsManager: " + response);
		}
		
		internal static void RemoveDismissedCommandsFromBattleDeck(JSONObject dismissedCommandCards)
		{
			if (dismissedCommandCards == null) return;

			// Counts down as matches are removed; once every dismissed id has matched, the outer
			// loop stops early.
			int amountCommandsDeleted = dismissedCommandCards.Count;
			for (int i = PlayerBattleDeckCommands.Count - 1; i >= 0; i--)
			{
				PlayerCommand comInBattleDeck = PlayerBattleDeckCommands[i];
				if (comInBattleDeck == null)
					continue;

				for(int j = 0; j < dismissedCommandCards.Count; j++)
				{
					// Dismissed ids are read from the keys command_0, command_1 and so on, up to
					// the object's Count minus one.
					string commandID = dismissedCommandCards.GetString("command_" + (j).ToString(), string.Empty);
					if (comInBattleDeck.Id == commandID)
					{
						comInBattleDeck.BattleDeckPosition = -1;
						PlayerBattleDeckCommands.Remove(comInBattleDeck);
						amountCommandsDeleted--;
					}
				}
				if (amountCommandsDeleted == 0)
				break;
			}
		}

		internal static void RemoveInvalidCommandsFromBattleDeck()
		{
			for (int i = PlayerBattleDeckCommands.Count - 1; i >= 0; i--)
			{
				PlayerCommand com = PlayerBattleDeckCommands[i];
				if (com == null)
					continue;

				CommandStat comStat = CommandManager.GetCommandStatByType(com.Type);
				// Unlike ValidateBattleDeck, a command with no stat ends the whole pass, so
				// entries at lower indices are not checked.
				if (comStat == null)
					return;

				if (comStat.PreconditionOfficer == Officer.OfficerType.NONE)
					continue;

				if (comStat.PreconditionOfficer == ProfileManager.PlayersActiveOfficer)
					continue;

				com.BattleDeckPosition = -1;
				PlayerBattleDeckCommands.Remove(com);
			}
		}

		/// <summary>
		/// Puts unplaced commands (position -1) after placed ones and orders the rest by ascending
		/// position.
		/// </summary>
		private static int SortByBattleDeckPosition(PlayerCommand a, PlayerCommand b)
		{
			if (a.BattleDeckPosition == -1)
				return 1;
			else if (b.BattleDeckPosition == -1)
				return -1;
			else
				return a.BattleDeckPosition.CompareTo(b.BattleDeckPosition);
		}

		internal static void UpdateBattleDeck(PlayerCommand addCommand, PlayerCommand removeCommand, int position)
		{
			// Cleared while the deck update is pending; the reply goes to
			// PlayerUnitsManager.OnPlayerBattleDeckLoaded rather than to this class.
			playerCommandsLoaded = false;

			if (NetworkRequestManager.Instance)
				NetworkRequestManager.Instance.UpdatePlayerCommandBattleDeck(addCommand, removeCommand, position, PlayerUnitsManager.OnPlayerBattleDeckLoaded);
		}

		internal static PlayerCommand GetPlayerCommand(string commandID)
		{
			for (int i = 0; i < _playercommands.Count; i++)
			{
				PlayerCommand com = _playercommands[i];
				if (com != null && com.Id == commandID)
					return com;
			}
			return null;
		}

		internal static PlayerCommand GetPlayerCommand(CommandManager.CommandTypes type)
		{
			for (int i = 0; i < _playercommands.Count; i++)
			{
				PlayerCommand com = _playercommands[i];
				if (com != null && com.Type == type)
					return com;
			}
			return null;
		}

		/// <summary>
		/// Reads deck membership from BattleDeckPosition in the owned list, not from
		/// PlayerBattleDeckCommands; MIN_COMMANDS only sets the starting capacity.
		/// </summary>
		internal static List<PlayerCommand> GetSelectedPlayerCommands()
		{
			List<PlayerCommand> commands = new List<PlayerCommand>(MIN_COMMANDS);
			for (int i = 0; i < _playercommands.Count; i++)
			{
				PlayerCommand com = _playercommands[i];
				if (com != null && com.BattleDeckPosition != -1)
					commands.Add(com);
			}
			if (commands.Count > 1)
				commands.Sort(SortByBattleDeckPosition);
			
				return commands;
			}

		internal static int GetBattleDeckAmount()
		{
			int bdAmount = 0; 
			for (int i = 0; i < _playercommands.Count; i++)
			{
				PlayerCommand com = _playercommands[i];
				if (com != null && com.BattleDeckPosition != -1)
					bdAmount = bdAmount + 1;
			}
			return bdAmount;
		}

		public static Sprite GetCardSprite(CommandManager.CommandTypes type)
		{
			return SpriteManager.Instance.GetSprite("CommandIcon_" + type.ToString());
		}

		public static Sprite GetCommandRankSprite(CommandManager.CommandTypes type)
		{
			int rank = CommandManager.GetRank(type);

			Sprite resultRank = null;
			// Ranks 2, 3 and 4 get their own background; any other rank, including 1, falls back
			// to Common.
			switch (rank)
			{
				case 2: resultRank = SpriteManager.Instance.GetSprite("UI_CardBackground_Uncommon"); break;
				case 3: resultRank = SpriteManager.Instance.GetSprite("UI_CardBackground_Legendary"); break;
				case 4: resultRank = SpriteManager.Instance.GetSprite("UI_CardBackground_Heroic"); break;
				default: resultRank = SpriteManager.Instance.GetSprite("UI_CardBackground_Common"); break;
			}
			return resultRank;

		}

		public static int GetCommandLevel(CommandManager.CommandTypes type)
		{
			for (int i = 0; i < _playercommands.Count; i++)
			{
				if (_playercommands[i] != null && _playercommands[i].Type == type)
					return _playercommands [i].Level;
			}
			// Returns 0 when no owned command has this type.
			return 0;
		}

		public static int GetCommandAmount(CommandManager.CommandTypes type)
		{
			for (int i = 0; i < _playercommands.Count; i++)
			{
				if (_playercommands[i] != null && _playercommands[i].Type == type)
					return _playercommands [i].Amount;
			}
			return 0;
		}

		/// <summary>
		/// Adds to every owned entry of the type; when none exists, nothing is added and no entry
		/// is created.
		/// </summary>
		public static void AddCard(CommandManager.CommandTypes type, int amount)
		{
			for (int i = 0; i < _playercommands.Count; i++)
			{
				if (_playercommands[i] != null && _playercommands[i].Type == type)
					_playercommands[i].Amount = _playercommands[i].Amount + amount;
			}
		}
	}

}
