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
			NavMeshObstacle navMeshObstacle = base.GetComponentInChildren<NavMeshObstacle>();
			if (navMeshObstacle)
			{
				this.obstacleCollider = navMeshObstacle.GetComponent<BoxCollider>();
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
		float bestDistance = !opposite ? float.MaxValue : float.MinValue;
		foreach (CoverPoint candidate in new CoverPoint[]
		{
            this.coverPointsUp,
            this.coverPointsDown,
            this.coverPointsLeft,
            this.coverPointsRight
		})
		{
			if (candidate != null)
			{
				float distance = ToolKit.Distance2D(worldPosition, candidate.cachedTransform.position);
				if (!opposite ? (distance < bestDistance) : (distance > bestDistance))
				{
					result = candidate;
					bestDistance = distance;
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
