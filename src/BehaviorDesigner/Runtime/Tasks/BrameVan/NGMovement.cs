/*
 * Base for navmesh movement tasks that adds steering helpers to Movement.NavMeshMovement. OnUpdate
 * copies the shared speeds to the agent, SetDestination snaps goals onto the navmesh, and
 * HasArrived falls back to the last Seek target when the agent has no path. Steer, Seek and
 * CalculateSeparation store their latest results in fields, and ApplyForce accumulates into
 * acceleration until ResetForce or OnReset clears it. Steer should run before Seek in a frame,
 * because Seek adds the stored currentSteer.
 */
using UnityEngine;
using UnityEngine.AI;

namespace BehaviorDesigner.Runtime.Tasks.BrameVan
{
    public abstract class NGMovement : Movement.NavMeshMovement
    {
        public SharedFloat seekWeight = 1f;
        public SharedFloat steerWeight = 5f;
        [Tooltip("The distance that the agents should be separated")]
        public SharedFloat separationDistance = 2f;
        public SharedFloat separationWeight = 1f;
        [Tooltip("Field of View to search for characters to calculate separation")]
        public SharedFloat separationFOV = 180f;
        public SharedVector3 velocity;

        protected Character ownCharacter;

        protected LayerMask _obstacleLayerMask;

        protected float _currentYvel;

        protected float smoothTime;
        protected float smoothElapsed;
        protected bool smoothSteering;
        /// <summary>
        /// currentTarget is read by HasArrived when the agent has no path, so Seek must have set
        /// it.
        /// </summary>
        protected Vector3 currentTarget, currentSeek, currentSeparation, currentSteer, latestSteeringDirection, acceleration;

        protected NGMovement()
        {
            // SeekTarger properties
            currentTarget = Vector3.zero;
            currentSeek = Vector3.zero;
            currentSeparation = Vector3.zero;
            currentSteer = Vector3.zero;

            // Flock properties
            smoothTime = 1f;
            latestSteeringDirection = Vector3.zero;
            acceleration = Vector3.zero;
        }

        public override void OnAwake()
        {
            base.OnAwake();

            ownCharacter = gameObject.GetComponent<Character>();
            _obstacleLayerMask = LayerMask.GetMask("Obstacle");
        }

        public override TaskStatus OnUpdate()
        {
            // Pushing the shared values every tick lets edits to speed take effect while the agent
            // is moving.
            navMeshAgent.speed = speed.Value;
            navMeshAgent.angularSpeed = angularSpeed.Value;

            return base.OnUpdate();
        }

        public void ResetRotationSpeed()
        {
            _currentYvel = 0;
        }

        protected override bool SetDestination(Vector3 destination)
        {
            if (ownCharacter == null) return false;
            if (!ownCharacter.isAlive) return false;
            if (!navMeshAgent.enabled) return false;

            // Unity only allows Resume on an agent placed on a navmesh and logs an error
            // otherwise.
            if (navMeshAgent.isOnNavMesh)
            {
                navMeshAgent.Resume();
            }

            NavMeshHit navMeshHit;
            // Snaps the goal to the nearest point in the agent's areas within 15 units. If nothing
            // is found, the raw destination is passed on unchanged.
            if (NavMesh.SamplePosition(destination, out navMeshHit, 15f, navMeshAgent.areaMask))
            {
                destination = navMeshHit.position;
            }

            // The short-circuit keeps SetDestination from being called off the mesh; false tells
            // the caller no path was requested.
            return navMeshAgent.isOnNavMesh && navMeshAgent.SetDestination(destination);
        }

        protected override bool HasArrived()
        {
            var remainingDistance = float.PositiveInfinity;
            // While a path is still being calculated the distance is infinite, so arrival is never
            // reported from stale data.
            if (navMeshAgent.pathPending)
            {
                remainingDistance = float.PositiveInfinity;
            }
            else if (navMeshAgent.hasPath)
            {
                remainingDistance = navMeshAgent.remainingDistance;
            }
            else
            {
                remainingDistance = ToolKit.Distance2D(transform.position, currentTarget);
            }

            return remainingDistance <= arriveDistance.Value;
        }

