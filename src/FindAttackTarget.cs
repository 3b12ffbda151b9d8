using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using JetBrains.Annotations;
using UnityEngine;
using PathologicalGames;
using CharacterModule;

[UsedImplicitly]
[TaskCategory("NG")]
[TaskDescription("Task which finds attack target")]
public partial class FindAttackTarget : Conditional
{
    /// <summary>
    /// Resolved once in OnStart and kept across restarts; OnUpdate fails every tick while it is
    /// null.
    /// </summary>
    private NGNetworkBehaviour _ownerBehaviour;
    private IHealth _ownerBehaviourIHealth;
    private IHealth _currentTarget;
    private Transform cachedTransform;
    private TargetValidator _targetValidator;
	public SharedAnimationController AnimationController;
	public SharedBool IsLinked;

	private Animator _animator;

    private bool _ignoreInfantryUnits;
    public SharedGameObject target;

	/// <summary>
	/// Resolves the owner, its animator and a target validator. Only a Building or a Character
	/// owner gets a validator, so any other owner leaves it unset.
	/// </summary>
	public override void OnStart()
    {
        base.OnStart();

        if (_ownerBehaviour == null)
        {
            _ownerBehaviour = gameObject.GetComponent<NGNetworkBehaviour>();
        }
        _ownerBehaviourIHealth = _ownerBehaviour as IHealth;

        cachedTransform = GetComponent<Transform>();

        if (_animator == null && AnimationController != null)
        {
			_animator = AnimationController.Value;
        }

        // The two checks are not exclusive in form; whichever matches sets _targetValidator, and
        // if neither matches it stays null.
        if (_ownerBehaviour is Building) InitializeBuildingOwner();
        if (_ownerBehaviour is Character) InitializeCharacterOwner();
	}

