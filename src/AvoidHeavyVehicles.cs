using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.BrameVan;

[TaskIcon("Assets/Behavior Designer Movement/Editor/Icons/{SkinColor}Action.png")]
[TaskCategory("NG")]
[TaskDescription("Avoid heavy vehicles that are bound to drive over this unit.")]
public class AvoidHeavyVehicles : NGMovement
{
    /// <summary>
    /// The default of -4 is passed into the intersection test as the overlap value.
    /// </summary>
    public SharedFloat overlapAmount;       // negative is outside range, 0 is exactly on range, positive is inside range

    private Character _characterToAvoid;

    public AvoidHeavyVehicles()
    {
        velocity = Vector3.zero;
        overlapAmount = -4.0f;
    }

    // All of the decision logic goes in OnUpdate
    public override TaskStatus OnUpdate()
    {
        base.OnUpdate();

        // Avoidance stops while the match result sequence is playing.
        if (MatchManager.instance != null && MatchManager.instance.resultSequence) {
            return TaskStatus.Failure;
        }

        // there is no heavy vehicle to avoid
        if (!AvoidTarget()) {
            velocity.Value = Vector3.zero;
            return TaskStatus.Success;
        }

        Vector3 boatPosition = ownCharacter.cachedTransform.position - currentTarget;
        Vector3 direction = boatPosition - _characterToAvoid.transform.position;
        direction = direction.normalized;

        // The dot product mixes a unit vector with an unnormalized one; Acos returns NaN outside
        // [-1, 1], and a NaN angle fails every comparison, so it snaps to 90 or -90 depending on
        // the z branch.
        float dot_product = Vector3.Dot(direction, boatPosition);
        float angle_rad = Mathf.Acos(dot_product);
        float angle_deg = angle_rad * Mathf.Rad2Deg;

        float snapAngle;
        // Acos never returns more than 180 degrees, so the comparison against 180 only changes
        // outcome for a NaN angle.
        if (boatPosition.z > 0f) {
            snapAngle = angle_deg > 180f ? -90 : 90;
        } else {
            snapAngle = angle_deg < 180f ? -90 : 90;
        }

        var avoidDirection = SnapTo(boatPosition, snapAngle);
        avoidDirection.Normalize();
        
        velocity.Value = avoidDirection * speed.Value;
        // rotate towards the movement direction
        if (navMeshAgent.velocity.magnitude > 0.1f) {
            var targetRotation = navMeshAgent.velocity;
            targetRotation.y = 0;
            Quaternion rotation = Quaternion.LookRotation(targetRotation.normalized, Vector3.up);

            // angle at which we want to run the exponential function to calculate the current Rotation Speed
            float speedStep = ownCharacter.RotationSpeed;

            // set the minimum to zero
            float minRotationValue = 0;

            // the max rotation value shouldn't necessarily be the full RotationSpeed
            float maxRotationValue = Mathf.Abs(Vector3.Angle(transform.forward, targetRotation.normalized)) / 180;

            // lerp the rotation to the current angle we want to calculate the rotation step with [0, 1]
            float currentAngle = Mathf.Lerp(minRotationValue, speedStep, maxRotationValue);

            // accumulate the rotation speed with respect to the RotationAcceleration
            _currentYvel += ownCharacter.RotationAccelerationSpeed * Time.deltaTime;

            // clamp the rotation speed by the currentAngle on the exponential curve
            _currentYvel = Mathf.Min(_currentYvel, currentAngle);

            // invoke the rotation in Update() while granting the accelerationStep
            transform.rotation = Quaternion.RotateTowards(transform.rotation, rotation, Time.deltaTime * _currentYvel);

        } else {
            ResetRotationSpeed();
        }

        return TaskStatus.Running;
    }
     
    /// <summary>
    /// The vector is rotated around the axis between up and itself so its angle from up becomes a
    /// multiple of snapAngle, keeping its length. Within half a snap of straight up or down it
    /// returns pure up or down.
    /// </summary>
    Vector3 SnapTo(Vector3 v3, float snapAngle)
    {
        float angle = Vector3.Angle(v3, Vector3.up);
        if(angle < snapAngle / 2f) // Default Snap is 90 degrees, so half is 45
            return Vector3.up * v3.magnitude;
        if(angle > 180f - snapAngle / 2f)
            return Vector3.down * v3.magnitude;

        float t = Mathf.Round(angle / snapAngle);
        float deltaAngle = (t * snapAngle) - angle;

        Vector3 axis = Vector3.Cross(Vector3.up, v3);
        Quaternion q = Quaternion.AngleAxis(deltaAngle, axis);
        return q * v3;
    }

    public override void OnReset()
    {
        base.OnReset();
        _characterToAvoid = null;
    }

    // Avoid target
    protected bool AvoidTarget()
    {
        // go through all characters
        for (int i = 0; i < Character.allInstances.Count; i++) {
            // get next
            Character other = Character.allInstances[i];

            // skip self
            if (other == ownCharacter) {
                continue;
            }

            if (!other.isAlive) {
                continue;
            }

            if (ShouldNotAvoid(other)) {
                continue;
            }

            // only same nav mesh areas
            if (other.navAgent.areaMask != ownCharacter.navAgent.areaMask) {
                continue;
            }

            bool intersectsWith = ownCharacter.Intersects(other, overlapAmount.Value);

            // only avoid units that overlap with this one
            if (!intersectsWith) {
                continue;
            }

            _characterToAvoid = other;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Only Goliaths of the same team and tanks of either team are avoided; everything else is
    /// skipped.
    /// </summary>
    private bool ShouldNotAvoid(Character character)
    {
        // The Goliath check reads the squad's type, while the tank check reads the character's own
        // squadType.
        bool isGoliath = character.squad.Type == CharacterModule.CharacterManager.SquadTypes.CARD_GOLIATH;
        bool isTank = false;
        if (character.squadType == CharacterModule.CharacterManager.SquadTypes.CARD_LIGHT_TANK 
            || character.squadType == CharacterModule.CharacterManager.SquadTypes.CARD_MEDIUM_TANK
            || character.squadType == CharacterModule.CharacterManager.SquadTypes.CARD_HEAVY_TANK)
        {
            isTank = true;
        }

        if (!isGoliath && !isTank) {
            return true;
        }


        // this behaviour sounds counterintuitive at first, but returns false whenever a unit is its allied heavy armour so that it doesn't avoid it
        if (isGoliath && character.team == ownCharacter.team)
        {
            return false;
        }

        if (isTank) {
            return false;
        }

        return true;
    }
}
