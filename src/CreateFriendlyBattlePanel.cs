/*
 * Form for starting a friendly battle from company chat. OnCreateClick sends an analytics event,
 * asks CompanyChatPanel to post a challenge with the typed message and a map, hides the form, and
 * records the search start time and friendly-match flags for the match code.
 */
using TMPro;
using UnityEngine;

public class CreateFriendlyBattlePanel : BaseWindow
{
	private const string _defaultMap = "01_Summer_HQ";
	public CompanyModule.CompanyChatPanel _companyChatPanel;
	public string[] MapTypes;
	public TextMeshProUGUI _fieldTypeText;
	public TMP_InputField _messageInputField;
	public TextMeshProUGUI _charLimitText;
	private string GetDescription
	{
		get
		{
			return _messageInputField.text;
		}
	}

	private string GetFieldType
	{
		get
		{
			// Map is a random scene for the DestroyHQ match type, or the fixed default scene when
			// no network manager exists.
			return GetSceneName();
		}
	}

	public void ResetInputText()
	{
	}

	private void OnEnable()
	{
		ResetInputText();
	}

	private void OnDisable()
	{
		_messageInputField.text = string.Empty;
		// Resets the counter to match the cleared field; 140 is the same limit shown by
		// OnCharLimitValueChanged.
		_charLimitText.text = "0/140";
	}

	public void OnCreateClick()
	{
		AnalyticsEventSender.FriendlyMatchSearchedParameters friendlyMatchSearchedParameters = new AnalyticsEventSender.FriendlyMatchSearchedParameters
		{
			CurrentOfficer = ProfileManager.PlayersActiveOfficer.ToString(),
			CurrentOfficerLevel = 0,
			CompanyId = ProfileManager.m_clanId
		};
		AnalyticsEventSender.SendFriendlyMatchSearchedEvent(friendlyMatchSearchedParameters);
		_companyChatPanel.CreateChallenge(GetDescription, GetFieldType);
		ToolKit.SetActive(base.gameObject, false);
		// Start time uses real time since startup, so it is not affected by time scale.
		NGNetworkManager.FriendlyMatchSearchStartTime = Time.realtimeSinceStartup;
		MatchManager.FriendlyPvP = true;
		MatchManager.CreatedFriendlyMatch = true;
	}

	public void OnCharLimitValueChanged()
	{
		string counterText = string.Format("{0}/140", _messageInputField.text.Length);
		_charLimitText.text = counterText;
	}

	public void OnCancelClick()
	{
		ToolKit.SetActive(base.gameObject, false);
		GUIManager.instance.ShowBottomMenu(true);
	}

	private string GetSceneName()
	{
		if (NGNetworkManager.instance != null)
		{
			return NGNetworkManager.instance.GetRandomSceneForMatchType(MatchType.DestroyHQ);
		}
		return "01_Summer_HQ";
	}
}
