/*
 * Lists the living enemy characters within a range of the owner and picks the nearest, for a
 * behaviour tree. OnStart picks the opposing team's health list from the global variables.
 * OnUpdate rebuilds the shared list and the closest-target output on each tick, and reports the
 * nearest target through OnNewTarget when it changes.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using System;


[TaskCategory("NG")]
[TaskDescription("Conditional task which finds targets in range. Also gets the closests target.")]
public partial class FindTargetsInRange : Conditional
{
	[BehaviorDesigner.Runtime.Tasks.Tooltip("Attack Range")]
	public SharedFloat range;

	private Character ownCharacter;
	private SharedHealthList targets;

	private int team = -1;
	public SharedGameObject closestTargetInRange;
	public SharedGameObjectList targetsInRange;
	public Action<bool, GameObject> OnNewTarget;
	private GameObject previousNotified;

	public override void OnStart()
	{
		base.OnStart();
		Character newOC = gameObject.GetComponent<Character>();
		if (newOC != ownCharacter)
		{
			ownCharacter = newOC;
			
			// Team 0 reads team 1's list and team 1 reads team 0's. Any other team leaves targets
			// null, so OnUpdate fails.
			switch(ownCharacter.team)
			{
				case 0:
					team = 1;
					targets = GlobalVariables.Instance.GetVariable("HealthList_Team1") as SharedHealthList;
					break;
				case 1:
					team = 0;
					targets = GlobalVariables.Instance.GetVariable("HealthList_Team0") as SharedHealthList;
					break;
				default:
					team = -1;
					targets = null;
					break;
			}
		}
	}

	
	public override TaskStatus OnUpdate()
	{
		if (ownCharacter == null || targets == null || targets.Value == null) return TaskStatus.Failure;

		// Outputs are cleared first so a failed tick leaves no stale target behind.
		closestTargetInRange.Value = null;

		targetsInRange.Value.Clear();

		float r = range.Value;
		float sqrR = r * r;

		// Because the best distance starts at r, only targets nearer than r can become closest.
		// With r = 5 and targets at 3 and 4, both are listed and the one at 3 wins; a target at
		// exactly 5 is neither listed nor closest.
		float closestSqrDistance = r;
		GameObject possibleClosestTarget = null;

		for (int i = 0, n = targets.Value.Count; i < n; i++)
		{
			Character target = targets.Value[i] as Character;

			if (!target) continue;
			if (!target.isAlive) continue;

			float tmpSqrDist = ToolKit.Distance2D(ownCharacter.cachedTransform.position, target.cachedTransform.position);
			if (tmpSqrDist < r)
			{
				targetsInRange.Value.Add(target.cachedGameObject);
			}
			if (tmpSqrDist < closestSqrDistance)
			{
				closestSqrDistance = tmpSqrDist;
				possibleClosestTarget = target.cachedGameObject;
			}
		}

		if (possibleClosestTarget != null)
		{
			closestTargetInRange.Value = possibleClosestTarget;
			Notify(true, possibleClosestTarget);
			return TaskStatus.Success;
		}
		else
		{
			Notify(false, null);
			return TaskStatus.Failure;
		}
	}

    internal void Notify(bool isNew, GameObject newTarget)
    {
        // Fires only when the target differs from the last one notified. Because previousNotified
        // starts null, failures before any target is found notify nothing, and a run of failures
        // after a target notifies only once.
        if (OnNewTarget != null && previousNotified != newTarget)
        {
            OnNewTarget.Invoke(isNew, newTarget);
            previousNotified = newTarget;
        }
    }
}
