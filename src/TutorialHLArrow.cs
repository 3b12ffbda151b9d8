/*
 * Points a UI arrow from an optional source object to a target by handing both to a
 * TweenToPosition. It can show an optional count label and can destroy its own GameObject when
 * disabled.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public partial class TutorialHLArrow : MonoBehaviour
{
	public TweenToPosition Tweener;
	public bool DestroyOnDisable;
	public Image PointerSprite;
	public Text HighlightLabel;

	public eHighlightType hlType;
	private GameObject toHighlight, fromHighlight;

	public void SetHighlight(GameObject to, GameObject from = null)
	{
		toHighlight = to;
		fromHighlight = from;

		if (Tweener == null)
		{
			return;
		}

		Tweener.FromGameObject = fromHighlight;
		Tweener.ToGameObject = toHighlight;
	}

	public void SetExtraSprite(string extraSpriteName)
	{
		// do nothing
	}

	public bool isTargetGUIElement
	{
		get
		{
			if (!toHighlight)
			{
				return false;
			}
			// This is true only when a target exists on the layer named UI. If no such layer
			// exists, NameToLayer gives -1, which never matches.
			return toHighlight.layer == LayerMask.NameToLayer("UI");
		}
	}

	public bool isSourceGUIElement
	{
		get
		{
			if (!fromHighlight)
			{
				return false;
			}
			return fromHighlight.layer == LayerMask.NameToLayer("UI");
		}
	}

	public void SetClickAmount(int amount)
	{
		if (HighlightLabel != null)
		{
			// For example, 3 shows "3x", while 0 or any negative amount clears the label.
			if (amount <= 0)
			{
				HighlightLabel.text = string.Empty;
			}
			else
			{
				HighlightLabel.text = amount + "x";
			}
		}
	}

	void Start()
	{
	}

	private void OnDisable()
	{
		if (DestroyOnDisable)
		{
			UnityEngine.Object.Destroy(gameObject);
		}
	}

	private void Refresh()
	{
	}
}
