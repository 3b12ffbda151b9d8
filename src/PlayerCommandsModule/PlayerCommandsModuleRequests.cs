/*
 * Adds request methods to NetworkRequestManager for loading the player's command cards, marking
 * them seen and changing the battle deck. The GET and PUT calls start coroutines on the manager
 * that wait, one frame at a time, until ProfileManager is loaded, because every route and body
 * uses the player id. Only then is the request built and sent, and the raw reply is handed to the
 * caller's callback.
 */
#region Namespaces

using System.Collections;
using System.Collections.Generic;
using System;

#endregion

namespace PlayerCommandsModule
{
	/// <summary>
	/// PlayerCommandsModule message methods.
	/// 
	/// Holds all requests the server can make related to this service.
	/// </summary>
	public static class PlayerCommandsModuleRequests
	{
		#region GET
		public static void GetPlayerCommands(this NetworkRequestManager manager, Action<string> callback)
		{
			manager.StartCoroutine(LoadPlayerCommands(callback));
		}
		#endregion

		// change command's new flag to seen
		public static void MarkPlayerCommandsViewed(this NetworkRequestManager manager, List<string> list, Action<string> callback)
		{
			// Sends at once, without waiting for the profile, as a JSON object whose "bundle"
			// field holds the ids as an array, through the legacy byte-body request.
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

		public static void UpdatePlayerCommandBattleDeck(this NetworkRequestManager manager, PlayerCommand commandToAdd, PlayerCommand commandToRemove, int position, Action<string> callback)
		{
			manager.StartCoroutine(AddCommandToDeck(commandToAdd, commandToRemove, position, callback));
		}

		public static void RemovePlayerCommandsFromDeck(this NetworkRequestManager manager, List<PlayerCommand> commandsToRemove, Action<string> callback)
		{
			manager.StartCoroutine(RemoveCommandsFromDeck(commandsToRemove, callback));
		}

		#endregion

		#region Coroutines

		public static IEnumerator LoadPlayerCommands(Action<string> callback)
		{
			while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
				yield return null;

			NetworkRequestManager.Instance.Request("/player_cards/" + ProfileManager.m_PlayerId, callback);
		}

		public static IEnumerator RemoveCommandsFromDeck(List<PlayerCommand> commandsToRemove, Action<string> callback)
		{
			while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
				yield return null;

			// The body carries player_id and a cards_to_remove_ids array of the commands' Id
			// values, in the order given.
			JSONObject bundle = new JSONObject(JSONObject.Type.OBJECT);
			bundle.AddField("player_id", ProfileManager.m_PlayerId);

			JSONObject commands = new JSONObject(JSONObject.Type.ARRAY);
			foreach (PlayerCommand com in commandsToRemove) {
				commands.Add(com.Id);
			}
			bundle.AddField("cards_to_remove_ids", commands);
			NetworkRequestManager.Instance.Request("/player_cards/remove_from_deck/" + ProfileManager.m_PlayerId, bundle, (Dictionary<string, string>)null, callback);
		}

		public static IEnumerator AddCommandToDeck(PlayerCommand commandToAdd, PlayerCommand commandToRemove, int position, Action<string> callback)
		{
			while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
				yield return null;

			JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
			json.AddField("player_id", ProfileManager.m_PlayerId);
			// The position goes out as text; for example, 2 becomes "2".
			json.AddField("position", position.ToString());
			// A missing card is sent as an empty id; positions are changed locally here, before
			// the request goes out, without waiting for the reply.
			if (commandToAdd != null)
			{
				json.AddField("card_to_add_id", commandToAdd.Id);
				commandToAdd.BattleDeckPosition = position;
			}
			else
				json.AddField("card_to_add_id", string.Empty);

			if (commandToRemove != null)
			{
				json.AddField("card_to_remove_id", commandToRemove.Id);
				commandToRemove.BattleDeckPosition = -1;
			}
			else
				json.AddField("card_to_remove_id", string.Empty);

			NetworkRequestManager.Instance.Request("/update_deck/" + ProfileManager.m_PlayerId, json, (Dictionary<string, string>)null, callback);
		}

		#endregion


	}
}
