/*
 * Spawns a muzzle flash copy at MuzzleFlashPoint each time ShootEvent runs and keeps the latest
 * copy following that point until it is destroyed.
 */
using UnityEngine;
using WeaponModule;

public class PreviewAnimationEvent : MonoBehaviour
{
    [Header("Muzzle Flash")]
    public Transform MuzzleFlashPoint;
    /// <summary>
    /// Passed to WeaponManager.GetMuzzleFlash to pick which flash prefab is copied.
    /// </summary>
    public int MuzzleFlashParticleIndex;
    Transform _muzzleFlashTransform;

    public void ShootEvent()
    {
        if (WeaponManager.instance == null)
            return;

        if (MuzzleFlashPoint == null)
        {
            Debug.LogError("Couldn't find Muzzle Flash Point!");
            return;
        }

        ParticleSystem muzzle = WeaponManager.instance.GetMuzzleFlash(MuzzleFlashParticleIndex);
        if (muzzle == null)
        {
            Debug.LogError("Couldn't find correct Muzzle Flash!");
            return;
        }
        //Show effect

        muzzle = Instantiate(muzzle, MuzzleFlashPoint.position, MuzzleFlashPoint.rotation);
        // If the copy has a "Spread" child whose shape module is enabled, its cone angle is set to
        // 90 degrees.
        Transform spread = muzzle.transform.FindChildByName("Spread");
        _muzzleFlashTransform = muzzle.transform;

        ParticleSystem spreadParticle = spread == null ? null : spread.GetComponent<ParticleSystem>();
        if (spreadParticle)
        {
            ParticleSystem.ShapeModule shape = spreadParticle.shape;
            if (shape.enabled)
            {
                ParticleSystem.ShapeModule shapeParam = spreadParticle.shape;
                shapeParam.angle = 90;
            }
        }
        muzzle.Play();

        // Each copy is destroyed 0.2 seconds after its main duration.
        Destroy(muzzle.gameObject, muzzle.main.duration + 0.2f);
    }

    void Update()
    {
        if (_muzzleFlashTransform != null)
        {
            // Only the most recently spawned flash follows; earlier copies stay where they were
            // created.
            _muzzleFlashTransform.position = MuzzleFlashPoint.position;
        }
    }
}
