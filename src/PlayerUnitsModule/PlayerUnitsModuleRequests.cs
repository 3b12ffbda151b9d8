#region Namespaces

using System;
using System.Collections;
using System.Collections.Generic;

#endregion

namespace PlayerUnitsModule
{
	/// <summary>
	/// PlayerUnitsModule message methods.
	/// 
	/// Holds all requests the server can make related to this service: the player's card list, the
	/// battle deck, and upgrading, marking and selling cards (units and commands alike).
	/// </summary>
	public static class PlayerUnitsModuleRequests
	{
		#region GET
		public static void GetPlayerUnits(this NetworkRequestManager manager, Action<string> callback)
		{
			manager.StartCoroutine(LoadPlayerUnits(callback));
		}

		public static void GetPlayerBattleDeck(this NetworkRequestManager manager, Action<string> callback)
		{
			manager.StartCoroutine(LoadPlayerBattleDeck(callback));
		}
		#endregion

		// change unit's new flag to seen
		public static void MarkPlayerUnitsViewed(this NetworkRequestManager manager, List<string> list, Action<string> callback)
		{
			JSONObject bundle = new JSONObject(JSONObject.Type.ARRAY);

			foreach (string id in list)
			{
				bundle.Add(id);
			}

			JSONObject j = new JSONObject(JSONObject.Type.OBJECT);
			j.AddField("bundle", bundle);

			NetworkRequestManager.Instance.LegacyRequest("/player_cards/mark_viewed/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(j), NetworkRequestManager.GetWWWHeader(j), callback);
		}

		#region PUT

		/// <summary>
		/// Upgrades one card, unit or command. The reply holds the whole card list ("cards", also
		/// as "units") and the gold left, or "msg" when the upgrade was refused.
		/// </summary>
		public static void UpgradeCard(this NetworkRequestManager manager, string cardId, Action<string> callback)
		{
			JSONObject bundle = new JSONObject(JSONObject.Type.OBJECT);
			bundle.AddField("card_id", cardId);
			Post(manager, "/player_cards/upgrade/", bundle, callback);
		}

		public static void UpdatePlayerUnitBattleDeck(this NetworkRequestManager manager, PlayerCard unitToAdd, PlayerCard unitToRemove, int position, Action<string> callback)
		{
			manager.StartCoroutine(AddUnitToDeck(unitToAdd, unitToRemove, position, callback));
		}

		/// <summary>
		/// Sells units; ids are comma separated. The reply holds the units left ("squad") and the
		/// materials earned ("materials", by material name).
		/// </summary>
		public static void DestroyPlayerUnits(this NetworkRequestManager manager, string ids, Action<string> callback)
		{
			Post(manager, "/player_cards/destroy_units/", IdsBundle(ids), callback);
		}

		public static void DestroyPlayerUnit(this NetworkRequestManager manager, string ids, Action<string> callback)
		{
			DestroyPlayerUnits(manager, ids, callback);
		}

		/// <summary>
		/// Sells commands; ids are comma separated. The reply holds the commands left ("commands")
		/// and the materials earned.
		/// </summary>
		public static void DestroyPlayerCommands(this NetworkRequestManager manager, string ids, Action<string> callback)
		{
			Post(manager, "/player_cards/destroy_commands/", IdsBundle(ids), callback);
		}

		public static void DestroyPlayerCommand(this NetworkRequestManager manager, string ids, Action<string> callback)
		{
			DestroyPlayerCommands(manager, ids, callback);
		}

		#endregion

		static JSONObject IdsBundle(string ids)
		{
			JSONObject list = new JSONObject(JSONObject.Type.ARRAY);
			foreach (string id in ids.Split(','))
			{
				if (!string.IsNullOrEmpty(id))
					list.Add(id);
			}
			JSONObject bundle = new JSONObject(JSONObject.Type.OBJECT);
			bundle.AddField("ids", list);
			return bundle;
		}

		static void Post(NetworkRequestManager manager, string url, JSONObject bundle, Action<string> callback)
		{
			JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
			json.AddField("bundle", bundle);
			manager.Request(url + ProfileManager.m_PlayerId, json, (Dictionary<string, string>)null, callback);
		}

		#region Coroutines

		/// <summary>
		/// Waits each frame until the profile is loaded, because the request path needs the player
		/// id. The reply lists every card, units and commands.
		/// </summary>
		public static IEnumerator LoadPlayerUnits(Action<string> callback)
		{
			while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
				yield return null;

			NetworkRequestManager.Instance.Request("/player_cards/" + ProfileManager.m_PlayerId, callback);
		}

		/// <summary>
		/// Also waits for the cards, since the deck names them by id.
		/// </summary>
		public static IEnumerator LoadPlayerBattleDeck(Action<string> callback)
		{
			while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded
			       || !PlayerUnitsManager.playerUnitsLoaded || !PlayerCommandsModule.PlayerCommandsManager.playerCommandsLoaded)
				yield return null;

			NetworkRequestManager.Instance.Request("/player_cards/battle_deck/" + ProfileManager.m_PlayerId, callback);
		}

		/// <summary>
		/// Same body as the command deck update; a missing card is sent as an empty id. Local deck
		/// positions change before the server answers.
		/// </summary>
		public static IEnumerator AddUnitToDeck(PlayerCard unitToAdd, PlayerCard unitToRemove, int position, Action<string> callback)
		{
			while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
				yield return null;

			JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
			json.AddField("player_id", ProfileManager.m_PlayerId);
			json.AddField("position", position.ToString());
			if (unitToAdd != null)
			{
				json.AddField("card_to_add_id", unitToAdd.Id);
				unitToAdd.BattleDeckPosition = position;
			}
			else
				json.AddField("card_to_add_id", string.Empty);

			if (unitToRemove != null)
			{
				json.AddField("card_to_remove_id", unitToRemove.Id);
				unitToRemove.BattleDeckPosition = -1;
			}
			else
				json.AddField("card_to_remove_id", string.Empty);

			NetworkRequestManager.Instance.Request("/update_deck/" + ProfileManager.m_PlayerId, json, (Dictionary<string, string>)null, callback);
		}

		#endregion
	}
}
