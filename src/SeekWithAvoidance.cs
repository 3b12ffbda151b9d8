/*
 * A Behavior Designer movement task that drives a NavMeshAgent toward a shared target object, or
 * else toward a fixed shared position. OnStart clears any old path, seeds velocity and sets the
 * turret turn rate. Each OnUpdate fails during the match result sequence and succeeds once the
 * character is within arriveDistance or in cover. Otherwise it seeks again, turns the turret
 * toward the hull's facing and turns the body toward the agent's velocity. GetTargetPosition
 * adjusts the goal for radii, attack range, melee navmesh snapping and vehicle size, and
 * SeekTarget blends steering forces into the next destination.
 */
using System;
using UnityEngine;
using CharacterModule;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.Movement;
using BehaviorDesigner.Runtime.Tasks.BrameVan;
using UnityEngine.AI;

[TaskCategory("NG")]
[TaskDescription("Seek towards target with avoidance")]
[TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}SeekIcon.png")]

public class SeekWithAvoidance : NGMovement
{
    public SharedFloat aimingTime = (SharedFloat)0.5f;
    public SharedBool canOverlap = (SharedBool)true;
    public SharedFloat overlapAmount = (SharedFloat)0f;
    public SharedGameObject targetGameObject, turretGameObject;
    public SharedVector3 targetPosition;

    private float _turretRotationSpeed;
    private float overlappingTime;
    private float stoppedTime;

	/// <summary>
	/// Holds -1 until NoMansLandOwnerHasChanged first records a real owner team.
	/// </summary>
	private int _noMansLandKnownOwnerTeam = -1;

    public SeekWithAvoidance()
    {
		aimingTime = (SharedFloat)0.5f;
		canOverlap = (SharedBool)true;
		overlapAmount = (SharedFloat)0f;
		velocity = (SharedVector3)UnityEngine.Vector3.zero;
		_noMansLandKnownOwnerTeam = -1;
	}

    public override void OnStart()
    {
        base.OnStart();
        UnityEngine.Vector3 seekVelocity = default(UnityEngine.Vector3);
        // Velocity is seeded only while the agent is enabled; an old path is cleared first, so the
        // first seek starts from a fresh destination.
        if (navMeshAgent.enabled)
        {
            seekVelocity = UnityEngine.Vector3.zero;
            if (navMeshAgent.hasPath)
            {
                navMeshAgent.ResetPath();
            }
            seekVelocity = SeekTarget();
            velocity.Value = seekVelocity;
        }
        // Turns aiming time into a Slerp rate: 0.5 gives 2 per second, and values under 0.05 are
        // clamped so the rate never exceeds 20.
        _turretRotationSpeed = 1f / Mathf.Max(0.05f, aimingTime.Value);
    }

    public override TaskStatus OnUpdate()
    {
        base.OnUpdate();
        if (MatchManager.instance != null && MatchManager.instance.resultSequence) {
            return TaskStatus.Failure;
        }
        // Overlap is tested only when overlapping is disallowed; overlappingTime builds up while
        // overlap continues and resets to zero once it stops.
        bool isOverlapping = !canOverlap.Value ? NGMovement.IsOverlapping(ownCharacter, overlapAmount.Value) : false;
        if (isOverlapping)
        {
            overlappingTime += Time.deltaTime;
        }
        else
        {
            overlappingTime = 0f;
        } 
        UnityEngine.Vector3 velo = navMeshAgent.velocity;
        // stoppedTime builds up only while the agent's speed stays at or below 0.02.
        if (velo.magnitude > 0.02f)
        {
            stoppedTime = 0f;
        }
        else
        {
            stoppedTime += Time.deltaTime;
        }

        // Reaching the target, or being in cover, ends the task with Success; the spawn waypoint
        // flag is set once, and any pending rally is consumed.
        if (HasArrivedAtTarget() || ownCharacter.IsInCover)
        {

            if (!ownCharacter.SquadSpawnWaypointReached)
            {
                ownCharacter.NetworkSquadSpawnWaypointReached = true;
            }

            if (ownCharacter.IsRallying)
            {
                ArrivedAtRallyPoint();
            }

            return TaskStatus.Success;
        }
        if (turretGameObject.Value != null)
        {
            RotateTurretForward();
        }

        velocity.Value = SeekTarget();

        // The body turns only when the agent moves faster than 0.1, because LookRotation needs a
        // non-zero direction.
        if (navMeshAgent.velocity.magnitude > 0.1f)
        {
            UnityEngine.Vector3 normalizedVelocity = navMeshAgent.velocity;
            normalizedVelocity.y = 0f;
            var targetRotation = UnityEngine.Quaternion.LookRotation(normalizedVelocity.normalized, UnityEngine.Vector3.up);
            float turningRate = ownCharacter.RotationSpeed;
            float minTurnSpeed = 0f;
            // The cap on turn speed grows with the angle still to turn: a 90 degree gap gives 0.5,
            // which allows half of RotationSpeed. The yaw speed rises by RotationAccelerationSpeed
            // per second up to that cap, and is used as degrees per second.
            float turningProportion = Mathf.Abs(Vector3.Angle(transform.forward, normalizedVelocity.normalized)) / 180f;
            float currentTurningForce = Mathf.Lerp(minTurnSpeed, turningRate, turningProportion);

            _currentYvel += ownCharacter.RotationAccelerationSpeed * UnityEngine.Time.deltaTime;
            _currentYvel = Mathf.Min(_currentYvel, currentTurningForce);
            transform.rotation = UnityEngine.Quaternion.RotateTowards(transform.rotation, targetRotation, Time.deltaTime * _currentYvel);
        }
        else
        {
            // Below the speed threshold, the built-up turn speed is reset, so the next turn starts
            // slow again.
            ResetRotationSpeed();
        }
        return TaskStatus.Running;
    }

