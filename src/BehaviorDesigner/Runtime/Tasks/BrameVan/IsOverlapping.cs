/*
 * Succeeds when NGMovement.IsOverlapping finds another character intersecting this one with the
 * allowed amount. It fails otherwise, or when the object has no Character; that component is
 * cached once in OnAwake.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.BrameVan
{
    [TaskDescription(
        "Conditional task which determines if navmeshagenst are overlapping"
    )]
    [TaskCategory("NG")]
    public class IsOverlapping : Conditional
    {
        [Tooltip("Overlapping amount allowed")]
        public SharedFloat allowedAmount;
        [Tooltip("Overlapping amount is percentage from navmeshagent radius [0-1]")]
        public bool allowedPercentage = false;

        private Character ownCharacter;

        public IsOverlapping() { }

        public override void OnAwake()
        {
            ownCharacter = GetComponent<Character>();
        }

        public override TaskStatus OnUpdate()
        {
            if (!ownCharacter) return TaskStatus.Failure;

            // In percentage mode the value is scaled by the agent radius, so a radius of 0.5 and a
            // value of 0.2 allow 0.1.
            float allowedAmount = !allowedPercentage ? this.allowedAmount.Value : ownCharacter.navAgent.radius * this.allowedAmount.Value;
            bool isOverlapping = NGMovement.IsOverlapping(ownCharacter, allowedAmount);

            if (!isOverlapping) return TaskStatus.Failure;
            return TaskStatus.Success;
        }
    }
}
