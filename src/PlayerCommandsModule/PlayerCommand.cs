/*
 * Represents one command card the player owns, built from a server JSON entry by CreateFromJSON,
 * which returns null when the entry is missing or has no "_id". Level is capped by
 * CommandManager's per-type maximum, and Sort orders cards for display by CommandManager's rank.
 */
#region Namespaces

using CommandModule;

using UnityEngine;

#endregion

namespace PlayerCommandsModule
{
	public class PlayerCommand : IPlayerCard
	{
		/// <summary>
		/// Cached rank that Sort overwrites from CommandManager.GetRank before comparing, so it
		/// reads 1 until the card has been sorted.
		/// </summary>
		private int _rank = 1;
		private int _level = 1;

		internal PlayerCommand()
		{
			this.Id = string.Empty;
			this._level = 1;
			this.Amount = 1;
			this.BattleDeckPosition = -1;
			this.Type = CommandManager.CommandTypes.NONE;
		}

		public static implicit operator bool(PlayerCommand o)
		{
			return o != null;
		}

		public string Id { get; set; }

		/// <summary>
		/// The stored level is clamped to the type's maximum; for example, a stored 7 with a
		/// maximum of 5 reads as 5.
		/// </summary>
		public int Level { get { return Mathf.Min(CommandManager.GetMaxLevel(this.Type), this._level); } }

		public int MaxLevel { get { return CommandManager.GetMaxLevel(this.Type); } }

		public int Amount { get; set; }

		public int BattleDeckPosition { get; set; }

		public bool New { get; set; }

		public CommandManager.CommandTypes Type { get; set; }

		public static PlayerCommand CreateFromJSON(JSONObject data)
		{
			if (!data) return null;
			PlayerCommand playerCommand = new PlayerCommand();

			playerCommand.Id = data.GetString("_id", null);
			if (playerCommand.Id == null) return null;
			// The fallback Level is read while Type is still NONE, and any value below 1 becomes
			// 1.
			playerCommand._level = Mathf.Max(1, data.GetInt("level", playerCommand.Level));
			playerCommand.Amount = Mathf.Max(0, data.GetInt("amount", playerCommand.Amount));
			playerCommand.BattleDeckPosition = data.GetInt("battle_deck_position", playerCommand.BattleDeckPosition);
			playerCommand.Type = data.GetEnum<CommandManager.CommandTypes>("card", playerCommand.Type);
			playerCommand.New = data.GetBool("is_new", playerCommand.New);

			return playerCommand;
		}

		public static int Sort(PlayerCommand a, PlayerCommand b)
		{

			a._rank = CommandManager.GetRank(a.Type);
			b._rank = CommandManager.GetRank(b.Type);

			// Lower rank comes first, then higher level (levels 3 and 5: -(3.CompareTo(5)) gives
			// 1, so level 5 comes first), then the enum order of Type.
			if (a._rank != b._rank)
				return a._rank.CompareTo(b._rank);
			else if (a.Level != b.Level)
				return -a.Level.CompareTo(b.Level);
			else
				return a.Type.CompareTo(b.Type);

		}

	}

}
