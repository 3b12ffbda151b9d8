/*
 * Shows battle announcements on a child object named "BattleEvent", from events raised through
 * BattleEventAnnouncer.onBattleEvent. It subscribes in Start and unsubscribes in OnDestroy. The
 * priority of the message now showing blocks lower-priority events until ConsumeBattleEvent resets
 * it to NONE. The No Man's Land text is worked out from MatchManager's ownership fields, relative
 * to the local player's team.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class BattleEventAnimActivator : MonoBehaviour
{
	#region PUBLIC VARIABLES
	public Text m_battleEventLabel;
	#endregion

	#region PRIVATE METHODS
	private readonly string m_doubleSupply = "Supply gains doubled!";
	private readonly string m_lowSupply = "Not enough supplies!";
	private readonly string m_clientWonNMLSection = "Receiving Coordinates!";
	private readonly string m_clientWonNML = "Artillery Coordinates Received!";
	private readonly string m_clientLostNML = "Artillery Coordinates Lost!";
	private readonly string m_clientLostNMLSection = "Losing Coordinates!";
	private readonly string m_enemyWonNML = "Our HQ is under Artillery fire!";

	private readonly string m_battleObjectiveAssassination = "Destroy the Enemy Target to win.";
	private readonly string m_battleObjectiveNormal = "Destroy Enemy HQ or hold the No Man's Land to win.";

	/// <summary>
	/// Only a strictly lower priority is ignored, so an event of equal priority replaces the
	/// current one.
	/// </summary>
	private EBattleEventPriorityType m_currentBattleEventPriority = EBattleEventPriorityType.NONE;
	private GameObject m_battleEventObject;
	#endregion

	#region MONOBEHAOUR CALLBACKS
	void Start()
	{
		if (m_battleEventObject == null)
		{
			FindBattleEventObject();
		}
		BattleEventAnnouncer.onBattleEvent += OnBattleEvent;
	}
	#endregion

	#region PUBLIC METHODS
	public void ConsumeBattleEvent()
	{
		m_currentBattleEventPriority = EBattleEventPriorityType.NONE;
	}

	void FindBattleEventObject()
	{
		// Find with a plain name looks only at direct children. If no "BattleEvent" child exists,
		// every event is dropped.
		Transform battleEventT = transform.Find("BattleEvent");

		if (battleEventT != null)
		{
			m_battleEventObject = battleEventT.gameObject;
		}
	}

	void OnBattleEvent(EBattleEventType eventType, EBattleEventPriorityType priorityType)
	{
		if (priorityType < m_currentBattleEventPriority)
			return;

		if (m_battleEventObject == null)
			return;

		// While a message is showing, the current animator state is restarted from normalized time
		// 0 so the new text plays its animation again.
		if (m_currentBattleEventPriority != EBattleEventPriorityType.NONE)
		{
			Animator anim = m_battleEventObject.GetComponent<Animator>();

			int currentAnimHash = anim.GetCurrentAnimatorStateInfo(0).shortNameHash;

			m_battleEventObject.GetComponent<Animator>().Play(currentAnimHash, -1, 0f);
		}

		switch (eventType) {
			case EBattleEventType.DoubleSupply:
				m_battleEventLabel.text = m_doubleSupply;
				break;
			case EBattleEventType.LowSupply:
				m_battleEventLabel.text = m_lowSupply;
				break;
			case EBattleEventType.NMLOwnershipChange:
				m_battleEventLabel.text = GetNMLOwnershipChangeEventText();
				break;
			case EBattleEventType.BattleObjectiveInfo:
				m_battleEventLabel.text = GetBattleObjective();
				break;
			default:
				m_battleEventLabel.text = string.Empty;
				break;
		}

		m_battleEventObject.SetActive (true);

		// Stored last, so ConsumeBattleEvent must be called before lower-priority events can show.
		m_currentBattleEventPriority = priorityType;
	}

	string GetNMLOwnershipChangeEventText()
	{
		if (Squad.playerInstance == null)
			return string.Empty;

		int currentOwner = MatchManager.instance.NMLOwnerTeam;
		// With teams 0 and 1, the enemy is whichever one the player is not on.
		int enemyTeam = -1;
	
		if (Squad.playerInstance.team == 0)
			enemyTeam = 1;
		else
			enemyTeam = 0;

		// Full ownership is checked before the sections, so the section messages appear only while
		// neither team holds the whole area.
		if (currentOwner == Squad.playerInstance.team)
		{
			return m_clientWonNML;
		}

		if (currentOwner == enemyTeam)
		{
			return m_enemyWonNML;
		}

		// A section that is now neutral but was the player's gives "losing". For example, a first
		// section that went from the player's team to -1 gives that message.
		if ((MatchManager.instance.FirstNMLSectionCurrentOwnerTeam == -1 && MatchManager.instance.FirstNMLSectionPreviousOwnerTeam == Squad.playerInstance.team)
		|| (MatchManager.instance.SecondNMLSectionCurrentOwnerTeam == -1 && MatchManager.instance.SecondNMLSectionPreviousOwnerTeam == Squad.playerInstance.team))
		{
			return m_clientLostNMLSection;
		}

		// A section that went from neutral to the player gives "receiving", but only while the
		// enemy holds neither section.
		if (((MatchManager.instance.FirstNMLSectionCurrentOwnerTeam == Squad.playerInstance.team && MatchManager.instance.FirstNMLSectionPreviousOwnerTeam == -1)
		|| (MatchManager.instance.SecondNMLSectionCurrentOwnerTeam == Squad.playerInstance.team && MatchManager.instance.SecondNMLSectionPreviousOwnerTeam == -1))
		&& ((MatchManager.instance.FirstNMLSectionCurrentOwnerTeam != enemyTeam && MatchManager.instance.SecondNMLSectionCurrentOwnerTeam != enemyTeam)))
		{
			return m_clientWonNMLSection;
		}

		return string.Empty;
	}

	string GetBattleObjective()
	{
		if (MatchManager.IsAssassinationMission)
		{
			return m_battleObjectiveAssassination;
		}
		else
		{
			return m_battleObjectiveNormal;
		}
	}
	#endregion

	void OnDestroy(){
		BattleEventAnnouncer.onBattleEvent -= OnBattleEvent;
	}
}
