/*
 * Tracks which cover positions are free with a flag array parallel to coverPoints; every flag
 * starts free in Awake, and invalid indices are ignored or read as taken.
 */
using UnityEngine;

public class CoverPoint : NGBehaviour
{
	internal void Awake()
	{
		// If coverPoints is unassigned, free stays null and every point reads as taken.
		if (this.coverPoints != null)
		{
			this.free = new bool[this.coverPoints.Length];
			for (int i = 0; i < this.free.Length; i++)
			{
				this.free[i] = true;
			}
		}
	}

	internal int GetNextFreePoint()
	{
		if (this.free != null)
		{
			for (int i = 0; i < this.free.Length; i++)
			{
				if (this.free[i])
				{
					return i;
				}
			}
		}
		return -1;
	}

	internal bool IsPointFree(int index)
	{
		return !(this.free == null) && index >= 0 && index < this.free.Length && this.free[index];
	}

	internal void SetPoint(int index, bool _free)
	{
		if (this.free == null || index < 0 || index >= this.free.Length)
		{
			return;
		}
		this.free[index] = _free;
	}

	[SerializeField]
	internal Transform[] coverPoints;

	internal bool[] free;
}
