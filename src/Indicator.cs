/*
 * A screen-space button placed over a world object by GUIManager.AddIndicator; it follows the
 * object each frame and raises onClick when tapped.
 */
using System;
using UnityEngine;

public class Indicator : NGBehaviour
{
	[NonSerialized] public Transform target;
	[NonSerialized] public Vector3 offset;

	public event Action onClick;

	/// <summary>
	/// Called by the button.
	/// </summary>
	public void OnClick()
	{
		if (onClick != null)
		{
			onClick();
		}
	}

	private void LateUpdate()
	{
		if (target != null)
		{
			cachedTransform.position = ToolKit.GetPositionOnScreen(target.position + offset);
		}
	}
}