        /// <summary>
        /// Returns true on the first living character other than ownCharacter whose agent has the
        /// same area mask and for which Intersects with allowedAmount is true. ownCharacter must
        /// have a navAgent.
        /// </summary>
        public static bool IsOverlapping(Character ownCharacter, float allowedAmount = 0f)
        {
            for (int i = 0; i < Character.allInstances.Count; i++)
            {
                Character character = Character.allInstances[i];

                if (character == ownCharacter) continue;
                if (!character.isAlive) continue;
                if (character.navAgent == null) continue;
                if (character.navAgent.areaMask != ownCharacter.navAgent.areaMask) continue;
                bool intersects = ownCharacter.Intersects(character, allowedAmount);
                if (intersects)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Combines repulsion from nearby characters and the closest navmesh edge into one force.
        /// The force is averaged, turned mostly away from them, bounded through Limit by speed,
        /// scaled by separationWeight, and also stored in currentSeparation.
        /// </summary>
        protected virtual Vector3 CalculateSeparation()
        {
            if (!ownCharacter) return Vector3.zero;

            var halfFov = separationFOV.Value * 0.5f;
            Vector3 seperationForce = Vector3.zero;

            var count = 0;
            var forwardVect = transform.forward;

            // The heading is the agent velocity while moving and the transform forward otherwise;
            // the edge test below uses it.
            if (navMeshAgent.velocity.magnitude > 0f)
            {
                forwardVect = navMeshAgent.velocity.normalized;
            }

            CharacterModule.CharacterManager.SquadTypes squadType = ownCharacter.squadType;
            int team = ownCharacter.team;
            int areaMask = ownCharacter.navAgent.areaMask;
            for (int i = 0; i < Character.allInstances.Count; i++)
            {
                Character character = Character.allInstances[i];
                if (character == ownCharacter) continue;

                if (character.navAgent == null) continue;

                // A light, medium or heavy tank separates only from tanks of its own class; other
                // squad types consider every character.
                if ((squadType == CharacterModule.CharacterManager.SquadTypes.CARD_LIGHT_TANK && character.squadType != CharacterModule.CharacterManager.SquadTypes.CARD_LIGHT_TANK) ||
                    (squadType == CharacterModule.CharacterManager.SquadTypes.CARD_MEDIUM_TANK && character.squadType != CharacterModule.CharacterManager.SquadTypes.CARD_MEDIUM_TANK) ||
                    (squadType == CharacterModule.CharacterManager.SquadTypes.CARD_HEAVY_TANK && character.squadType != CharacterModule.CharacterManager.SquadTypes.CARD_HEAVY_TANK)) continue;

                if (!character.isAlive) continue;
                if (character.navAgent.areaMask != areaMask) continue;

                // The tiny floor keeps the division below finite when characters touch.
                var distance = Mathf.Max(0.00001f, ownCharacter.Distance(character));
                Vector3 vecToTargetChar = character.cachedTransform.position - transform.position;
                vecToTargetChar.y = 0;

                bool intersects = ownCharacter.Intersects(character, navMeshAgent.radius * 0.5f);

                // Each neighbour inside separationDistance adds a unit vector away from it divided
                // by the distance. One at 0.5 adds 2 and one at 2 adds 0.5, and the contribution
                // doubles when they intersect within half the agent radius.
                if (distance < separationDistance.Value)
                {
                    var separation = -vecToTargetChar;
                    if (separation.magnitude > 0f)
                    {
                        separation.Normalize();
                        separation /= distance;
                    }

                    if (intersects)
                    {
                        separation *= 2f;
                    }

                    seperationForce += separation;
                    count++;
                }
            }

            if (NavMesh.FindClosestEdge(transform.position, out var hit, navMeshAgent.areaMask))
            {
                var dirToEdge = hit.position - transform.position;
                var dirToEdgeNormalized = dirToEdge.normalized;

                // Edge distance is measured from the agent's rim, and the edge repels only within
                // half the FOV of the heading, so the default 180 covers the forward half.
                var distance = Mathf.Max(0.00001f, hit.distance - navMeshAgent.radius);
                var angle = ToolKit.Angle(dirToEdgeNormalized, forwardVect);

                if (angle < halfFov && distance < separationDistance.Value)
                {
                    var separation = (transform.position - hit.position);
                    separation.y = 0;
                    separation.Normalize();
                    separation /= distance;
                    count++;
                    seperationForce += separation * 2f;
                }
            }

            if (count > 0)
            {
                seperationForce /= count;
            }

            var separationMagnitude = seperationForce.magnitude;

            if (separationMagnitude > 0f)
            {
                seperationForce.Normalize();
                // Slerp turns 95 percent of the way from the heading toward the separation
                // direction, and the original magnitude is restored before the speed bound is
                // applied.
                seperationForce = Vector3.Slerp(forwardVect, seperationForce, 0.95f);
                seperationForce *= separationMagnitude;
                seperationForce = seperationForce.Limit(speed.Value);
            }

            seperationForce *= separationWeight.Value;

            currentSeparation = seperationForce;

            return seperationForce;
        }

        protected void ApplyForce(Vector3 force)
        {
            acceleration += force;
        }

        protected void ResetForce()
        {
            acceleration = Vector3.zero;
        }

        protected Vector3 Seek(Vector3 target)
        {
            // With speed 4, heading (1,0,0) and currentSteer (0,0,1), the vector is (4,0,4) before
            // Limit and seekWeight are applied.
            Vector3 desiredVelocity = target - transform.position;
            desiredVelocity.Normalize();
            desiredVelocity += currentSteer;
            desiredVelocity *= speed.Value;
            desiredVelocity = VectorExtensions.Limit(desiredVelocity, speed.Value);

            desiredVelocity *= seekWeight.Value;

            currentTarget = target;
            currentSeek = desiredVelocity;

            return desiredVelocity;
        }

        protected Vector3 Steer(Vector3 target)
        {
            Vector3 steering = Vector3.zero;
            if (navMeshAgent.hasPath)
            {
                // corners[0] is the path start at the agent, so corners[1] is the next waypoint.
                // The pull toward it is a quarter of speed, and zero without a path or next
                // corner.
                if (navMeshAgent.path.corners.Length > 1)
                {
                    Vector3 nextCorner = navMeshAgent.path.corners[1];
                    steering = nextCorner - transform.position;
                    steering.Normalize();
                    steering *= speed.Value * 0.25f;
                }
            }

            currentSteer = steering;

            return steering;
        }

        /// <summary>
        /// Casts each direction, doubled, along the navmesh from this position and reports the
        /// first blocked ray's hit and index. With no hit it returns false, a default hit and index
        /// 0.
        /// </summary>
        protected bool FoundObstacle(Vector3[] steerDirs, out NavMeshHit hit, out int rayIndex)
        {
            bool foundObstacle = false;
            hit = new NavMeshHit();
            rayIndex = 0;

            for (int i = 0; i < steerDirs.Length; i++)
            {
                var dir = steerDirs[i];
                if (NavMesh.Raycast(transform.position, transform.position + dir * 2f, out var hitInfo, NavMesh.AllAreas))
                {
                    Debug.DrawRay(hitInfo.position, Vector3.up, Color.red, 2f);
                    Debug.DrawRay(hitInfo.position + Vector3.up, hitInfo.normal * 20f, Color.blue, 2f);

                    rayIndex = i;
                    hit = hitInfo;
                    foundObstacle = true;
                    break;
                }
            }

            return foundObstacle;
        }

        protected override void Stop()
        {
            // Unity logs an error if Stop is called on a disabled agent or one that is off the
            // navmesh, which is why the call is guarded.
            UpdateRotation(true);

            if (navMeshAgent.enabled && navMeshAgent.isOnNavMesh)
            {
                navMeshAgent.Stop();
            }
        }

        public override void OnReset()
        {
            base.OnReset();

            ResetForce();
        }

        private bool started;
        public override void OnStart()
        {
            base.OnStart();
            started = true;
        }

        public override void OnEnd()
        {
            started = false;
            base.OnEnd();
        }

        public override void OnDrawGizmos()
        {
            if (!started) return;
        }
    }
}
