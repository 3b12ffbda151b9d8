/*
 * The company chat screen around ChatView: the bottom bar (message, challenge, donation request
 * buttons) and the message input take turns. It posts friendly battle challenges and card
 * donation requests, and shows a waiting notice while the player's own challenge is open.
 */
using System;
using ChatModule;
using UnityEngine;

namespace CompanyModule
{
	public class CompanyChatPanel : MonoBehaviour
	{
		public static Color32 ButtonTextEnableColor = new Color32(255, 255, 255, 255);
		public static Color32 ButtonTextDisableColor = new Color32(128, 128, 128, 255);

		public GameObject _chatBottomBar;
		public GameObject _chatInput;
		public GameObject _waitFriendlyMatch;

		public void ToggleChatBottomBar(bool visible)
		{
			ToolKit.SetActive(_chatBottomBar, visible);
		}

		public void ToggleChatInput(bool visible)
		{
			ToolKit.SetActive(_chatInput, visible);
		}

		/// <summary>
		/// Hosts a friendly battle on the chosen map; ChatView posts the challenge once the room
		/// exists.
		/// </summary>
		public void CreateChallenge(string message, string field)
		{
			if (ChatView.Instance == null)
			{
				return;
			}
			ToolKit.SetActive(_waitFriendlyMatch, true);
			ChatView.Instance.OnChallengeSubmit(message, field);
		}

		/// <summary>
		/// The player's challenge is over (cancelled or failed): the notice goes and the company is
		/// told. Matchmaking itself is stopped by its caller.
		/// </summary>
		public void CancelChallenge()
		{
			ToolKit.SetActive(_waitFriendlyMatch, false);
			NetworkRequestManager.Instance.SendChallengeCancelRequest(reply => { });
		}

		/// <summary>
		/// Asks the company for cards of this type; the next request is allowed DonationTimer.HoursToAdd
		/// hours later.
		/// </summary>
		public void CreateDonationRequest(string cardType, string cardName, string cardRarity)
		{
			DonationTimer.NextRequestAvailable = DateTime.Now.AddHours(DonationTimer.HoursToAdd).ToBinary().ToString();
			// The reply is the request's chat entry, shown at once like a sent message.
			NetworkRequestManager.Instance.SendMaterialDonationRequest(cardType, reply =>
			{
				if (ChatView.Instance != null)
				{
					ChatView.Instance.OnChatSent(reply);
				}
			});
			ToggleChatBottomBar(true);
		}
	}
}
