/*
 * Gives a grid scroll arrow a direction, PREV or NEXT, which defaults to NEXT, and a Move method
 * for callers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GridScrollArrow : MonoBehaviour
{
	public enum Direction
	{
		PREV,
		NEXT
	}

	public Direction m_Direction = Direction.NEXT;

	private List<Transform> list = new List<Transform>();

	public void Move()
	{
	}
}
