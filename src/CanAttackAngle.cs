/*
 * Checks whether a target lies inside a forward cone of the owner: the angle between the owner's
 * forward vector and the direction to the target must not exceed maxAngle degrees. When the target
 * is outside the cone or missing, a turnable owner keeps the task Running instead of failing.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

[TaskDescription("Conditional task which determines if the target can attack the enemy")]
[TaskCategory("NG")]
public class CanAttackAngle : Conditional
{
    public SharedBool turnable;

    public SharedFloat maxAngle;
    public SharedGameObject target;
    private GameObject character;

    public override void OnStart()
    {
        character = GetDefaultGameObject(null);
    }

    public override TaskStatus OnUpdate()
    {
        if (target.Value != null) {
            // The angle uses world positions, so it holds whatever parent space each object is in.
            var angle = Vector3.Angle(target.Value.transform.position - character.transform.position, character.transform.forward);
            // Vector3.Angle is unsigned in [0,180], so maxAngle 45 gives a 90-degree cone and a
            // target directly behind measures 180.
            if (angle <= maxAngle.Value) {
                return TaskStatus.Success;
            }
        }

        if(turnable.Value)
            return TaskStatus.Running;

        return TaskStatus.Failure;
    }
}
