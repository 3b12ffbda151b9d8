/*
 * Sets the owner's "aiming" animator flag to enableAim, and for medics sets "crouching" according
 * to whether the current shoot target is on the medic's own team. OnStart captures the start time,
 * wait duration, animator and owner. Every path returns Success except a dead owner, so the task
 * ends after one update.
 */
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

[TaskDescription("Sets the characters aiming animation. Returns success always.")]
[TaskCategory("NG")]
public class SetAim : Action
{
    public SharedAnimationController AnimationController;

    public SharedFloat waitTime = 1f;
    public bool enableAim = true;
    public bool snapRotation = true;
    private Animator anim;
    private Character _ownerCharacter;

    private float startTime;
    private float waitDuration;

    private bool firstTime;

    private Transform _currentTargetTransform;
    public SharedGameObject TargetGameObject;
    private GameObject _currentTargetGameObject;

    public override void OnStart()
    {
        startTime = Time.time;
        waitDuration = waitTime.Value;
        anim = AnimationController.Value;

        firstTime = true;
        _ownerCharacter = transform.GetComponent<Character>();
    }

    public override TaskStatus OnUpdate()
    {
        if (_ownerCharacter != null && !_ownerCharacter.isAlive) {
            return TaskStatus.Failure;
        }

        if (!anim) {
            return TaskStatus.Success;
        }

        // The target transform is re-cached only when a different non-null target is assigned;
        // clearing the target keeps the old transform, which KeepTargetInFront then skips.
        if (TargetGameObject.Value != null && _currentTargetGameObject != TargetGameObject.Value) {
            _currentTargetGameObject = TargetGameObject.Value;
            _currentTargetTransform = _currentTargetGameObject.transform;
        }

        // The "shoot" trigger is cleared on every update that has an animator, so a shot trigger
        // left set earlier is dropped before aiming changes.
        anim.ResetTrigger("shoot");

        if (_ownerCharacter && _ownerCharacter.squadType == CharacterModule.CharacterManager.SquadTypes.CARD_MEDIC) {
            Character shootTarget = _ownerCharacter.shootAI ? _ownerCharacter.shootAI.currentTarget as Character : null;
            if (shootTarget && shootTarget.team == _ownerCharacter.team) {
                // For a medic with an allied target, crouching follows enableAim; in every other
                // case, including no target, crouching is forced off.
                if (anim.GetBool("crouching") != enableAim) {
                    anim.TrySetBool("crouching", enableAim);
                }
            } else {
                anim.TrySetBool("crouching", false);
            }
        }
        if (firstTime) {
            // On the first update, an animator already in the wanted aiming state ends the task
            // without being touched.
            if (anim.GetBool("aiming") == enableAim) {
                return TaskStatus.Success;
            }
        }

        firstTime = false;
        anim.TrySetBool("aiming", enableAim);

        // Within waitDuration seconds of the start the owner is also snapped to face the target
        // when snapRotation is set; waitTime 1 started at time 10 snaps only until time passes 11.
        if (startTime + waitDuration < Time.time) {
            return TaskStatus.Success;
        }

        if (snapRotation) {
            KeepTargetInFront();
        }

        return TaskStatus.Success;
    }

    private void KeepTargetInFront()
    {
        if (TargetGameObject.Value == null) {
            return;
        }
        transform.LookAt(_currentTargetTransform, Vector3.up);
    }
}
