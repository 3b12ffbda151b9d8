/*
 * Fills a dialog with either a localized update notice or a server-supplied message. It remembers
 * a URL and a restart flag, and the buttons act on these later.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class ServerMessageDialog : MonoBehaviour {

	public TextMeshProUGUI textLabel;
	public TextMeshProUGUI buttonLabel;

	private string _url;
	private bool _restartRequired;

	public void InitUpdateAvailable(string storeUrl) {
		_url = storeUrl;
		if (textLabel) {
			textLabel.text = I2.Loc.ScriptLocalization.Get("MoW/NEW_UPDATE_AVAILABLE");
			textLabel.color = Color.white;
		}
		if (buttonLabel) {
			buttonLabel.text = I2.Loc.ScriptLocalization.Get("MoW/OK");
		}
	}

	public void ShowServerMessage(string message, string url, bool restartRequired) {
		if (textLabel) {
			textLabel.text = message;
			textLabel.color = Color.white;
		}
		_restartRequired = restartRequired;
		_url = url;
	}

	/// <summary>
	/// With no URL, the dialog hides and the profile restarts if a restart was requested. With a
	/// URL, it only opens the URL and the dialog stays visible.
	/// </summary>
	public void CloseClicked()
	{
		if (string.IsNullOrEmpty(_url))
		{
			CancelClicked();
			if (_restartRequired && ProfileManager.Instance) ProfileManager.Instance.Restart();
		}
		else
		{
			Application.OpenURL(_url);
		}
	}

	public void MoreInfoClicked()
	{
		Application.OpenURL(_url);
		CancelClicked();
	}

	public void CancelClicked()
	{
		if (GUIManager.instance)
		{
			GUIManager.instance.HideDialog(GUIManager.Dialog.ServerMessageDialog);
		}
	}
}
