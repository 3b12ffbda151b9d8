/*
 * Succeeds while the object resolved from target through GetDefaultGameObject has a living IHealth
 * component, and fails otherwise. OnStart looks up the component again only when that object
 * changes.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.BrameVan
{
    [TaskCategory("NG")]
    [TaskDescription("Conditional task which determines if the target is still alive")]
    public class IsAlive : Conditional
    {
        private IHealth health;
        public SharedGameObject target;
        private GameObject prevGameObject;

        public IsAlive() { }

        public override void OnStart()
        {
            GameObject defaultGameObject = GetDefaultGameObject(target.Value);
            if (defaultGameObject != prevGameObject)
            {
                health = defaultGameObject.GetComponent<IHealth>();
                prevGameObject = defaultGameObject;
            }
        }

        public override TaskStatus OnUpdate()
        {
            // Casting to the Unity Object type uses Unity's null check, which also treats a
            // destroyed component as null.
            if ((health as Object) == null) return TaskStatus.Failure;
            else return (health.isAlive) ? TaskStatus.Success : TaskStatus.Failure;
        }
    }
}
