/*
 * A friendly battle challenge posted in the company chat. Another member accepts it: the server is
 * told and the player joins the challenger's room on the challenger's master server.
 */
using ChatModule;
using NG;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CompanyModule
{
	public class ChatFriendlyBattleRequestItem : MonoBehaviour
	{
		public TextMeshProUGUI challengerLabel;
		public TextMeshProUGUI messageLabel;
		public GameObject acceptButton;

		[System.NonSerialized] public VerticalLayoutGroup ParentVerticalLayoutGroup;
		[System.NonSerialized] public string ChallengerId = string.Empty;

		private string _masterServer = string.Empty;
		private int _roomId;

		/// <summary>
		/// A challenge entry: {_id, sender{id, name}, message{sub_type: CHALLENGE, msg, masterServer,
		/// roomId}}.
		/// </summary>
		public void PopulateFromJSON(JSONObject data)
		{
			JSONObject sender = data.GetField("sender");
			JSONObject message = data.GetField("message");
			ChallengerId = sender != null ? sender.GetString("id", string.Empty) : string.Empty;
			if (challengerLabel != null)
			{
				challengerLabel.text = sender != null ? sender.GetString("name", string.Empty) : string.Empty;
			}
			if (message != null)
			{
				if (messageLabel != null)
				{
					messageLabel.text = message.GetString("msg", string.Empty);
				}
				_masterServer = message.GetString("masterServer", string.Empty);
				int.TryParse(message.GetString("roomId", "0"), out _roomId);
			}
			ToolKit.SetActive(acceptButton, ChallengerId != ProfileManager.m_PlayerId);
		}

		public void OnAcceptClicked()
		{
			if (GameServer.Instance == null || GameServer.Instance.m_MatchMaker == null)
			{
				return;
			}
			ToolKit.SetActive(acceptButton, false);
			NetworkRequestManager.Instance.SendChallengeAcceptRequest(ChallengerId, reply => { });
			MatchManager.FriendlyPvP = true;
			GameServer.Instance.m_MatchMaker.JoinFriendBattle(_masterServer, _roomId);
		}
	}
}
