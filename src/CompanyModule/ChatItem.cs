/*
 * One message row of the company chat: the sender and the text. A card donation request from
 * another member offers a donate button; the player's own request offers to claim what was given.
 */
using ChatModule;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CompanyModule
{
	public class ChatItem : MonoBehaviour
	{
		public TextMeshProUGUI senderLabel;
		public TextMeshProUGUI messageLabel;
		public GameObject donateButton;
		public GameObject claimButton;

		[System.NonSerialized] public VerticalLayoutGroup Grid;
		[System.NonSerialized] public string _senderId = string.Empty;
		[System.NonSerialized] public string eventType = string.Empty;
		[System.NonSerialized] public string _messageId = string.Empty;
		private JSONObject _data;

		/// <summary>
		/// A chat entry: {_id, sender{id, name}, message{type, sub_type, msg}}.
		/// </summary>
		public void PopulateFromJSON(JSONObject data)
		{
			_data = data;
			_messageId = data.GetString("_id", string.Empty);
			JSONObject sender = data.GetField("sender");
			JSONObject message = data.GetField("message");
			_senderId = sender != null ? sender.GetString("id", string.Empty) : string.Empty;
			eventType = message != null ? message.GetString("sub_type", string.Empty) : string.Empty;
			if (senderLabel != null)
			{
				senderLabel.text = sender != null ? sender.GetString("name", string.Empty) : string.Empty;
			}
			if (messageLabel != null)
			{
				messageLabel.text = message != null ? message.GetString("msg", string.Empty) : string.Empty;
			}
			bool isRequest = eventType == "REQUEST_DONATION";
			bool isMine = _senderId == ProfileManager.m_PlayerId;
			ToolKit.SetActive(donateButton, isRequest && !isMine);
			ToolKit.SetActive(claimButton, isRequest && isMine);
		}

		public void UpdateHeight()
		{
			if (Grid != null)
			{
				LayoutRebuilder.MarkLayoutForRebuild(Grid.transform as RectTransform);
			}
		}

		public void OnDonateClicked()
		{
			ToolKit.SetActive(donateButton, false);
			NetworkRequestManager.Instance.SendMaterialDonation(_messageId, OnDonationSent);
		}

		/// <summary>
		/// {gold, gold_balance, message}: the donor's gold is the server's balance and the given
		/// copy leaves the card list. A refused donation brings the button back.
		/// </summary>
		private void OnDonationSent(string reply)
		{
			JSONObject json = string.IsNullOrEmpty(reply) ? null : new JSONObject(reply);
			if (json == null || !json.HasField("gold_balance"))
			{
				ToolKit.SetActive(donateButton, true);
				return;
			}
			ProfileManager.m_PlayerGold = json.GetInt("gold_balance", ProfileManager.m_PlayerGold);
			PlayerUnitsModule.PlayerUnitsManager.LoadPlayerCards();
		}

		public void OnClaimClicked()
		{
			ToolKit.SetActive(claimButton, false);
			if (MaterialsReceivedPanel.Instance != null)
			{
				MaterialsReceivedPanel.Instance.ClaimDonation(_data);
			}
		}
	}
}