    public override TaskStatus OnUpdate()
    {
        // Skip when we haven't started;
        if (MatchManager.instance == null)
        {
            return TaskStatus.Failure;
        }

        if (_ownerBehaviour == null)
        {
            return TaskStatus.Failure;
        }

        if (_targetValidator == null)
        {
            return TaskStatus.Failure;
        }

        var ownerCharacter = _ownerBehaviour as Character;
        if (ownerCharacter && ownerCharacter.IsRallying)
        {
            // Rallying clears both the shared target and the cached one, so after the rally a
            // fresh search runs instead of resuming the old target.
            target.Value = null;
            _currentTarget = null;

            return TaskStatus.Failure;
        }

        var weaponRange = GetWeaponRange();
        var minimumWeaponRange = GetMinimumWeaponRange();

        // A linked unit never searches on its own while its parent lives; it copies the parent's
        // tree variable "target" or fails.
        if (IsLinked.Value && ownerCharacter != null && ownerCharacter.LinkedParent.GetComponent<Character>().isAlive)
        {
            BehaviorTree behaviour = ownerCharacter.LinkedParent.GetComponent<NGNetworkBehaviour>().cachedBehaviourTree;
            SharedGameObject SharedTarget = behaviour ? behaviour.GetVariable("target") as SharedGameObject : null;
            // The parent's target is taken only if it is still valid within this unit's own weapon
            // range. A parent target out of our reach fails this task rather than making us chase
            // it.
            if ((SharedTarget == null || SharedTarget.Value == null) || (SharedTarget.Value != null && !_targetValidator.IsValidTargetInDistance(SharedTarget.Value.GetComponent<NGNetworkBehaviour>(), true, false, weaponRange, TargetType.AllAvailable)))
            {
                if (_animator != null)
                {
                    _animator.SetBool("aiming", false);
                }

                target.Value = null;                

                return TaskStatus.Failure;

            }
            else
            {
                target.Value = SharedTarget.Value;
                return TaskStatus.Success;
            }

        }

        //Check current target, if we have one and it has a shootAI we can shoot at it, we abort early.
        if (target.Value != null && _currentTarget != null && _currentTarget.isAlive)
        {
            //Building is for sure NOT built in this case, as we know it has a current target.
            //This really only hampers heavy tanks, which can't get alonge with "infantryOnly".
            //Again, this is done for performance.
            if (ownerCharacter != null && ownerCharacter.shootAI != null && ownerCharacter.shootAI.IsBarraging)
            {
                return TaskStatus.Success;
            }

            TargetType targetPreference = TargetType.AllAvailable;

            if (ownerCharacter)
            {
                targetPreference = PrefersTarget(ownerCharacter.squadType);
            }

            Character tempCharacterTarget = _currentTarget as Character;

            // This local hides the shared task variable "target" until the end of this block;
            // inside it, "target" means the replacement candidate.
            NGNetworkBehaviour target = null;

            // Only AllAvailable keeps the current target while it is still valid in range. For the
            // preference types the current target is swapped for the closest matching one, or
            // dropped when no match exists.
            if (targetPreference == TargetType.AllAvailable)
            {
                // check if new one exists, only then immidiately switch target
                if (_targetValidator.IsValidTargetInDistance(_currentTarget as NGNetworkBehaviour, true, false, weaponRange, TargetType.AllAvailable))
                {
                    return TaskStatus.Success;
                }

                _currentTarget = null;
            }
            else if (targetPreference == TargetType.Building_And_VehicleOnly)
            {
                // is vehicle/structure
                if ((tempCharacterTarget != null && tempCharacterTarget.IsVehicle) || tempCharacterTarget == null)
                {
                    // find new vehicle target or structure, checked for structure first
                    target = FindClosestTarget(weaponRange, TargetType.Building_And_VehicleOnly);
                }
            }
            else if (targetPreference == TargetType.InfantryOnly && tempCharacterTarget != null && !tempCharacterTarget.IsVehicle)
            {
                target = FindClosestTarget(weaponRange, TargetType.InfantryOnly);
            }

            if (target != null)
            {
                _currentTarget = target as IHealth;
                this.target.Value = target.cachedGameObject;

                return TaskStatus.Success;
            }

            _currentTarget = null;
        }

        //Check the shooting ai once more here, in the case that it is actually shooting and the target
        //Got destroyed in the mean-time. Might have to raycast to see if target is there or not!!!
        if (ownerCharacter != null && ownerCharacter.shootAI != null && ownerCharacter.shootAI.IsBarraging)
        {
            return TaskStatus.Success;
        }


        //Find the closest target
        NGNetworkBehaviour closestTarget = null;

        //Character are the only units that move and update their targeting.
        //Also early abort when this behaviourTree is boring (inactive)
        if (_ownerBehaviourIHealth == null || !_ownerBehaviourIHealth.isAlive)
        {
            return TaskStatus.Failure;
        }

        bool characterOnly = false;

        var isCharacter = _ownerBehaviour as Character;

        // Squad-specific searches run first. A null result falls through to the generic character
        // search, then to the building search.
        if (isCharacter == true)
        {
            if (isCharacter.squadType == CharacterManager.SquadTypes.CARD_MEDIC)
            {
                // Medics search allies (targetIsEnemy false) and ignore sight.
                closestTarget = FindClosestTarget(weaponRange, TargetType.HealabeCharacterOnly, false, true);
            }
            else if (isCharacter.squadType == CharacterManager.SquadTypes.CARD_MEDIUM_TANK || isCharacter.squadType == CharacterManager.SquadTypes.CARD_HEAVY_TANK)
            {
                closestTarget = FindClosestTarget(weaponRange, TargetType.VehicleOnly);
            }
            else if (isCharacter.squadType == CharacterManager.SquadTypes.CARD_K9)
            {
                closestTarget = FindClosestTarget(weaponRange, TargetType.InfantryOnly);
                // K9 never falls back to the generic character search, but can still fall back to
                // buildings.
                characterOnly = true;
            }
            else if (isCharacter.squadType == CharacterManager.SquadTypes.CARD_SNIPER)
            {
                closestTarget = FindClosestTarget(weaponRange, TargetType.InfantryOnly);
            }
        }

        // Tanks set _ignoreInfantryUnits in InitializeCharacterOwner, so after their vehicle
        // search they skip characters and go straight to buildings.
        if (closestTarget == null && !_ignoreInfantryUnits && !characterOnly)
        {
            closestTarget = FindClosestTarget(weaponRange, TargetType.CharacterOnly);
        }
        if (closestTarget == null)
        {
            closestTarget = FindClosestTarget(weaponRange, TargetType.BuildingOnly);
        }

        // Runs on a target change, or when the shared target was cleared while the cached one
        // stayed. When nothing is found, the old shared target is left in place and only
        // _currentTarget is cleared.
        if (_currentTarget != closestTarget as IHealth || target.Value == null)
        {
            // Reset through the networked setter so the change reaches the network copy of
            // ExtraDamagePerShot.
            if (isCharacter && isCharacter.shootAI && isCharacter.shootAI.ExtraDamagePerShot != 0)
            {
                // Reset bonus damage from brainwash at the start of a new attack
                isCharacter.shootAI.NetworkExtraDamagePerShot = 0;
            }

            _currentTarget = closestTarget as IHealth;

            if (closestTarget != null)
            {
                target.Value = closestTarget.cachedGameObject;
            }
        }

        if (closestTarget != null)
        {
            return TaskStatus.Success;
        }


        if (_animator != null)
        {
            _animator.SetBool("aiming", false);
        }

        return TaskStatus.Failure;
    }

