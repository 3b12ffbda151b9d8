/*
 * Forwards ConsumeEvent to the assigned BattleEventAnnouncer, and does nothing when none is
 * assigned.
 */
using UnityEngine;

public class BattleSupplyDoubledAnimRemoveTrigger : MonoBehaviour
{
	public BattleEventAnnouncer eventActivator;

	public void ConsumeEvent()
	{
		if (eventActivator != null)
		{
			eventActivator.ConsumeBattleEvent();
		}
	}

	public void DisableGameObject()
	{
	}
}
