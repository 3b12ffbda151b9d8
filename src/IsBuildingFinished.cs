/*
 * Behaviour-tree condition that succeeds only once MatchManager.instance exists and the Building
 * on the same object reports IsBuilt; otherwise it fails. OnStart caches the shared animator and
 * that Building before updates run.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;

[TaskCategory("NG")]
[TaskDescription("Conditional task which determines if the building is finished")]
public class IsBuildingFinished : Conditional
{
	public SharedAnimationController AnimationController;

    private Building ownerBuilding;
    
    private Animator _prevAnimationController;
    private Animator _animator;

	public override void OnStart()
	{
        var animator = AnimationController.Value;
        // The animator is reassigned only when the shared variable points at a different instance.
        if (_prevAnimationController != animator)
        {
            _prevAnimationController = animator;
            _animator = animator;
        }

        // Looked up on every start, and OnUpdate assumes it is present.
        ownerBuilding = GetComponent<Building>();
	}

    public override TaskStatus OnUpdate()
    {
        if (MatchManager.instance == null)
        {
            return TaskStatus.Failure;
        }

        if (!ownerBuilding.IsBuilt)
        {
            return TaskStatus.Failure;
        }

        return TaskStatus.Success;
    }

    private void StopActions()
    {
        if (_animator != null)
        {
            _animator.SetBool("aiming", false);
            _animator.SetBool("stopped", true);
        }
    }
}
