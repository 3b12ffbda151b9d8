/*
 * Applies inverse kinematics so a character looks at its weapon's target and grips the weapon at
 * its hand points, or releases all IK when ikActive is off.
 */
using UnityEngine;

public class WeaponIK : MonoBehaviour
{
    protected Animator animator;
    public Weapon       weapon;
    public bool ikActive = false;

    void Start ()
    {
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Unity calls this during the IK pass of an Animator layer that has IK Pass enabled.
    /// </summary>
    void OnAnimatorIK()
    {
        if ( !weapon )
            return;

        if ( animator )
        {
            if ( ikActive )
            {
                if ( weapon.target )
                {
                    // Gives full weight to body, head and eyes, with a clamp of 0.5 limiting how
                    // far the look can turn.
                    animator.SetLookAtWeight( 1.0f, 1.0f, 1.0f, 1.0f, 0.5f );
                    // Looks 1.5 units above the target's pivot.
                    animator.SetLookAtPosition( weapon.target.position + ( Vector3.up * 1.5f ) );
                }

                if ( weapon.leftHandPoint != null )
                {
                    animator.SetIKPositionWeight( AvatarIKGoal.LeftHand, 1 );
                    animator.SetIKRotationWeight( AvatarIKGoal.LeftHand, 1 );

                    animator.SetIKPosition( AvatarIKGoal.LeftHand, weapon.leftHandPoint.position );
                    animator.SetIKRotation( AvatarIKGoal.LeftHand, weapon.leftHandPoint.rotation );
                }

                if ( weapon.rightHandPoint != null )
                {
                    // The right hand's position weight is 0, so it keeps its animated position and
                    // takes only the grip rotation, while the left hand is pinned in both.
                    animator.SetIKPositionWeight( AvatarIKGoal.RightHand, 0.0f);
                    animator.SetIKRotationWeight( AvatarIKGoal.RightHand, 1);

                    animator.SetIKPosition( AvatarIKGoal.RightHand, weapon.rightHandPoint.position );
                    animator.SetIKRotation( AvatarIKGoal.RightHand, weapon.rightHandPoint.rotation );
                }
            }
            else
            {
                // All weights drop to zero, so the animation alone drives the hands and head.
                animator.SetIKPositionWeight( AvatarIKGoal.LeftHand, 0.0f );
                animator.SetIKRotationWeight( AvatarIKGoal.LeftHand, 0.0f );

                animator.SetIKPositionWeight( AvatarIKGoal.RightHand, 0.0f );
                animator.SetIKRotationWeight( AvatarIKGoal.RightHand, 0.0f );

                animator.SetLookAtWeight( 0 );
            }
        }
    }
}