    /// <summary>
    /// Initializes the owner if it is a Character instance.
    /// </summary>
    private void InitializeCharacterOwner()
    {
        var ownerCharacter = _ownerBehaviour as Character;

        if (ownerCharacter == null)
        {
            return;
        }

        // Light tanks are not in this list, unlike in FindAttackTargetFriend.
        if (ownerCharacter.squadType == CharacterManager.SquadTypes.CARD_MEDIUM_TANK || ownerCharacter.squadType == CharacterManager.SquadTypes.CARD_HEAVY_TANK)
        {
            _ignoreInfantryUnits = true;
        }

        // With no shootAI the validator stays null, and OnUpdate then fails.
        if (ownerCharacter.shootAI == null) return;
        _targetValidator = ownerCharacter.shootAI.TargetValidator;
    }

    /// <summary>
    /// Initializes the owner if it is a Building instance.
    /// </summary>
    private void InitializeBuildingOwner()
    {
        var ownerBuilding = _ownerBehaviour as Building;
        if (ownerBuilding != null && ownerBuilding.shootAI != null)
        {
            _targetValidator = ownerBuilding.shootAI.TargetValidator;
        }
    }

    /// <summary>
    /// Gets the weapon range from either the building or the owner.
    /// </summary>
    /// <returns>The weapon range.</returns>
    private float GetWeaponRange()
    {
        var ownerCharacter = _ownerBehaviour as Character;
        if (ownerCharacter != null && ownerCharacter.CharacterLevelStat)
        {
            return ownerCharacter.CharacterLevelStat.Range;
        }

        var ownerBuilding = _ownerBehaviour as Building;
        if (ownerBuilding != null && ownerBuilding.BuildingStats)
        {
            return ownerBuilding.BuildingStats.Range;
        }

        // Fallback range of 1 when neither Character nor Building stats are set.
        return 1;
    }

    /// <summary>
    /// Gets the minimum weapon range from either the building or the owner.
    /// </summary>
    /// <returns>The minimum weapon range.</returns>
    private float GetMinimumWeaponRange()
    {
        var ownerCharacter = _ownerBehaviour as Character;
        if (ownerCharacter != null && ownerCharacter.CharacterLevelStat)
        {
            return ownerCharacter.CharacterLevelStat.MinimumRange;
        }

        var ownerBuilding = _ownerBehaviour as Building;
        if (ownerBuilding != null && ownerBuilding.BuildingStats)
        {
            return ownerBuilding.BuildingStats.MinimumRange;
        }

        return 1;
    }

    /// <summary>
    /// The validator narrows the search radius. Each accepted candidate writes its distance back
    /// into cache, so a later entry has to be closer to replace it; the last one accepted is the
    /// closest. Example: range 10 and candidates at 8 then 5 give cache 8, then 5, and the
    /// candidate at 5 is returned.
    /// </summary>
    private NGNetworkBehaviour FindClosestTarget(float range, TargetType wantedTargetType, bool targetIsEnemy = true, bool ignoreSight = false)
    {
        var cache = range;
        NGNetworkBehaviour closestTarget = null;

        for (int i = 0; i < InterfaceInstances.healthInstances.Count; i++)
        {
            IHealth h = InterfaceInstances.healthInstances[i];
            var networkBehaviour = h as NGNetworkBehaviour;
            
            if (!_targetValidator.IsValidClosestTarget(networkBehaviour, targetIsEnemy, cache, wantedTargetType, out cache, ignoreSight))
            {
                
            } else
            {
                var target = networkBehaviour as Character;
                var self = _ownerBehaviour as Character;
                closestTarget = networkBehaviour;
            }
        }
        

        return closestTarget;
    }

    /// <summary>
    /// Squad types not listed here keep AllAvailable and so keep a valid current target.
    /// </summary>
    private TargetType PrefersTarget(CharacterManager.SquadTypes squadType)
    {
        if (squadType == CharacterManager.SquadTypes.CARD_SNIPER)
        {
            return TargetType.InfantryOnly;
        } else if (squadType == CharacterManager.SquadTypes.CARD_ATTURRET)
        {
            return TargetType.Building_And_VehicleOnly;
        }

        return TargetType.AllAvailable;
    }
}
