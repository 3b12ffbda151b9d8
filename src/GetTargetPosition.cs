/*
 * Turns the shared target into a position half a unit away from it on the horizontal plane, with
 * the direction chosen at random once per target.
 */
using System;
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
using JetBrains.Annotations;

/// <summary>
/// Task for retrieving target position. Adds a bit of randomness to the position (hence "fuzzy")
/// </summary>
[UsedImplicitly]
[TaskCategory("NG")]
public partial class GetTargetPosition : Conditional
{
    public SharedGameObject target;
    public SharedVector3 targetPosition;
    private Vector3 currentOffset;
    private GameObject currentTarget;
    public GetTargetPosition()
    {
        currentOffset = Vector3.zero;
    }

    public override TaskStatus OnUpdate()
    {
        if (target.Value == null)
        {
            return TaskStatus.Failure;
        }

        if (currentTarget != target.Value)
        {
            // Both axes are drawn in [-1, 1], normalized to length 1, then scaled to 0.5. If both
            // draws are near zero, Normalize gives the zero vector and no offset applies.
            currentOffset = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0, UnityEngine.Random.Range(-1f, 1f));
            currentOffset.Normalize();
            currentOffset *= 0.5f;
            currentTarget = target.Value;
        }

        // The position is read on every tick, so it follows a moving target while the offset stays
        // fixed.
        targetPosition.Value = target.Value.transform.position + currentOffset;
        return TaskStatus.Success;
    }

    /// <summary>
    /// Clearing currentTarget forces a new random offset on the next update.
    /// </summary>
    public override void OnReset()
    {
        base.OnReset();
        currentOffset = Vector3.zero;
        currentTarget = null;
    }
}