	private void RotateTurretForward()
	{
        UnityEngine.Quaternion to = UnityEngine.Quaternion.LookRotation(transform.forward, UnityEngine.Vector3.up);
        UnityEngine.Transform turretTransform = turretGameObject.Value.transform;
		// With a rate of 2 and a 0.02 second frame, the turret covers 4% of the remaining angle.
		turretTransform.rotation = UnityEngine.Quaternion.Slerp(turretTransform.rotation, to, (float)_turretRotationSpeed * UnityEngine.Time.deltaTime);
	}

	private bool HasArrivedAtTarget()
	{
		UnityEngine.Vector3 targetPosition = GetTargetPosition();
		float distance = ToolKit.Distance2D(transform.position, targetPosition);
		// Arrival compares ToolKit.Distance2D against arriveDistance.
		return distance <= arriveDistance.Value;
	}

    private void ArrivedAtRallyPoint()
    {
        if (ownCharacter == null)
        {
            return;
        }

        Squad squad = ownCharacter.squad;

        if (squad == null)
        {
            return;
        }

        squad.ConsumeRally();
    }

	/// <summary>
	/// Goliath squads, assassination missions, rallying squads and rushing squads never interrupt;
	/// otherwise an interrupt occurs whenever the no man's land owner has changed.
	/// </summary>
	private bool ShouldInterruptSeek()
	{
		if (ownCharacter.squadType == CharacterModule.CharacterManager.SquadTypes.CARD_GOLIATH)
		{
			return false;
		}
		if (MatchManager.IsAssassinationMission)
		{
			return false;
		}
		if (ownCharacter.IsRallying || ownCharacter.IsRushing)
		{
			return false;
		}

        bool targetSeekInterrupt = false;
		targetSeekInterrupt = NoMansLandOwnerHasChanged();

        return targetSeekInterrupt;

    }

    private bool NoMansLandOwnerHasChanged()
	{
		int nmlOwnerTeam = MatchManager.instance.NMLOwnerTeam;
		// Records the new owner on each change, so a single change reports true once and then
		// false until the owner changes again.
		if (_noMansLandKnownOwnerTeam == nmlOwnerTeam)
		{
			return false;
		}
		_noMansLandKnownOwnerTeam = nmlOwnerTeam;
		return true;
	}

	public override void OnReset()
	{
		base.OnReset();
		targetGameObject = null;
		// Assigns a new shared variable holding zero.
		targetPosition = Vector3.zero;
		overlappingTime = 0f;
		stoppedTime = 0f;
	}

	private UnityEngine.Vector3 GetTargetPosition()
	{
		UnityEngine.Vector3 seekPosition = targetPosition.Value;

        // A target object overrides targetPosition; without one, the fixed position is used
        // unchanged.
        if (targetGameObject.Value != null)
		{
			NGNetworkBehaviour networkBehaviour = targetGameObject.Value.GetComponent<NGNetworkBehaviour>();
			if (networkBehaviour != null)
			{
				bool tooClose = false;
				// A MinimumRange of zero or less turns off the too-close check.
				if (ownCharacter.CharacterLevelStat != null && ownCharacter.CharacterLevelStat.MinimumRange > 0f)
				{
					float distance = Vector3.Distance(ownCharacter.cachedTransform.position, targetGameObject.Value.transform.position);
					if (distance < ownCharacter.CharacterLevelStat.MinimumRange)
					{
						tooClose = true;
					}
				}

				IHealth health = networkBehaviour as IHealth;
				// A live target that is not too close is approached to touching distance. A dead,
				// non-IHealth or too-close target is cleared, so this frame falls back to
				// targetPosition and later frames stop chasing it.
				if (health != null && health.isAlive && !tooClose)
				{
					seekPosition = GetClosestPositionRelativeToTarget(targetGameObject.Value);
				}
				else
				{
					targetGameObject.Value = null;
				}
			}
			else
			{
				// Objects without an NGNetworkBehaviour are approached to a standoff distance
				// instead.
				seekPosition = GetArriveDistancePosition(targetGameObject.Value);
			}
		}
		UnityEngine.AI.NavMeshHit navMeshHit;
		// Melee units snap the goal to the nearest navmesh point within arriveDistance, across all
		// areas (mask -1); if no point is found, the goal stays as it was.
		if (ownCharacter.IsMelee && UnityEngine.AI.NavMesh.SamplePosition(seekPosition, out navMeshHit, arriveDistance.Value, -1))
		{
			seekPosition = navMeshHit.position;
		}
		if (ownCharacter.IsVehicle)
		{
			seekPosition = GetVehicleArriveDistancePosition(seekPosition);
		}
		return seekPosition;
	}

