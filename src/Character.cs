/*
 * One unit of a squad in battle (a soldier, a dog or a vehicle). The server owns its health:
 * TakeDamage, HealDamage and damage over time change it, and at zero the unit dies, is reported
 * through InterfaceInstances.onDeath (MatchManager counts the HQ and boss deaths there) and to its
 * squad, and is destroyed a few seconds later. It moves through its NavMeshAgent, driven by its
 * behaviour tree, by a rally order or by a rush. Its synced fields are set through the Network*
 * setters before spawning, so clients get them in the spawn message.
 */
using System.Collections;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using CharacterModule;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;

public class Character : NGNetworkBehaviour, IHealth, ITeam, IWeapon
{
	public static List<Character> allInstances = new List<Character>();

	[SyncVar] public string characterName;
	[SyncVar] public NetworkInstanceId squadId;
	[SyncVar] public int squadSlot;
	[SyncVar] public CharacterManager.CharacterTypes characterType;
	[SyncVar] public CharacterManager.SquadTypes squadType;
	[SyncVar] public bool isBoss;
	[SyncVar] public int characterLevel;
	[SyncVar] public int characterRank;
	[SyncVar] public float health;
	[SyncVar] public Vector3 realPosition;
	[SyncVar] public Quaternion realRotation;
	[SyncVar] public bool SquadSpawnWaypointReached;

	[Header("Visuals")]
	public GameObject VisualObject;
	public GameObject napalmEffect;
	public GameObject bioGasEffect;
	public GameObject noMansLandIndicator;
	public GameObject rushImpactEffect;

	/// <summary>
	/// How far this unit sees, for fog of war and for revealing covers.
	/// </summary>
	public float visionRange = 30f;

	/// <summary>
	/// Seconds a dead unit stays on the field before the server destroys it.
	/// </summary>
	public float removeAfterDeathTime = 5f;

	[System.NonSerialized] public float maxHealth;
	[System.NonSerialized] public bool canMove = true;
	[System.NonSerialized] public GameObject LinkedParent;
	[System.NonSerialized] public float RallyDuration;

	public IHealth Damager { get; private set; }
	public bool IsInCover { get; private set; }
	public bool IsRushing { get; private set; }
	public bool IsInsideNML { get; set; }
	public bool RushCooldownReady { get { return Time.time >= _rushReadyTime; } }
	public bool IsRallying { get { return RallyDuration > 0f; } }

	/// <summary>
	/// Degrees per second the unit turns at most, and how fast its turning builds up (from its stats).
	/// </summary>
	public float RotationSpeed
	{
		get { return CharacterLevelStat != null ? CharacterLevelStat.RotationSpeed : 180f; }
	}

	public float RotationAccelerationSpeed
	{
		get { return CharacterLevelStat != null ? CharacterLevelStat.RotationAccelerationSpeed : 100f; }
	}

	public float RushNextDamageMultiplier
	{
		get { return CharacterLevelStat != null ? CharacterLevelStat.GetFloat("rush_damage_multiplier", 2f) : 1f; }
	}

	private Squad _squad;
	private Weapon _weaponRef;
	private ShootAI _shootAI;
	private NavMeshAgent _navAgent;
	private CharacterStat _stat;
	private int _statLevel = -1;
	private float _baseSpeed = -1f;
	private float _rushReadyTime;
	private bool _deathHandled;
	private bool _blinking;
	private readonly HashSet<BehaviorTree> _attackedTargets = new HashSet<BehaviorTree>();

	// Damage over time: the last one set is the one that ticks while active.
	private float _dotAmount;
	private float _dotInterval;
	private float _dotTimeLeft;
	private float _dotAttackSpeedMultiplier = 1f;
	private Coroutine _dotRoutine;

	#region Properties

	public int team
	{
		get { return squad != null ? squad.team : -1; }
	}

	public bool isAlive
	{
		get { return health > 0f; }
	}

	public float healthPercentage
	{
		get { return maxHealth > 0f ? Mathf.Clamp01(health / maxHealth) : 0f; }
	}

