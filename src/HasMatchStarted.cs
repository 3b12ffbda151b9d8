/*
 * Gates a behaviour tree on the match having started, failing until the match manager exists and
 * reports that the match has begun. While waiting, it turns off the aiming flag, sets the stopped
 * flag and zeroes the shared velocity, so the unit stands still.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using JetBrains.Annotations;
using UnityEngine;

[UsedImplicitly]
[TaskDescription("Conditional task which determines if the match has started.")]
[TaskCategory("NG")]
public partial class HasMatchStarted : Conditional
{
	public SharedAnimationController AnimationController;

	private Animator _prevAnimationController;
	private Animator _animator;
	public SharedVector3 VelocityVector;
	private Vector3 _velocityVector;
	
	public HasMatchStarted()
	{
		_velocityVector = Vector3.zero;
	}
	
	/// <summary>
	/// The animator is refreshed only when the shared controller changes; the velocity is copied
	/// into a local struct.
	/// </summary>
	public override void OnStart()
	{
		var newOC = AnimationController.Value;
		if (_prevAnimationController != newOC)
		{
			_prevAnimationController = newOC;
			
			_animator = newOC;
		}
		
		if (VelocityVector != null)
		{
			_velocityVector = VelocityVector.Value;
		}

	}

	
	public override TaskStatus OnUpdate()
	{
        //If the struct is not yet initialized , its equivalent to the MatchManager not being initialized.
        if (MatchManager.instance == null)
        {
            return TaskStatus.Failure;
        }

        if (!MatchManager.instance.matchStarted)
		{
			StopActions();
			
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
		
		if (_velocityVector != Vector3.zero)
		{
			_velocityVector = Vector3.zero;
		}
		
		// Vector3 is a struct, so zeroing the local copy leaves the shared variable untouched; the
		// shared value has to be written separately.
		if (VelocityVector != null && VelocityVector.Value != Vector3.zero)
		{
			VelocityVector.Value = Vector3.zero;
		}
	}
}
