/*
 * Attaches a haptic effect to this object's EventTrigger. Awake registers one listener for
 * triggerType, and each matching event prepares and then plays the effect chosen by hapticsType,
 * using the matching style field. Preparation also runs once in Awake, so the first event is
 * already prepared. Subclasses can override PrepareHaptic and TriggerHaptic.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[AddComponentMenu("UI/EventTriggerHapticFeebdback")]
[RequireComponent(typeof(EventTrigger))]
public class EventTriggerHapticFeedback : MonoBehaviour
{
	private EventTrigger _eventTrigger;
	public NGHaptics.HapticsType hapticsType = NGHaptics.HapticsType.Impact;
	public NGHaptics.ImpactStyle impactStyle;
	public NGHaptics.NotificationType notificationType;
	public NGHaptics.VibrateStyle vibrateStyle;
  public EventTriggerType triggerType = EventTriggerType.PointerDown;

	protected virtual void Awake ()
	{
		_eventTrigger = GetComponent<EventTrigger> () ?? gameObject.AddComponent<EventTrigger> ();

		// triggerType is read only here, so changing it after Awake does not move the listener.
		var entry = new EventTrigger.Entry {eventID = triggerType};
    // The cast requires the chosen trigger type to deliver PointerEventData.
    entry.callback.AddListener(delegate(BaseEventData data) { OnEvent((PointerEventData) data); });
		_eventTrigger.triggers.Add (entry);

		PrepareHaptic ();
	}

	private void OnEvent (PointerEventData eventData)
	{
		PrepareHaptic ();
		TriggerHaptic ();
	}

	public virtual void PrepareHaptic ()
	{
		// Vibrate has no preparation case, so for it this switch makes no call.
		switch (hapticsType) {
		case NGHaptics.HapticsType.Impact:
			NGHaptics.ImpactPrepare (impactStyle);
			break;
		case NGHaptics.HapticsType.Notification:
			NGHaptics.NotificationPrepare ();
			break;
		case NGHaptics.HapticsType.Selection:
			NGHaptics.SelectionPrepare ();
			break;
		}
	}

	protected virtual void TriggerHaptic ()
	{
		switch (hapticsType) {
		case NGHaptics.HapticsType.Impact:
			NGHaptics.Impact (impactStyle);
			break;
		case NGHaptics.HapticsType.Notification:
			NGHaptics.Notification (notificationType);
			break;
		case NGHaptics.HapticsType.Selection:
			NGHaptics.SelectionChanged ();
			break;
		case NGHaptics.HapticsType.Vibrate:
			NGHaptics.Vibrate (vibrateStyle);
			break;
		}
	}
}
