/*
 * Tells the owner's Character to rush the shared target in a single step. It succeeds once the
 * call is made, and fails with a logged error when the owner Character or the target is absent.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;

[TaskCategory("NG")]
public class Rush : Action
{
    public BehaviorDesigner.Runtime.SharedGameObject ownGameObject, target;
    private GameObject prevGameObject;

    public override void OnStart()
    {
        // cache the owner's game object
        var defaultGameObject = GetDefaultGameObject(ownGameObject.Value);
        // Only the owner object is cached; its Character is looked up again on every update.
        if (defaultGameObject != prevGameObject) {
            prevGameObject = defaultGameObject;
        }
    }

    public override TaskStatus OnUpdate()
    {
        Character aux_character = null;
        aux_character = prevGameObject != null ? prevGameObject.GetComponent<Character>() : null;
        if (aux_character != null && target != null && target.Value != null) {
            aux_character.RushAgainstTarget(target.Value);
        } else {
            Debug.LogError("Couldn't rush", transform);
            return TaskStatus.Failure;
        }
        return TaskStatus.Success;
    }
}
