/*
 * Announces battle events on the battle HUD. The announcement is raised through onBattleEvent, with
 * a priority: the supply bonus is less important than the battle objective. The HUD's
 * BattleEventAnimActivator shows it and, once its animation is over, the event is consumed so a
 * lower-priority announcement may show again.
 */
using System;
using UnityEngine;

public class BattleEventAnnouncer : MonoBehaviour
{
	public static event Action<EBattleEventType, EBattleEventPriorityType> onBattleEvent;

	public BattleEventAnimActivator activator;

	/// <summary>
	/// The objective text itself depends on the mission (see BattleEventAnimActivator).
	/// </summary>
	public void ShowBattleObjectiveEvent(BattleEventType eventType, BattleType battleType)
	{
		Announce(EBattleEventType.BattleObjectiveInfo, EBattleEventPriorityType.HIGH);
	}

	public void ShowGainsDoubledEvent()
	{
		Announce(EBattleEventType.DoubleSupply, EBattleEventPriorityType.MEDIUM);
	}

	public void ConsumeBattleEvent()
	{
		if (activator != null)
		{
			activator.ConsumeBattleEvent();
		}
	}

	private void Announce(EBattleEventType eventType, EBattleEventPriorityType priority)
	{
		if (onBattleEvent != null)
		{
			onBattleEvent(eventType, priority);
		}
	}
}
