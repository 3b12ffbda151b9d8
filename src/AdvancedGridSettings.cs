/*
 * Sets the cells of the GridLayoutGroup on this object to the narrower of the screen width and the
 * assigned parent canvas width, keeping the existing cell height. The component is looked up in
 * Awake, looked up again in Start if still missing, and the width is applied once from Start;
 * ExecuteInEditMode lets this also run in the editor.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Behaviour for AdvancedGridSettings.
/// </summary>

[ExecuteInEditMode]
public class AdvancedGridSettings : MonoBehaviour
{
	public Canvas ParentCanvas;

	private GridLayoutGroup _gridLayoutGroup;

	void Awake ()
	{
		_gridLayoutGroup = this.GetComponent<GridLayoutGroup> ();
	}

	void Start ()
	{
		if (_gridLayoutGroup == null)
		{
			_gridLayoutGroup = this.GetComponent<GridLayoutGroup> ();
		}
	
		SetCellWidthToScreenSize ();
	}

	private void SetCellWidthToScreenSize ()
	{
		if (_gridLayoutGroup == null)
		{
			return;
		}

		Vector2 newCellSize = Vector2.zero;

		// Use the parent canvas width when one is assigned
		float canvasSize = Screen.width;
		if (ParentCanvas != null)
		{
			var canvasRect = ParentCanvas.transform as RectTransform;
			canvasSize = canvasRect.rect.width;
		}	

		// This picks the smaller width. With a 1080-pixel screen and a 720-unit canvas, cells
		// become 720 wide. With no canvas assigned, both values are Screen.width.
		if (Screen.width <= canvasSize)
		{
			newCellSize = new Vector2 (Screen.width, _gridLayoutGroup.cellSize.y);
		}
		else
		{
			newCellSize = new Vector2 (canvasSize, _gridLayoutGroup.cellSize.y);
		}

		_gridLayoutGroup.cellSize = newCellSize;
	}
}
