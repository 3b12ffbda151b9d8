/*
 * A company event line in the chat: a member joined, was promoted, left, was demoted or kicked, or
 * cancelled a challenge. Joins and promotions show in the positive colour.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CompanyModule
{
	public class ChatSocialEventItem : MonoBehaviour
	{
		public TextMeshProUGUI messageLabel;
		public Color positiveColor = Color.green;
		public Color negativeColor = Color.red;

		[System.NonSerialized] public VerticalLayoutGroup ParentVerticalLayoutGroup;

		/// <summary>
		/// The text is the entry's message.msg, or the member's name and the event's localized
		/// verb ("MoW/CHAT_" + event); false when the entry has neither.
		/// </summary>
		public bool TrySetMessage(JSONObject data, bool isPositive, string eventKey)
		{
			JSONObject message = data.GetField("message");
			JSONObject sender = data.GetField("sender");
			string text = message != null ? message.GetString("msg", string.Empty) : string.Empty;
			if (string.IsNullOrEmpty(text) && sender != null)
			{
				string name = sender.GetString("name", string.Empty);
				text = string.IsNullOrEmpty(name) ? string.Empty : name + " " + I2.Loc.ScriptLocalization.Get("MoW/CHAT_" + eventKey);
			}
			if (string.IsNullOrEmpty(text))
			{
				return false;
			}
			if (messageLabel != null)
			{
				messageLabel.text = text;
				messageLabel.color = isPositive ? positiveColor : negativeColor;
			}
			return true;
		}
	}
}
