/*
 * The company chat's message field; ChatView reads and sends its text.
 */
using TMPro;
using UnityEngine;

namespace CompanyModule
{
	public class CompanyChatInput : MonoBehaviour
	{
		public TMP_InputField _chatInputField;
	}
}
