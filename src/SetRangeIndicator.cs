/*
 * Resolves and caches the owner's Squad on start, then succeeds on each update when a Squad was
 * found and fails when none was.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("NG")]
public class SetRangeIndicator : Action
{
    public bool show = false;
    public bool fadeOut = false;

    private Squad squad;
    public BehaviorDesigner.Runtime.SharedGameObject ownGameObject;
    private GameObject prevGameObject;

    public override void OnStart()
    {
        // cache the squad
        var defaultGameObject = GetDefaultGameObject(ownGameObject.Value);
        // The Squad lookup reruns only when the resolved owner object changes.
        if (defaultGameObject != prevGameObject) {
            squad = defaultGameObject.GetComponent<Squad>();
            prevGameObject = defaultGameObject;
        }
    }

    public override TaskStatus OnUpdate()
    {
        if (!squad) {
            return TaskStatus.Failure;
        }

        return TaskStatus.Success;
    }
}
