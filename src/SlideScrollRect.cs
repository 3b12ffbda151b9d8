/*
 * A ScrollRect that records whether the user is dragging it. The flag is set before the base
 * handler runs at drag start and cleared at drag end.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SlideScrollRect : ScrollRect {

	bool _is_being_dragged = false;

	public bool IsBeingDragged
	{
		get { return _is_being_dragged; }
	}

	public override void OnBeginDrag(PointerEventData eventData)
	{
		_is_being_dragged = true;
		base.OnBeginDrag(eventData);
	}

	public override void OnEndDrag(PointerEventData eventData)
	{
		_is_being_dragged = false;
		base.OnEndDrag(eventData);
	}


}