	public Squad squad
	{
		get
		{
			if (_squad == null && squadId != NetworkInstanceId.Invalid)
			{
				GameObject go = NetworkServer.active ? NetworkServer.FindLocalObject(squadId) : ClientScene.FindLocalObject(squadId);
				_squad = go != null ? go.GetComponent<Squad>() : null;
				// The server lists its units when it spawns them; a client lists them as they come.
				if (_squad != null && !NetworkServer.active && !_squad.characters.Contains(this))
				{
					_squad.characters.Add(this);
				}
			}
			return _squad;
		}
	}

	public CharacterStat CharacterLevelStat
	{
		get
		{
			if (_stat == null || _statLevel != characterLevel)
			{
				_stat = CharacterManager.GetCharacterStats(squadType, characterLevel);
				_statLevel = characterLevel;
			}
			return _stat;
		}
	}

	public Weapon _weapon
	{
		get
		{
			if (_weaponRef == null)
			{
				_weaponRef = GetComponentInChildren<Weapon>(true);
			}
			return _weaponRef;
		}
	}

	public ShootAI shootAI
	{
		get
		{
			if (_shootAI == null)
			{
				_shootAI = GetComponent<ShootAI>();
			}
			return _shootAI;
		}
	}

	public NavMeshAgent navAgent
	{
		get
		{
			if (_navAgent == null)
			{
				_navAgent = GetComponent<NavMeshAgent>();
			}
			return _navAgent;
		}
	}

