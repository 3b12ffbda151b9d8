using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using JetBrains.Annotations;
using UnityEngine;
using CharacterModule;

/// <summary>
/// Task which finds a building attack target.
/// </summary>
[UsedImplicitly]
[TaskDescription("Task which finds a structural attack target that is either a vehicle or a building.")]
[TaskCategory("NG")]
public partial class HasFoundBuildingTarget : Conditional
{
    private TargetValidator _targetValidator;
    private Character _owner;
    private IHealth _ownerIHealth;
    private CharacterStat _stats;

    private IHealth _currentTarget;

    private Transform _cachedTransform;
    public SharedGameObject target;

    /// <summary>
    /// Actions to execute on start.
    /// - Initializes the owner and caches its transform.
    /// </summary>
    public override void OnStart()
    {
        // The owner is looked up once. If it is missing, every start tries again, and OnUpdate
        // fails while _ownerIHealth is null.
        if (_owner == null)
        {
            InitializeCharacterOwner();
        }

        _cachedTransform = GetComponent<Transform>();
    }

    #region Owner Initialization ------------------------

    /// <summary>
    /// Initializes the owner if it is a Character instance.
    /// - Character Stats
    /// - HealthInterface
    /// - TargetValidator
    /// </summary>
    private void InitializeCharacterOwner()
    {
        _owner = gameObject.GetComponent<Character>();

        if (_owner == null)
        {
            return;
        }

        _stats = _owner.CharacterLevelStat;
        _ownerIHealth = _owner;

        if (_owner.shootAI != null)
        {
            _targetValidator = _owner.shootAI.TargetValidator;
        }
    }

    #endregion

    #region Target Initialization/Setup -----------------

    /// <summary>
    /// Actions to execute on update.
    /// - Find target by target validator.
    /// - Tells behaviour tree that this tasks has succeeded, or failed.
    /// </summary>
    public override TaskStatus OnUpdate()
    {
        // The range is unlimited, so the closest enemy building anywhere on the map can be chosen.
        var weaponRange = float.MaxValue;

        NGNetworkBehaviour closestTarget = null;

        if (_ownerIHealth == null || !_ownerIHealth.isAlive)
        {
            return TaskStatus.Failure;
        }

        //Target closest of building type only
        closestTarget = FindClosestTarget(weaponRange, TargetType.BuildingOnly, true);

        // The shared target is overwritten every tick, including to null when nothing is found.
        target.Value = closestTarget != null ? closestTarget.cachedGameObject : null;
        return closestTarget != null ? TaskStatus.Success : TaskStatus.Failure;
    }

    #endregion

    #region Finding Target Functionality -----------------

    /// <summary>
    /// Finds the closest target by range.
    /// - Is target inside of the weapon range.
    /// - Is target visibile.
    /// - Is target healtheable (if the preferred target type is healtheable characters)
    /// - Is target the right type (unit or building)
    /// </summary>
    /// <param name="range">The attacker's shooting range</param>
    /// <param name="wantedTargetType">The attacker's target type preference</param>
    /// <param name="targetIsEnemy">If the target being found is enemy; it checks for alliance</param>
    /// <returns></returns>
    private NGNetworkBehaviour FindClosestTarget(float range, TargetType wantedTargetType, bool targetIsEnemy = true)
    {
        // With no shootAI there is no validator, so the task always fails.
        if (_targetValidator == null)
        {
            return null;
        }

        var cache = range;
        NGNetworkBehaviour closestTarget = null;

        //Barb is an exception en ignores sight when finding targets.
        var ignoreSight = true;

        for (int i = 0; i < InterfaceInstances.healthInstances.Count; i++)
        {
            IHealth h = InterfaceInstances.healthInstances[i];
            var networkBehaviour = h as NGNetworkBehaviour;
            
            // The validator runs before the attacked-target check, but its range is only kept once
            // that check passes, so a skipped building does not shrink the search range.
            if (!_targetValidator.IsValidClosestTarget(networkBehaviour, targetIsEnemy, cache, wantedTargetType, out var candidateRange, ignoreSight))
            {
                continue;
            }

            // Buildings this character has already attacked are skipped, so each call moves on to
            // an unattacked building.
            if (base.GetComponent<Character>().HasAttackedTarget(networkBehaviour.gameObject.GetComponent<BehaviorTree>())) 
            {
                continue;
            }

            cache = candidateRange;
            closestTarget = networkBehaviour;
        }

        return closestTarget;
    }

    #endregion
}
