/*
 * Turns the owner toward the target over roughly aimingTime seconds by slerping from the rotation
 * held when the current target was first seen toward the live look rotation. It returns Success on
 * every update where it can rotate, so the turn advances only while the tree keeps running it. It
 * fails when the owner transform or the target is missing, and leaves rotation alone while
 * IsBarraging is set.
 */
using UnityEngine;
using BehaviorDesigner.Runtime; 
using BehaviorDesigner.Runtime.Tasks;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

[TaskDescription("Rotates the transform through slerp so the forward vector points at target. Returns Success.")]
[TaskCategory("NG")]
public class SlerpLookAt : Action
{
    [Tooltip("Lock y position.")]
    public bool lockY = true;
    public SharedFloat aimingTime = 0.5f;

    public SharedBool IsBarraging = false;

    // cache the transform 
    private Transform ownTransform;

    private float _rotationSpeed;
    private float _rotationStep;
    public SharedGameObject ownGameObject, targetGameObject;
    public Vector3 worldUp;
    private GameObject prevGameObject, _currentTargetObject;
    private Quaternion _originalRotation;

    public SlerpLookAt()
    {
        // worldUp is overriden by the UNetLocalBehaviorTree's version when in UNet so we don't want to use it
        worldUp = Vector3.up;
        lockY = true;
        _originalRotation = Quaternion.identity;
    }

    public override void OnStart()
    {
        // cache the owner's transform
        var defaultGameObject = GetDefaultGameObject(ownGameObject.Value);
        if (defaultGameObject != prevGameObject) {
            ownTransform = defaultGameObject.GetComponent<Transform>();
            prevGameObject = defaultGameObject;
            // The speed is recomputed only when the owner changes. The 0.05 floor caps it at 20
            // per second, and aimingTime 0.5 gives 2, so the step reaches 1 after half a second.
            _rotationSpeed = 1f / Mathf.Max(0.05f, aimingTime.Value);
        }
    }

    public override TaskStatus OnUpdate()
    {
        if (ownTransform == null) {
            return TaskStatus.Failure;
        }

        GameObject target = targetGameObject.Value;
        if (target == null) {
            return TaskStatus.Failure;
        }

        if (IsBarraging.Value) {
            return TaskStatus.Success;
        }

        // A new target restarts the interpolation from the owner's current rotation; with the same
        // target the step keeps growing, and because Slerp clamps it at 1 the owner then tracks
        // the target exactly.
        if (_currentTargetObject != target) {
            _currentTargetObject = target;
            _originalRotation = ownTransform.rotation;
            _rotationStep = 0;
        }

        Transform targetTransform = target.transform;

        Vector3 targetPosition = targetTransform.position;
        // Using the owner's own height keeps the look rotation horizontal, so the owner yaws
        // without pitching.
        if (lockY) {
            targetPosition.y = ownTransform.position.y;
        }

        Quaternion targetRotation = Quaternion.LookRotation(targetPosition - ownTransform.position, worldUp);
        _rotationStep += _rotationSpeed * Time.deltaTime;

        ownTransform.rotation = Quaternion.Slerp(_originalRotation, targetRotation, _rotationStep);

        return TaskStatus.Success;
    }

    public override void OnReset()
    {
        // reset the variables
        ownGameObject = null;
        targetGameObject = null;
        lockY = true;
        worldUp = Vector3.up;
    }
}
