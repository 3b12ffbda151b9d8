/*
 * Binds one CampaignBattleData record to a campaign map entry and its UI widgets. It keeps
 * selected, locked, bonus and boss state in fields and, when an entry is selected, scrolls the map
 * so that entry comes into view. SetData copies the record into fields, and Refresh (run on Start
 * and OnEnable) pushes those fields back onto the widgets. The static m_SelectedItem, MoveRoutine
 * and CurrentCampaignItemMoveRoutiner are shared by all instances, so selecting one entry
 * deselects the entry stored in m_SelectedItem and can stop a scroll another entry started.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

using TMPro;
using WebSocketSharp;
using System.Collections.Generic;
using System.Text;
using System.Runtime.CompilerServices;

public partial class CampaignItem : MonoBehaviour
{
	/// <summary>
	/// Overwritten by SetData with data.BattleIndex. Ids 1000 and 1010 get special tutorial
	/// handling in OnSelectClicked and SetDisabledIfCompletedTutorial.
	/// </summary>
	public int m_BattleId;

	internal CampaignBattleData m_Data;

	//UI Item
	public Image m_ItemLine;
	public Image m_AvailableItemDot;
	public Image m_BossDot;
	public Button m_ItemButton;

	public Image m_TitleLine;
	public TextMeshProUGUI m_TitleLabel;

	public Image m_SelectedLine;
	public TextMeshProUGUI m_BattleTitleLabel;
	public TextMeshProUGUI m_BattleNameLabel;
	public Image m_BonusDot;
	public TextMeshProUGUI m_BonusLabel;
	public Transform m_CenterTarget;

	public ScrollRect ScrollView;

	public Button m_BattleButton;
	[HideInInspector]
	public Image m_BattleButtonImage;
	[HideInInspector]
	public Color BattleColor;

	// launch battle conditions
	private bool m_Selected = false;
	private bool m_BonusLevel = false;
	private int _bonusRewardAmonut = 0;
	private bool m_BossLevel = false;

	// Text effect
	public string m_BattleTitle = string.Empty;
	public string m_BattleName = string.Empty;
	public string m_BattleDescription = string.Empty;
	public string m_TitleText = string.Empty;

	/// <summary>
	/// Set only when an item is selected while its ScrollView is assigned.
	/// </summary>
	internal static CampaignItem m_SelectedItem = null;

	/// <summary>
	/// Non-null while TextAnimation runs, so AnimateLetters never starts a second copy.
	/// </summary>
	Coroutine textAnimatorCoroutine = null;
	readonly Color _disabledColor = new Color (0.33f, 0.33f, 0.3f);
	public Color m_UnlockedColor = new Color(232,0,0);
	public Color m_LockedColor = new Color(255,255,255);

	private bool m_Locked = true;


	/// <summary>
	/// Distinct title texts gathered by SetData across every item, skipping empty and "---".
	/// Nothing here ever clears it.
	/// </summary>
	public static List<string> TitleTextList = new List<string>();
	public float letterAnimSpeed = 15.0f;
	public float lineAnimSpeed = 4.0f;

	[System.NonSerialized]
	public static Coroutine MoveRoutine;
	public GameObject m_LockedItemDot, m_CompletedDot;

	internal bool IsLocked() {
		return m_Locked;
	}

	void Start()
	{
		Refresh();
	}

	void OnEnable()
	{
		Refresh();
	}

	/// <summary>
	/// Resets the handle and empties the labels, so the next selection types the text out again
	/// from the start.
	/// </summary>
	void OnDisable()
	{
		textAnimatorCoroutine = null;
		if (m_BattleTitleLabel) {
			m_BattleTitleLabel.text = string.Empty;
		}
		if (m_BattleNameLabel) {
			m_BattleNameLabel.text = string.Empty;
		}
	}

	void Refresh()
	{
		SetSelected(m_Selected);
		SetLocked(m_Locked);
		SetTitle(m_TitleText);
		SetBonusLevel(m_BonusLevel);
		SetBossLevel(m_BossLevel);
		SetCompleted();
		SetDisabledIfCompletedTutorial();
	}

	void SetDisabledIfCompletedTutorial() {
		Button bt = GetComponent<Button>();
		if (bt == null) {
			return;
		}

		// && binds tighter than ||, so battle 1000 is always disabled, while 1010 is disabled only
		// once progress is at least 1010.
		if (m_BattleId==1000 || m_BattleId==1010 && ProfileManager.m_CampaignProgress>=1010) {
			bt.interactable = false;
		}
	}


	void AnimateLetters()
	{
		if (this.gameObject.activeInHierarchy && this.m_Selected) {
			// textAnimatorCoroutine is cleared when TextAnimation runs to its end or when the item
			// is disabled, since Unity stops its coroutines on deactivation.
			if (textAnimatorCoroutine == null) {
				if (!string.IsNullOrEmpty(m_BattleTitle) || !string.IsNullOrEmpty(m_BattleName)) {
					textAnimatorCoroutine = StartCoroutine (TextAnimation ());
					StartCoroutine (LineAnimation ());
				}
			}
		}
	}

	IEnumerator LineAnimation() {
		float currentValue = 0.0f;
		// fillAmount rises by lineAnimSpeed per second. At 4 the line fills in about a quarter
		// second, and the loop ends once the value passes 1.
		while(Application.isPlaying && this.gameObject.activeInHierarchy && this.m_SelectedLine!=null && currentValue<=1.0f) {
			currentValue += Time.deltaTime * lineAnimSpeed;
			m_SelectedLine.fillAmount = currentValue;
			yield return null;
		}
	}

	internal static CampaignItem CurrentCampaignItemMoveRoutiner = null;

	IEnumerator TextAnimation()
	{
		if (m_BattleTitleLabel) {
			m_BattleTitleLabel.text = string.Empty;
		}
		if (m_BattleNameLabel) {
			m_BattleNameLabel.text = string.Empty;
		}

		yield return new WaitForSeconds (0.1f);

		int stringLenght = 0;
		float currentTime = 0.0f;
		while (Application.isPlaying && this.gameObject.activeInHierarchy && m_BattleTitleLabel!=null && stringLenght < m_BattleTitle.Length) {
			// The number of visible letters is currentTime times the length, so the full text
			// takes 1/letterAnimSpeed seconds whatever its length. For example, a 20-letter title
			// at currentTime 0.5 shows 10 letters. An empty string skips the loop.
			stringLenght = Mathf.Min ((int)(currentTime * m_BattleTitle.Length), m_BattleTitle.Length);
			m_BattleTitleLabel.text = m_BattleTitle.Substring (0, stringLenght);
			currentTime += Time.deltaTime * letterAnimSpeed;
			yield return null;
		}
		stringLenght = 0;
		currentTime = 0.0f;
		while (Application.isPlaying && this.gameObject.activeInHierarchy && m_BattleNameLabel!=null && stringLenght < m_BattleName.Length) {
			stringLenght = Mathf.Min ((int)(currentTime * m_BattleName.Length), m_BattleName.Length);
			m_BattleNameLabel.text = m_BattleName.Substring (0, stringLenght);
			currentTime += Time.deltaTime * letterAnimSpeed;
			yield return null;
		}
		// Reached only when both loops finish. If they stop early, OnDisable clears the handle
		// instead.
		textAnimatorCoroutine = null;
	}

	internal void SetData(CampaignBattleData data) {
		m_Data = data;
		if (data == null) {
			return;
		}
		m_BattleId = data.BattleIndex;

		m_BattleTitle = data.BattleTitle;
		m_BattleName = data.BattleName;
		m_BattleDescription = data.BattleDescription;
		m_TitleText = data.TitleText;
		m_BonusLevel = data.BonusMap;
		m_BossLevel = data.IsAssassinationMission;
		_bonusRewardAmonut = data.WinGoldenKeys;

		// "---" marks "no title", matching SetTitle.
		if (!data.TitleText.IsNullOrEmpty() && !TitleTextList.Contains(data.TitleText) && data.TitleText != "---") {
			TitleTextList.Add (data.TitleText);
		}
	}

	/// <summary>
	/// Does not select during a tutorial that waits for the battle button, for battle 1000, or for
	/// 1010 outside the FTUEFirstAct tutorial.
	/// </summary>
	public void OnSelectClicked()
	{
		Debug.Log(string.Format("BattleId: {0} : TutorialType {1}", m_BattleId, TutorialManager.Instance != null ? (object)TutorialManager.Instance.CurrentTutorialType : "none"));
		// Instance may be missing in some scenes, so it is checked before every use.
		if (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial() && TutorialManager.Instance.IsWaitingForCampaignBattleButtonPress) {
			return;
		}
		if (m_BattleId==1000) {
			return;
		}

		if (m_BattleId==1010 && TutorialManager.Instance && TutorialManager.Instance.CurrentTutorialType!=TutorialManager.TutorialType.FTUEFirstAct) {
			return;
		}
		Debug.Log(string.Format("Set selected OK"));
		SetSelected (true);
	}

	internal bool IsLatestAvailableMisison() {
		if (m_Data == null) {
			return false;
		}
		// The latest available mission is the one whose index equals the stored campaign progress.
		return m_Data.BattleIndex == ProfileManager.m_CampaignProgress;
	}

	internal void SetSelected(bool b)
	{
		// The previous item is deselected only when this one is being selected.
		if (m_SelectedItem != null && m_SelectedItem!=this) {
			if (b) {
				m_SelectedItem.SetSelected (false);
			}
		}
		m_Selected = b;

		// Move selected item to the center of Scroll View when selected
		if (b && this.ScrollView) {
			m_SelectedItem = this;

			if (m_BattleButton) {
				// Locked items get a disabled launch button tinted with _disabledColor.
				m_BattleButton.enabled = !IsLocked ();
				m_BattleButtonImage.color = m_BattleButton.enabled ? BattleColor : _disabledColor;
			}

			Vector3 pos = this.transform.localPosition;
			// relativeX times the parent width gives back |x|, so reletiveWidth is |x| + 170. For
			// example, x = 500 gives 670, and the target becomes -670.
			float relativeX = Mathf.Abs(pos.x) / (this.transform.parent.GetComponent<RectTransform>().rect.xMax + Mathf.Abs (this.transform.parent.GetComponent<RectTransform>().rect.xMin));
			float reletiveWidth = relativeX * (this.transform.parent.transform.GetComponent<RectTransform>().rect.xMax + Mathf.Abs (this.transform.parent.GetComponent<RectTransform>().rect.xMin)) + 170;

			Vector3 targetPos = new Vector3(
				-reletiveWidth,
				ScrollView.content.localPosition.y,
				ScrollView.content.localPosition.z);
			// Targets above -370 (items near the start) snap to -600. For example, x = 100 gives
			// -270, which snaps to -600. The lower clamp keeps the content from scrolling past
			// -8300.
			targetPos.x = targetPos.x > -370 ? -600 : targetPos.x;

			if (targetPos.x < -8300) {
				targetPos.x = -8300;
			}

			// Stops the scroll another item may still be running, so two moves never fight over
			// the content position.
			if (MoveRoutine != null) {
				if(CurrentCampaignItemMoveRoutiner!=null) {
					CurrentCampaignItemMoveRoutiner.StopCoroutine(MoveRoutine);
					CurrentCampaignItemMoveRoutiner = null;
				}
			}

			// don't start coroutine with inactive objects
			if (this.gameObject.activeInHierarchy) {
				MoveRoutine = StartCoroutine (SmoothMove(targetPos));
				CurrentCampaignItemMoveRoutiner = this;
			}
		}
		ToolKit.SetActive (m_SelectedLine, b);
		ToolKit.SetActive (m_BattleNameLabel, b);

		// BattleTitle can be set before Awake() -> should assure that m_BattleTitleLabel is initialized
		if(!string.IsNullOrEmpty(m_BattleTitle) && m_BattleTitleLabel!=null) {
			m_BattleTitleLabel.text = m_BattleTitle;
		}
		if (b) {
			AnimateLetters ();
		}else if(m_SelectedLine!=null) {
			m_SelectedLine.fillAmount = 0.0f;
		}
	}

	IEnumerator SmoothMove(Vector3 targetPos) {
		Vector3 vec = ScrollView.content.localPosition - targetPos;
		while (Vector3.Distance(ScrollView.content.localPosition,targetPos)>0.2f) {
			// The step is the remaining distance times 15 per second, so movement slows near the
			// end. For example, 300 units away at 60 fps moves 75 units. The last 0.2 units are
			// snapped.
			float step = Vector3.Distance(ScrollView.content.localPosition,targetPos) * 15 * Time.deltaTime;
			ScrollView.content.localPosition =
				Vector3.MoveTowards(ScrollView.content.localPosition, targetPos, step);
			yield return null;
		}
		ScrollView.content.localPosition = targetPos;
	}

	/// <summary>
	/// Boss, bonus and selection-line colours use m_UnlockedColor when unlocked and m_LockedColor
	/// when locked.
	/// </summary>
	internal void SetLocked(bool b)
	{
		m_Locked = b;
		if (m_LockedItemDot) {
			m_LockedItemDot.SetActive (b);
		}
		if (this.m_BossDot) {
			m_BossDot.color = !b ? m_UnlockedColor : m_LockedColor;
		}
		if (this.m_BonusDot) {
			m_BonusDot.color = !b ? m_UnlockedColor : m_LockedColor;
		}
		if (this.m_SelectedLine) {
			m_SelectedLine.color = !b ? m_UnlockedColor : m_LockedColor;
		}
	}

	internal void SetCompleted()
	{
		// A battle counts as completed when its index is at or below progress. Nothing here hides
		// the dot again.
		if (m_Data != null && m_Data.BattleIndex <= ProfileManager.m_CampaignProgress) {
			if (m_CompletedDot) {
				m_CompletedDot.SetActive(true);
			}
			if (m_ItemLine) {
				m_ItemLine.color = m_LockedColor;
			}
		}
	}

	internal void SetTitle(string txt) {
		bool isTitle = !string.IsNullOrEmpty (txt);
		// "---" is treated the same as an empty title.
		if (txt == "---") {
			isTitle = false;
		}
		ToolKit.SetActive (m_TitleLine, isTitle);
		ToolKit.SetActive (m_TitleLabel, isTitle);
		if (m_TitleLabel != null && isTitle) {
			m_TitleLabel.text = txt;
		}
	}

	internal void SetBossLevel(bool b) {
		m_BossLevel = b;
		ToolKit.SetActive(m_BossDot, m_BossLevel);
		if (m_BonusLabel != null) {
			// Shows the WinGoldenKeys amount copied by SetData, even for non-boss items.
			m_BonusLabel.text = ""+_bonusRewardAmonut;
		}
	}

	internal void SetBonusLevel(bool b)
	{
		m_BonusLevel = b;
		ToolKit.SetActive(m_BonusDot, b);
		// The available dot and bonus dot are mutually exclusive.
		ToolKit.SetActive(m_AvailableItemDot, !b);
	}

	/// <summary>
	/// Builds the scene name from Scene (defaulting to "01_Summer") and appends "_HQ" for every
	/// match type. For example, "WINTER" gives "02_Winter_HQ", and null data gives "01_Summer_HQ".
	/// </summary>
	internal string GetSceneName()
	{
		StringBuilder sb = new StringBuilder ();

         if (m_Data != null) {
			switch (m_Data.Scene)
			{
			 case "NORMANDY": sb.Append ("01_Summer");
			  break;

			 case "WINTER": sb.Append ("02_Winter");
				break;

			 default: sb.Append ("01_Summer");
				break;
			}
			switch(m_Data.Type) {
			case MatchType.DestroyHQ:
				sb.Append ("_HQ");
				break;
			case MatchType.VictoryPointControl:
			default:
				sb.Append ("_HQ");
				break;
			}
		} else {
			sb.Append ("01_Summer_HQ");
		}
		return sb.ToString ();
	}
}
