/*
 * Fires the "shoot" trigger on the character animator and on an optional separate shooter
 * animator, falling back to ShootAI.ShootEvent when no character animator exists. OnStart resolves
 * the components and scales the character animator's AnimationSpeed so one shoot clip fits the
 * attack interval. On the server both the networked and the local animators are triggered;
 * elsewhere the networked one is used first and the local one only without it. A dead character
 * fails the task.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using NG;
using UnityEngine.Networking;

[TaskCategory("NG")]
public class Shoot : Action
{
    public SharedAnimationController AnimationController;
    public SharedAnimationController AnimationControllerShooter;
    public SharedFloat AttackSpeed;

    private Animator _animator;
    private NetworkAnimator _netAnimator;
    private Animator _animatorShooter;
    private NetworkAnimator _netAnimatorShooter;
    private ShootAI _shootAI;
    private Character _character;
    public SharedGameObject ownGameObject;
    private GameObject prevGameObject;

    public override void OnStart()
    {
        var defaultGameObject = GetDefaultGameObject(ownGameObject.Value);
        // ShootAI and Character are re-fetched only when the owner object changes, while the
        // animators are re-resolved on every start.
        if (defaultGameObject != prevGameObject) {
            prevGameObject = defaultGameObject;
            _shootAI = defaultGameObject.GetComponent<ShootAI>();
            _character = defaultGameObject.GetComponent<Character>();
        }

        Animator animator = AnimationController.Value;
        Animator animationControllerShooter = AnimationControllerShooter.Value;
        // The shared animator takes priority, and without it the owner's own Animator is used; if
        // the shared one is empty and the owner object is null, animators cached by an earlier
        // start remain.
        if (animator) {
            _animator = animator;
            _netAnimator = _animator ? _animator.GetComponent<NetworkAnimator>() : null;
        } else if (defaultGameObject) {
            _animator = defaultGameObject.GetComponent<Animator>();
            _netAnimator = _animator ? _animator.GetComponent<NetworkAnimator>() : null;
        }

        if (animationControllerShooter) {
            _animatorShooter = animationControllerShooter;
            _netAnimatorShooter = _animatorShooter ? _animatorShooter.GetComponent<NetworkAnimator>() : null;
        }

        //set the animator playback speed such that the animation happens as many times as the shooting speed would accomplish during its duration
        float firerateSpeedUp = 0;
        bool oneAtAtime = false;
        if (_animator) {
            foreach (AnimationClip clip in _animator.runtimeAnimatorController.animationClips) {
                if (clip.name.Contains("Shoot") || clip.name.Contains("Attack")) {
                    // Only the first clip whose name contains "Shoot" or "Attack" adds its length,
                    // so firerateSpeedUp holds one clip length and later matches are ignored.
                    if (!oneAtAtime) {
                        oneAtAtime = true;
                        firerateSpeedUp += clip.length;
                    }
                }
            }

            {
                // Dividing the clip length by ShootAI.AttackSpeed gives the playback multiplier: a
                // 0.5 s clip with AttackSpeed 2 gives 0.25, stretching the clip over the 2 s
                // cycle. With no matching clip the result is 0 and the clamp raises it to 0.1.
                // This block reads _shootAI whenever an animator exists.
                float secondsForAfullShotCycle = _shootAI.AttackSpeed;

                firerateSpeedUp /= secondsForAfullShotCycle;
                firerateSpeedUp = Mathf.Clamp(firerateSpeedUp, 0.1f, int.MaxValue);

                _animator.TrySetFloat("AnimationSpeed", firerateSpeedUp);
            }
        }
    }

    public override TaskStatus OnUpdate()
    {
        if (_character != null && !_character.isAlive) {
            return TaskStatus.Failure;
        }

        // The server path triggers the networked and the plain version of each animator whenever
        // both are present.
        if (GameServer.IsServer) {
            // note that these calls get executed by the server. Thankfully we have the network animator component now to do
            // what we want! We can set the triggers for both the character and the shooter object and we are all set!!

            if (_netAnimatorShooter != null) {
                _netAnimatorShooter.SetTrigger("shoot");
            }

            if (_animatorShooter != null) {
                _animatorShooter.TrySetTrigger("shoot");
            }

            if (_netAnimator != null) {
                _netAnimator.SetTrigger("shoot");
            }

            if (_animator != null) {
                _animator.TrySetTrigger("shoot");
            } else if (_shootAI) {
                _shootAI.ShootEvent();
            } else {
                // Failure here means there is neither a character animator nor a ShootAI; a
                // missing shooter animator alone does not fail the task.
                Debug.LogError("Couldn't shoot", transform);
                return TaskStatus.Failure;
            }
        } else {
            // Off the server the NetworkAnimator takes precedence over the plain Animator for each
            // of the two objects, so each object gets at most one trigger call.
            if (_netAnimatorShooter != null) {
                _netAnimatorShooter.SetTrigger("shoot");
            } else if (_animatorShooter != null) {
                _animatorShooter.TrySetTrigger("shoot");
            }

            if (_netAnimator != null) {
                _netAnimator.SetTrigger("shoot");
            } else if (_animator != null) {
                _animator.TrySetTrigger("shoot");
            } else if (_shootAI) {
                _shootAI.ShootEvent();
            } else {
                Debug.LogError("Couldn't shoot", transform);
                return TaskStatus.Failure;
            }
        }

        return TaskStatus.Success;
    }

    void SetAnimSpeedWithClipTag(int layer, string tag)
    {
    }
}
