/*
 * Self-destructs the owner in a single step: when the owner has both a ShootAI and a
 * GoliathSelfDestruction component, it triggers the self-destruction and then halts the owner's
 * NavMeshAgent. Components are cached in OnStart for each owner object, and the _hasSuicided flag
 * makes every later update fail.
 */
using UnityEngine;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine.Networking;

/// <summary>
/// Task which makes the owner blow itself up through its self destruction component and stops its movement.
/// </summary>
[TaskCategory("NG")]
public class Suicide : Action
{
    private ShootAI _shootAi;
    private GoliathSelfDestruction _selfDestructionComponent;
    private Character _character;

    private bool _hasSuicided = false;
    public BehaviorDesigner.Runtime.SharedGameObject OwnGameObject;
    private GameObject _prevGameObject;

    public override void OnStart()
    {
        // cache the owner's components
        var defaultGameObject = GetDefaultGameObject(OwnGameObject.Value);

        if (defaultGameObject != _prevGameObject) {
            _shootAi = defaultGameObject.GetComponent<ShootAI>();
            _selfDestructionComponent = defaultGameObject.GetComponent<GoliathSelfDestruction>();
            _character = defaultGameObject.GetComponent<Character>();
            _prevGameObject = defaultGameObject;
        }
    }

    public override TaskStatus OnUpdate()
    {
        // Owners lacking either component never self-destruct through this task and always fail
        // here.
        if (_shootAi == null || _selfDestructionComponent == null || _hasSuicided == true) {
            return TaskStatus.Failure;
        } else {
            _selfDestructionComponent.SelfDestruct();
        }

        _hasSuicided = true;
        // Movement is halted only when a Character with a navAgent exists; the agent is stopped
        // and its velocity zeroed.
        if (_character && _character.navAgent) {
            _character.navAgent.Stop();
            _character.navAgent.velocity = Vector3.zero;
        }

        return TaskStatus.Success;
    }
}