	public bool IsVehicle
	{
		get
		{
			switch (characterType)
			{
				case CharacterManager.CharacterTypes.LIGHT_TANK:
				case CharacterManager.CharacterTypes.GOLIATH:
				case CharacterManager.CharacterTypes.JEEP:
				case CharacterManager.CharacterTypes.TINCAN_TANK:
				case CharacterManager.CharacterTypes.BOSS_TANK:
				case CharacterManager.CharacterTypes.HOWITZER:
				case CharacterManager.CharacterTypes.MOTORCYCLE:
				case CharacterManager.CharacterTypes.MEDIUM_TANK:
				case CharacterManager.CharacterTypes.MISSILE_TRUCK:
				case CharacterManager.CharacterTypes.HEAVY_TANK:
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// Dogs bite: they attack from contact range.
	/// </summary>
	public bool IsMelee
	{
		get { return characterType == CharacterManager.CharacterTypes.K9; }
	}

	/// <summary>
	/// A unit is seen when it is within the vision range of a living enemy unit or building.
	/// </summary>
	public bool isVisible
	{
		get
		{
			Vector3 position = cachedTransform.position;
			int myTeam = team;
			for (int i = 0; i < allInstances.Count; i++)
			{
				Character other = allInstances[i];
				if (other != null && other.isAlive && other.team != myTeam && Vector3.Distance(other.cachedTransform.position, position) <= other.visionRange)
				{
					return true;
				}
			}
			for (int i = 0; i < Building.allInstances.Count; i++)
			{
				Building building = Building.allInstances[i];
				if (building != null && building.isAlive && building.team != myTeam && Vector3.Distance(building.cachedTransform.position, position) <= building.visionRange)
				{
					return true;
				}
			}
			return false;
		}
	}

	#endregion

	#region MonoBehaviour

	private void Awake()
	{
		allInstances.Add(this);
		InterfaceInstances.healthInstances.Add(this);
		InterfaceInstances.weaponInstances.Add(this);
		InterfaceInstances.teamInstances.Add(this);
		if (_weapon != null)
		{
			_weapon.owner = this;
		}
	}

	private void Start()
	{
		if (maxHealth <= 0f)
		{
			maxHealth = health;
		}
		if (navAgent != null)
		{
			if (CharacterLevelStat != null)
			{
				navAgent.speed = CharacterLevelStat.MovementSpeed;
			}
			_baseSpeed = navAgent.speed;
		}
		// The behaviour tree's values of this unit: its stats, and its squad's waypoint (its slot of the formation).
		BehaviorTree tree = cachedBehaviourTree;
		if (tree != null && CharacterLevelStat != null)
		{
			tree.SetVariableValue("speed", _baseSpeed);
			tree.SetVariableValue("range", CharacterLevelStat.Range);
			tree.SetVariableValue("AttackSpeed", shootAI != null ? shootAI.AttackSpeed : CharacterLevelStat.RateOfFire);
		}
		if (tree != null && squad != null)
		{
			tree.SetVariableValue("targetPosition", squad.WantedSpawnWaypointPosition + GetDiamondFormationPosition(squad.characters.Count));
		}
	}

	private void Update()
	{
		if (RallyDuration > 0f)
		{
			RallyDuration -= Time.deltaTime;
			if (RallyDuration <= 0f)
			{
				RallyDuration = 0f;
				RestoreSpeed();
			}
		}
		if ((!canMove || !isAlive) && navAgent != null && navAgent.enabled)
		{
			navAgent.isStopped = true;
		}
	}

	private void OnDestroy()
	{
		allInstances.Remove(this);
		InterfaceInstances.healthInstances.Remove(this);
		InterfaceInstances.weaponInstances.Remove(this);
		InterfaceInstances.teamInstances.Remove(this);
		for (int i = 0; i < 2; i++)
		{
			List<IHealth> teamList = TeamHealthList(i);
			if (teamList != null)
			{
				teamList.Remove(this);
			}
		}
		if (_squad != null)
		{
			_squad.RemoveCharacter(this);
		}
	}

	#endregion

	#region Network

	public override void OnStartClient()
	{
		base.OnStartClient();
		if (!isServer)
		{
			cachedTransform.position = realPosition;
			cachedTransform.rotation = realRotation;
		}
		// Looks the squad up now, so the unit joins its squad's list on every client, and its team's list.
		_squad = squad;
		List<IHealth> teamList = TeamHealthList(team);
		if (teamList != null && !teamList.Contains(this))
		{
			teamList.Add(this);
		}
	}

	/// <summary>
	/// The behaviour trees' global list of a team's units (HealthList_Team0/1), null for other teams.
	/// </summary>
	private static List<IHealth> TeamHealthList(int team)
	{
		SharedHealthList sharedList = GlobalVariables.Instance.GetVariable("HealthList_Team" + team) as SharedHealthList;
		return sharedList != null ? sharedList.Value : null;
	}

	#endregion

	#region Health

	/// <summary>
	/// Server only. Damage at or past the remaining health kills the unit.
	/// </summary>
	public void TakeDamage(float amount, IHealth damager = null)
	{
		if (!NetworkServer.active || !isAlive || amount <= 0f)
		{
			return;
		}
		Damager = damager;
		Networkhealth = Mathf.Max(0f, health - amount);
		if (!isAlive)
		{
			OnDeath();
		}
	}

	/// <summary>
	/// Server only; a dead unit is not healed and health never passes the maximum.
	/// </summary>
	public void HealDamage(float amount)
	{
		if (!NetworkServer.active || !isAlive || amount <= 0f)
		{
			return;
		}
		Networkhealth = Mathf.Min(maxHealth, health + amount);
	}

	private void OnDeath()
	{
		if (_deathHandled)
		{
			return;
		}
		_deathHandled = true;
		RallyDuration = 0f;
		IsRushing = false;
		if (navAgent != null && navAgent.enabled)
		{
			navAgent.isStopped = true;
		}
		if (NetworkServer.active && InterfaceInstances.onDeath != null)
		{
			InterfaceInstances.onDeath(this);
		}
		if (squad != null)
		{
			squad.CharacterDied(this);
		}
		if (NetworkServer.active)
		{
			StartCoroutine(RemoveAfterDeath());
		}
	}

	private IEnumerator RemoveAfterDeath()
	{
		yield return new WaitForSeconds(removeAfterDeathTime);
		NetworkServer.Destroy(gameObject);
	}

	/// <summary>
	/// Remembers a damage over time effect (FIRE, POISON, a command's strike) without starting it:
	/// ActivateDamageOverTime starts or stops the ticking. Setting it again renews the duration.
	/// </summary>
	public void SetDamageOverTime(float amount, float interval, float duration, float attackSpeedMultiplier, string source, int level = 0)
	{
		_dotAmount = amount;
		_dotInterval = Mathf.Max(0.1f, interval);
		_dotTimeLeft = duration;
		_dotAttackSpeedMultiplier = attackSpeedMultiplier > 0f ? attackSpeedMultiplier : 1f;
	}

	/// <summary>
	/// Server only: the effect hurts every interval until its duration runs out or it is stopped.
	/// Activating a running effect keeps it going with the values set last.
	/// </summary>
	public void ActivateDamageOverTime(bool active = true)
	{
		if (!active)
		{
			if (_dotRoutine != null)
			{
				StopCoroutine(_dotRoutine);
				_dotRoutine = null;
			}
		}
		else if (_dotRoutine == null && NetworkServer.active && isAlive && _dotTimeLeft > 0f)
		{
			_dotRoutine = StartCoroutine(DamageOverTime());
		}
	}

	private IEnumerator DamageOverTime()
	{
		while (_dotTimeLeft > 0f && isAlive)
		{
			yield return new WaitForSeconds(_dotInterval);
			_dotTimeLeft -= _dotInterval;
			TakeDamage(_dotAmount, null);
		}
		_dotRoutine = null;
	}

	/// <summary>
	/// A unit burning or poisoned attacks at its effect's attack speed multiplier.
	/// </summary>
	public float GetAttackSpeedMultiplier()
	{
		return _dotRoutine != null ? _dotAttackSpeedMultiplier : 1f;
	}

	#endregion

	#region Weapon and targets

	public void Shoot()
	{
		if (_weapon != null)
		{
			_weapon.Shoot();
		}
	}

	public void AddAttackedTarget(BehaviorTree target)
	{
		if (target != null)
		{
			_attackedTargets.Add(target);
		}
	}

	public bool HasAttackedTarget(BehaviorTree target)
	{
		return target != null && _attackedTargets.Contains(target);
	}

	#endregion

	#region Movement

	public float Distance(Character other)
	{
		return ToolKit.Distance2D(cachedTransform.position, other.cachedTransform.position);
	}

	/// <summary>
	/// True when the two agents' circles overlap by more than allowedAmount; a negative amount
	/// widens the test.
	/// </summary>
	public bool Intersects(Character other, float allowedAmount)
	{
		float radius = navAgent != null ? navAgent.radius : 0.5f;
		float otherRadius = other.navAgent != null ? other.navAgent.radius : 0.5f;
		return Distance(other) < radius + otherRadius - allowedAmount;
	}

	/// <summary>
	/// Offset from the squad's position for this unit's slot: slot 0 in the middle, the next
	/// slots on a diamond around it, two units apart, a wider diamond for every four more.
	/// </summary>
	public Vector3 GetDiamondFormationPosition(int count)
	{
		if (count <= 1 || squadSlot <= 0)
		{
			return Vector3.zero;
		}
		float spacing = 2f * (1 + (squadSlot - 1) / 4);
		switch ((squadSlot - 1) % 4)
		{
			case 0: return new Vector3(0f, 0f, spacing);
			case 1: return new Vector3(-spacing, 0f, 0f);
			case 2: return new Vector3(spacing, 0f, 0f);
			default: return new Vector3(0f, 0f, -spacing);
		}
	}

	/// <summary>
	/// Server: runs to its slot of the squad's formation at the rally point at the given speed until the rally time is over; targets
	/// are ignored meanwhile.
	/// </summary>
	public void RallyTo(float duration, Vector3 position, float speedMultiplier)
	{
		if (!isAlive)
		{
			return;
		}
		RallyDuration = duration;
		MoveTo(position + GetDiamondFormationPosition(squad != null ? squad.characters.Count : 1), speedMultiplier);
	}

	/// <summary>
	/// Server: charges the enemy found near the rally point at the given speed; the behaviour tree
	/// picks it as a target once in range.
	/// </summary>
	public void RallyAttackAgainst(GameObject target, float speedMultiplier)
	{
		if (!isAlive || target == null)
		{
			return;
		}
		MoveTo(target.transform.position, speedMultiplier);
	}

	/// <summary>
	/// Server: runs at the behaviour tree's target at rush speed; the next hit deals RushNextDamageMultiplier
	/// times the damage, then ConsumeRush ends the rush and starts its cooldown.
	/// </summary>
	public void RushAgainstTarget(GameObject target)
	{
		if (!isAlive || target == null || !RushCooldownReady)
		{
			return;
		}
		IsRushing = true;
		MoveTo(target.transform.position, CharacterLevelStat != null ? CharacterLevelStat.GetFloat("rush_speed_multiplier", 2f) : 2f);
	}

	public void ConsumeRush()
	{
		IsRushing = false;
		_rushReadyTime = Time.time + (CharacterLevelStat != null ? CharacterLevelStat.GetFloat("rush_cooldown", 10f) : 10f);
		RestoreSpeed();
	}

	/// <summary>
	/// Clients: the rush hit's effect where it landed.
	/// </summary>
	public void RushImpact(Vector3 position)
	{
		if (rushImpactEffect != null)
		{
			Destroy(Instantiate(rushImpactEffect, position, Quaternion.identity), 2f);
		}
	}

	/// <summary>
	/// Server: the behaviour tree keeps a unit in cover where it is until cover is removed.
	/// </summary>
	public void SetInCover(bool status)
	{
		IsInCover = status;
	}

	private void MoveTo(Vector3 position, float speedMultiplier)
	{
		if (navAgent == null || !navAgent.enabled)
		{
			return;
		}
		if (_baseSpeed < 0f)
		{
			_baseSpeed = navAgent.speed;
		}
		navAgent.speed = _baseSpeed * speedMultiplier;
		navAgent.isStopped = false;
		navAgent.SetDestination(position);
		// The behaviour tree walks the unit there: it starts again from its root, its seek going to "targetPosition".
		BehaviorTree tree = cachedBehaviourTree;
		if (tree != null)
		{
			tree.SetVariableValue("speed", navAgent.speed);
			tree.SetVariableValue("targetPosition", position);
			tree.DisableBehavior();
			tree.EnableBehavior();
		}
	}

	private void RestoreSpeed()
	{
		if (navAgent != null && _baseSpeed >= 0f)
		{
			navAgent.speed = _baseSpeed;
			if (cachedBehaviourTree != null)
			{
				cachedBehaviourTree.SetVariableValue("speed", _baseSpeed);
			}
		}
	}

	#endregion

	#region Looks

	public void SetHighlight(Color color)
	{
		foreach (Renderer ren in GetComponentsInChildren<Renderer>())
		{
			if (ren.sharedMaterial != null && ren.sharedMaterial.HasProperty("_HighlightColor"))
			{
				ren.material.SetColor("_HighlightColor", color);
			}
		}
	}

	/// <summary>
	/// Flashes the unit's visuals on and off (a Goliath about to explode).
	/// </summary>
	public void Blink(bool blink)
	{
		if (_blinking == blink)
		{
			return;
		}
		_blinking = blink;
		if (blink)
		{
			StartCoroutine(BlinkRoutine());
		}
		else
		{
			ToolKit.SetActive(VisualObject, true);
		}
	}

	private IEnumerator BlinkRoutine()
	{
		while (_blinking && VisualObject != null)
		{
			VisualObject.SetActive(!VisualObject.activeSelf);
			yield return new WaitForSeconds(0.15f);
		}
	}

	[ClientRpc]
	public void RpcAddNapalmEffect(bool isVehicle)
	{
		ToolKit.SetActive(napalmEffect, true);
	}

	[ClientRpc]
	public void RpcAddBioGasEffect(bool isVehicle)
	{
		ToolKit.SetActive(bioGasEffect, true);
	}

	[ClientRpc]
	public void RpcEnableNoManslandIndic(bool enable)
	{
		ToolKit.SetActive(noMansLandIndicator, enable && Squad.playerInstance != null && team == Squad.playerInstance.team);
	}

	#endregion

	#region UNET generated

	private static int kRpcRpcAddNapalmEffect = 1716348211;
	private static int kRpcRpcAddBioGasEffect = -1291460815;
	private static int kRpcRpcEnableNoManslandIndic = 1340531137;

	static Character()
	{
		NetworkBehaviour.RegisterRpcDelegate(typeof(Character), kRpcRpcAddNapalmEffect, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcAddNapalmEffect));
		NetworkBehaviour.RegisterRpcDelegate(typeof(Character), kRpcRpcAddBioGasEffect, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcAddBioGasEffect));
		NetworkBehaviour.RegisterRpcDelegate(typeof(Character), kRpcRpcEnableNoManslandIndic, new NetworkBehaviour.CmdDelegate(InvokeRpcRpcEnableNoManslandIndic));
		NetworkCRC.RegisterBehaviour("Character", 0);
	}

	protected static void InvokeRpcRpcAddNapalmEffect(NetworkBehaviour obj, NetworkReader reader)
	{
		((Character)obj).RpcAddNapalmEffect(reader.ReadBoolean());
	}

	protected static void InvokeRpcRpcAddBioGasEffect(NetworkBehaviour obj, NetworkReader reader)
	{
		((Character)obj).RpcAddBioGasEffect(reader.ReadBoolean());
	}

	protected static void InvokeRpcRpcEnableNoManslandIndic(NetworkBehaviour obj, NetworkReader reader)
	{
		((Character)obj).RpcEnableNoManslandIndic(reader.ReadBoolean());
	}

	public void CallRpcAddNapalmEffect(bool isVehicle)
	{
		SendBoolRpc(kRpcRpcAddNapalmEffect, isVehicle, "RpcAddNapalmEffect");
	}

	public void CallRpcAddBioGasEffect(bool isVehicle)
	{
		SendBoolRpc(kRpcRpcAddBioGasEffect, isVehicle, "RpcAddBioGasEffect");
	}

	public void CallRpcEnableNoManslandIndic(bool enable)
	{
		SendBoolRpc(kRpcRpcEnableNoManslandIndic, enable, "RpcEnableNoManslandIndic");
	}

	private void SendBoolRpc(int rpcId, bool value, string rpcName)
	{
		if (!NetworkServer.active)
		{
			Debug.LogError("RPC Function " + rpcName + " called on client.");
			return;
		}
		NetworkWriter writer = new NetworkWriter();
		writer.Write((short)0);
		writer.Write((short)2);
		writer.WritePackedUInt32((uint)rpcId);
		writer.Write(GetComponent<NetworkIdentity>().netId);
		writer.Write(value);
		SendRPCInternal(writer, 0, rpcName);
	}

	public string NetworkcharacterName
	{
		get { return characterName; }
		set { SetSyncVar(value, ref characterName, 1U); }
	}

	public NetworkInstanceId NetworksquadId
	{
		get { return squadId; }
		set { SetSyncVar(value, ref squadId, 2U); _squad = null; }
	}

	public int NetworksquadSlot
	{
		get { return squadSlot; }
		set { SetSyncVar(value, ref squadSlot, 4U); }
	}

	public CharacterManager.CharacterTypes NetworkcharacterType
	{
		get { return characterType; }
		set { SetSyncVar(value, ref characterType, 8U); }
	}

	public CharacterManager.SquadTypes NetworksquadType
	{
		get { return squadType; }
		set { SetSyncVar(value, ref squadType, 16U); }
	}

	public bool NetworkisBoss
	{
		get { return isBoss; }
		set { SetSyncVar(value, ref isBoss, 32U); }
	}

	public int NetworkcharacterLevel
	{
		get { return characterLevel; }
		set { SetSyncVar(value, ref characterLevel, 64U); }
	}

	public int NetworkcharacterRank
	{
		get { return characterRank; }
		set { SetSyncVar(value, ref characterRank, 128U); }
	}

	/// <summary>
	/// The first health set (before spawning) is also the maximum.
	/// </summary>
	public float Networkhealth
	{
		get { return health; }
		set
		{
			SetSyncVar(value, ref health, 256U);
			if (maxHealth <= 0f)
			{
				maxHealth = value;
			}
		}
	}

	public Vector3 NetworkrealPosition
	{
		get { return realPosition; }
		set { SetSyncVar(value, ref realPosition, 512U); }
	}

	public Quaternion NetworkrealRotation
	{
		get { return realRotation; }
		set { SetSyncVar(value, ref realRotation, 1024U); }
	}

	public bool NetworkSquadSpawnWaypointReached
	{
		get { return SquadSpawnWaypointReached; }
		set { SetSyncVar(value, ref SquadSpawnWaypointReached, 2048U); }
	}

	private const int SyncVarCount = 12;

	/// <summary>
	/// A full state writes every field; a delta writes the dirty mask, then the dirty fields in
	/// bit order, the same order OnDeserialize reads them.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		bool wroteBase = base.OnSerialize(writer, forceAll);
		if (forceAll)
		{
			for (int bit = 0; bit < SyncVarCount; bit++)
			{
				WriteSyncVar(writer, bit);
			}
			return true;
		}
		uint dirty = syncVarDirtyBits;
		writer.WritePackedUInt32(dirty);
		for (int bit = 0; bit < SyncVarCount; bit++)
		{
			if ((dirty & (1U << bit)) != 0U)
			{
				WriteSyncVar(writer, bit);
			}
		}
		return dirty != 0U || wroteBase;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		base.OnDeserialize(reader, initialState);
		uint dirty = initialState ? uint.MaxValue : reader.ReadPackedUInt32();
		for (int bit = 0; bit < SyncVarCount; bit++)
		{
			if ((dirty & (1U << bit)) != 0U)
			{
				ReadSyncVar(reader, bit);
			}
		}
		if (maxHealth <= 0f)
		{
			maxHealth = health;
		}
		if (!isAlive && maxHealth > 0f)
		{
			OnDeath();
		}
	}

