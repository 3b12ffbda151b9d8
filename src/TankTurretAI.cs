/*
 * Aims a tank's turret bone around its local z axis. The client with authority derives a wanted
 * angle from ShootAI's target, or wanders randomly without one, and sends it with CmdSync only
 * when it changed; the SyncVar then carries it to other instances. Every instance eases the bone
 * toward the wanted angle with an accelerating, capped rate.
 */
using UnityEngine;
using UnityEngine.Networking;

[RequireComponent(typeof(Character))]
public class TankTurretAI : NGNetworkBehaviour
{
	public Transform turretBone;
	public Character character;

	[System.NonSerialized]
	public float rotationSpeed = 10;
	[System.NonSerialized]
	public float rotationAccelerationSpeed = 1;

	[SyncVar]
	public float wantedTurretRotation;
	[SyncVar]
	public float wantedTurretRotationSpeed;

	private float _currentRotationVelocity;

	[Command(channel = 2)]
	void CmdSync(float rotation)
	{
		wantedTurretRotation = rotation;
	}

	void Update()
	{
		if (!character || !character.isAlive) return;

		if (character.shootAI)
		{
			character.shootAI.rotateTowardsTarget = false;
		}

		if (hasAuthority)
		{
			if(UpdateTurretRotation())
			{
				CmdSync(wantedTurretRotation);
			}
		}

		if (turretBone)
		{
			float currentRotation = turretBone.localRotation.eulerAngles.z;
			float wantedAngle = Mathf.Abs(Mathf.DeltaAngle(currentRotation, wantedTurretRotation));

			float currentRotationSpeed = rotationSpeed;
			float currentAccelerationSpeed = rotationAccelerationSpeed;

			if(character && character.shootAI && character.shootAI.hasTarget)
			{
				CharacterModule.CharacterStat stat = character.CharacterLevelStat;
				if (stat)
				{
					if(stat.AimingTime > 0)
					{
						// The rate grows with the remaining gap: 60° with AimingTime 2 gives 30,
						// and acceleration 1000 lets the velocity reach the cap almost at once.
						currentRotationSpeed = wantedAngle / stat.AimingTime;
					}
					else
					{
						currentRotationSpeed = wantedAngle;
					}

					currentAccelerationSpeed = 1000;
				}
				else
				{
					currentRotationSpeed *= 10;
					currentAccelerationSpeed *= 10;
				}
			}

			_currentRotationVelocity += currentAccelerationSpeed * Time.deltaTime;

			// Capping by wantedAngle slows the final approach: with 0.5° left the rate is at most
			// 0.5, so a 60 fps step covers under 1% of the gap. The value acts as a lerp factor
			// per second, not degrees per second.
			float maximum = Mathf.Min(currentRotationSpeed, wantedAngle);

			if(_currentRotationVelocity > maximum)
			{
				_currentRotationVelocity = maximum;
			}

			float newRotation = Mathf.LerpAngle(currentRotation, wantedTurretRotation, Time.deltaTime * _currentRotationVelocity);
			turretBone.localRotation = Quaternion.Euler(0, 0, newRotation);
		}
	}

	private bool UpdateTurretRotation()
	{
		if (!character || !character.shootAI || !turretBone) return false;

		float oldWantedRotation = wantedTurretRotation;

		if (character.shootAI.hasTarget)
		{
			Vector3 localPos = cachedTransform.InverseTransformPoint(character.shootAI.currentTarget.transform.position);
			// The unsigned 3D angle from forward takes its sign from the side: a target at local
			// (1, 0, 1) yields +45, at (-1, 0, 1) yields -45.
			float sign = Mathf.Sign(localPos.x);
			wantedTurretRotation = Vector3.Angle(Vector3.forward, localPos) * sign;

			// check whether we're locked on target
			float delta = Mathf.Abs(Mathf.DeltaAngle(turretBone.localRotation.eulerAngles.z, wantedTurretRotation));
			if (delta < 5)
			{
				character.shootAI.targetLocked = true;
			}
			else
			{
				character.shootAI.targetLocked = false;
			}
		}
		else
		{
			float delta = Mathf.Abs(Mathf.DeltaAngle(turretBone.localRotation.eulerAngles.z, wantedTurretRotation));
			if (delta < 1)
			{
				// if we don't have any target just rotate around wildly
				const float CHANGE_ANGLE = 70.0f;
				// Rerolls until the angle lies within ±70, and the velocity restarts at zero so
				// each new sweep accelerates from rest.
				do
				{
					wantedTurretRotation = ToolKit.GaussianRandom(0, CHANGE_ANGLE);
				}
				while (Mathf.Abs(wantedTurretRotation) > CHANGE_ANGLE);

				_currentRotationVelocity = 0;
			}

			character.shootAI.targetLocked = false;
		}

		return oldWantedRotation != wantedTurretRotation;
	}
}
