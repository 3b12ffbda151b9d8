/*
 * Base of every battle building: the two HQs of the map and the buildings that engineers put up
 * from command cards. Its stats come from BuildingManager by class name and level. The server
 * owns its health: TakeDamage lowers it and at zero the building dies on every machine (OnDeath),
 * is reported through InterfaceInstances.onDeath (MatchManager ends the match when an HQ dies) and,
 * unless it is an HQ, is destroyed a few seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using BuildingModule;
using UnityEngine;
using UnityEngine.Networking;

public class Building : NGNetworkBehaviour, IHealth, ITeam, IWeapon
{
	public static List<Building> allInstances = new List<Building>();

	[SerializeField] private int m_team = -1;

	[SyncVar] public float health;
	[SyncVar] public int Level = 1;

	public GameObject Visuals;
	public GameObject VisualRange;
	public BuildingIndicator BuildingIndicator;

	/// <summary>
	/// How far this building sees, for fog of war, mines and covers.
	/// </summary>
	public float visionRange = 30f;

	/// <summary>
	/// Seconds a destroyed building stays on the field before the server removes it.
	/// </summary>
	public float removeAfterDeathTime = 5f;

	[System.NonSerialized] public float maxHealth;
	[System.NonSerialized] public bool IsBuilt = true;
	[System.NonSerialized] public BuildingStat BuildingStats;

	private float _lastDamageTime = float.MinValue;
	private bool _deathHandled;
	private Weapon _weaponRef;
	private ShootAI _shootAI;

	#region Properties

	public int team
	{
		get { return m_team; }
		set { m_team = value; }
	}

	public bool isAlive
	{
		get { return health > 0f; }
	}

	public float healthPercentage
	{
		get { return maxHealth > 0f ? Mathf.Clamp01(health / maxHealth) : 0f; }
	}

	public bool IsHq
	{
		get { return this is Building_HQ; }
	}

	public float TimeFromLastDamage
	{
		get { return Time.time - _lastDamageTime; }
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

	/// <summary>
	/// A building is seen when it is within the vision range of a living enemy unit or building.
	/// </summary>
	public bool isVisible
	{
		get
		{
			Vector3 position = cachedTransform.position;
			for (int i = 0; i < Character.allInstances.Count; i++)
			{
				Character other = Character.allInstances[i];
				if (other != null && other.isAlive && other.team != team && Vector3.Distance(other.cachedTransform.position, position) <= other.visionRange)
				{
					return true;
				}
			}
			for (int i = 0; i < allInstances.Count; i++)
			{
				Building other = allInstances[i];
				if (other != null && other.isAlive && other.team != team && Vector3.Distance(other.cachedTransform.position, position) <= other.visionRange)
				{
					return true;
				}
			}
			return false;
		}
	}

	#endregion

	#region Lifecycle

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
		InitMapStats();
		if (maxHealth <= 0f)
		{
			maxHealth = health;
		}
		OnStart();
	}

	protected virtual void OnStart()
	{
	}

	/// <summary>
	/// A building placed with the map (an HQ) takes the stats of its team's rank; a building put up
	/// by engineers gets them from BuildingEngineering.
	/// </summary>
	public override void OnStartServer()
	{
		base.OnStartServer();
		InitMapStats();
	}

	private void InitMapStats()
	{
		if (!NetworkServer.active || BuildingStats != null || GetComponent<BuildingEngineering>() != null)
		{
			return;
		}
		if (IsHq && MatchManager.instance != null)
		{
			int xp = team == 0 ? MatchManager.instance.team0xp : MatchManager.instance.team1xp;
			NetworkLevel = Mathf.Max(1, ProfileManager.GetRankForXP(xp));
		}
		InitStats(Level);
	}

	protected virtual void OnDestroy()
	{
		allInstances.Remove(this);
		InterfaceInstances.healthInstances.Remove(this);
		InterfaceInstances.weaponInstances.Remove(this);
		InterfaceInstances.teamInstances.Remove(this);
	}

	#endregion

	#region Health

	/// <summary>
	/// Loads the stats of this building type at the level; health starts full, raised by the
	/// team officer's building health perk.
	/// </summary>
	public void InitStats(int level)
	{
		if (NetworkServer.active)
		{
			NetworkLevel = level;
		}
		else
		{
			Level = level;
		}
		BuildingStats = BuildingManager.GetBuildingStats(GetType().Name, level);
		if (BuildingStats == null)
		{
			Debug.LogError("Building.InitStats(): no stats for " + GetType().Name + " level " + level);
			return;
		}
		float perk = 1f;
		if (MatchManager.instance != null)
		{
			perk = Mathf.Max(1f, team == 0 ? MatchManager.instance.Team0BattlePerks.BuildingHealthIncrease : MatchManager.instance.Team1BattlePerks.BuildingHealthIncrease);
		}
		if (cachedBehaviourTree != null)
		{
			cachedBehaviourTree.SetVariableValue("AttackSpeed", BuildingStats.RateOfFire);   // the seconds of its tree's shot cycle
		}
		maxHealth = BuildingStats.MaxHealth * perk;
		if (NetworkServer.active)
		{
			Networkhealth = maxHealth;
		}
		else
		{
			health = maxHealth;
		}
	}

	/// <summary>
	/// Server only. Damage at or past the remaining health destroys the building.
	/// </summary>
	public void TakeDamage(float amount, IHealth damager)
	{
		if (!NetworkServer.active || !isAlive || amount <= 0f)
		{
			return;
		}
		_lastDamageTime = Time.time;
		Networkhealth = Mathf.Max(0f, health - amount);
		if (!isAlive)
		{
			HandleDeath();
		}
	}

	private void HandleDeath()
	{
		if (_deathHandled)
		{
			return;
		}
		_deathHandled = true;
		OnDeath();
	}

	/// <summary>
	/// Runs on the server and on every client when the health reaches zero.
	/// </summary>
	protected virtual void OnDeath()
	{
		ToolKit.SetActive(BuildingIndicator, false);
		ToolKit.SetActive(VisualRange, false);
		if (!NetworkServer.active)
		{
			return;
		}
		if (InterfaceInstances.onDeath != null)
		{
			InterfaceInstances.onDeath(this);
		}
		if (!IsHq)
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
	/// Takes down a building whose engineer died before finishing it: its visuals, range and
	/// progress bar go away (BuildingEngineering destroys the object afterwards).
	/// </summary>
	public void DestroyBuilding()
	{
		ToolKit.SetActive(Visuals, false);
		ToolKit.SetActive(VisualRange, false);
		ToolKit.SetActive(BuildingIndicator, false);
	}

	#endregion

	#region Looks

	/// <summary>
	/// Shows or hides the building's visuals; force applies the state even when it is already set.
	/// </summary>
	public void ShouldBeVisible(bool visible, bool force = false)
	{
		if (Visuals != null && (force || Visuals.activeSelf != visible))
		{
			Visuals.SetActive(visible);
		}
	}

	/// <summary>
	/// The construction progress bar, shown while an engineer builds.
	/// </summary>
	[ClientRpc]
	public void RpcShowBuildingIndic(bool show)
	{
		ToolKit.SetActive(BuildingIndicator, show);
	}

	public void Shoot()
	{
		if (_weapon != null)
		{
			_weapon.Shoot();
		}
	}

	#endregion

	#region UNET generated

	public float Networkhealth
	{
		get { return health; }
		set { SetSyncVar(value, ref health, 1U); }
	}

	public int NetworkLevel
	{
		get { return Level; }
		set { SetSyncVar(value, ref Level, 2U); }
	}

	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		bool wroteBase = base.OnSerialize(writer, forceAll);
		if (forceAll)
		{
			writer.Write(health);
			writer.WritePackedUInt32((uint)Level);
			writer.Write(maxHealth);
			return true;
		}
		uint dirty = syncVarDirtyBits;
		writer.WritePackedUInt32(dirty);
		if ((dirty & 1U) != 0U)
		{
			writer.Write(health);
		}
		if ((dirty & 2U) != 0U)
		{
			writer.WritePackedUInt32((uint)Level);
		}
		return dirty != 0U || wroteBase;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		base.OnDeserialize(reader, initialState);
		if (initialState)
		{
			health = reader.ReadSingle();
			Level = (int)reader.ReadPackedUInt32();
			maxHealth = reader.ReadSingle();
		}
		else
		{
			uint dirty = reader.ReadPackedUInt32();
			if ((dirty & 1U) != 0U)
			{
				health = reader.ReadSingle();
			}
			if ((dirty & 2U) != 0U)
			{
				Level = (int)reader.ReadPackedUInt32();
			}
		}
		if (!isAlive && maxHealth > 0f)
		{
			HandleDeath();
		}
	}

	#endregion
}
