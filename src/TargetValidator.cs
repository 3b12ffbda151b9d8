/*
 * Decides whether a networked unit is an acceptable target for the owner unit given at
 * construction. Each public check runs the same opening chain (not the owner, has health and team,
 * matches the requested TargetType, on the right team) and then a mode-specific test: facing cone,
 * obstacle linecast, visibility and nearest-so-far distance; a spread range and cone around a main
 * direction; a radius around a point; or a plain range. Distances come from ToolKit.Distance2D,
 * shrink for buildings by half their radius, and are adjusted by the default parameter list the
 * constructor builds.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;

public class TargetValidator
{
	/// <summary>
	/// Self checks compare by reference to this owner, and every owner-relative distance and angle
	/// is measured from its cachedTransform.
	/// </summary>
	private readonly NGNetworkBehaviour _ownerBehaviour;
	private readonly IHealth _ownerHealth;
	private readonly ITeam _ownerTeam;
    private readonly bool _ownerIsMelee;

    /// <summary>
    /// Full cone width in degrees; 360 or more turns the cone test off. The constructor replaces
    /// these initial values with its arguments.
    /// </summary>
    private readonly float _fieldOfView = 360f;
    private readonly float _verticalRange = 10f;
    /// <summary>
    /// Starts as all layers, but the constructor narrows it to the Obstacle layer alone, so only
    /// obstacles block sight.
    /// </summary>
    private LayerMask _sightMask = -1;

    /// <summary>
    /// Filled once in the constructor and copied to an array for each distance check; its order is
    /// the order in which the adjustments run.
    /// </summary>
    private readonly List<CalculationParameters> _defaultCalculationParameters = new List<CalculationParameters>();

    public TargetValidator(NGNetworkBehaviour ownerBehaviour, IHealth ownerHealth, ITeam ownerTeam, float fieldOfView, float verticalRange, bool isMelee, bool minRange = false)
	{
		this._ownerBehaviour = ownerBehaviour;
		this._ownerHealth = ownerHealth;
		this._ownerTeam = ownerTeam;
        this._fieldOfView = fieldOfView;
        this._verticalRange = verticalRange;
        this._ownerIsMelee = isMelee;

        // Melee offset is added before minimum distance, so when both apply the minimum-range test
        // sees the distance already reduced by the two radii.
        if (_ownerIsMelee)
            _defaultCalculationParameters.Add(CalculationParameters.CalculateMeleeOffset);
        if (minRange)
            _defaultCalculationParameters.Add(CalculationParameters.MinimumDistance);
        // Shifts 1 by the layer index to build a single-layer mask.
        _sightMask = 1 << LayerMask.NameToLayer("Obstacle");
	}
	
	/// <summary>
	/// Runs only the identity, type and team checks; position, facing and sight play no part, so a
	/// target anywhere can pass.
	/// </summary>
	public bool IsValidTarget(NGNetworkBehaviour targetBehaviour, bool targetIsEnemy, TargetType targetTypeLookedFor)
	{
        IHealth targetHealth;
        ITeam targetTeam;

        // Checks run cheapest first and the first failure returns false; this same prefix opens
        // every public method here.
        if (targetBehaviour == this._ownerBehaviour)
            return false;

        // BehaviourIsNull is true when the target lacks IHealth or ITeam, and such objects are
        // rejected.
        if (BehaviourIsNull(targetBehaviour, out targetHealth, out targetTeam))
            return false;

        if (!IsValidTargetType(targetBehaviour, targetTypeLookedFor))
            return false;
        
        if (!IsValidTeam(targetTeam, targetIsEnemy))
            return false;
        
        return true;
    }

    /// <summary>
    /// Meant for a scan over candidates: the caller passes the best distance found so far and, on
    /// success, gets this target's adjusted distance back to pass with the next candidate. On
    /// failure updatedClosestDistance equals currentClosestDistance. Example: current 12, target at
    /// 8 gives true and 8; a later target at 9 then fails.
    /// </summary>
    public bool IsValidClosestTarget(NGNetworkBehaviour targetBehaviour, bool targetIsEnemy, float currentClosestDistance, TargetType targetTypeLookedFor, out float updatedClosestDistance, bool ignoreSight = false)
    {
        IHealth targetHealth;
        ITeam targetTeam;

        updatedClosestDistance = currentClosestDistance;

        if (targetBehaviour == this._ownerBehaviour)
            return false;

        if (BehaviourIsNull(targetBehaviour, out targetHealth, out targetTeam))
            return false;

        if (!IsValidTargetType(targetBehaviour, targetTypeLookedFor))
            return false;

        if (!IsValidTeam(targetTeam, targetIsEnemy))
            return false;

        // With ignoreSight, both the facing cone and the obstacle and visibility test pass at
        // once, but the distance test still applies.
        if (!IsValidTargetAngle(targetBehaviour, ignoreSight))
			return false;

        // The linecast is the costliest test and runs after the cheap ones, just before distance.
        if (!IsValidVisibleTarget(targetBehaviour, targetTypeLookedFor, ignoreSight))
            return false;

        if (!IsValidClosestDistance(targetBehaviour, currentClosestDistance, out updatedClosestDistance))
            return false;
            
        return true;
    }

    /// <summary>
    /// Checks a secondary target near a main one: it must lie within weaponRange + spreadRange of
    /// the owner and within spreadAngle degrees of directionToMainTarget.
    /// </summary>
    public bool IsValidTargetInSpread(NGNetworkBehaviour targetBehaviour, bool targetIsEnemy, float spreadAngle, float weaponRange, float spreadRange, TargetType targetTypeLookedFor, Vector3 directionToMainTarget, bool ignoreSight = false)
    {
        IHealth targetHealth;
        ITeam targetTeam;

        if (targetBehaviour == this._ownerBehaviour)
            return false;

        if (BehaviourIsNull(targetBehaviour, out targetHealth, out targetTeam))
            return false;

        if (!IsValidTargetType(targetBehaviour, targetTypeLookedFor))
            return false;

        if (!IsValidTeam(targetTeam, targetIsEnemy))
            return false;

        // Example: weaponRange 8 and spreadRange 2 accept targets up to 10 away after adjustments;
        // with minRange set at construction, close targets below the owner's minimum range still
        // fail.
        if(!IsValidSpreadDistance(targetBehaviour, weaponRange, spreadRange))
            return false;

        if (!IsValidSpreadTargetAngle(targetBehaviour, spreadAngle, directionToMainTarget))
            return false;

        return true;
    }

    /// <summary>
    /// Distance here is from relativeToPosition, not from the owner, and the empty parameter array
    /// means no melee offset or minimum range is applied; allowSelf lets the owner itself through
    /// the self check.
    /// </summary>
    public bool IsValidTargetInRadius(NGNetworkBehaviour targetBehaviour, Vector3 relativeToPosition, bool targetIsEnemy, bool allowSelf, float radius, TargetType targetTypeLookedFor)
    {
        IHealth targetHealth;
        ITeam targetTeam;

        if (!allowSelf && targetBehaviour == this._ownerBehaviour)
            return false;

        if (BehaviourIsNull(targetBehaviour, out targetHealth, out targetTeam))
            return false;

        if (!IsValidTargetType(targetBehaviour, targetTypeLookedFor))
            return false;

        if (!IsValidTeam(targetTeam, targetIsEnemy))
            return false;

        if (!IsValidDistance(targetBehaviour, relativeToPosition, radius, new CalculationParameters[0]))
            return false;

        return true;
    }

    /// <summary>
    /// Uses the owner-relative overload with the default parameters; that overload acts only on
    /// MinimumDistance, so the melee offset never shortens the distance here.
    /// </summary>
    public bool IsValidTargetInDistance(NGNetworkBehaviour targetBehaviour, bool targetIsEnemy, bool allowSelf, float distance, TargetType targetTypeLookedFor)
    {
        IHealth targetHealth;
        ITeam targetTeam;

        if (!allowSelf && targetBehaviour == this._ownerBehaviour)
            return false;

        if (BehaviourIsNull(targetBehaviour, out targetHealth, out targetTeam))
            return false;

        if (!IsValidTargetType(targetBehaviour, targetTypeLookedFor))
            return false;

        if (!IsValidTeam(targetTeam, targetIsEnemy))
            return false;

        if (!IsValidDistance(targetBehaviour, distance, _defaultCalculationParameters.ToArray()))
            return false;

        return true;
    }

    /// <summary>
    /// Passes whenever fieldOfView is 360 or more; otherwise the target must lie within half the
    /// field of view of the owner's forward. Example: fieldOfView 120 accepts up to 60 degrees
    /// either side.
    /// </summary>
    private bool IsValidTargetAngle(NGNetworkBehaviour targetBehaviour, bool ignoreSight)
	{
        if (targetBehaviour == null)
			return false;

        if (ignoreSight)
            return true;

        Vector3 targetPos = targetBehaviour.cachedTransform.position;
		Vector3 direction = targetPos - this._ownerBehaviour.cachedTransform.position;
		direction.Normalize();

        if (Mathf.Abs(direction.y) > _verticalRange)
            return false;

        float angle = Vector3.Angle(direction, _ownerBehaviour.cachedTransform.forward);

        if (this._fieldOfView < 360f && angle > _fieldOfView * 0.5f){
			return false;
        }
		return true;
	}

    private bool IsValidSpreadTargetAngle(NGNetworkBehaviour targetBehaviour, float spreadAngle, Vector3 directionToMainTarget)
    {
        if (targetBehaviour == null)
            return false;

        // The vertical check reads the raw world-space offset before normalizing, so
        // _verticalRange acts in world units in this method.
        Vector3 direction = targetBehaviour.cachedTransform.position - _ownerBehaviour.cachedTransform.position;

        if (Mathf.Abs(direction.y) > _verticalRange)
            return false;

        direction.Normalize();
        var angle = Mathf.Abs(Vector3.Angle(directionToMainTarget, direction));

		// spreadAngle is compared with the full angle, not halved: 30 accepts targets up to 30
		// degrees either side of the main direction.
		if (angle > spreadAngle)
			return false;

		return true;
	}

	/// <summary>
	/// currentClosestDistance serves as the maximum allowed, so a target must be no farther than
	/// the best so far; an equal distance passes.
	/// </summary>
	private bool IsValidClosestDistance(NGNetworkBehaviour targetBehaviour, float currentClosestDistance, out float updatedClosestDistance)
    {
        updatedClosestDistance = currentClosestDistance;

        return IsValidDistance(targetBehaviour, currentClosestDistance, out updatedClosestDistance, _defaultCalculationParameters.ToArray());
    }

    /// <summary>
    /// The allowed range is the sum of both ranges, measured from the owner.
    /// </summary>
    private bool IsValidSpreadDistance(NGNetworkBehaviour targetBehaviour, float validWeaponRange, float validSpreadRange)
    {
        return IsValidDistance(targetBehaviour, validWeaponRange + validSpreadRange, _defaultCalculationParameters.ToArray());
    }

    /// <summary>
    /// Owner-relative distance with buildings reduced by half their radius and clamped at zero: a
    /// building 5 away with radius 4 counts as 3. Only MinimumDistance is handled; a character
    /// owner reads CharacterLevelStat, a building owner BuildingStats. A distance equal to either
    /// limit passes.
    /// </summary>
    private bool IsValidDistance(NGNetworkBehaviour targetBehaviour, float validDistance, params CalculationParameters[] parameters)
    {
        if (targetBehaviour == null)
            return false;

        float distance = ToolKit.Distance2D(targetBehaviour.cachedTransform.position, _ownerBehaviour.cachedTransform.position);
        Building building = targetBehaviour as Building;
        if (building != null)
            distance = Mathf.Max(0, distance - (TargetValidator.GetObjectRadius(building.gameObject) / 2));

        Character ownerCharacter = _ownerBehaviour as Character;
        Building ownerBuilding = _ownerBehaviour as Building;

        for (int i = 0; i < parameters.Length; ++i)
        {
            switch (parameters[i])
            {
                case CalculationParameters.MinimumDistance:
                    {
                        if (ownerCharacter)
                        {
                            if (distance < ownerCharacter.CharacterLevelStat.MinimumRange)
                                return false;
                        }
                        else if (ownerBuilding && distance < ownerBuilding.BuildingStats.MinimumRange)
                            return false;
                        break;
                    }
            }
        }

        if (distance > validDistance)
            return false;

        return true;
    }

    /// <summary>
    /// Same measurement from an arbitrary point; the minimum range still comes from the owner's
    /// CharacterLevelStat and is skipped for non-character owners or a missing stat.
    /// </summary>
    private bool IsValidDistance(NGNetworkBehaviour targetBehaviour, Vector3 relativeToPosition, float validDistance, params CalculationParameters[] parameters)
    {
        if (targetBehaviour == null)
            return false;

        float distance = ToolKit.Distance2D(targetBehaviour.cachedTransform.position, relativeToPosition);
        Building building = targetBehaviour as Building;
        if (building != null)
            distance = Mathf.Max(0, distance - (TargetValidator.GetObjectRadius(building.gameObject) / 2));

        float minRange = 0;
        Character ownerCharacter = _ownerBehaviour as Character;
        if (ownerCharacter != null && ownerCharacter.CharacterLevelStat != null)
            minRange = ownerCharacter.CharacterLevelStat.MinimumRange;

        for (int i = 0; i < parameters.Length; ++i)
        {
            switch (parameters[i])
            {
                case CalculationParameters.MinimumDistance:
                    {
                        if (ownerCharacter == null || ownerCharacter.CharacterLevelStat == null)
                            break;

                        if (distance < ownerCharacter.CharacterLevelStat.MinimumRange)
                            return false;
                        break;
                    }
            }
        }

        if (distance > validDistance)
            return false;

        return true;
    }

    /// <summary>
    /// Variant that reports the adjusted distance: it handles melee offset as well as minimum
    /// range, in parameter-list order, and writes the distance out only on success. Example: raw 6,
    /// target radius 1 and owner radius 0.5 with melee offset give 4.5.
    /// </summary>
    private bool IsValidDistance(NGNetworkBehaviour targetBehaviour, float validDistance, out float updatedValidDistance, params CalculationParameters[] parameters)
    {
        updatedValidDistance = validDistance;

        if (targetBehaviour == null)
            return false;

        float distance = ToolKit.Distance2D(targetBehaviour.cachedTransform.position, _ownerBehaviour.cachedTransform.position);
        Building building = targetBehaviour as Building;
        if (building != null)
            distance = Mathf.Max(0, distance - (TargetValidator.GetObjectRadius(building.gameObject) / 2));

		float minRange = 0;
		Character ownerCharacter = _ownerBehaviour as Character;
		if (ownerCharacter != null && ownerCharacter.CharacterLevelStat != null)
			minRange = ownerCharacter.CharacterLevelStat.MinimumRange;

		for (int i = 0; i < parameters.Length; ++i)
        {
			switch (parameters[i])
			{
				case CalculationParameters.CalculateMeleeOffset:
					{
						// The offset may push the distance below zero, which still passes the
						// maximum test.
						distance -= GetDistanceOffsetRelativeToTarget(targetBehaviour.gameObject);
						break;
					}
				case CalculationParameters.MinimumDistance:
					{
						if (ownerCharacter == null || ownerCharacter.CharacterLevelStat == null)
							break;

						if (distance < ownerCharacter.CharacterLevelStat.MinimumRange)
							return false;
						break;
					}
			}
		}

		if (distance > validDistance)
            return false;

        updatedValidDistance = distance;
        return true;
    }
	
	/// <summary>
	/// Any obstacle-layer collider on the line from owner to target blocks sight; after that the
	/// target's own isVisible flag decides, read as Character or Building according to the
	/// requested type.
	/// </summary>
	private bool IsValidVisibleTarget(NGNetworkBehaviour targetBehaviour, TargetType targetTypeLookedFor, bool ignoreSight)
    {
        if (targetBehaviour == null)
            return false;

        if (ignoreSight)
            return true;

        // check if is in any obstacle zone        
        var  targetPosition = targetBehaviour.cachedTransform.position;
        var sourcePosition = _ownerBehaviour.cachedTransform.position;
        RaycastHit hit;
        if (Physics.Linecast(sourcePosition, targetPosition, out hit, _sightMask))
            return false;
        
        Character ownerCharacter = _ownerBehaviour as Character;
        Building ownerBuilding = _ownerBehaviour as Building;

        switch (targetTypeLookedFor)
        {
            case TargetType.CharacterOnly:
            case TargetType.InfantryOnly:
            case TargetType.VehicleOnly:
            case TargetType.HealabeCharacterOnly:
				{
					Character _targetChar = targetBehaviour as Character;
					if (_targetChar == null)
						return false;
					return _targetChar.isVisible;
				}
            case TargetType.BuildingOnly:
				{
					Building _targetBuilding = targetBehaviour as Building;
					if (_targetBuilding == null)
						return false;

					return _targetBuilding.isVisible;
				}
            case TargetType.AllAvailable:
            case TargetType.Building_And_VehicleOnly:
				{
					Character _targetChar = targetBehaviour as Character;
					if (_targetChar != null)
						return _targetChar.isVisible;
					Building _targetBuilding = targetBehaviour as Building;
					if (_targetBuilding != null)
						return _targetBuilding.isVisible;
					return false;
				}
        }
        // Any other type reaches here, so a sight check always fails for it.
        return false;
    }
    
    /// <summary>
    /// AllAvailable and any value not listed fall to the default: a living character of any kind or
    /// a living, built building.
    /// </summary>
    private bool IsValidTargetType(NGNetworkBehaviour behaviour, TargetType validTargetType)
    {
        switch (validTargetType)
        {
            case TargetType.CharacterOnly:
            case TargetType.InfantryOnly:
					return IsValidCharacterType(behaviour as Character, validTargetType);
                case TargetType.VehicleOnly:
					return IsValidCharacterType(behaviour as Character, validTargetType);
                case TargetType.HealabeCharacterOnly:
                    return IsValidHealableCharacterType(behaviour as Character, validTargetType);
			case TargetType.BuildingOnly:
					return IsValidBuilding(behaviour as Building);
                case TargetType.Building_And_VehicleOnly:
          return IsValidBuildingOrVehicle(behaviour);
			case TargetType.AllAvailable:
            default:
                return IsValidCharacterType(behaviour as Character, validTargetType) || IsValidBuilding(behaviour as Building);
        }
    }

	/// <summary>
	/// Tries vehicle first, then building, each through IsValidTargetType, so each pass gets the
	/// full rules for that type.
	/// </summary>
	private bool IsValidBuildingOrVehicle(NGNetworkBehaviour behaviour){

    // first pass: is it a vehicle?
    bool _isValid = IsValidTargetType(behaviour, TargetType.VehicleOnly);
    // if so, return right away.
    if (_isValid) { return _isValid; }

    // second pass: is it a building?
    _isValid = IsValidTargetType(behaviour, TargetType.BuildingOnly);
    return _isValid;

	
	}


	/// <summary>
	/// A building counts only when it is alive and fully built.
	/// </summary>
	private bool IsValidBuilding(Building building)
	{
		if (building == null || building.isAlive == false)
			return false;

		if (building.IsBuilt == false)
			return false;

		return true;
	}

	/// <summary>
	/// Accepts a living character below full health: healthPercentage 0.99 passes, 1 fails.
	/// </summary>
	private bool IsValidHealableCharacterType(Character character, TargetType validTargetType)
	{
		if (character == null)
			return false;

		if (character.isAlive)
		{
			if (character.healthPercentage < 1)
				return true;
		}

		return false;
	}

    /// <summary>
    /// After the boss check, InfantryOnly needs IsVehicle false, VehicleOnly needs it true, and any
    /// other type accepts every living character.
    /// </summary>
    private bool IsValidCharacterType(Character character, TargetType validTargetType)
    {
		bool isVehicle = true;

        if (character == null)
            return false;

        if (character.isAlive == false)
            return false;

        // Bosses are accepted before the vehicle checks, so a living boss of any type passes.
        if (character.isBoss)
            return true;

        switch (validTargetType)
        {
            case TargetType.InfantryOnly:
                return character.IsVehicle == false;
                case TargetType.VehicleOnly:
					return character.IsVehicle == isVehicle;
        }
        return true;
    }

    /// <summary>
    /// For a non-null target, returns true when it lacks IHealth or ITeam, filling both outs with
    /// the casts either way.
    /// </summary>
    private bool BehaviourIsNull(NGNetworkBehaviour targetBehaviour, out IHealth health, out ITeam team)
    {
        health = null;
        team = null;

        if (targetBehaviour == null)
            return false;

		health = targetBehaviour as IHealth;
		team = targetBehaviour as ITeam;

        if (health == null || team == null)
            return true;

        return false;
    }

    /// <summary>
    /// Enemy means a different team that is not Team.None; friendly means the same team, which
    /// includes two units on None. A missing team on either side fails both.
    /// </summary>
    private bool IsValidTeam(ITeam targetTeam, bool targetIsEnemy)
    {        
        if (targetTeam == null || _ownerTeam == null)
            return false;

        if (targetIsEnemy && (targetTeam.team != _ownerTeam.team) && (targetTeam.team != Team.None))
            return true;
        else if (!targetIsEnemy && (targetTeam.team == _ownerTeam.team))
            return true;

        return false;
    }

	/// <summary>
	/// Sum of both radii, so melee reach is measured between edges: target radius 1 and owner
	/// radius 0.5 give 1.5.
	/// </summary>
	private float GetDistanceOffsetRelativeToTarget(GameObject obj)
	{
		if (obj == null)
			return 0;

		float _targetRadius = GetObjectRadius(obj);
		float _ownerRadius = GetObjectRadius(_ownerBehaviour.gameObject);
		float _offset = _targetRadius + _ownerRadius;
		return _offset;
	}

	/// <summary>
	/// Uses the radius of the collider GetComponent returns if it is a capsule, otherwise the
	/// NavMeshAgent radius, otherwise 0; these are local values with no transform scale applied
	/// here.
	/// </summary>
	internal static float GetObjectRadius(GameObject obj)
	{
		if (obj == null)
			return 0f;

		float radius = 0;

		Collider collider = obj.GetComponent<Collider>();
		if (collider is CapsuleCollider)
		{
			CapsuleCollider capsuleCollider = collider as CapsuleCollider;
			radius = capsuleCollider.radius;
		} else{
			NavMeshAgent navMesh = obj.GetComponent<NavMeshAgent>();
			if (navMesh != null){
				radius = navMesh.radius;
			}
		}
		
		return radius;
	}

    /// <summary>
    /// Returns the local size.x of a BoxCollider, or 0 when there is none.
    /// </summary>
    private float GetObjectBoxColliderXLength(GameObject obj)
    {
        if (obj == null)
            return 0f;

        float xLength = 0f;
        BoxCollider boxCollider = obj.GetComponent<BoxCollider>();
        if (boxCollider == null)
            return xLength;

        xLength = boxCollider.size.x;
        return xLength;
    }
}
