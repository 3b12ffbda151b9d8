/*
 * Drives attacks for a unit or a building on the same game object. The target comes from the
 * behaviour tree's "target" variable. The caller with authority reaches Shoot through ShootEvent:
 * the server calls it directly, and a client sends CmdShoot. The server then picks one attack from
 * the owner's stats: an instant bullet, a spread cone, a heal, hits spread over a duration, a
 * single projectile or a barrage, with projectiles calling back into GrenadeExploded for area
 * damage shaped by CalculateDamage. Stats come from small getters that check the Character owner
 * first and then the Building owner. Four fields sync to clients through dirty bits, client
 * effects travel as ClientRpc calls, and LateUpdate turns the synced damage ramp into a weapon
 * glow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using BehaviorDesigner.Runtime;

public class ShootAI : NGNetworkBehaviour
{
    /// <summary>
    /// Controls how GrenadeExploded shares out area damage through CalculateDamage. FULL gives each
    /// target the base damage, the two DISTANCE values fall off from the centre to zero at the
    /// radius, and DIVIDE_EVEN divides by a running count of targets hit.
    /// </summary>
    public enum DamageSpread
    {
        FULL,
        FULL_LINEAR_DISTANCE,
        FULL_SMOOTH_DISTANCE,
        DIVIDE_EVEN
    }

    /// <summary>
    /// When set, ShootProjectile launches along a fixed-height arc from LaunchVelocityArc;
    /// otherwise it uses the gravity-based BestVelocity.
    /// </summary>
    public bool ArcingProjectile;
    /// <summary>
    /// At most one owner is used: Awake fills _ownerCharacter when a Character exists and only
    /// looks for a Building when it does not, and every getter below checks the character first.
    /// </summary>
    private Character _ownerCharacter = null;
    private Building _ownerBuilding = null;
    
    /// <summary>
    /// These are only handed to the TargetValidator constructor in Awake.
    /// </summary>
    private float _verticalRange = 10.0f;
    private float _fov = 360.0f;
    [SyncVar]
    internal bool m_ignoreTarget = false;
    /// <summary>
    /// Gates canShootTarget, so clearing it stops Shoot even while a live target is held;
    /// NonSerialized keeps it out of Unity's saved inspector data, so every instance starts at
    /// true.
    /// </summary>
    [NonSerialized] public bool targetLocked = true;
    
    // Auto aim
    public bool rotateTowardsTarget = true;
    
    /// <summary>
    /// Bonus added to each bullet by the per-attack ramp in ShootBullet; written only through
    /// NetworkExtraDamagePerShot so the change is marked dirty and reaches clients.
    /// </summary>
    [SyncVar] public float ExtraDamagePerShot;
    /// <summary>
    /// Ramp fill from 0 to 1 (bonus divided by its cap), synced so each client can drive the glow
    /// in LateUpdate; both values fall back to 0 once there is no target.
    /// </summary>
    [SyncVar] public float ExtraDamageProgress;
    
    public Renderer weaponRenderer;
    /// <summary>
    /// Created lazily in LateUpdate and reused every frame, so the glow is set per renderer without
    /// editing the shared material.
    /// </summary>
    MaterialPropertyBlock weaponPropertyBlock;
    
    /// <summary>
    /// Peak _GlowIntensity, which LateUpdate reaches at half ramp progress.
    /// </summary>
    public float weaponTemperatureIntensity = 5.0f;
    /// <summary>
    /// Cool colours show at ExtraDamageProgress 0 and hot ones at 1, blended linearly in between.
    /// </summary>
    public Color32 weaponCoolLight = new Color32(124, 0, 0, 255);
    public Color32 weaponCoolDark = new Color32(51, 6, 6, 255);
    public Color32 weaponHotLight = new Color32(255, 142, 0, 255);
    public Color32 weaponHotDark = new Color32(193, 94, 30, 255);
    
    /// <summary>
    /// Passed to LaunchVelocityArc as the apex height, which that method uses as an absolute world
    /// y value rather than a height above the muzzle.
    /// </summary>
    [Range(10, 30)] public float ArcMaxHeight = 20;
    
    /// <summary>
    /// Built once in Awake from the owner. HandleSpreadDamage and GrenadeExploded use it to filter
    /// which health instances an attack reaches. It stays null when neither owner component exists.
    /// </summary>
    internal TargetValidator TargetValidator { get; private set; }
    
    /// <summary>
    /// Character takes priority: the Building lookup runs only when no Character is found, so an
    /// object carrying both is treated purely as a unit.
    /// </summary>
    protected void Awake ()
    {
        if (_ownerCharacter == null)
        {
            _ownerCharacter = GetComponent<Character>();
            InitializeTargetValidatorForCharacter();
        }

        if (_ownerCharacter == null)
        {
            _ownerBuilding = GetComponent<Building>();
            InitializeTargetValidatorForBuilding();
        }
    }

    /// <summary>
    /// Without a Building this returns at once and leaves TargetValidator null.
    /// </summary>
    void InitializeTargetValidatorForBuilding()
    {
        if (_ownerBuilding == null)
            return;
    
        CommandAgent commandAgent = _ownerBuilding.GetComponent<CommandAgent>();
        
        // Only super cannon buildings pass true as the validator's last flag; other buildings,
        // including those with no CommandAgent, pass false.
        bool isSuperCannon = false;
        if (commandAgent != null)
        {
            isSuperCannon = commandAgent.commandType == CommandModule.CommandManager.CommandTypes.COMMAND_SUPERCANNON;
        }

        TargetValidator = new TargetValidator(_ownerBuilding, _ownerBuilding, _ownerBuilding, _fov, _verticalRange, false, isSuperCannon);
    }

    void InitializeTargetValidatorForCharacter()
    {
        if (_ownerCharacter == null)
            return;
    
        // The unit fills all three owner arguments; melee units and howitzer squads set the two
        // flags.
        TargetValidator = new TargetValidator(_ownerCharacter, _ownerCharacter, _ownerCharacter, _fov, _verticalRange, _ownerCharacter.IsMelee, _ownerCharacter.squadType == CharacterModule.CharacterManager.SquadTypes.CARD_HOWITZER);
    }
    
    public override void OnStartAuthority()
    {
        base.OnStartAuthority();
    }
    
    /// <summary>
    /// Read live from the behaviour tree's shared "target" variable on each call, so the value can
    /// change between frames. Returns null when there is no tree, no such variable or no value, or
    /// when the target object has no NGNetworkBehaviour.
    /// </summary>
    public NGNetworkBehaviour currentTarget
    {
        get
        {
            var sharedVariable = cachedBehaviourTree ? cachedBehaviourTree.GetVariable("target") as SharedGameObject : null;
            
            if (sharedVariable != null && sharedVariable.Value != null)
            {
                return sharedVariable.Value.GetComponent<NGNetworkBehaviour>();
            }
            
            return null;
         }
    }

    /// <summary>
    /// Fills the shared target only while it is empty, so a target the tree already chose is never
    /// overwritten; a missing tree or variable makes this do nothing.
    /// </summary>
    public void TrySetChaseTargetObject(GameObject target)
    {
        var sharedVariable = cachedBehaviourTree ? cachedBehaviourTree.GetVariable("target") as SharedGameObject : null;
    
        if (sharedVariable == null || sharedVariable.Value != null)
            return;

        sharedVariable.Value = target;
    }

    /// <summary>
    /// Needs both the lock and a living target; Shoot checks this first and returns when it is
    /// false.
    /// </summary>
    internal bool canShootTarget
    {
        get
        {
            return targetLocked && hasTarget;
        }
    }

    /// <summary>
    /// True only when the target implements IHealth and reports itself alive; a target without
    /// IHealth counts as no target.
    /// </summary>
    internal bool hasTarget
    {
        get
        {
            IHealth health = currentTarget as IHealth;

            return health != null && health.isAlive;
        }
    }

    /// <summary>
    /// Units multiply RateOfFire by the character's attack speed multiplier, while buildings use
    /// RateOfFire as it is. Missing stats give 1, and a missing owner gives 0.
    /// </summary>
    public float AttackSpeed
    {
        get
        {
            if (_ownerCharacter != null)
            {
                return _ownerCharacter.CharacterLevelStat == null ? 1.0f : _ownerCharacter.CharacterLevelStat.RateOfFire * _ownerCharacter.GetAttackSpeedMultiplier();
            }
            else if (_ownerBuilding != null)
            {
                return _ownerBuilding.BuildingStats == null ? 1.0f : _ownerBuilding.BuildingStats.RateOfFire;
            }

            return 0;
        }
    }
    
    /// <summary>
    /// Same fallback rule as AttackSpeed: 1 when stats are missing, 0 when neither owner exists.
    /// </summary>
    public float AimingTime
    {
        get
        {
            if (_ownerCharacter != null)
            {
                return _ownerCharacter.CharacterLevelStat == null ? 1.0f : _ownerCharacter.CharacterLevelStat.AimingTime;
            }
            else if (_ownerBuilding != null)
            {
                return _ownerBuilding.BuildingStats == null ? 1.0f : _ownerBuilding.BuildingStats.AimingTime;
            }

            return 0;
        }
    }
    
    /// <summary>
    /// Synced so clients can see a barrage in progress; LaunchMultipleProjectiles holds it true for
    /// the whole volley.
    /// </summary>
    [SyncVar]
    bool _isBarraging = false;
    public bool IsBarraging
    {
        get { return _isBarraging; }
        // Writes through Network_isBarraging so the dirty bit is set; assigning _isBarraging
        // directly would change only the server's copy.
        private set
        {
            Network_isBarraging = value;
        }
    }
    
    /// <summary>
    /// Length of a full volley is projectile count times the delay between shots: 4 projectiles at
    /// a projectile_fire_rate of 0.25 s give 1 s. Buildings and units without stats give 0.
    /// </summary>
    public float BarrageTime
    {
        get
        {
            if (_ownerCharacter != null)
            {
                if (_ownerCharacter.CharacterLevelStat != null)
                {
                    return _ownerCharacter.CharacterLevelStat.ProjectileCount * _ownerCharacter.CharacterLevelStat.GetFloat("projectile_fire_rate", 0.0f);
                }
            }

            return 0;
        }
    }

    /// <summary>
    /// Stat range with the usual fallbacks; GetWeaponRange is the private twin, which returns 0
    /// instead of 1 when stats are missing.
    /// </summary>
    public float AttackRange
    {
        get
        {
            if (_ownerCharacter != null)
            {
                return _ownerCharacter.CharacterLevelStat == null ? 1.0f : _ownerCharacter.CharacterLevelStat.Range;
            }
            else if (_ownerBuilding != null)
            {
                return _ownerBuilding.BuildingStats == null ? 1.0f : _ownerBuilding.BuildingStats.Range;
            }

            return 0;
        }
    }
    
    /// <summary>
    /// Runs on every peer, so the glow follows the synced ExtraDamageProgress. Intensity is
    /// min(peak, progress × peak × 2): with the peak at 5, progress 0.25 gives 2.5, and any
    /// progress from 0.5 up gives 5.
    /// </summary>
    private void LateUpdate()
    {
        
        if (weaponRenderer)
        {
            if (weaponPropertyBlock == null)
            {
                weaponPropertyBlock = new MaterialPropertyBlock();
            }
            // The block is fetched, edited and written back, so other per-renderer properties
            // already on it are kept.
            weaponRenderer.GetPropertyBlock(weaponPropertyBlock);
            
            weaponPropertyBlock.SetFloat("_GlowIntensity", Mathf.Min(weaponTemperatureIntensity, ExtraDamageProgress * weaponTemperatureIntensity * 2.0f));
            weaponPropertyBlock.SetColor("_GlowColorLight", Color32.Lerp (weaponCoolLight, weaponHotLight, ExtraDamageProgress));
            weaponPropertyBlock.SetColor("_GlowColorDark", Color32.Lerp (weaponCoolDark, weaponHotDark, ExtraDamageProgress));

            weaponRenderer.SetPropertyBlock(weaponPropertyBlock);
        }
        
        // Losing the target resets the damage ramp. Each value is compared first, so an unchanged
        // field is not marked dirty every frame.
        if (currentTarget == null)
        {
            float newExtraDamage = 0;
            float newExtraDaamageProgress = 0;
            if (ExtraDamagePerShot != newExtraDamage)
            {
                NetworkExtraDamagePerShot = newExtraDamage;
            }

            if (ExtraDamageProgress != newExtraDaamageProgress)
            {
                NetworkExtraDamageProgress = newExtraDaamageProgress;
            }
        }
    }

    /// <summary>
    /// Entry point for a shot. Only the instance with authority acts, and only while it has a
    /// target, a match exists and its owner is alive. The server runs Shoot directly, and a client
    /// asks the server through CmdShoot.
    /// </summary>
    public void ShootEvent()
    {
        if (base.hasAuthority == true && currentTarget != null && MatchManager.instance != null)
        {
            if (_ownerCharacter != null && _ownerCharacter.isAlive == true ||
                _ownerBuilding != null && _ownerBuilding.isAlive == true)
            {
                if (isServer == true)
                {
                    Shoot();
                }
                else
                {
                    CallCmdShoot();
                }
            }
        }
    }

    /// <summary>
    /// Records the current target's BehaviorTree on this object's Character; this needs a Character
    /// component on the same object.
    /// </summary>
    public void AddAttackedTargetEvent()
    {
        if (currentTarget != null)
        {
            GetComponent<Character>().AddAttackedTarget(currentTarget.GetComponent<BehaviorTree>());
        }
    }

    /// <summary>
    /// Runs on every client and plays the unit's weapon shot through IWeapon. A building owner
    /// leaves ownerIWeapon null here; building shots use RpcBuildingShoot.
    /// </summary>
    [ClientRpc]
    private void RpcShoot()
    {
        IWeapon ownerIWeapon = _ownerCharacter;
        if (ownerIWeapon != null)
        {
            ownerIWeapon.Shoot();
        }
    }

    /// <summary>
    /// Relays the impact position sent from Shoot so each client plays the rush hit at the same
    /// point.
    /// </summary>
    [ClientRpc]
    void RpcRushImpact(Vector3 impactPos)
    {
        _ownerCharacter.RushImpact(impactPos);
    }

    /// <summary>
    /// Client request sent on channel 3 by CallCmdShoot. Shoot repeats every target check on the
    /// server, so a stale request only leads to an early return.
    /// </summary>
    [Command (channel = 3)]
    internal void CmdShoot()
    {
        Shoot();
    }

    /// <summary>
    /// Server-side shot, checked in order: a shootable living target, a target building that is
    /// already built, an owner to shoot with. A unit then broadcasts its shot visuals, runs
    /// CharacterShoot and consumes any rush. A building runs BuildingShoot.
    /// </summary>
    internal void Shoot()
    {
        if (!canShootTarget)
        {
            return;
        }

        Building targetBuilding = currentTarget as Building;
        // A building still under construction cannot be hit; the shot is dropped before any
        // visuals are sent.
        if (targetBuilding != null && targetBuilding.IsBuilt == false)
        {
            return;
        }
        
        // Awake may not have found an owner, so the Character lookup is tried once more before
        // shooting.
        if (_ownerCharacter == null && _ownerBuilding == null)
        {
            _ownerCharacter = GetComponent<Character>();
        }

        if (_ownerCharacter != null)
        {
            // Medics broadcast the firing visual only against enemies; healing a teammate runs
            // CharacterShoot without it.
            if (_ownerCharacter.squadType != CharacterModule.CharacterManager.SquadTypes.CARD_MEDIC)
            {
                CallRpcShoot();
            }
            else
            {
                Character targetCharacter = currentTarget as Character;
                if (targetCharacter != null && targetCharacter.team != _ownerCharacter.team)
                {
                    CallRpcShoot();
                }
            }
            
            CharacterShoot();

            // Rush is consumed after CharacterShoot, so damage computed synchronously there, such
            // as a bullet or a spread hit, reads IsRushing before ConsumeRush runs.
            if (_ownerCharacter.IsRushing && currentTarget != null)
            {
                _ownerCharacter.ConsumeRush();
                CallRpcRushImpact(currentTarget.cachedTransform.position);
            }
        }

        if (_ownerBuilding != null)
        {
            BuildingShoot();
        }
    }

    /// <summary>
    /// Picks exactly one attack from the unit's stats, and the first match wins: damage over a
    /// duration, a spread cone, a medic heal on a teammate, timed projectiles (a barrage when
    /// ProjectileCount is above 0), otherwise an instant bullet.
    /// </summary>
    [Server]
    void CharacterShoot()
    {
        // Server-only guard: on a client it logs a warning and returns without effect. The same
        // guard opens every [Server] method below.
        if (!NetworkServer.active) 
        {
            Debug.LogWarning("[Server] function 'System.Void ShootAI::CharacterShoot()' called on client");
            return;
        }
        
            CharacterModule.CharacterStat characterStat = _ownerCharacter.CharacterLevelStat;

        // Read once, so every branch below acts on the same target even if the behaviour tree
        // changes it meanwhile.
        NGNetworkBehaviour target = currentTarget;
        if (target == null)
            return;

        Character targetCharacter = target as Character;
        // The heal sound plays here through AudioManager. Every other shot sends
        // RpcCharacterShoot, so clients play the throttled shoot sound.
        if (_ownerCharacter.squadType == CharacterModule.CharacterManager.SquadTypes.CARD_MEDIC && targetCharacter != null && targetCharacter.team == _ownerCharacter.team)
        {
            
            CharacterModule.SquadStat squadStat = CharacterModule.CharacterManager.GetSquadStatFromUnitType(_ownerCharacter.characterType);
            if (squadStat != null)
            {
                AudioClip healSoundClip = squadStat.GetSpecialSoundClip(CharacterModule.SquadStat.Specials.Healing);
                AudioManager.instance.PlayOneShot(healSoundClip, _ownerCharacter.cachedTransform);
            }
        }
        else
        {
            CallRpcCharacterShoot();
        }
        
        // Order matters: a unit with both DurationOfFire and SpreadAngle takes this timed path,
        // and ContinuesDamage then applies the spread on each tick.
        if (characterStat.DurationOfFire > 0.0f)
        {
            StartCoroutine(ContinuesDamage(target, _ownerCharacter.CharacterLevelStat.DurationOfFire, _ownerCharacter.CharacterLevelStat.IntervalOfFire));
        }
        else if (characterStat.SpreadAngle > 0.0f)
        {
            HandleSpreadDamage();
        }
        else if (_ownerCharacter.squadType == CharacterModule.CharacterManager.SquadTypes.CARD_MEDIC && targetCharacter && targetCharacter.team == _ownerCharacter.team)
        {
            // Falls back to 20 when the stat lacks healing_amount; zero or negative values skip
            // the heal.
            float healingAmount = characterStat.GetFloat("healing_amount", 20.0f);
            if (healingAmount > 0)
            {
                targetCharacter.HealDamage(healingAmount);
            }
        }
        else if (characterStat.TimeToTarget > 0)
        {
            // A ProjectileCount above 0 starts a barrage. The single shot passes the raw
            // TimeToTarget, which ShootProjectile then scales by distance.
            if (GetProjectileCount() > 0)
            {
                StartCoroutine(LaunchMultipleProjectiles(target.cachedTransform.position, GetWeaponTimeToTarget()));
            }
            else
            {
                ShootProjectile(target.cachedTransform.position, characterStat.TimeToTarget);
            }
        }
        else
        {
            ShootBullet(target);
        }
    }
    
    /// <summary>
    /// Instant hit: base damage plus the current ramp bonus, converted by GameConfig.GetDamage for
    /// the source and target types. Damage is applied before the ramp grows, so the bonus earned by
    /// this shot first shows on the next one.
    /// </summary>
    [Server]
    void ShootBullet(NGNetworkBehaviour targetBehaviour)
    {
        if (!NetworkServer.active) 
        {
            Debug.LogWarning("[Server] function 'System.Void ShootAI::ShootBullet(NGNetworkBehaviour)' called on client");
            return;
        }
        
        float baseDamage = GetWeaponDamage();
        
        string targetBehaviourTypeAsString = GetTargetBehavioursTypeAsString(targetBehaviour);
        float actualDamage = 0.0f;
        // A target that is neither Character nor Building has no type string, and actualDamage
        // stays 0.
        if (targetBehaviourTypeAsString != null)
        {
            actualDamage = GameConfig.GetDamage(baseDamage + ExtraDamagePerShot, GetSourceTypeString(), targetBehaviourTypeAsString);
        }
        
        IHealth targetHealth = targetBehaviour as IHealth;
        if (targetHealth != null)
        {
            targetHealth.TakeDamage(actualDamage, GetOwnerIHealth());
        }

        // Extra damage logic
        float damageIncreasePerAttack = GetDamageIncreasePerAttack();
        // Ramp example: base 100, damage_increase_per_attack 0.1 and damage_increase_cap 0.5 give
        // a cap of 50 and steps of 10. Shots deal 100, 110, 120, 130, 140, then 150 onward, and
        // progress runs 0.2, 0.4 … 1.0 to drive the glow.
        if (damageIncreasePerAttack > 0.0f)
        {
            float fullCap = baseDamage * GetDamageIncreaseCap();
            float newExtraDamage = Mathf.Min(fullCap, ExtraDamagePerShot + (baseDamage * damageIncreasePerAttack));
            float newExtraDaamageProgress =  newExtraDamage / fullCap;
            // Only changed values go through the setters, so no needless dirty bits are set.
            if (ExtraDamagePerShot != newExtraDamage)
            {
                NetworkExtraDamagePerShot = newExtraDamage;
            }

            if (ExtraDamageProgress != newExtraDaamageProgress)
            {
                NetworkExtraDamageProgress = newExtraDaamageProgress;
            }

        }
        
    }

    /// <summary>
    /// Client-side shoot sound throttled per squad. All units of a squad share
    /// availableShootSoundTime, so one firing unit mutes the rest until the shorter of the clip
    /// length and SHOOT_SOUND_BLOCKER_TIME has passed. A 0.8 s clip with a 0.5 s blocker time
    /// allows the next sound 0.5 s later.
    /// </summary>
    [ClientRpc]
    void RpcCharacterShoot()
    {
        // Unity's overloaded == reports a destroyed component as null, so an RPC that arrives
        // after this unit was destroyed stops here.
        if (this == null)
            return;
            
        if (_ownerCharacter == null || _ownerCharacter.squad == null)
            return;
            
        // The clock is realtimeSinceStartup, so the throttle ignores time scale.
        if (_ownerCharacter.squad.availableShootSoundTime > Time.realtimeSinceStartup)
            return;

        CharacterModule.CharacterStat characterStat = _ownerCharacter.CharacterLevelStat;
        if (characterStat == null)
            return;

        if (CharacterModule.CharacterManager.GetSquadStatFromUnitType(characterStat.CharacterType) != null)
        {
            AudioClip clip = CharacterModule.CharacterManager.GetSquadStatFromUnitType(characterStat.CharacterType).GetShootSoundClip();
            if (clip == null)
                return;
                
            _ownerCharacter.squad.availableShootSoundTime = Time.realtimeSinceStartup + Mathf.Min (clip.length, GameConfig.SHOOT_SOUND_BLOCKER_TIME);
            AudioManager.instance.PlayOneShot(clip, cachedTransform.position);
        }
    }

    /// <summary>
    /// Hits every registered health instance inside the cone around the flat direction to the
    /// current target. The y part is dropped, so height does not tilt the cone. Reads
    /// _ownerCharacter without a null check, so only unit attacks call it.
    /// </summary>
    void HandleSpreadDamage()
    {   
        if (currentTarget == null)
            return;
        
        float baseDamage = GetWeaponDamage();
        IHealth ownerHealth = GetOwnerIHealth();
        float spreadAngle = GetWeaponSpreadAngle();
        float range = GetWeaponRange();
        float spreadRange = GetWeaponSpreadRange();
        
        Vector3 dirToTarget = currentTarget.cachedTransform.position - cachedTransform.position;
        dirToTarget.y = 0;
        dirToTarget.Normalize();
        
        for (int i = 0; i < InterfaceInstances.healthInstances.Count; i++)
        {
            // Scans every registered health instance; IsValidTargetInSpread decides which of them
            // the cone, range and spread range reach.
            IHealth healthInstance = InterfaceInstances.healthInstances[i];
            NGNetworkBehaviour behaviourInstance = healthInstance as NGNetworkBehaviour;

            if (!TargetValidator.IsValidTargetInSpread(behaviourInstance, true, spreadAngle, range, spreadRange, TargetType.AllAvailable, dirToTarget))
                continue;
                
            // Flamethrowers also set and start FIRE damage over time on each unit hit, and bio
            // flamethrowers a POISON one activated with true. The direct hit below still applies
            // in both cases.
            if (_ownerCharacter.characterType == CharacterModule.CharacterManager.CharacterTypes.FLAMETHROWER) 
            {
                Character subTarget = healthInstance as Character;
                if (subTarget)
                {
                    subTarget.SetDamageOverTime(_ownerCharacter.CharacterLevelStat.DamageOverTime, _ownerCharacter.CharacterLevelStat.DamageOverTimeInterval, _ownerCharacter.CharacterLevelStat.DamageOverTimeDuration, _ownerCharacter.CharacterLevelStat.DamagerOverTimeAttackSpeedMultiplier, "FIRE", 0);
                    subTarget.ActivateDamageOverTime();
                }
            }
            
            if (_ownerCharacter.characterType == CharacterModule.CharacterManager.CharacterTypes.BIOFLAMETHROWER) 
            {
                Character subTarget = healthInstance as Character;
                if (subTarget)
                {
                    subTarget.SetDamageOverTime(_ownerCharacter.CharacterLevelStat.DamageOverTime, _ownerCharacter.CharacterLevelStat.DamageOverTimeInterval, _ownerCharacter.CharacterLevelStat.DamageOverTimeDuration, _ownerCharacter.CharacterLevelStat.DamagerOverTimeAttackSpeedMultiplier,"POISON", 0);
                    subTarget.ActivateDamageOverTime(true);
                }
            }
            
            string targetBehaviourTypeAsString = GetTargetBehavioursTypeAsString(behaviourInstance);
            // Here a target with no type string takes the unconverted base damage; spread hits
            // also get no ramp bonus.
            float actualDamage = targetBehaviourTypeAsString == null ? baseDamage : GameConfig.GetDamage(baseDamage, GetSourceTypeString(), targetBehaviourTypeAsString);
            
            healthInstance.TakeDamage(actualDamage, ownerHealth);
        }
    }
    
    /// <summary>
    /// Building attack: the shot visual and sound always go to clients first. A positive
    /// TimeToTarget then fires a projectile, and zero or less fires an instant bullet.
    /// </summary>
    [Server]
    void BuildingShoot()
    {
        if (!NetworkServer.active) 
        {
            Debug.LogWarning("[Server] function 'System.Void ShootAI::BuildingShoot()' called on client");
            return;
        }
        
        NGNetworkBehaviour target = currentTarget;
        if (target == null)
            return;

        CallRpcBuildingShoot();
        
        float timeToTarget = GetWeaponTimeToTarget();
        if (timeToTarget > 0)
        {
            ShootProjectile(target.cachedTransform.position, timeToTarget);
        }
        else
        {
            ShootBullet(target);
        }
    }
    
    /// <summary>
    /// Plays the building's weapon shot and its shoot sound on each client, without the squad
    /// throttle that units use.
    /// </summary>
    [ClientRpc]
    void RpcBuildingShoot()
    {
        IWeapon ownerIWeapon = GetOwnerIWeapon();
        if (ownerIWeapon != null)
        {
            ownerIWeapon.Shoot();
        }
        
        BuildingModule.BuildingStat buildingStat = _ownerBuilding.BuildingStats;
        if (buildingStat == null)
            return;
            
        AudioClip clip = buildingStat.GetShootSoundClip();
        if (clip != null)
            AudioManager.instance.PlayOneShot(clip, cachedTransform.position);
    }
    
    /// <summary>
    /// Spawns one ammo prefab at the muzzle and gives its Rigidbody a launch velocity toward the
    /// target. The Grenade's exploded callback points back to GrenadeExploded, so area damage uses
    /// this shooter's stats at the moment of impact. The prefab needs Grenade and Rigidbody
    /// components.
    /// </summary>
    [Server]
    public void ShootProjectile(Vector3 targetPosition, float timeToTarget)
    {
        if (!NetworkServer.active) 
        {
            Debug.LogWarning("[Server] function 'System.Void ShootAI::ShootProjectile(UnityEngine.Vector3,System.Single)' called on client");
            return;
        }

        IWeapon ownerIWeapon = GetOwnerIWeapon();
        if (ownerIWeapon == null)
            return;
        
        if (ownerIWeapon._weapon == null || ownerIWeapon._weapon.ammoPrefab == null)
            return;
            
        GameObject grenadeGo = GameObject.Instantiate(ownerIWeapon._weapon.ammoPrefab);
        Grenade grenade = grenadeGo.GetComponent<Grenade>();
        grenade.exploded = GrenadeExploded;
        
        Transform originTransform = ownerIWeapon._weapon.muzzleFlashPoint;
        Vector3 originPosition = originTransform.position;
        
        grenadeGo.transform.position = originPosition;

        grenadeGo.transform.LookAt(targetPosition);

        grenadeGo.transform.Rotate(Vector3.up, -90f);
        
        Rigidbody projectileRigidBody = grenadeGo.GetComponent<Rigidbody>();
        
        // Only the horizontal offset is kept, lengthened to at least 1 unit, so a target straight
        // below the muzzle still yields a direction. The aim point is then rebuilt at muzzle
        // height and passed to ToolKit.DropToGround.
        Vector3 direction = targetPosition - originPosition;
        direction.y = 0;
        
        float distanceBetweenTargetAndOrigin = Mathf.Max(1.0f, direction.magnitude);
        
        direction = direction.SetLength(distanceBetweenTargetAndOrigin);
        
        targetPosition = originPosition + direction;
        
        ToolKit.DropToGround(ref targetPosition, 100.0f, 0.025f);
        
        float weaponMaxRange = GetWeaponRange();
        
        // Flight time scales with distance over full range: with range 20, a target 10 away and
        // TimeToTarget 2, the flat launch lasts 1 s. The arc path skips this scaling and always
        // uses the stat TimeToTarget.
        float timeToTargetMultiplier = distanceBetweenTargetAndOrigin / weaponMaxRange;
        
        if (ArcingProjectile)
        {
            projectileRigidBody.velocity = LaunchVelocityArc(ownerIWeapon._weapon.muzzleFlashPoint.position, targetPosition, ArcMaxHeight, GetWeaponTimeToTarget (), grenade);
        }
        else
        {
            projectileRigidBody.velocity = BestVelocity(originPosition, targetPosition, timeToTarget * timeToTargetMultiplier);
        }
            
        NetworkServer.Spawn(grenadeGo);
    }
    
    /// <summary>
    /// Places the ammo prefab as a Bomb at the muzzle, with no launch velocity, and hooks its
    /// exploded callback to GrenadeExploded, so the blast uses the same area damage as projectiles.
    /// </summary>
    [Server]
    public void PlantBomb(Vector3 targetPosition)
    {
        if (!NetworkServer.active) 
        {
            Debug.LogWarning("[Server] function 'System.Void ShootAI::PlantBomb(UnityEngine.Vector3)' called on client");
            return;
        }

        IWeapon ownerIWeapon = GetOwnerIWeapon();
        if (ownerIWeapon == null)
            return;
            
        if (ownerIWeapon._weapon == null || ownerIWeapon._weapon.ammoPrefab == null)
            return;
            
        GameObject bombGo = GameObject.Instantiate(ownerIWeapon._weapon.ammoPrefab);
        Bomb bomb = bombGo.GetComponent<Bomb>();
        bomb.exploded = GrenadeExploded;
        
        Transform originTransform = ownerIWeapon._weapon.muzzleFlashPoint;
        Vector3 originPosition = originTransform.position;
        
        bombGo.transform.position = originPosition;
        
        ToolKit.DropToGround(ref targetPosition, 100.0f, 0.025f);
               
        NetworkServer.Spawn(bombGo);
    }
    
    /// <summary>
    /// Barrage: TargetSystem supplies spread hit points around the target, and one projectile goes
    /// to each. After every shot, the last included, it waits projectile_fire_rate seconds, then
    /// sets IsBarraging back to false. The active check keeps it from running on clients.
    /// </summary>
    [ServerCallback]
    private IEnumerator LaunchMultipleProjectiles(Vector3 targetPos, float timeToTarget)
    {
        if (!NetworkServer.active) { 
            yield break; 
        }
        
        IWeapon ownerIWeapon = GetOwnerIWeapon();
        if (ownerIWeapon == null)
            yield break;
        
        IsBarraging = true;
        
        IHealth ownerHealth = GetOwnerIHealth();
        
        float range = GetWeaponRange();
        float spreadRange = GetWeaponSpreadRange();
        // Asks for as many hit locations as GetProjectileCount returns, within the weapon's range
        // and spread range.
        List<Transform> hitLocations = TargetSystem.GetTargetSpreadLocations(targetPos, range, spreadRange, GetProjectileCount());
        
        foreach (var hitLocation in hitLocations)
        {
            ShootProjectile(hitLocation.position, timeToTarget);
            yield return new WaitForSeconds(GetProjectileFireRate());
        }

        IsBarraging = false;
    }
    
    /// <summary>
    /// Repeats the hit, spread or single bullet, once per interval. The loop runs repeatTimes + 1
    /// times because i counts from 0 through repeatTimes: a 3 s duration at a 1 s interval deals 4
    /// hits, the first at once.
    /// </summary>
    [ServerCallback]
    IEnumerator ContinuesDamage(NGNetworkBehaviour target, float duration, float interval)
    {
        if (!NetworkServer.active) { 
            yield break; 
        }
        
        int repeatTimes = (int)(duration / interval);
        
        for (int i = 0; i <= repeatTimes; i++)
        {
            if (_ownerCharacter.CharacterLevelStat.SpreadAngle > 0)
            {
                HandleSpreadDamage();
            }
            else
            {
                ShootBullet(target);
            }
            yield return new WaitForSeconds(interval);
        }
    }

    /// <summary>
    /// Arc through three heights: the muzzle y at launch, maxHeight at half the flight time and the
    /// target y on arrival. Horizontal speed is distance over time, and vertical speed is −(3·y0 −
    /// 4·ymax + y1)/T. The vertical acceleration from 4·(y0 − 2·ymax + y1)/T², kept non-positive,
    /// goes to the projectile's Downforce. Example: y0 2, ymax 20, y1 0 and T 2 give vy 37 and
    /// downforce −38, so y is 20 after 1 s and 0 after 2 s.
    /// </summary>
    public static Vector3 LaunchVelocityArc(Vector3 originPoint, Vector3 targetPoint, float maxHeight, float timeToTarget, Grenade grenade)
    {
        Vector3 velocity = Vector3.zero;

        // define the distance x and y first
        Vector3 distance = targetPoint - originPoint;
        distance.y = 0;
        float xDistance = distance.magnitude;

        // A target directly above or below the origin gives zero velocity, and Downforce is left
        // unset.
        if (xDistance == 0)
        {
            return velocity;
        }
        
        // calculate the velocities
        float velocityZ = 0.0f;
        float downForceY = 0.0f;
        velocityZ = xDistance / timeToTarget;
        velocity = distance.normalized * velocityZ; // Z is horizontal velocity

        float yStart = originPoint.y;
        float yEnd = targetPoint.y;
        float yMax = maxHeight;
        downForceY = -4.0f * (yStart - (2.0f * yMax) + yEnd) / (timeToTarget* timeToTarget);
        velocity.y = -(3.0f * yStart - 4.0f * (yMax) + yEnd) / timeToTarget;

        // The stored value is always zero or negative; for a normal arc, with ymax above the mean
        // of start and end heights, the formula gives a positive value, and this flip turns it
        // downward.
        if (downForceY > 0)
        {
            downForceY *= -1.0f;
        }

        Downforce projectileDownForce = grenade.GetComponent<Downforce>();
        if (projectileDownForce != null)
        {
            projectileDownForce.NetworkDownforceGravity = downForceY;
        }

        return velocity;
    }

    /// <summary>
    /// Ballistic launch under Physics.gravity: the horizontal speed covers the flat distance in t,
    /// and a vertical speed of (dy + ½·g·t²)/t reaches the target height at time t. Example: dy 0,
    /// flat distance 10, t 1 s and g 9.81 give 10 horizontally and 4.905 upward.
    /// </summary>
    public static Vector3 BestVelocity(Vector3 origin, Vector3 target, float timeToTarget)
    {
        // get Y distance first. Then lock it to use x and z first.
        Vector3 offset = target - origin;
        Vector3 lockOffSet = offset;
        lockOffSet.y = 0;
        float yDistance = offset.y;
        float xzDistance = lockOffSet.magnitude;
       
        // calculate velocity for y and x/z axis.
        float t = timeToTarget;
        float speedY = (yDistance + 0.5f * Physics.gravity.magnitude * (t * t)) / t;
        float speedXZ = xzDistance / t;
        
        // calculate final velocity vector
        Vector3 velocity = lockOffSet.normalized;
        velocity *= speedXZ;
        velocity.y = speedY;
        
        return velocity;
    }

    /// <summary>
    /// Area damage when a projectile or bomb explodes at pos. Every registered health instance that
    /// the validator accepts within the radius takes damage converted by type and shaped by the
    /// spread type, and bio grenadiers add POISON over time.
    /// </summary>
    [Server]
    void GrenadeExploded(Vector3 pos)
    {
        if (!NetworkServer.active)
        {
            Debug.LogWarning("[Server] function 'System.Void ShootAI::GrenadeExploded(UnityEngine.Vector3)' called on client");
            return;
        }
        
        // The shooter may be destroyed before its projectile lands; Unity's destroyed-object check
        // then skips all damage.
        if (this == null)
            return;

        // Multi-projectile weapons use projectile_radius for each blast; all other weapons use the
        // stat Radius.
        float radius = GetWeaponRadius(GetProjectileCount() > 1);
        float baseDamage = GetWeaponDamage();
        
        if (_ownerCharacter != null) 
        {
            // Example: base 100, DamageIncreaseRelativeToHealth 0.5 and healthPercentage 0.4 give
            // 100 + 0.6 × 50 = 130.
            if (_ownerCharacter.squadType == CharacterModule.CharacterManager.SquadTypes.CARD_COLLEEN) 
            {
                // Colleen specialty: damage grows with the health she has lost.
                baseDamage += ((1.0f - _ownerCharacter.healthPercentage) * (baseDamage * _ownerCharacter.CharacterLevelStat.DamageIncreaseRelativeToHealth));
            }
        }

        IHealth ownerIHealth = GetOwnerIHealth();
        int healthCount = 0;
        for (int i = 0; i < InterfaceInstances.healthInstances.Count; i++)
        {
            IHealth healthInstance = InterfaceInstances.healthInstances[i];
            NGNetworkBehaviour behaviourInstance = healthInstance as NGNetworkBehaviour;

            if (!TargetValidator.IsValidTargetInRadius(behaviourInstance, pos, true, false, radius, TargetType.AllAvailable))
                continue;
            
            float damage = baseDamage;
                
            string targetBehaviourTypeAsString = GetTargetBehavioursTypeAsString(behaviourInstance);
            
            if (targetBehaviourTypeAsString != null)
            {
                damage = GameConfig.GetDamage(damage, GetSourceTypeString(), targetBehaviourTypeAsString);
            }
            
            // healthCount is a running count of targets hit so far, not the total: with
            // DIVIDE_EVEN and 90 damage, the first target takes 90, the second 45 and the third
            // 30.
            healthCount++;
            
            // Falloff uses flat XZ distance, so height differences do not reduce damage.
            float distance = ToolKit.Distance2D(behaviourInstance.cachedTransform.position, pos);
            float calculatedDamage = CalculateDamage(GetWeaponSpreadType(), damage, distance, radius, healthCount);

            healthInstance.TakeDamage(calculatedDamage, ownerIHealth);

            // Bio-Grenadier poison specialization
            if (_ownerCharacter && _ownerCharacter.CharacterLevelStat.CharacterType == CharacterModule.CharacterManager.CharacterTypes.BIOGRENADIER)
            {
                Character subTarget = healthInstance as Character;
                if (subTarget)
                {
                    subTarget.SetDamageOverTime(_ownerCharacter.CharacterLevelStat.DamageOverTime, _ownerCharacter.CharacterLevelStat.DamageOverTimeInterval, _ownerCharacter.CharacterLevelStat.DamageOverTimeDuration, _ownerCharacter.CharacterLevelStat.DamagerOverTimeAttackSpeedMultiplier,"POISON", 0);
                    subTarget.ActivateDamageOverTime(true);
                }
            }
        }
    }
    
    /// <summary>
    /// Shapes one target's damage. Mathf.Lerp clamps its factor to 0–1, so both distance modes give
    /// full damage at the centre and 0 at or beyond the radius. With radius 5 and distance 2,
    /// linear gives 0.6 of base and smooth gives SmoothStep(0.6) = 0.648 of base. DIVIDE_EVEN
    /// divides by count.
    /// </summary>
    public static float CalculateDamage(ShootAI.DamageSpread spreadType, float baseDamage, float distance, float radius, int count)
    {
        float actualDamage;

        switch (spreadType)
        {
            case ShootAI.DamageSpread.FULL:
                actualDamage = baseDamage;
                break;
            case ShootAI.DamageSpread.FULL_LINEAR_DISTANCE:
                actualDamage = Mathf.Lerp(0.0f, baseDamage, (1.0f - distance / radius));
                break;
            case ShootAI.DamageSpread.FULL_SMOOTH_DISTANCE:
                float distanceValue = Mathf.SmoothStep(0.0f, 1.0f, (1.0f - distance / radius));
                actualDamage = Mathf.Lerp(0.0f, baseDamage, distanceValue);
                break;
            case ShootAI.DamageSpread.DIVIDE_EVEN:
                actualDamage = baseDamage / count;
                break;
            default:
                actualDamage = baseDamage;
                break;
        }

        return actualDamage;
    }

    /// <summary>
    /// Shooter's type key for GameConfig.GetDamage: the character type name, the building stat
    /// Type, or an empty string when there are no stats.
    /// </summary>
    string GetSourceTypeString()
    {
        if (_ownerCharacter != null && _ownerCharacter.CharacterLevelStat != null)
        {
            return _ownerCharacter.CharacterLevelStat.CharacterType.ToString();
        }
        
        if (_ownerBuilding != null && _ownerBuilding.BuildingStats != null)
        {
            return _ownerBuilding.BuildingStats.Type;
        }
        
        return string.Empty;
    }
    
    /// <summary>
    /// Target's type key: a Character's type name, a Building's stat Type, or null for anything
    /// else. Callers treat null as no conversion (spread, explosions) or as zero damage (bullets).
    /// </summary>
    string GetTargetBehavioursTypeAsString(NGNetworkBehaviour targetBehaviour)
    {
        string targetBehaviourTypeAsString = null;
        
        if (targetBehaviour is Character)
        {
            Character targetCharacter = targetBehaviour as Character;
            targetBehaviourTypeAsString = targetCharacter.characterType.ToString();
        }
        else if (targetBehaviour is Building)
        {
            Building targetBuilding = targetBehaviour as Building;
            targetBehaviourTypeAsString = targetBuilding.BuildingStats.Type;
        }
        
        return targetBehaviourTypeAsString;
    }

    /// <summary>
    /// Only units report a count; buildings and units without stats get 0, which CharacterShoot
    /// reads as no barrage.
    /// </summary>
    private int GetProjectileCount()
    {
        if (_ownerCharacter != null)
        {
            if (_ownerCharacter.CharacterLevelStat != null)
            {
                return _ownerCharacter.CharacterLevelStat.ProjectileCount;
            }
        }

        return 0;
    }
    
    /// <summary>
    /// A result of 0 from here disables the damage ramp in ShootBullet.
    /// </summary>
    private float GetDamageIncreasePerAttack()
    {
        if (_ownerCharacter != null)
        {
            if (_ownerCharacter.CharacterLevelStat != null)
            {
                return _ownerCharacter.CharacterLevelStat.GetFloat("damage_increase_per_attack", 0.0f);
            }
        }
        
        if (_ownerBuilding != null)
        {
            if (_ownerBuilding.BuildingStats != null)
            {
                return _ownerBuilding.BuildingStats.GetFloat("damage_increase_per_attack", 0.0f);
            }
        }

        return 0;
    }
    
    /// <summary>
    /// Multiplier of base damage that caps the ramp bonus; 0.5 lets the bonus reach half of the
    /// base damage.
    /// </summary>
    private float GetDamageIncreaseCap()
    {
        if (_ownerCharacter != null)
        {
            if (_ownerCharacter.CharacterLevelStat != null)
            {
                return _ownerCharacter.CharacterLevelStat.GetFloat("damage_increase_cap", 0.0f);
            }
        }
        
        if (_ownerBuilding != null)
        {
            if (_ownerBuilding.BuildingStats != null)
            {
                return _ownerBuilding.BuildingStats.GetFloat("damage_increase_cap", 0.0f);
            }
        }

        return 0;
    }
    
    /// <summary>
    /// Seconds between barrage shots, also used by BarrageTime; 0 when units lack the stat or for
    /// buildings.
    /// </summary>
    private float GetProjectileFireRate()
    {
        if (_ownerCharacter != null)
        {
            if (_ownerCharacter.CharacterLevelStat != null)
            {
                return _ownerCharacter.CharacterLevelStat.GetFloat("projectile_fire_rate", 0.0f);
            }
        }

        return 0;
    }
    
    /// <summary>
    /// Character stats first, then building stats, then 0. Used for flight-time scaling in
    /// ShootProjectile and for spread and barrage placement.
    /// </summary>
    private float GetWeaponRange()
    {
        if (_ownerCharacter != null)
        {
            if (_ownerCharacter.CharacterLevelStat != null)
            {
                return _ownerCharacter.CharacterLevelStat.Range;
            }
        }
        
        if (_ownerBuilding != null)
        {
            if (_ownerBuilding.BuildingStats != null)
            {
                return _ownerBuilding.BuildingStats.Range;
            }
        }

        return 0;
    }
    
    private float GetWeaponSpreadRange()
    {
        if (_ownerCharacter != null)
        {
            if (_ownerCharacter.CharacterLevelStat != null)
            {
                return _ownerCharacter.CharacterLevelStat.SpreadRange;
            }
        }
        
        if (_ownerBuilding != null)
        {
            if (_ownerBuilding.BuildingStats != null)
            {
                return _ownerBuilding.BuildingStats.SpreadRange;
            }
        }

        return 0;
    }
    
    /// <summary>
    /// Projectile flight time in seconds; for buildings, zero or less means instant bullets.
    /// </summary>
    float GetWeaponTimeToTarget()
    {
        if (_ownerCharacter != null)
        {
            if (_ownerCharacter.CharacterLevelStat != null)
            {
                return _ownerCharacter.CharacterLevelStat.TimeToTarget;
            }
        }
        
        if (_ownerBuilding != null)
        {
            if (_ownerBuilding.BuildingStats != null)
            {
                return _ownerBuilding.BuildingStats.TimeToTarget;
            }
        }

        return 0;
    }

    /// <summary>
    /// Returns the owner as IWeapon, character first; null when neither owner exists.
    /// GetOwnerIHealth below follows the same rule.
    /// </summary>
    IWeapon GetOwnerIWeapon()
    {
        if (_ownerCharacter != null)
        {
            return _ownerCharacter;
        }
        
        if (_ownerBuilding != null)
        {
            return _ownerBuilding;
        }
        
        return null;
    }

    IHealth GetOwnerIHealth()
    {
        if (_ownerCharacter != null)
        {
            return _ownerCharacter;
        }
        
        if (_ownerBuilding != null)
        {
            return _ownerBuilding;
        }
        
        return null;
    }

    /// <summary>
    /// The projectile radius applies only when the flag is set and ProjectileCount exceeds 1;
    /// buildings always use Radius.
    /// </summary>
    float GetWeaponRadius(bool useProjectileRadius = false)
    {
        if (_ownerCharacter != null)
        {
            if (_ownerCharacter.CharacterLevelStat != null)
            {
                CharacterModule.CharacterStat characterStat = _ownerCharacter.CharacterLevelStat;
                if (characterStat.ProjectileCount > 1)
                {
                    if (useProjectileRadius)
                    {
                        return characterStat.GetFloat("projectile_radius", 0.0f);
                    }
                }
                
                return characterStat.Radius;
            }
        }
        
        if (_ownerBuilding != null)
        {
            if (_ownerBuilding.BuildingStats != null)
            {
                return _ownerBuilding.BuildingStats.Radius;
            }
        }

        return 0;
    }
    
    /// <summary>
    /// Base damage before type conversion. Units use projectile_damage on multi-projectile weapons,
    /// otherwise Damage multiplied by RushNextDamageMultiplier while rushing, then a team perk.
    /// Damage 50, rush multiplier 2 and infantry perk 1.1 give 110. Team 0 reads Team0BattlePerks,
    /// and any other team reads Team1BattlePerks. Without a MatchManager the result is 0.
    /// </summary>
    float GetWeaponDamage()
    {
        float weaponDamage = 0.0f;
        if (MatchManager.instance == null)
            return weaponDamage;
        
        if (_ownerCharacter != null)
        {
            if (_ownerCharacter.CharacterLevelStat != null)
            {
                CharacterModule.CharacterStat characterStat = _ownerCharacter.CharacterLevelStat;
                if (characterStat.ProjectileCount > 1)
                {
                    weaponDamage = characterStat.GetFloat("projectile_damage", 0.0f);
                }
                else
                {
                    weaponDamage = _ownerCharacter.IsRushing ? _ownerCharacter.CharacterLevelStat.Damage * _ownerCharacter.RushNextDamageMultiplier : _ownerCharacter.CharacterLevelStat.Damage;
                }
            }

            if (_ownerCharacter.IsVehicle)
            {
                weaponDamage *= _ownerCharacter.team == 0 ? MatchManager.instance.Team0BattlePerks.VehicleDamageIncrease : MatchManager.instance.Team1BattlePerks.VehicleDamageIncrease;
            }
            else
            {
                weaponDamage *= _ownerCharacter.team == 0 ? MatchManager.instance.Team0BattlePerks.InfantryDamageInrcease : MatchManager.instance.Team1BattlePerks.InfantryDamageInrcease;
            }
        }
        
        // A building's damage replaces any value set above, so only one owner's damage applies.
        if (_ownerBuilding != null)
        {
            if (_ownerBuilding.BuildingStats != null)
            {
                weaponDamage = _ownerBuilding.BuildingStats.Damage;
            }
            
            weaponDamage *= _ownerBuilding.team == 0 ? MatchManager.instance.Team0BattlePerks.BuildingDamageIncrease : MatchManager.instance.Team1BattlePerks.BuildingDamageIncrease;
        }

        return weaponDamage;
    }

    float GetWeaponSpreadAngle()
    {
        if (_ownerCharacter != null)
        {
            if (_ownerCharacter.CharacterLevelStat != null)
            {
                return _ownerCharacter.CharacterLevelStat.SpreadAngle;
            }
        }
        
        if (_ownerBuilding != null)
        {
            if (_ownerBuilding.BuildingStats != null)
            {
                return _ownerBuilding.BuildingStats.SpreadAngle;
            }
        }

        return 0;
    }

    /// <summary>
    /// Falls back to FULL when no stats are found, which leaves explosion damage unshaped.
    /// </summary>
    DamageSpread GetWeaponSpreadType()
    {
        if (_ownerCharacter != null)
        {
            if (_ownerCharacter.CharacterLevelStat != null)
            {
                return _ownerCharacter.CharacterLevelStat.SpreadType;
            }
        }
        
        if (_ownerBuilding != null)
        {
            if (_ownerBuilding.BuildingStats != null)
            {
                return _ownerBuilding.BuildingStats.SpreadType;
            }
        }

        return DamageSpread.FULL;
    }
    
    void UNetVersion()
    {
    }

    /// <summary>
    /// Each setter below routes through SetSyncVar with its own dirty bit (1, 2, 4, 8). That bit
    /// tells OnSerialize to send the field, and it must match the masks used in OnSerialize and
    /// OnDeserialize.
    /// </summary>
    public bool Networkm_ignoreTarget
    {
        get
        {
            return m_ignoreTarget;
        }
        set
        {
            SetSyncVar<bool>(value, ref m_ignoreTarget, 1u);
        }
    }

    public float NetworkExtraDamagePerShot
    {
        get
        {
            return ExtraDamagePerShot;
        }
        set
        {
            SetSyncVar<float>(value, ref ExtraDamagePerShot, 2u);
        }
    }

    public float NetworkExtraDamageProgress
    {
        get
        {
            return ExtraDamageProgress;
        }
        set
        {
            SetSyncVar<float>(value, ref ExtraDamageProgress, 4u);
        }
    }

    public bool Network_isBarraging
    {
        get
        {
            return _isBarraging;
        }
        set
        {
            SetSyncVar(value, ref _isBarraging, 8u);
        }
    }

    static int kCmdCmdShoot;
    /// <summary>
    /// Registered in the static constructor; runs CmdShoot on the server for the object the message
    /// names.
    /// </summary>
    protected static void InvokeCmdCmdShoot(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("Command CmdShoot called on client.");
            return;
        }
        ((ShootAI)obj).CmdShoot();
    }
    /// <summary>
    /// A host client calls CmdShoot directly. A remote client writes a header, the command id and
    /// this object's netId, and sends it on channel 3, the channel declared on CmdShoot.
    /// </summary>
    public void CallCmdShoot()
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("Command function CmdShoot called on server.");
            return;
        }

        if (isServer)
        {
            CmdShoot();
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)5);
        networkWriter.WritePackedUInt32((uint)kCmdCmdShoot);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendCommandInternal(networkWriter, 3, "CmdShoot");
    }

    static int kRpcRpcShoot;
    /// <summary>
    /// Client-side dispatch for RpcShoot, registered in the static constructor; the other Invoke
    /// handlers below follow the same pattern.
    /// </summary>
    protected static void InvokeRpcRpcShoot(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcShoot called on server.");
            return;
        }
        ((ShootAI)obj).RpcShoot();
    }

    static int kRpcRpcRushImpact;
    /// <summary>
    /// Reads the impact position in the order CallRpcRushImpact wrote it, after the header and
    /// netId.
    /// </summary>
    protected static void InvokeRpcRpcRushImpact(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcRushImpact called on server.");
            return;
        }
        ((ShootAI)obj).RpcRushImpact(reader.ReadVector3());
    }

    static int kRpcRpcCharacterShoot;
    protected static void InvokeRpcRpcCharacterShoot(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcCharacterShoot called on server.");
            return;
        }
        ((ShootAI)obj).RpcCharacterShoot();
    }

    static int kRpcRpcBuildingShoot;
    protected static void InvokeRpcRpcBuildingShoot(NetworkBehaviour obj, NetworkReader reader)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcBuildingShoot called on server.");
            return;
        }
        ((ShootAI)obj).RpcBuildingShoot();
    }

    /// <summary>
    /// Server-only send to all clients on channel 0. The writer layout must match what the paired
    /// Invoke handler reads.
    /// </summary>
    public void CallRpcShoot()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcShoot called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcShoot);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendRPCInternal(networkWriter, 0, "RpcShoot");
    }

    /// <summary>
    /// Appends the impact position after the netId; InvokeRpcRpcRushImpact reads it back with
    /// ReadVector3.
    /// </summary>
    public void CallRpcRushImpact(Vector3 impactPos)
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcRushImpact called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcRushImpact);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        networkWriter.Write(impactPos);
        SendRPCInternal(networkWriter, 0, "RpcRushImpact");
    }

    public void CallRpcCharacterShoot()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcCharacterShoot called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcCharacterShoot);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendRPCInternal(networkWriter, 0, "RpcCharacterShoot");
    }

    public void CallRpcBuildingShoot()
    {
        if (!NetworkServer.active)
        {
            Debug.LogError("RPC Function RpcBuildingShoot called on client.");
            return;
        }

        NetworkWriter networkWriter = new NetworkWriter();
        networkWriter.Write((short)0);
        networkWriter.Write((short)2);
        networkWriter.WritePackedUInt32((uint)kRpcRpcBuildingShoot);
        networkWriter.Write(GetComponent<NetworkIdentity>().netId);
        SendRPCInternal(networkWriter, 0, "RpcBuildingShoot");
    }

    /// <summary>
    /// Binds each command and RPC id to its static handler once for the type, so incoming messages
    /// reach the right method. The ids must be identical on server and clients.
    /// </summary>
    static ShootAI()
    {
        kCmdCmdShoot = 650241464;
        NetworkBehaviour.RegisterCommandDelegate(typeof(ShootAI), kCmdCmdShoot, new NetworkBehaviour.CmdDelegate(InvokeCmdCmdShoot));
        kRpcRpcShoot = 398374818;
        NetworkBehaviour.RegisterRpcDelegate(typeof(ShootAI), kRpcRpcShoot, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcShoot));
        kRpcRpcRushImpact = -410384997;
        NetworkBehaviour.RegisterRpcDelegate(typeof(ShootAI), kRpcRpcRushImpact, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcRushImpact));
        kRpcRpcCharacterShoot = -157320621;
        NetworkBehaviour.RegisterRpcDelegate(typeof(ShootAI), kRpcRpcCharacterShoot, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcCharacterShoot));
        kRpcRpcBuildingShoot = 839324238;
        NetworkBehaviour.RegisterRpcDelegate(typeof(ShootAI), kRpcRpcBuildingShoot, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcBuildingShoot));
        NetworkCRC.RegisterBehaviour("ShootAI", 0);
    }

    /// <summary>
    /// A full sync writes all four fields in a fixed order. A delta sync writes the dirty mask
    /// once, then only the dirty fields in bit order, and writes the mask even when nothing here is
    /// dirty, so OnDeserialize always has one to read. Returns whether this class or the base class
    /// wrote changes.
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool maskWritten;
        bool baseResult = base.OnSerialize(writer, forceAll);
        if (forceAll)
        {
            writer.Write(m_ignoreTarget);
            writer.Write(ExtraDamagePerShot);
            writer.Write(ExtraDamageProgress);
            writer.Write(_isBarraging);
            return true;
        }
        maskWritten = false;
        if ((syncVarDirtyBits & 1u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(m_ignoreTarget);
        }
        if ((syncVarDirtyBits & 2u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(ExtraDamagePerShot);
        }
        if ((syncVarDirtyBits & 4u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(ExtraDamageProgress);
        }
        if ((syncVarDirtyBits & 8u) != 0u)
        {
            if (!maskWritten)
            {
                writer.WritePackedUInt32(syncVarDirtyBits);
                maskWritten = true;
            }
            writer.Write(_isBarraging);
        }
        if (!maskWritten)
        {
            writer.WritePackedUInt32(syncVarDirtyBits);
        }
        return maskWritten || baseResult;
    }

    /// <summary>
    /// Mirrors OnSerialize: the initial state reads all four fields in the same order, and later
    /// updates read the mask, then each field whose bit is set, also in bit order.
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
        if (initialState)
        {
            m_ignoreTarget = reader.ReadBoolean();
            ExtraDamagePerShot = reader.ReadSingle();
            ExtraDamageProgress = reader.ReadSingle();
            _isBarraging = reader.ReadBoolean();
            return;
        }
        int dirtyMask = (int)reader.ReadPackedUInt32();
        if ((dirtyMask & 1) != 0)
        {
            m_ignoreTarget = reader.ReadBoolean();
        }
        if ((dirtyMask & 2) != 0)
        {
            ExtraDamagePerShot = reader.ReadSingle();
        }
        if ((dirtyMask & 4) != 0)
        {
            ExtraDamageProgress = reader.ReadSingle();
        }
        if ((dirtyMask & 8) != 0)
        {
            _isBarraging = reader.ReadBoolean();
        }
    }
}
