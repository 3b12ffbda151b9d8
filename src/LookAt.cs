/*
 * Turns the owner's transform at once so its forward vector points at the target, with an option
 * to keep the owner level by using the owner's own height for the target. It fails when either the
 * owner transform or the target object is missing, and otherwise succeeds after a single turn.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

[TaskDescription("Rotates the transform so the forward vector points at target. Returns Success.")]
[TaskCategory("NG")]
public class LookAt : Action
{
    [Tooltip("Lock y position")]
    public bool lockY = false;

    // cache the transform 
    private Transform ownTransform;
    public BehaviorDesigner.Runtime.SharedGameObject ownGameObject, targetGameObject;
    public Vector3 worldUp;
    private GameObject prevGameObject;

    public LookAt()
    {
        // worldUp is overriden by the UNetLocalBehaviorTree's version when in NG so we don't want to use it
        worldUp = Vector3.up;
    }

    public override void OnStart()
    {
        // cache the owner's transform
        var defaultGameObject = GetDefaultGameObject(ownGameObject.Value);
        // The Transform lookup reruns only when the resolved owner differs from the last one, so
        // repeated starts on the same object reuse the cached component.
        if (defaultGameObject != prevGameObject) {
            ownTransform = defaultGameObject.GetComponent<Transform>();       
            prevGameObject = defaultGameObject;
        }
    }

    public override TaskStatus OnUpdate()
    {
        if (ownTransform == null) {
            return TaskStatus.Failure;
        }

        var target = targetGameObject.Value;
        if (target == null) {
            return TaskStatus.Failure;
        }

        var targetTransform = target.transform;

        if (lockY) {
            // Copying the owner's y into the target point makes the look direction horizontal, so
            // the owner only yaws; an owner at y 0 and a target at y 5 still give zero pitch.
            Vector3 lockedPosition = targetTransform.position;
            lockedPosition.y = ownTransform.position.y;
            ownTransform.LookAt(lockedPosition, worldUp);
        } else {
            ownTransform.LookAt(targetTransform, worldUp);
        }

        return TaskStatus.Success;
    }

    /// <summary>
    /// Only the inspector settings return to defaults here; the cached owner and transform stay in
    /// place.
    /// </summary>
    public override void OnReset()
    {
        // reset the variables
        ownGameObject = null;
        targetGameObject = null;
        lockY = false;
        worldUp = Vector3.up;
    }
}