	private void WriteSyncVar(NetworkWriter writer, int bit)
	{
		switch (bit)
		{
			case 0: writer.Write(characterName ?? string.Empty); break;
			case 1: writer.Write(squadId); break;
			case 2: writer.WritePackedUInt32((uint)squadSlot); break;
			case 3: writer.WritePackedUInt32((uint)characterType); break;
			case 4: writer.WritePackedUInt32((uint)squadType); break;
			case 5: writer.Write(isBoss); break;
			case 6: writer.WritePackedUInt32((uint)characterLevel); break;
			case 7: writer.WritePackedUInt32((uint)characterRank); break;
			case 8: writer.Write(health); break;
			case 9: writer.Write(realPosition); break;
			case 10: writer.Write(realRotation); break;
			case 11: writer.Write(SquadSpawnWaypointReached); break;
		}
	}

	private void ReadSyncVar(NetworkReader reader, int bit)
	{
		switch (bit)
		{
			case 0: characterName = reader.ReadString(); break;
			case 1: squadId = reader.ReadNetworkId(); _squad = null; break;
			case 2: squadSlot = (int)reader.ReadPackedUInt32(); break;
			case 3: characterType = (CharacterManager.CharacterTypes)reader.ReadPackedUInt32(); break;
			case 4: squadType = (CharacterManager.SquadTypes)reader.ReadPackedUInt32(); break;
			case 5: isBoss = reader.ReadBoolean(); break;
			case 6: characterLevel = (int)reader.ReadPackedUInt32(); break;
			case 7: characterRank = (int)reader.ReadPackedUInt32(); break;
			case 8: health = reader.ReadSingle(); break;
			case 9: realPosition = reader.ReadVector3(); break;
			case 10: realRotation = reader.ReadQuaternion(); break;
			case 11: SquadSpawnWaypointReached = reader.ReadBoolean(); break;
		}
	}

	#endregion
}
