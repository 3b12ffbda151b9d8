/*
 * Lets the player rename their profile through a TMP input field that is normally
 * non-interactable. EditName saves the current text, unlocks and focuses the field, and shows a
 * blocking overlay. FinishEditingName locks the field again and restores the saved text if the
 * entry is blank; otherwise it stores the trimmed, bad-word-filtered name in the profile. SetLabel
 * shows the configured name-change cost followed by a sprite tag.
 */
using Crosstales.BWF;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using UnityEngine.EventSystems;

/// <summary>
/// Behaviour for ChangeNameButton.
/// </summary>
public class ChangeNameButton : MonoBehaviour
{
	public TMP_InputField Input;

	public TextMeshProUGUI m_NameChangeButton;
	public TextMeshProUGUI m_NameChangeCostLabel;
	public Image m_NameChangeCurrencySprite;

	public TextMeshProUGUI m_NameChangeCostLabelLocked;

	public Image m_NameChangeCurrencySpriteLocked;

	public Image BlockInput;
	public Button m_NameChangeUnlockButton;

	public InGameCurrency m_Currency;

	private string _currentName = string.Empty;

	internal static ChangeNameButton m_ChangeName;

	public PlayerInfo PlayInfo;

	void Start ()
	{
		SetLabel ();
	}

	void OnEnable()
	{
		if (Input != null)
		{
			_currentName = Input.text;
		}
	}

	public void PayEditName ()
	{
		EditName();
	}

	public void EditName ()
	{
		if (Input == null)
		{
			return;
		}

		// If the field is already interactable, editing is in progress, and continuing would
		// overwrite the saved name with the partial edit.
		if (Input.interactable)
		{
			return;
		}

		BlockInput.gameObject.SetActive (true);
		_currentName = Input.text;
		Input.interactable = true;
		EventSystem.current.SetSelectedGameObject(Input.gameObject, null);
		Input.OnPointerClick(new PointerEventData(EventSystem.current));
	}

	public void FinishEditingName ()
	{
		if (Input == null)
		{
			return;
		}

		Input.interactable = false;
		BlockInput.gameObject.SetActive (false);

		// A blank or whitespace-only entry is discarded, and the name saved in EditName is put
		// back.
		if (string.IsNullOrEmpty (Input.text) ||
			Input.text.Trim ().Length == 0)
		{
			Input.text = _currentName;
			return;
		}

		// This comparison uses the untrimmed text. Adding a trailing space therefore counts as a
		// change, and the space is trimmed away when saved.
		if (ProfileManager.m_PlayerName.Equals (Input.text))
		{
			if (LocalizationManager.IsRight2Left)
			{
				PlayInfo.Refresh ();
			}

			return;
		}

		ProfileManager.m_PlayerName = BWFManager.ReplaceAll(Input.text.Trim());
		ProfileManager.Instance.OnNameChange ();

		if (LocalizationManager.IsRight2Left)
		{
			PlayInfo.Refresh ();
		}
	}

	internal void SetLabel()
	{
		string ncc = GameConfig.NAME_CHANGE_COST.ToString ();

		// In right-to-left languages the cost text is passed through ReverseText before the sprite
		// tag is appended.
		if (LocalizationManager.IsRight2Left)
		{
			ncc = LocalizationManager.ReverseText (ncc);
		}

		m_NameChangeCostLabel.text = ncc + "<sprite=1>";
	}
}
