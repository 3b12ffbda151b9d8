/*
 * Models a weapon mounted on a unit. For owners that are not Characters, Update keeps it on a bone
 * and turns it toward the current target. Shoot plays animator triggers, a muzzle flash and a
 * tracer. The target comes from the owner's shootAI through IWeapon. Character owners get their
 * own muzzle particle instance, and the flamethrower types keep theirs attached and widened.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public partial class Weapon : NGBehaviour
{
    public      string              weaponName;

    public      Transform           targetBone;
    public      Transform           muzzleFlashPoint;
    public      int                 muzzleFlashParticle;
    public      int                 TracerParticleIndex;
    public      List<Transform>     MuzzlePointBarragePoints    = new List<Transform>( ) ;
    public      Transform           rightHandPoint;
    public      Transform           leftHandPoint;
    public      Animator            targetAnimator;
    public      bool                rotateWeapon                = true;

    /// <summary>
    /// Not serialized, so it must be assigned at runtime; Update does nothing while it is null.
    /// </summary>
    [System.NonSerialized]  
    public      NGNetworkBehaviour  owner;
    public GameObject ammoPrefab;

    /// <summary>
    /// Returns null when the owner is not an IWeapon, has no shootAI, or its AI has no current
    /// target.
    /// </summary>
    public      Transform           target
    {
        get
        {
            if ( owner == null )
                return null;

            IWeapon weaponOwner      = owner as IWeapon;
            NGNetworkBehaviour NGnb  = weaponOwner != null && weaponOwner.shootAI != null 
                                        ? weaponOwner.shootAI.currentTarget 
                                        : null;
            return NGnb != null
                ? NGnb.cachedTransform
                : null;
        }
    }

    void Update( )
    {
        // Character owners are skipped here, and because of ExecuteInEditMode this also runs in
        // the editor.
        if ( owner is Character || owner == null )
            return;

        if ( targetBone != null )
        {
            cachedTransform.position = targetBone.position;
        }

        if ( target == null || !rotateWeapon )
        {
            if ( targetAnimator != null )
            {
                targetAnimator.SetBool( "aiming", false );
            }
            return;
        }

        Vector3 point = target.position;

        Vector3 targetDirection = target.position - cachedTransform.position;
        targetDirection.Normalize( );

        Quaternion rotation = Quaternion.LookRotation( targetDirection, Vector3.up );
        // Zeroing the quaternion's x and z parts leaves only its turn about the vertical axis, so
        // the weapon yaws toward the target without pitching.
        rotation.x = 0;
        rotation.z = 0;

        cachedTransform.rotation = rotation;
    }

    public      void        Shoot( float intensity = 1.0f )
    {
        if ( targetAnimator != null )
        {
            targetAnimator.SetBool( "aiming", true );
            targetAnimator.SetTrigger( "shoot" );
        }

        if ( muzzleFlashPoint )
        {
            Character owner_as_char = owner as Character;
            if ( owner_as_char )
            {
#region FLAMETHROWER HANDLER

                var particle = WeaponModule.WeaponManager.instance.GetMuzzleFlash( muzzleFlashParticle );
                          
                if ( particle )
                {
                    float angleIncrease = 0.0f;
                    // The manager's particle is cloned rather than played, so each shot gets its
                    // own instance, which is destroyed below.
                    particle = Instantiate( particle, muzzleFlashPoint.position, muzzleFlashPoint.rotation );

                    if ( owner_as_char.characterType == CharacterModule.CharacterManager.CharacterTypes.BIOFLAMETHROWER || 
                         owner_as_char.characterType == CharacterModule.CharacterManager.CharacterTypes.FLAMETHROWER )
                    {
                        // Flamethrower flames are parented to the muzzle so they follow the
                        // barrel, and they get 2 extra degrees of spread and 2 extra seconds of
                        // life.
                        particle.transform.SetParent( muzzleFlashPoint );
                        angleIncrease = 2.0f;
                    }

                    // scale up the spread particles to match character weapon stats
                    var spreadChild = particle.transform.FindChildByName( "Spread" );
                    var shapeSpread = spreadChild != null ? spreadChild.GetComponent<ParticleSystem>() : null;
                    if ( shapeSpread )
                    {
                        var shape = shapeSpread.shape;
                        if ( shape.enabled )
                        {
                            var particleShape = shapeSpread.shape;
                            // Example: SpreadAngle 30 on a flamethrower gives 30 × 0.2 + 2 = 8
                            // degrees. The shape module is a handle into the particle system, so
                            // setting angle on this copy changes the system.
                            particleShape.angle = owner_as_char.CharacterLevelStat.SpreadAngle*0.2f + angleIncrease;
                        }
                    }

                    particle.Play( );
                    // With a main duration of 1 second, a flamethrower flash lives 3.5 seconds and
                    // any other flash 1.5.
                    Destroy( particle.gameObject, particle.main.duration+0.5f + angleIncrease );
#endregion
                }
            }
            else
                WeaponModule.WeaponManager.instance.ShowMuzzleFlash( muzzleFlashPoint.position, muzzleFlashPoint.rotation, muzzleFlashPoint.forward, muzzleFlashParticle );

            // The tracer aims one unit above the target's pivot; without a target it follows the
            // muzzle's rotation.
            var tracerRot = target == null ? muzzleFlashPoint.rotation : Quaternion.LookRotation( ( target.position + Vector3.up - muzzleFlashPoint.position ).normalized, Vector3.up );

            if( ammoPrefab == null )
            {
                // Tracers are spawned only when no ammoPrefab is set.
                WeaponModule.WeaponManager.instance.SpawnTracerParticle( muzzleFlashPoint.position, tracerRot, TracerParticleIndex, intensity );
            }
        }
    }
}
