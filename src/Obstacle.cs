/*
 * Picks one of four cover points around an obstacle for a unit at a given position: the farthest
 * one in 2D by default, or the nearest when opposite is false. No cover is returned unless there
 * is a box collider, which Awake looks for on the NavMeshObstacle child if none is assigned.
 */
using UnityEngine;
using UnityEngine.AI;

public class Obstacle : NGBehaviour
{
	internal void Awake()
	{
		if (this.obstacleCollider == null)
		{
			NavMeshObstacle componentInChildren = base.GetComponentInChildren<NavMeshObstacle>();
			if (componentInChildren)
			{
				this.obstacleCollider = componentInChildren.GetComponent<BoxCollider>();
			}
		}
	}

	internal bool TryGetCover(Vector3 worldPosition, out CoverPoint coverPoint, bool opposite = true)
	{
		coverPoint = null;
		if (this.obstacleCollider == null)
		{
			return false;
		}
		CoverPoint result = null;
		// The strict comparison keeps the earliest of equal distances, in the order up, down,
		// left, right; unassigned sides are skipped.
		float num = !opposite ? float.MaxValue : float.MinValue;
		foreach (CoverPoint coverPoint2 in new CoverPoint[]
		{
            this.coverPointsUp,
            this.coverPointsDown,
            this.coverPointsLeft,
            this.coverPointsRight
		})
		{
			if (!(coverPoint2 == null))
			{
				float num2 = ToolKit.Distance2D(worldPosition, coverPoint2.cachedTransform.position);
				if (!opposite ? (num2 < num) : (num2 > num))
				{
					result = coverPoint2;
					num = num2;
				}
			}
		}
		coverPoint = result;
		return coverPoint != null;
	}

	[SerializeField]
	internal CoverPoint coverPointsDown;

	[SerializeField]
	internal CoverPoint coverPointsUp;

	[SerializeField]
	internal CoverPoint coverPointsLeft;

	[SerializeField]
	internal CoverPoint coverPointsRight;

	[SerializeField]
	internal BoxCollider obstacleCollider;

	public enum PointLocation
	{
		NONE,
		UP,
		DOWN,
		LEFT,
		RIGHT
	}
}
