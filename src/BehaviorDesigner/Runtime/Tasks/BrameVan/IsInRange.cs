/*
 * Checks whether the target is within range, using a 2D distance from ToolKit: to the target
 * object's edge when an object is set, otherwise to targetPosition.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.BrameVan
{
    [TaskCategory("NG")]
    [TaskDescription("Conditional task which determines if the target is in range")]
    public class IsInRange : Conditional
    {
        public SharedFloat range;
        private Character ownCharacter;
        public SharedGameObject target;
        public SharedVector3 targetPosition;

        public IsInRange() { }

        public override void OnStart()
        {
            GameObject defaultGameObject = GetDefaultGameObject(null);
            if (defaultGameObject != null && ownCharacter == null)
            {
                ownCharacter = defaultGameObject.GetComponent<Character>();
            }
        }

        public override TaskStatus OnUpdate()
        {
            float distance = float.MaxValue;
            if (target.Value != null)
            {

                distance = ToolKit.Distance2D(transform.position, target.Value.transform.position);
                // Subtracting the object radius measures to its edge, clamped at zero. A 2D
                // distance of 6 and a radius of 1.5 give 4.5, which is inside a range of 5.
                distance = Mathf.Max(0, distance - TargetValidator.GetObjectRadius(target.Value));
            }
            else
            {
                distance = ToolKit.Distance2D(transform.position, targetPosition.Value);
            }

            // A distance exactly equal to range still succeeds, and targetPosition has no radius
            // taken off.
            if (distance > range.Value)
            {
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }
    }
}