	private UnityEngine.Vector3 GetVehicleArriveDistancePosition(UnityEngine.Vector3 position)
	{
		// Backs the goal off toward the vehicle by half its collider's z extent plus one: an
		// extent of 2 stops it 2 units short.
		UnityEngine.Vector3 awayFromTarget = (ownCharacter.cachedTransform.position - position).normalized;
        UnityEngine.BoxCollider boxCollider = ownCharacter.GetComponent<UnityEngine.BoxCollider>();
		if (boxCollider == null)
		{
			return position;
		}
		float stopDistance = boxCollider.bounds.extents.z / 2f + 1f;
		return position + awayFromTarget * stopDistance;
	}

	private UnityEngine.Vector3 GetArriveDistancePosition(GameObject obj)
	{
		float rangeShortfall = 0f;
		UnityEngine.Vector3 position = obj.transform.position;
		// The goal sits arriveDistance from the object along the line toward the character, pulled
		// in to attack range if that is shorter. With arriveDistance 5 and range 3, the shortfall
		// is 2 and the goal is 3 units out.
		UnityEngine.Vector3 awayFromTarget = (ownCharacter.cachedTransform.position - position).normalized;
		if (ownCharacter != null && ownCharacter.shootAI != null)
		{
			float attackRange = ownCharacter.shootAI.AttackRange;
			if (attackRange < arriveDistance.Value)
			{
				rangeShortfall = arriveDistance.Value - attackRange;
			}
		}
		position += awayFromTarget * (arriveDistance.Value - rangeShortfall);
		return position;
	}

	private UnityEngine.Vector3 GetClosestPositionRelativeToTarget(GameObject obj)
	{
		UnityEngine.Vector3 position = obj.transform.position;
		UnityEngine.Vector3 awayFromTarget = (ownCharacter.cachedTransform.position - position).normalized;
		float targetRadius = GetObjectRadius(obj);
		float ownRadius = GetObjectRadius(ownCharacter.gameObject);
		// Places the goal where the two radii just meet: radii of 0.5 and 0.5 put it 1 unit from
		// the target's centre.
		float touchDistance = targetRadius + ownRadius;
		position += awayFromTarget * touchDistance;
		return position;
	}

	private float GetObjectRadius(GameObject obj)
	{
		float radius = 0f;
		UnityEngine.Collider objectCollider = obj.GetComponent<UnityEngine.Collider>();
		// Uses the capsule radius if there is a capsule collider, otherwise the NavMeshAgent
		// radius, otherwise 0.
		if (objectCollider is CapsuleCollider)
		{
			CapsuleCollider capsuleCollider = objectCollider as CapsuleCollider;
			radius = capsuleCollider.radius;
		}
		else
		{
			UnityEngine.AI.NavMeshAgent agent = obj.GetComponent<NavMeshAgent>();
			if (agent != null)
			{
				radius = agent.radius;
			}
		}
		return radius;
	}

	protected virtual UnityEngine.Vector3 SeekTarget()
	{
		UnityEngine.Vector3 targetPosition = GetTargetPosition();
		UnityEngine.Vector3 seekForce = Seek(targetPosition);
		UnityEngine.Vector3 separation = CalculateSeparation();
		UnityEngine.Vector3 steerForce = Steer(targetPosition);
		// Seek and steer together are capped at speed, while separation is applied without a cap.
		// The total acceleration is added to the agent's velocity and capped again. The
		// destination is placed one velocity length ahead. The forces are then cleared, so the
		// next frame starts from zero.
		UnityEngine.Vector3 force = (seekForce + steerForce).Limit(speed.Value);
		ApplyForce(force);
		ApplyForce(separation);
		UnityEngine.Vector3 newVelocity = navMeshAgent.velocity;
		newVelocity += acceleration;
		newVelocity = newVelocity.Limit(speed.Value);
		SetDestination(transform.position + newVelocity);
		ResetForce();
		return newVelocity;
	}

	private UnityEngine.Vector3 FindNoMansLandTargetPosition(UnityEngine.Vector3 oldTargetPosition)
	{
		float maxDistance = 100f;
		// Because maxDistance stays 100, each living enemy in no man's land within 100 units
		// overwrites the result, so the last one in list order is returned. If none qualifies, the
		// input position comes back unchanged.
		for (int i = 0; i < Character.allInstances.Count; i++)
		{
			Character character = Character.allInstances[i];
			if (character != null && character.team != ownCharacter.team && character.isAlive)
			{
				if (!character.IsInsideNML)
				{
					continue;
				}
				if (UnityEngine.Vector3.Distance(ownCharacter.cachedTransform.position, character.cachedTransform.position) < maxDistance)
				{
					oldTargetPosition = character.cachedTransform.position;
				}
			}
		}
		return oldTargetPosition;
	}
}
