/*
 * Finds an enemy among the other characters capturing the same area as the owner, for a behaviour
 * tree. OnStart resolves the owner's network behaviour and animator, and borrows the target
 * validator from the owner's shootAI. OnUpdate fails until the match manager, the owner and the
 * validator all exist. After that it keeps the current target while that target is alive and still
 * passes the validator's distance check at weapon range. Otherwise it asks the match manager for
 * the owner's capture area and picks the closest valid capturer, writing the result to the shared
 * target variable.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using JetBrains.Annotations;
using System.Collections.Generic;
using UnityEngine;
using PathologicalGames;
using CharacterModule;

[UsedImplicitly]
[TaskDescription("Task which finds attack target that is attacking a friend while capturing")]
[TaskCategory("NG")]
public partial class FindAttackTargetFriend : Action
{

    /// <summary>
    /// Owner's network behaviour, taken from the game object on the first OnStart and kept across
    /// later starts.
    /// </summary>
    private NGNetworkBehaviour _ownerBehaviour;
    private IHealth _ownerBehaviourIHealth;
    /// <summary>
    /// Health of the target chosen on an earlier update; it is compared with each new pick so the
    /// shared target is only rewritten when the pick changes.
    /// </summary>
    private IHealth _currentTarget;
    private Transform cachedTransform;
    /// <summary>
    /// Borrowed from the owner's shootAI during OnStart; it stays null for owners without one, and
    /// OnUpdate then fails on every tick.
    /// </summary>
    private TargetValidator _targetValidator;
	public SharedAnimationController AnimationController;

	private Animator _animator;

    private bool _ignoreInfantryUnits;
    /// <summary>
    /// Shared output for other tasks in the tree; it holds the chosen target's game object.
    /// </summary>
    public SharedGameObject target;

	/// <summary>
	/// Runs each time the task starts. The owner lookup is skipped once it is set, but the
	/// validator is read again from shootAI on every start.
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

        // An owner that is neither a Building nor a Character gets no validator, so every update
        // fails.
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
        // A rallying character drops its target entirely, clearing both the shared value and the
        // cached health, so the first update after rallying searches from scratch.
        if (ownerCharacter && ownerCharacter.IsRallying)
        {
            target.Value = null;
            _currentTarget = null;
            
            return TaskStatus.Failure;
        }

        // Range comes from a character's level stats or a building's stats, falling back to 1 when
        // neither is present.
        var weaponRange = GetWeaponRange();
        var minimumWeaponRange = GetMinimumWeaponRange();

        //Check current target, if we have one and it has a shootAI we can shoot at it, we abort early.
        if (target.Value != null && _currentTarget != null && _currentTarget.isAlive)
        {
            // An alive current target is kept while it stays valid within weapon range for any
            // target type. Once it fails, the cache is cleared and a fresh search follows in the
            // same update.
            if (_targetValidator.IsValidTargetInDistance(_currentTarget as NGNetworkBehaviour, true, false, weaponRange, TargetType.AllAvailable))
            {
                return TaskStatus.Success;
            }

            _currentTarget = null;
        }

        //Find the closest target
        NGNetworkBehaviour closestTarget = null;

        //Character are the only units that move and update their targeting.
        //Also early abort when this behaviourTree is boring (inactive)
        if (_ownerBehaviourIHealth == null || !_ownerBehaviourIHealth.isAlive)
        {
            // A dead owner, or one without health, fails here before any search.
            return TaskStatus.Failure;
        }

        bool characterOnly = false;

        var isCharacter = _ownerBehaviour as Character;

        // Only characters search. For a building owner closestTarget stays null and the task still
        // ends in Success.
        if (isCharacter == true)
        {
            // The match manager names the capture area this character is in. When it returns none,
            // possibleEnemies is null and the search below yields null.
            CaptureAreaComponent targetedCaptureArea = MatchManager.instance.WhichCaptureNML(isCharacter);
            //find closest ally friend that is becoming enemy or frendly but is jacking
            List<Character> possibleEnemies = targetedCaptureArea ? targetedCaptureArea.OthersCapturing(isCharacter) : null;

            // FindClosestTargetFriend does not read the range argument; the search is bounded only
            // by what the validator accepts, starting from float.MaxValue.
            closestTarget = FindClosestTargetFriend(0, TargetType.AllAvailable, possibleEnemies);
        }

        // When the pick is null, _currentTarget is cleared but the shared target keeps its old
        // game object; that value is only overwritten when a new non-null target exists.
        if (_currentTarget != closestTarget as IHealth || target.Value == null)
        {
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

        // With nothing to attack, the aiming flag is turned off, yet the task still returns
        // Success, the same status as when a target was found.
        if (_animator != null)
        {
            _animator.SetBool("aiming", false);
        }

        return TaskStatus.Success;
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

        if (ownerCharacter.squadType == CharacterManager.SquadTypes.CARD_LIGHT_TANK || ownerCharacter.squadType == CharacterManager.SquadTypes.CARD_MEDIUM_TANK || ownerCharacter.squadType == CharacterManager.SquadTypes.CARD_HEAVY_TANK)
        {
            _ignoreInfantryUnits = true;
        }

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
    /// Scans every registered health instance, passing cache in and out of the validator so each
    /// accepted candidate can tighten the bound for the next one. The last candidate accepted is
    /// returned, or null if none is accepted.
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
                closestTarget = networkBehaviour;
            }
        }
        

        return closestTarget;
    }

    /// <summary>
    /// Same scan as FindClosestTarget, but only over the given capturers; a null list returns null.
    /// </summary>
    private NGNetworkBehaviour FindClosestTargetFriend(float range, TargetType wantedTargetType, List<Character> possibleEnemies, bool targetIsEnemy = true, bool ignoreSight = false)
    {
        var cache = float.MaxValue;
        NGNetworkBehaviour closestTarget = null;

        if (possibleEnemies != null)
        {
            for (int i = 0; i < possibleEnemies.Count; i++)
            {
                IHealth h = possibleEnemies[i];
                var networkBehaviour = h as NGNetworkBehaviour;
                
                // The out argument assigns cache on every call, whether or not the candidate is
                // accepted.
                if (!_targetValidator.IsValidClosestTarget(networkBehaviour, targetIsEnemy, cache, wantedTargetType, out cache, ignoreSight))
                {

                }
                else
                {
                    closestTarget = networkBehaviour;
                }
            }
        }        

        return closestTarget;
    }
}
