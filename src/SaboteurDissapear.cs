/*
 * Removes a unit whose target is gone: once TargetGameObject is empty, the owner deals damage
 * equal to its current health to itself and its NavMeshAgent is halted. It acts at most once per
 * task instance, since nothing in this class clears _hasSuicided.
 */
using UnityEngine;
using UnityEngine.AI;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine.Networking;

/// <summary>
/// Task which makes the saboteur unit disappear by killing itself once it has no target left, and stops its movement.
/// </summary>
[TaskCategory("NG")]
public class SaboteurDissapear : Action
{
    private Character _ownerCharacter;
    private NavMeshAgent _ownerNavAgent;

    private bool _hasSuicided = false;
    public BehaviorDesigner.Runtime.SharedGameObject OwnGameObject, TargetGameObject;
    private GameObject _prevGameObject;

    public override void OnStart()
    {
        // cache the owner's components
        var defaultGameObject = GetDefaultGameObject(OwnGameObject.Value);

        if (defaultGameObject != _prevGameObject) {
            _ownerCharacter = defaultGameObject.GetComponent<Character>();
            if (_ownerCharacter != null) {
                _ownerNavAgent = _ownerCharacter.navAgent;
            }
            _prevGameObject = defaultGameObject;
        }
    }

    public override TaskStatus OnUpdate()
    {
        // Fails while a target is still assigned, when no Character was found, or after the first
        // kill, so the damage is applied only once.
        if (_ownerCharacter == null || _hasSuicided || !(TargetGameObject.Value == null)) {
            return TaskStatus.Failure;
        } else {
            _ownerCharacter.TakeDamage(_ownerCharacter.health);
        }

        _hasSuicided = true;
        if (_ownerNavAgent != null) {

            // Stop is called only when the agent is on a NavMesh, but velocity is zeroed either
            // way.
            if (_ownerNavAgent.isOnNavMesh) {
                _ownerNavAgent.Stop();
            }

            _ownerNavAgent.velocity = Vector3.zero;
        }

        return TaskStatus.Success;
    }
}
