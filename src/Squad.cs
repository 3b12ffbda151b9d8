/*
 * Manages one networked squad under Unity's UNet API: either a group of Character members or a
 * command (strike, heal, cover, rally) owned by a team. When authority starts, OnStartAuthority
 * builds a CharData or CommandData from the synced Type, CommandType, Rank and Level and passes it
 * to NetworkSpawnTunnel, directly on the server or through a command from a client. The static
 * playerInstance, selectedInstance and allInstances are shared by every squad and drive team
 * checks, selection, cover orders and spawn counting. Strike coroutines run on the server, hold
 * commandRunning while active, and destroy the squad when they finish. Cover and rally orders go
 * from the owning client to the server as commands and come back to clients as RPCs.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

using System.Collections.Generic;
using System.Linq;

public partial class Squad : NGNetworkBehaviour, ITeam, IHealth {

	/// <summary>
	/// The local player's own squad, set in OnStartLocalPlayer. Many checks compare a squad's team
	/// with this one's to tell own-side squads from enemies, and those checks are skipped while it
	/// is null.
	/// </summary>
	public static Squad playerInstance = null;
	/// <summary>
	/// Every enabled squad. OnEnable adds and OnDisable removes, so disabled squads are ignored by
	/// CmdOrderCover and spawnedCount.
	/// </summary>
	public static List<Squad> allInstances = new List<Squad>();

	// this 2 splits are team related
	[SyncVar] internal bool isAuthorSquad = false;
	[SyncVar] internal bool isBot = false;

	/// <summary>
	/// Copied into CharData in OnStartAuthority. A reinforcement squad spawns one character instead
	/// of the unit count, and is left out of the deploy tracking in OnStartClient and the
	/// command-point HUD animation in Start.
	/// </summary>
	[SyncVar] internal bool isReinforcements = false;
	[SyncVar] internal bool isBoss = false;


	/// <summary>
	/// Type and CommandType together decide the squad's kind: a unit squad has a character type and
	/// COMMAND_NONE, and a command squad has a CommandType other than COMMAND_NONE.
	/// OnStartAuthority and OnStartClient branch on this pair.
	/// </summary>
	[SyncVar] internal CharacterModule.CharacterManager.SquadTypes Type = CharacterModule.CharacterManager.SquadTypes.NONE;
	[SyncVar] internal CommandModule.CommandManager.CommandTypes CommandType = CommandModule.CommandManager.CommandTypes.COMMAND_NONE;
	[SyncVar] internal int Rank = 0;
	[SyncVar] internal int Level = 0;
	[SyncVar] public int BuildingId = 0;

	internal float availableDeathSoundTime;
	internal float availableShootSoundTime;

	/// <summary>
	/// Members of a unit squad. Removing the last one through RemoveCharacter can destroy the
	/// squad, and the server destroys all of them in OnDisable.
	/// </summary>
	internal List<Character> characters = new List<Character>();
	internal List<CommandAgent> commandAgents = new List<CommandAgent>();

	[SyncVar] internal int PlayerRank = 0;
	[SyncVar] public bool HasSquadLinked = false;
	[NonSerialized] public GameObject LinkedParent;
	/// <summary>
	/// Dig-in visual created per client by RpcShowCoverObject. It is destroyed when the squad dies,
	/// when it is disabled, and before a new one is made.
	/// </summary>
	[NonSerialized] GameObject InCoverObject;

	/// <summary>
	/// A plain field rather than a SyncVar; CmdSetPlayerMedalRank writes it on the server.
	/// </summary>
	internal int PlayerMedalRank = 0;

	[SyncVar] internal ProfileManager.ACHIEVEMENT_ID ShowOffAchievementID_String;
	[SyncVar] internal int ShowOffAchievementStep;

	/// <summary>
	/// Runs on the server. It assigns through NetworkPlayerRank, the same Network-prefixed setter
	/// this class uses for all its synced fields.
	/// </summary>
	[Command]
	private void CmdSetPlayerRank(int rank)
	{
		NetworkPlayerRank = rank;
	}

	/// <summary>
	/// Sends the achievement id and step in one call, so both synced fields are updated in the same
	/// server step.
	/// </summary>
	[Command]
	private void CmdSetPlayerShowOffAchievementInfo(ProfileManager.ACHIEVEMENT_ID ID, int step)
	{
		NetworkShowOffAchievementID_String = ID;
		NetworkShowOffAchievementStep = step;
	}

	[Command]
	private void CmdSetPlayerMedalRank(int rank)
	{
		PlayerMedalRank = rank;
	}

	/// <summary>
	/// Invoked near the end of OnStartAuthority for each squad that gains authority, after its
	/// members have been requested. It is skipped when that method returns early because the owning
	/// player has no identity.
	/// </summary>
	internal static System.Action OnSpawn;

	/// <summary>
	/// Cached leader. The getter re-runs RefreshLeader whenever the cache is null or refers to a
	/// destroyed object, because Unity's bool conversion is false for destroyed objects.
	/// </summary>
	Character _leaderCharacter = null;
	public Character leaderCharacter 
	{ 
		get
		{
			if (!_leaderCharacter)
			{
				RefreshLeader();
			}

			return _leaderCharacter;
		}

		set
		{
			_leaderCharacter = value;
		}
	}

	/// <summary>
	/// Re-checks the leader every frame and lifts commandIndicator by 30 units per second. For
	/// example, at 60 frames per second each frame adds 0.5 to its local y.
	/// </summary>
	void Update()
	{
		RefreshLeader();

		if (commandIndicator)
		{
			Vector3 localPos = commandIndicator.cachedTransform.localPosition;
			localPos.y += Time.deltaTime * 30;
			commandIndicator.cachedTransform.localPosition = localPos;
		}
	}

	/// <summary>
	/// Reads _leaderCharacter directly, without refreshing it, so it returns null until a leader
	/// has been chosen or when that leader has no shootAI.
	/// </summary>
	public NGNetworkBehaviour currentTarget
	{
		get
		{
			if (_leaderCharacter && _leaderCharacter.shootAI)
			{
				return _leaderCharacter.shootAI.currentTarget;
			}
			return null;
		}
	}

	/// <summary>
	/// The squad is destroyed one second later only when no characters and no agents remain and no
	/// strike coroutine is running. Strike coroutines destroy the squad themselves when they end.
	/// </summary>
	public void RemoveCharacter(Character c) {
		characters.Remove(c);
		if ( characters.Count == 0 && commandAgents.Count == 0 && !commandRunning) Destroy(gameObject, 1); 
	}

	public void RemoveCommandAgent(CommandAgent a) {
		commandAgents.Remove(a);
		if ( commandAgents.Count == 0 && characters.Count == 0 && !commandRunning) Destroy(gameObject, 1); 
	}

	/// <summary>
	/// Ignores characters that belong to another squad. When no member is left alive, it deselects
	/// the squad, removes the cover visual and schedules destruction in 10 seconds;
	/// _removalInProgress stops later deaths from starting a second timer. Otherwise, if the leader
	/// died, a new leader is chosen.
	/// </summary>
	public void CharacterDied(Character c)
	{
		if (c.squad != this) return;

		if (!isAlive)
		{
			SetSelected(false);

			if (InCoverObject)
			{
				Destroy(InCoverObject);
			}

			if (!_removalInProgress)
			{
				_removalInProgress = true;
				StartCoroutine(RemoveSquadInTime(10));
			}
		}
		else if (c == leaderCharacter)
		{
			RefreshLeader();
		}
	}

	private bool _removalInProgress = false;
	private IEnumerator RemoveSquadInTime(float time)
	{
		yield return new WaitForSeconds(time);
		Destroy(gameObject);
	}

	public static System.Action<Squad, Character, Character> onLeaderChanged;
	/// <summary>
	/// Keeps the current leader while it is alive. Otherwise it picks the first living,
	/// non-destroyed character in list order; for example, [dead A, alive B, alive C] gives B.
	/// onLeaderChanged receives (squad, new, old) only when the reference actually changed, and new
	/// is null once every member is dead.
	/// </summary>
	public void RefreshLeader()
	{
		if (_leaderCharacter != null && _leaderCharacter.isAlive)
		{
			return;
		}

        Character oldLeaderRef = _leaderCharacter;
		_leaderCharacter = null;

		for (int i = 0; i < characters.Count; ++i)
		{
			Character c = characters[i];
			if (c && c.isAlive)
			{
				_leaderCharacter = c;
				break;
			}
		}

        if(oldLeaderRef != _leaderCharacter)
			onLeaderChanged?.Invoke(this, _leaderCharacter, oldLeaderRef);
	}

	/// <summary>
	/// Only one squad is selected at a time across the game.
	/// </summary>
	internal static Squad selectedInstance = null;
	internal bool isSelected { get { return selectedInstance == this; } }

	/// <summary>
	/// A deselect request on a squad that is not selected does nothing. Squads of a different team
	/// from the local player's squad can be neither selected nor deselected; with no
	/// playerInstance, that team check is skipped.
	/// </summary>
	internal void SetSelected(bool b) {
		if ( !b && !isSelected ) return;
		if ( playerInstance && team != playerInstance.team ) return;

		if ( b ) selectedInstance = this;
		if ( !b && isSelected ) selectedInstance = null;
	}

	// name syncronization
	[SyncVar(hook="OnNameChanged")] public string playerName = string.Empty;

	/// <summary>
	/// Runs on the server. It also renames the GameObject there, so "Alpha" becomes "Alpha_Squad".
	/// </summary>
	[Command(channel=0)]
	public void CmdNameChange(string value) {
		NetworkplayerName = value;
		name = value + "_Squad";
	}

	// index syncronization
	[SyncVar(hook="OnXPChanged")] public int playerXP = -1;
	/// <summary>
	/// A value of -1 means the squad has no HUD slot; RefreshData only touches a health bar when
	/// the index is 0 or above.
	/// </summary>
	[SyncVar(hook="OnIndexChanged")] public int playerIndex = -1;

	[Command(channel=0)]
	public void CmdIndexChange(int value) {

		NetworkplayerIndex = value;

	}
	
	// team syncronization
	[SyncVar(hook="OnTeamChanged")] internal int _team = -1;
	/// <summary>
	/// Read-only for callers. Changes go through CmdTeamChange, and the OnTeamChanged hook applies
	/// them on clients.
	/// </summary>
	public int team { get { return _team; }}

	Indicator commandIndicator = null;
	[Command(channel=0)]
	public void CmdTeamChange(int value) {
		Network_team = value;
	}

	/// <summary>
	/// Stats for the command strikes. Each activation method returns early while it is null, and
	/// the coroutines read radius, duration and per-tick values from it.
	/// </summary>
	internal CommandModule.CommandStat agentStat;

	/// <summary>
	/// True while a gas, napalm or heal coroutine is running. It stops RemoveCharacter and
	/// RemoveCommandAgent from destroying the squad mid-strike.
	/// </summary>
	private bool commandRunning = false;

	/// <summary>
	/// Deducts command points from this squad's team, but only when a MatchManager exists and holds
	/// authority.
	/// </summary>
	[Command]
	public void CmdRemoveCommandPoints(int points) {
		if (MatchManager.instance && MatchManager.instance.hasAuthority) {
			MatchManager.instance.RemoveCommandPoints(team, points);
		}
	}

	/// <summary>
	/// A SyncVar with a hook is not assigned automatically in UNet, so each hook stores the
	/// incoming value itself before refreshing the HUD.
	/// </summary>
	void OnNameChanged(string value) {
		NetworkplayerName = value;
		RefreshData();
	}

	void OnXPChanged(int value) {
		NetworkplayerXP = value;
		// The host's MatchManager also forwards the new XP as the team's XP.
		if (MatchManager.instance && MatchManager.instance.hasAuthority)
			MatchManager.instance.CallCmdSetTeamXP(team, playerXP);
		RefreshData();
	}

	void OnIndexChanged(int value) {
		NetworkplayerIndex = value;
		RefreshData();
	}

	void OnTeamChanged(int value) {
		Network_team = value;
		RefreshData();
	}

	/// <summary>
	/// Uses playerIndex as a slot in GUIManager's playerHealth list. It writes the player name and
	/// team color and points the bar at this squad as its targetHealth.
	/// </summary>
	internal void RefreshData() {
		
		if ( playerIndex >= 0 ) {
			HealthBar hb = GUIManager.instance.playerHealth[playerIndex] as HealthBar;
			if ( hb ) {
				if ( hb.playerName ) hb.playerName.text = playerName;
				if ( hb.healthBar) hb.healthBar.color = MatchManager.GetTeamColor(team);
				hb.targetHealth = this;
			}
		}
	}

	/// <summary>
	/// Sums current health over non-null members and divides by the first member's maxHealth times
	/// the list count. For example, three members with maxHealth 100 and health 100, 50 and 0 give
	/// 150 / 300 = 0.5. Null entries still count toward the divisor, and an empty list returns 0.
	/// </summary>
	public float healthPercentage {
		get {
			float maxHealth = 0;
			float totalHealth = 0;

			for ( int i=0; i<characters.Count; ++i ) {
				Character c = characters[i];
				if ( c == null ) continue;
				if ( maxHealth == 0) maxHealth = c.maxHealth * characters.Count;
				totalHealth+=c.health;
			}
			return maxHealth > 0 ? totalHealth / maxHealth : 0;
		}
	}

    /// <summary>
    /// Exposes the leader's weapon and ignores assignments.
    /// </summary>
    [HideInInspector] public Weapon _weapon
    {
        get { return leaderCharacter ? leaderCharacter._weapon : null; }
        set { }
    }

	public void Shoot() {
	}


	/// <summary>
	/// For debug purposes, returns info about the squad..
	/// </summary>
	/// <returns></returns>
	string DebugString()
	{
		return "Team: " + team + " Index: " + playerIndex + " LOCAL: " + (isLocalPlayer ? "TRUE":"FALSE") + " AUTHORITY: " + (base.hasAuthority ? "TRUE":"FALSE") + " Name: " + playerName;
	}

	/// <summary>
	/// Runs on every client. For squads on the local player's team it reports the deployment:
	/// non-reinforcement unit squads report USE_UNITS with their deploy cost and card type, and
	/// command squads report USE_COMMANDS with a building flag plus one step of the
	/// SPECIALIST_CROSS achievement.
	/// </summary>
	public override void OnStartClient() {
		
		base.OnStartClient();

		var characterType = CharacterModule.CharacterManager.GetCharacterTypeFor(Type);
		if (characterType != CharacterModule.CharacterManager.CharacterTypes.NONE && CommandType == CommandModule.CommandManager.CommandTypes.COMMAND_NONE)
		{
			if (playerInstance && playerInstance.team == team && !isReinforcements)
			{
				var eventData = new JSONObject();
				eventData.AddField("COST", CharacterModule.CharacterManager.GetDeployCost(Type));
				eventData.AddField("CARD_TYPE", Type.ToString());

				ProfileManager.Instance.UpdateDailyOperations(RequirementType.USE_UNITS, eventData);
				EventManager.Instance.UpdateLiveEventOperations(RequirementType.USE_UNITS, eventData);
			}
		}
		else if (this.CommandType != CommandModule.CommandManager.CommandTypes.COMMAND_NONE && playerInstance && playerInstance.team == team)
		{
			ProfileManager.Instance.UpdateAchievementProgress(ProfileManager.ACHIEVEMENT_ID.SPECIALIST_CROSS, 1);

			var eventData = new JSONObject();
			var stats = CommandModule.CommandManager.GetCommandStats(CommandType, Level);
			eventData.AddField("COST", CommandModule.CommandManager.GetDeployCost(CommandType));
			eventData.AddField("CARD_TYPE", CommandType.ToString());
			eventData.AddField("IS_BUILDING", stats.IsBuilding);
			
			ProfileManager.Instance.UpdateDailyOperations(RequirementType.USE_COMMANDS, eventData);
			EventManager.Instance.UpdateLiveEventOperations(RequirementType.USE_COMMANDS, eventData);
		}
	}

	/// <summary>
	/// Registers this squad as playerInstance, then sends the profile rank and show-off achievement
	/// to the server.
	/// </summary>
	public override void OnStartLocalPlayer() {
		
		base.OnStartLocalPlayer();
		playerInstance = this;

		CallCmdSetPlayerRank(ProfileManager.m_PlayerRank);
		CallCmdSetPlayerShowOffAchievementInfo(ProfileManager.ShowOffAchievement.ID, ProfileManager.ShowOffAchievement.step);

		// ASSURE CAMERA IS ACTIVE
		GameObject cameraPlayer01 = GameObject.Find("Main Camera (Player01)");
		GameObject cameraPlayer02 = GameObject.Find("Main Camera (Player02)");

		// playerInstance was just set to this squad, so p1 depends only on its team. Team 0 keeps
		// the Player01 camera and every other team keeps Player02, and the other camera is turned
		// off.
		bool p1 = (playerInstance == null || playerInstance.team == 0);

		if ( cameraPlayer01 ) {
			cameraPlayer01.SetActive( p1 );
			if ( p1 ) PlayerCamera = cameraPlayer01.GetComponentInChildren<Camera>();
		}

		if ( cameraPlayer02 ) {
			cameraPlayer02.SetActive( !p1 );
			if ( !p1 ) PlayerCamera = cameraPlayer02.GetComponentInChildren<Camera>();
		}
	}

	/// <summary>
	/// The Camera component inside whichever player camera object stayed active in
	/// OnStartLocalPlayer.
	/// </summary>
	internal static Camera PlayerCamera { get; set; }

	[SyncVar] Vector3 _wantedSpawnWaypointPosition = Vector3.zero;
	/// <summary>
	/// Writes go through the Network-prefixed setter, the same way as the other synced fields here.
	/// </summary>
	public Vector3 WantedSpawnWaypointPosition { get { return _wantedSpawnWaypointPosition; } set { Network_wantedSpawnWaypointPosition = value; } }

	/// <summary>
	/// Re-runs the three hooks so the HUD reflects the values already received. The author squad
	/// only sets the team name on the host. Every other squad requests the spawn of its characters
	/// or command agents, fires OnSpawn, and, if it has a unit Type, selects itself shortly after.
	/// </summary>
	public override void OnStartAuthority() {

		base.OnStartAuthority();

		// update devs
		OnTeamChanged( team );
		OnNameChanged ( playerName );
		OnIndexChanged ( playerIndex );

		// set team name.
		if ( isAuthorSquad && MatchManager.instance && MatchManager.instance.hasAuthority ) {
			MatchManager.instance.CallCmdSetTeamName(team, playerName);
		}

		CharacterModule.CharacterManager.CharacterTypes characterType = CharacterModule.CharacterManager.GetCharacterTypeFor(Type);

		if (!isAuthorSquad)
		{
			if (characterType != CharacterModule.CharacterManager.CharacterTypes.NONE && CommandType == CommandModule.CommandManager.CommandTypes.COMMAND_NONE)
			{
				CharData characterData = new CharData ();

				characterData.isBot = isBot;
				characterData.isBoss = isBoss;
				characterData.isReinforcements = isReinforcements;
				characterData.characterType = characterType;
				characterData.squadType = Type;
				characterData.rank = Rank;
				characterData.level = Level;

				// For example, a reinforcement squad always gets one character, while a normal
				// squad takes the unit count that CharacterManager gives for its Type.
				if (isReinforcements)
				{
					characterData.characterCount = 1;
				}
				else
				{
					characterData.characterCount = CharacterModule.CharacterManager.GetUnitCount(Type);
				}

				// On the host, the owner is the player found by team. If that player has no
				// identity yet, the method returns here, which also skips OnSpawn and selection.
				if (isServer)
				{
					NetworkPlayerData data = NetworkPlayerHub.GetPlayerByTeam(team);
					if (data.NetIdentity == null)
						return;

					NetworkInstanceId id = data.NetIdentity.netId;
					NetworkSpawnTunnel.SpawnCharacters(this, characterData, id);
				}
				else
				{
					// On a client, the owner is the local player's netId, or Invalid when no local
					// squad exists. The request reaches the server through CallCmdSpawnCharacters,
					// the counterpart of CmdSpawnCharacters.
					NetworkInstanceId id = playerInstance ? playerInstance.netId : NetworkInstanceId.Invalid;
					CallCmdSpawnCharacters(characterData, id);
				}
			}
			else if (CommandType != CommandModule.CommandManager.CommandTypes.COMMAND_NONE)
			{
				CommandData commandData = new CommandData();

				commandData.isBot = isBot;
				commandData.commandType = CommandType;
				commandData.rank = Rank;
				commandData.level = Level;

				CommandModule.CommandStat stats = CommandModule.CommandManager.GetCommandStats(CommandType, Level);
				// Falls back to one agent when no stats exist for this command type and level.
				commandData.agentCount = stats ? stats.NumberOfAgents : 1;

				Vector3 pos = cachedTransform.position;

				// find nearest spawn..
				Vector3 nearestSpawn = CardSelection.FindNearestSpawnPos(pos, team, true);

				if (isServer)
				{
					NetworkPlayerData data = NetworkPlayerHub.GetPlayerByTeam(team);
					if (data.NetIdentity == null)
						return;

					NetworkInstanceId id = data.NetIdentity.netId;
					NetworkSpawnTunnel.SpawnCommandAgents(this, commandData, id, nearestSpawn, pos);
				}
				else
				{
					NetworkInstanceId id = playerInstance ? playerInstance.netId : NetworkInstanceId.Invalid;
					CallCmdSpawnCommandAgents(commandData, id, nearestSpawn, pos);
				}
			}
			else
			{
				Debug.LogError("Invalid squad " + Type);
			}
		}

		if (OnSpawn != null)
		{
			OnSpawn();
		}

		// Selection waits 0.1 seconds in SelectMe. Command squads, whose Type is NONE, are never
		// auto-selected.
		if (Type != CharacterModule.CharacterManager.SquadTypes.NONE)
		{
			StartCoroutine(SelectMe());
		}
	}

	/// <summary>
	/// Command squads play their deploy sound at their position. Other squads on the local player's
	/// team, excluding the player's own squad, show a +1 command point animation. This is
	/// suppressed for reinforcements and during the first tutorial before commands have been
	/// explained.
	/// </summary>
	void Start() {
		if (CommandType != CommandModule.CommandManager.CommandTypes.COMMAND_NONE)
		{
			CommandModule.CommandStat stats = CommandModule.CommandManager.GetCommandStats(CommandType, Level);
			var clip = stats == null ? null : stats.GetDeploySoundClip();
			if (clip)
			{
				AudioManager.instance.PlayOneShot(clip, cachedTransform.position);
			}
		}
		else
		{
			// show team taken cards in the hud animation
			if ( playerInstance != null && playerInstance.team == team && this != playerInstance ) {

				if (TutorialManager.Instance != null && TutorialManager.Instance.IsInFTUETutorial() && !TutorialManager.Instance.HasExplainedCommands)
				{
					return;
				}

				if (isReinforcements)
				{
					return;
				}

				if (BattleHUD.Instance != null)
				{
					BattleHUD.Instance.ShowCommandPointGained(true, 1);
				}
			}
		}
	}

	IEnumerator SelectMe() {
		yield return new WaitForSeconds(0.1f);
		SetSelected(true);
	}

	public override void OnStartServer() {

		base.OnStartServer();

	}

	/// <summary>
	/// Removes the squad from allInstances if it is still listed; OnDisable normally does this
	/// first.
	/// </summary>
	private void OnDestroy() {
		if ( allInstances.Contains(this) ) allInstances.Remove(this);
	}

	/// <summary>
	/// True as soon as any non-destroyed member is alive. A squad made only of command agents, with
	/// no characters, reports false.
	/// </summary>
	public bool isAlive
	{
		get
		{
			for (int i = 0; i < characters.Count; ++i)
			{
				Character c = characters[i];
				if (c && c.isAlive)
				{
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Applies the full amount to each living member instead of splitting it, and passes no damager
	/// on. For example, 30 damage to three living members removes 90 health in total.
	/// </summary>
	public void TakeDamage(float amount, IHealth damager)
	{
		for (int i=0; i<characters.Count; ++i)
		{
			Character c = characters[i];
			if (c && c.isAlive)
			{
				c.TakeDamage(amount, null);
			}
		}
	}

	/// <summary>
	/// Like TakeDamage, heals each living member by the full amount.
	/// </summary>
	public void HealDamage(float amount)
	{
		for (int i=0; i<characters.Count; ++i)
		{
			Character c = characters[i];
			if (c && c.isAlive)
			{
				c.HealDamage( amount );
			}
		}
	}

	public void TakeDebuffDamage(float debuffTime, float damagePerSecond, Character source, bool debuffStacks = false, DamageType.Type debuffType = DamageType.Type.None)
	{
	}

	#region SERVER FUNCTIONS
	/// <summary>
	/// Server side of the spawn request that OnStartAuthority makes from clients.
	/// </summary>
	[Command]
	public void CmdSpawnCharacters(CharData data, NetworkInstanceId netId) {
		NetworkSpawnTunnel.SpawnCharacters(this, data, netId);
	}

	[Command]
	public void CmdSpawnCommandAgents(CommandData data, NetworkInstanceId ownerNetId, Vector3 spawnPosition, Vector3 waypointPosition) {
		NetworkSpawnTunnel.SpawnCommandAgents(this, data, ownerNetId, spawnPosition, waypointPosition);
	}

	/// <summary>
	/// Uses the local player's team, not this squad's. The value held in zValue goes into the x
	/// component: team 0 gets x = -45 and any other team x = 45, while y and z are kept from pos.
	/// It returns Vector3.zero when MatchManager or playerInstance is missing.
	/// </summary>
	internal Vector3 FindNearestSpawnPos(Vector3 pos) {
		if (MatchManager.instance == null || playerInstance == null) {
			Debug.Log ("Stuff is null yo");
			return Vector3.zero;
		}
		Debug.Log ("Stuff is not null yo");
		int myTeam = playerInstance.team;
		float dirSign = 0 != myTeam ? -1f : 1f;

		// Not sure if this hack needed on all battle instances, but it works for now.
		float zValue = -45.0f * dirSign;

		Vector3 spawnPosition = new Vector3(zValue, pos.y, pos.z);
		return spawnPosition;
	}

    #region COMMAND AGENTS
    /// <summary>
    /// Deals one burst of agent damage around pos. It collects living enemies strictly inside
    /// RadiusOfAgents in 2D, skipping unfinished buildings. Each target's damage is then adjusted
    /// by GameConfig for the command and target type, scaled by ShootAI.CalculateDamage using
    /// spread type, distance, radius and target count, and applied. Kills are recorded as a session
    /// best.
    /// </summary>
    [Server]
    internal void OnAgentActivation(Vector3 pos)
	{
		// No damage once the match result sequence has started.
		if (MatchManager.instance.resultSequence) {
			return;
		}
		
		// Unity's equality treats a destroyed component as null, so a call that arrives after
		// destruction does nothing.
		if (this == null) {
			return;
		}

		if (agentStat == null)
			return;

		if (!isServer)
			return;

		int myTeam = team;
		float radius = agentStat.RadiusOfAgents;
		float damage = agentStat.DamageOfAgents;

		NetworkPlayerData data = NetworkPlayerHub.GetPlayerByTeam(team);

		// Targets are gathered before any damage is dealt, so count, which CalculateDamage
		// receives, is the full number of targets in range.
		List<IHealth> targets = new List<IHealth>(2);

		for ( int i = 0, l = InterfaceInstances.healthInstances.Count; i < l; ++i ) {
			IHealth health = InterfaceInstances.healthInstances[i];
			
			NGNetworkBehaviour ngb = health as NGNetworkBehaviour;
			if (health == null || ngb == null)
				continue;

			// check if health is alive
			if ( !health.isAlive ) continue;

			// for enemies only
			ITeam t = health as ITeam;
			if ( t == null || t.team == myTeam ) continue;

			// in attack radius
			float distance = ToolKit.Distance2D(ngb.cachedTransform.position, pos);
			if (distance < radius) {
				Building building = health as Building;
				if (building && !building.IsBuilt)
					continue;
				targets.Add(health);
			}

		}
		
		int count = targets.Count;

		int killCount = 0;

		// Shoot them all.
		for (int i=0; i < count; ++i) 
		{ 
			IHealth target = targets[i];

			float actualDamage = damage;

			// calculate damage based on spread type
			Building building = target as Building;
			Character character = target as Character;

			string damageType = null;

			// A building without BuildingStats, like any other target without a type, keeps the
			// base damage.
			if (building && building.BuildingStats)
			{
				damageType = building.BuildingStats.Type;
			}
			else if (character)
			{
				damageType = character.characterType.ToString();
			}

			if (damageType != null)
			{
				actualDamage = GameConfig.GetDamage(actualDamage, agentStat.CommandType.ToString(), damageType);
			}
			 
			float targetDistance = ToolKit.Distance2D(target.cachedTransform.position, pos);
			float targetDamage = ShootAI.CalculateDamage(agentStat.SpreadType, actualDamage, targetDistance, radius, count);
			target.TakeDamage(targetDamage, null);

			// A target counts as a kill only if this hit left it dead.
			if(!target.isAlive)
			{
				++killCount;
			}
		}

		SetSessionKillStats(killCount);
	}

	/// <summary>
	/// Starts HealCoroutine at pos once the squad still exists and has agentStat.
	/// </summary>
	[Server]
	internal void OnAgentHealActivation(Vector3 pos)
	{
		if (this == null) {
			return;
		}
		
		if (agentStat == null)
			return;
						
		StartCoroutine(HealCoroutine(pos));
	}
	
	/// <summary>
	/// Starts GasCoroutine at pos once the squad still exists and has agentStat.
	/// </summary>
	[Server]
	internal void OnGasStrikeActivation(Vector3 pos)
	{
		if (this == null) {
			return;
		}
		
		if (agentStat == null)
			return;
		
		StartCoroutine(GasCoroutine(pos));
	}

	/// <summary>
	/// Waits the configured start delay, then hits enemies within CommandRadius once and marks hit
	/// characters with the bio gas effect and damage over time. For Duration seconds after that
	/// delay it re-scans every interval: enemies in range take the tick damage, new characters get
	/// the effect, and characters that left the radius get ActivateDamageOverTime(true) and are
	/// dropped from tracking. At the end it releases the remaining tracked characters, records
	/// kills and destroys the squad one second later.
	/// </summary>
	IEnumerator GasCoroutine(Vector3 pos)
	{
		if (MatchManager.instance.resultSequence) {
			yield break;
		}

		commandRunning = true;

		int myTeam = team;
		float initialDamage = agentStat.Damage;
		float radius = agentStat.CommandRadius;
		float duration = agentStat.Duration;
		float damageOverTimeStartDelay = agentStat.GetFloat("damage_over_time_start_delay", 0.0f);
		float damageOverTimeAmount = agentStat.GetFloat("damage_over_time", 0.0f);
		float damageOverTimeInterval = agentStat.GetFloat("damage_over_time_interval", 1.0f);
		float damageOverTimeDuration = agentStat.GetFloat("damage_over_time_duration", 0.0f);

		// Starting at 0 makes the first loop frame tick at once. For example, with Duration 3 and
		// interval 1, ticks fall at about 0, 1 and 2 seconds.
		float interval = 0;
		int targetsKilled = 0;

		yield return new WaitForSeconds(damageOverTimeStartDelay);

		List<Character> enemiesInRadius = new List<Character>();

		for ( int i = 0; i < InterfaceInstances.healthInstances.Count; ++i )
		{
			IHealth health = InterfaceInstances.healthInstances[i];

			// check if health is alive
			if ( health == null ||  !health.isAlive ) continue;

			// for enemies only
			ITeam t = health as ITeam;
			if ( t == null || t.team == myTeam ) continue;

			// in attack radius
			NGNetworkBehaviour ngb = health as NGNetworkBehaviour;
			float distance = ToolKit.Distance2D(ngb.cachedTransform.position, pos); 
			// Unlike the agent burst, this range test is inclusive: a target exactly at the radius
			// is hit.
			if ( distance > radius ) continue;

			Character character = health as Character;

			Building building = health as Building;
			if (building && !building.IsBuilt)
				continue;

			string damageType = null;

			if (building)
			{
				damageType = building.BuildingStats.Type;
			}
			else if (character)
			{
				damageType = character.characterType.ToString();
			}			

			float actualDamage = (damageType == null ? initialDamage : GameConfig.GetDamage(initialDamage, agentStat.CommandType.ToString(), damageType));

			health.TakeDamage(actualDamage, null);

			if (character)
			{
				enemiesInRadius.Add(character);

				character.CallRpcAddBioGasEffect(character.IsVehicle);

				character.SetDamageOverTime(damageOverTimeAmount, damageOverTimeInterval, damageOverTimeDuration, agentStat.DamageOverTimeAttackSpeedMultiplier, agentStat.CommandType.ToString());
			}

			if(!health.isAlive)
			{
				++targetsKilled;
			}
		}

		// The loop ends early when the result sequence starts, but the cleanup below still runs
		// and the squad is still destroyed.
		while ( duration > 0 && !MatchManager.instance.resultSequence)
		{
			duration -= Time.deltaTime;
			interval -= Time.deltaTime;
			if ( interval <= 0 )
			{
				interval = damageOverTimeInterval;

				// for each health instance
				for ( int i = 0; i < InterfaceInstances.healthInstances.Count; ++i )
				{
					IHealth health = InterfaceInstances.healthInstances[i];

					// check if health is alive
					if ( health == null ||  !health.isAlive ) continue;

					// for enemies only
					ITeam t = health as ITeam;
					if ( t == null || t.team == myTeam ) continue;

					NGNetworkBehaviour ngb = health as NGNetworkBehaviour;
					Character character = health as Character;

					Building building = health as Building;
					if (building && !building.IsBuilt)
						continue;

					string damageType = null;

					if (building)
					{
						damageType = building.BuildingStats.Type;
					}
					else if (character)
					{
						damageType = character.characterType.ToString();
					}											

					// in attack radius
					float distance = ToolKit.Distance2D(ngb.cachedTransform.position, pos); 
					if ( distance > radius )
					{
						// A character is released only when it is both out of range and still
						// tracked, so it is released once per exit.
						if (character && enemiesInRadius.Contains(character))
						{
							character.ActivateDamageOverTime(true);
							enemiesInRadius.Remove(character);
						}

						continue;
					}

					// deal with damage over time
					float actualDamage = (damageType == null ? damageOverTimeAmount : GameConfig.GetDamage(damageOverTimeAmount, agentStat.CommandType.ToString(), damageType));

					health.TakeDamage(actualDamage, null);

					if (character && !enemiesInRadius.Contains(character))
					{
						enemiesInRadius.Add(character);

						character.CallRpcAddBioGasEffect(character.IsVehicle);

						character.SetDamageOverTime(damageOverTimeAmount, damageOverTimeInterval, damageOverTimeDuration, agentStat.DamageOverTimeAttackSpeedMultiplier, agentStat.CommandType.ToString());						
					}

					if(!health.isAlive)
					{
						++targetsKilled;
					}
				}
			}
			yield return null;
		}

		for (int i = 0; i < enemiesInRadius.Count; ++i)
		{
			Character character = enemiesInRadius[i];

			if (character && character.isAlive)
			{
				character.ActivateDamageOverTime(true);
			}
		}

		// A target that dies on any tick, including the first hit, adds one to the kill count.
		SetSessionKillStats(targetsKilled);

		commandRunning = false;
		Destroy(gameObject, 1);
	}

	/// <summary>
	/// Starts NapalmCoroutine at pos once the squad still exists and has agentStat.
	/// </summary>
	[Server]
	internal void OnNapalmStrikeActivation(Vector3 pos)
	{
		if (this == null) {
			return;
		}
		
		if (agentStat == null)
			return;

		StartCoroutine(NapalmCoroutine(pos));
	}
	
	/// <summary>
	/// Affects characters only, with no start delay. Each enemy within CommandRadius takes
	/// GameConfig-adjusted initial damage, gets damage over time and shows the napalm effect. Each
	/// interval, enemies in range take the adjusted tick damage, and those that left are released
	/// with ActivateDamageOverTime(false). Newcomers get damage over time but no napalm effect.
	/// When Duration runs out, kills are recorded, survivors are released and the squad is
	/// destroyed.
	/// </summary>
	IEnumerator NapalmCoroutine(Vector3 pos)
	{
		if (MatchManager.instance.resultSequence) {
			yield break;
		}
		commandRunning = true; 

		List<Character> enemiesInRadius = new List<Character>();

		int myTeam = team;
		float initialDamage = agentStat.Damage;
		float radius = agentStat.CommandRadius;
		float duration = agentStat.Duration;
		float damageOverTimeAmount = agentStat.GetFloat("damage_over_time", 0.0f);
		float damageOverTimeDuration = agentStat.GetFloat("damage_over_time_duration", 0.0f);

		float interval = 0;
		int targetsKilled = 0;

		for (int i = 0; i < Character.allInstances.Count; ++i)
		{
			Character char1 = Character.allInstances[i];

			// check if health is alive
			if (char1 == null || !char1.isAlive) continue;

			// for enemies only
			ITeam t = char1 as ITeam;
			if ( t == null || t.team == myTeam ) continue;

			// in attack radius
			float distance = char1.cachedTransform == null ? float.MaxValue : ToolKit.Distance2D(char1.cachedTransform.position, pos);
			if ( distance > radius ) continue;

			// deal with regular damage
			float actualDamage = GameConfig.GetDamage(initialDamage, agentStat.CommandType.ToString(), char1.characterType.ToString());

			char1.TakeDamage(actualDamage, null);

			// deal with damage over time
			float overTimeDamage = GameConfig.GetDamage(damageOverTimeAmount, agentStat.CommandType.ToString(), char1.characterType.ToString());

			char1.SetDamageOverTime(overTimeDamage, agentStat.GetFloat("damage_over_time_interval", 1.0f), damageOverTimeDuration, agentStat.DamageOverTimeAttackSpeedMultiplier, agentStat.CommandType.ToString());

			enemiesInRadius.Add(char1);

			char1.CallRpcAddNapalmEffect(char1.IsVehicle);

			if (!char1.isAlive)
			{
				++targetsKilled;
			}
		}

		while ( duration > 0 && !MatchManager.instance.resultSequence)
		{
			duration -= Time.deltaTime;
			interval -= Time.deltaTime;

			if ( interval <= 0 )
			{
				interval = agentStat.GetFloat("damage_over_time_interval", 1.0f);

				// Walks the list from the end toward the start on each tick.
				for (int i = Character.allInstances.Count - 1; i >= 0; --i)
				{
					Character char1 = Character.allInstances[i];

					// check if health is alive
					if (char1 == null || !char1.isAlive) continue;

					// for enemies only
					ITeam t = char1 as ITeam;
					if (t == null || t.team == myTeam) continue;
					
					// in attack radius
					float distance = char1.cachedTransform == null ? float.MaxValue : ToolKit.Distance2D(char1.cachedTransform.position, pos); 

					if (distance > radius)
					{
						if (enemiesInRadius.Contains(char1))
						{							
							char1.ActivateDamageOverTime(false);
							enemiesInRadius.Remove(char1);						
						}
						continue;
					}
					
					// deal with damage over time
					float overTimeDamage = GameConfig.GetDamage(damageOverTimeAmount, agentStat.CommandType.ToString(), char1.characterType.ToString());

					char1.TakeDamage(overTimeDamage, null);

					if (!enemiesInRadius.Contains(char1))
					{
						// Newcomers receive the current interval value, which was just reset to
						// the configured tick length.
						char1.SetDamageOverTime(overTimeDamage, interval, damageOverTimeDuration, agentStat.DamageOverTimeAttackSpeedMultiplier, agentStat.CommandType.ToString());
						enemiesInRadius.Add(char1);
					}

					if (!char1.isAlive)
					{
						++targetsKilled;
					}
				}
			}
			yield return null;
		}

		SetSessionKillStats(targetsKilled);

		for (int i = 0; i < enemiesInRadius.Count; ++i)
		{
			Character enemyHealth = enemiesInRadius[i];

			// Dead characters are skipped; only survivors get ActivateDamageOverTime(false).
			if (!enemyHealth.isAlive)
			{
				continue;
			}

			enemyHealth.ActivateDamageOverTime(false);
		}

		commandRunning = false;
		Destroy(gameObject, 1);
	}

	/// <summary>
	/// Keeps the best kill count per command type for the team's player under "Command_Kill_Count_"
	/// plus the command type. For example, a stored 3 and a strike with 5 kills writes 5, while a
	/// strike with 2 kills leaves 3. Nothing is stored without a player identity or MatchManager.
	/// </summary>
	void SetSessionKillStats(int targetsKilled)
	{
		// update match manager
		NetworkPlayerData data = NetworkPlayerHub.GetPlayerByTeam(team);

		if (data.NetIdentity != null && MatchManager.instance != null)
		{
			float sessionKillCount = MatchManager.instance.GetSessionStat(data.NetIdentity.netId, "Command_Kill_Count_" + agentStat.CommandType.ToString());

			// only change values that beat previous session best
			if(sessionKillCount < targetsKilled)
			{
				MatchManager.instance.AddSessionStat(data.NetIdentity.netId, "Command_Kill_Count_" + agentStat.CommandType.ToString(), targetsKilled);
			}
		}
	}

	/// <summary>
	/// Every heal_interval seconds (default 1), starting on the first frame, heals each living
	/// allied character within CommandRadius by heal_amount. It stops after Duration or when the
	/// result sequence starts, then destroys the squad one second later.
	/// </summary>
	private IEnumerator HealCoroutine(Vector3 pos)
	{
		if (MatchManager.instance.resultSequence) {
			yield break;
		}
		commandRunning = true;
		
		int myTeam = team;
		float radius = agentStat.CommandRadius;
		float duration = agentStat.Duration;
		float healAmount = agentStat.GetFloat("heal_amount", 0.0f);
		
		float interval = 0;

		while ( duration > 0 && !MatchManager.instance.resultSequence)
		{
			duration -= Time.deltaTime;
			interval -= Time.deltaTime;
			if ( interval <= 0 )
			{
				interval = agentStat.GetFloat("heal_interval", 1.0f);

				// The count is read once per tick, so characters added during a tick wait for the
				// next one.
				for ( int i = 0, l = Character.allInstances.Count; i < l; ++i )
				{ 
					Character medicHealth = Character.allInstances[i];

					// check for wrong instances
					if ( medicHealth == null ) continue;

					// check if health is alive
					if ( !medicHealth.isAlive ) continue;

					// for allies only
					ITeam t = medicHealth as ITeam;
					if ( t == null || t.team != myTeam ) continue;

					// in medic radius
					float distance = ToolKit.Distance2D(medicHealth.cachedTransform.position, pos);

					if ( distance > radius ) continue;

					medicHealth.HealDamage(healAmount);

				}
			}
			yield return null;
		}

		commandRunning = false;
		Destroy(gameObject, 1);
	}
	#endregion

	/// <summary>
	/// Same targeting and damage as OnAgentActivation, but it does not check the result sequence
	/// and records no kill stats.
	/// </summary>
	private void OnSkillActivation(Vector3 pos)
	{
		if (this == null) {
			return;
		}
		
		if (agentStat == null)
			return;

		// only strikes are managed by host
		if (!isServer)
			return;

        int myTeam = team;
		float radius = agentStat.RadiusOfAgents;
		float damage = agentStat.DamageOfAgents;

		List<IHealth> targets = new List<IHealth>(2);

		for ( int i = 0, l = InterfaceInstances.healthInstances.Count; i < l; ++i ) {
			IHealth health = InterfaceInstances.healthInstances[i];
			
			NGNetworkBehaviour ngb = health as NGNetworkBehaviour;
			if (health == null || ngb == null)
				continue;
			
			// check if health is alive
			if ( !health.isAlive ) continue;
			
			// for enemies only
			ITeam t = health as ITeam;
			if ( t == null || t.team == myTeam ) continue;
			
			// in attack radius
			float distance = ToolKit.Distance2D(ngb.cachedTransform.position, pos);
			if ( distance < radius ) {
				Building building = health as Building;
				if (building && !building.IsBuilt)
					continue;				
				targets.Add(health);
			}			
		}
		
		int count = targets.Count;

		// Shoot them all.
		for (int i=0; i < count; ++i) 
		{ 
			IHealth target = targets[i];

			float actualDamage = damage;

			// calculate damage based on spread type
			Building building = target as Building;
			Character character = target as Character;

			string damageType = null;

			if (building)
			{
				damageType = building.BuildingStats.Type;
			}
			else if (character)
			{
				damageType = character.characterType.ToString();
			}			

			if (damageType != null)
			{
				actualDamage = GameConfig.GetDamage(actualDamage, agentStat.CommandType.ToString(), damageType);
			}

			float targetDistance = ToolKit.Distance2D(target.cachedTransform.position, pos);
			float targetDamage = ShootAI.CalculateDamage(agentStat.SpreadType, actualDamage, targetDistance, radius, count);
			
			target.TakeDamage(targetDamage, null);
		}
	}
	#endregion

	internal void OnEnable() {

		// add to instances
		allInstances.Add(this);

	}

	/// <summary>
	/// Clears the link flag on the linked parent's squad and removes the cover visual. On the
	/// server it also destroys every member character, so none outlive the squad.
	/// </summary>
	internal void OnDisable() {

		// remove from instances
		allInstances.Remove(this);

		if (LinkedParent != null)
		{
			LinkedParent.GetComponent<Character>().squad.NetworkHasSquadLinked = false;
		}

		if(InCoverObject)
		{
			Destroy(InCoverObject);
		}

		if ( isServer && characters != null ) {
			for ( int i=0; i<characters.Count; i++ ) {
				if ( characters[i] != null ) Destroy( characters[i].gameObject );
			}
			characters.Clear();
		}
	}


	#region DEPLOYMENT

	/// <summary>
	/// Deselects the current selection first. Card deployments always spawn as bots: not
	/// reinforcements, not a boss, with building id 0. Outside campaign battles, a client
	/// increments the played count for the squad type, but only if the type is already a key. The
	/// host spawns directly, while a client goes through a command, with this squad's netId as the
	/// owner.
	/// </summary>
	public void SpawnSquadAt(PlayerUnitsModule.PlayerCard unit, Vector3 position, Vector3 waypoint, NetworkInstanceId parentLinkId)
	{
		if (selectedInstance)
			selectedInstance.SetSelected(false);

		CharData data = new CharData();
		data.characterType = CharacterModule.CharacterManager.GetCharacterTypeFor(unit.Type);
		data.squadType = unit.Type;
		data.rank = CharacterModule.CharacterManager.GetRank(unit.Type);
		data.level = unit.Level;

		// is bot? (card deployment is always bot)
		data.isBot = true;
		data.isReinforcements = false;
		data.isBoss = false;
		data.buildingId = 0;

		if (MatchManager.instance != null && MatchManager.m_CampaignBattleData == null)
		{
			if (isClient && ProfileManager.UnitCardsPlayed.ContainsKey(data.squadType))
        		ProfileManager.UnitCardsPlayed[data.squadType] = ProfileManager.UnitCardsPlayed[data.squadType] + 1;
		}

		if (isServer)
		{
			NetworkSpawnTunnel.SpawnUnitSquad(data, position, waypoint, this.netId, false, parentLinkId);
		}
		else
		{
			CallCmdSpawnUnitSquadAt(data, position, waypoint, this.netId, false, parentLinkId);
		}
	}

	/// <summary>
	/// Always goes through the command, even on the host, and sends Invalid as the parent link.
	/// </summary>
	public void SpawnReinforcementSquadAt(CharacterModule.CharacterManager.SquadTypes type, Vector3 position, Vector3 waypoint, int level)
	{
		CharData data = new CharData();
		data.characterType = CharacterModule.CharacterManager.GetCharacterTypeFor(type);
		data.squadType = type;
		data.rank = CharacterModule.CharacterManager.GetRank(type);
		data.level = level;

		// is bot? (card deployment is always bot)
		data.isBot = true;
		data.isReinforcements = true;
		data.isBoss = false;

		CallCmdSpawnUnitSquadAt(data, position, waypoint, this.netId, true, NetworkInstanceId.Invalid);
	}

	/// <summary>
	/// Reads the command stats to set isBuilding. Outside campaign battles, a client bumps
	/// CommandCardsPlayed for the type. The host spawns directly and a client goes through a
	/// command.
	/// </summary>
	public void SpawnCommandAt(PlayerCommandsModule.PlayerCommand command, Vector3 position)
	{
		CommandModule.CommandStat stats = CommandModule.CommandManager.GetCommandStats(command.Type, command.Level);
		CommandData data = new CommandData();
		data.commandType = command.Type;
		data.rank = CommandModule.CommandManager.GetRank(command.Type);
		data.level = command.Level;
		data.isBuilding = stats.IsBuilding;

		if (MatchManager.instance != null && MatchManager.m_CampaignBattleData == null)
		{
			if (isClient)
        		ProfileManager.CommandCardsPlayed[command.Type] = ProfileManager.CommandCardsPlayed[command.Type] + 1;
		}
		
		if (isServer)
		{
			NetworkSpawnTunnel.SpawnCommandSquad(data, position, this.netId);
		}
		else
		{
			CallCmdSpawnCommandSquadAt(data, position, this.netId);
		}
	}

	[Command]
	public void CmdSpawnUnitSquadAt(CharData data, Vector3 position, Vector3 waypoint, NetworkInstanceId ownerId, bool isReinforcements, NetworkInstanceId parentLinkId)
	{
		NetworkSpawnTunnel.SpawnUnitSquad(data, position, waypoint, ownerId, isReinforcements, parentLinkId);
	}

	[Command]
	public void CmdSpawnCommandSquadAt(CommandData data, Vector3 position, NetworkInstanceId ownerId)
	{
		NetworkSpawnTunnel.SpawnCommandSquad(data, position, ownerId);
	}

	/// <summary>
	/// Clears cover, then looks for an enemy within 6 units of the rally point. Each non-GOLIATH
	/// member attacks that enemy, except that K9 squads facing a vehicle move to the rally point
	/// instead. With no enemy, every non-GOLIATH member moves there; GOLIATH members ignore the
	/// rally.
	/// </summary>
	[Server]
	internal void RallyTo(float duration, Vector3 rallyPos, float rallyMovementSpeedMultiplier)
	{
		RemoveCover();

		NGNetworkBehaviour target = FindClosestEnemyRelativeToPositionAndRadius( rallyPos, 6.0f );

		bool enemyIsVehicle = false;
		Character  enemyCharacter = target as Character;

		if (enemyCharacter != null)
		{
			enemyIsVehicle = enemyCharacter.IsVehicle;
		}
		
		for(int i = 0; i < characters.Count; i++)
		{
			Character character = characters[i];

			if (character && character.characterType != CharacterModule.CharacterManager.CharacterTypes.GOLIATH)
			{
				if(target != null)
				{
					if(Type != CharacterModule.CharacterManager.SquadTypes.CARD_K9 ||
						!enemyIsVehicle)
					{
						character.RallyAttackAgainst(target.gameObject, rallyMovementSpeedMultiplier);

						continue;
					}
				}

				character.RallyTo(duration, rallyPos, rallyMovementSpeedMultiplier);
			}
		}
	}

	/// <summary>
	/// Picks the nearest living enemy character strictly inside radius, then considers the enemy HQ
	/// within twice the radius. For example, with radius 6, a character 4 away and the HQ 8 away,
	/// the character is kept because 8 is not below 4; with no character, the HQ at 8 is chosen
	/// because it is inside 12.
	/// </summary>
	[Server]
	NGNetworkBehaviour FindClosestEnemyRelativeToPositionAndRadius( Vector3 position, float radius = 6.0f )
	{
		float minDistance = radius;
		NGNetworkBehaviour closestHealth = null;

		for ( int i = 0; i < Character.allInstances.Count; ++i )
		{ 
			Character health = Character.allInstances[ i ];

			// check if health is alive
			if ( health == null || !health.isAlive ) continue;

			ITeam t = health as ITeam;
			if ( t == null || t.team == team ) continue;

			float distance = ToolKit.Distance2D(position, health.cachedTransform.position);
			
			if ( distance < minDistance )
			{
				closestHealth = health as NGNetworkBehaviour;
				minDistance = distance;
			}
		}

		// exceptional case: enemy HQ is a possible target (even if it is outside of map)
		if (Building_HQ.team0 == null || Building_HQ.team1 == null)
		{
			// The HQ check is skipped unless both HQs exist. Teams other than 0 and 1 never target
			// an HQ.
			return closestHealth;
		}

		float hqMaxDistance = radius * 2;
		
		if (team == 0)
		{	
			float hqDistance = ToolKit.Distance2D(position, Building_HQ.team1.cachedTransform.position);
			if (hqDistance < hqMaxDistance)
			{
				if (closestHealth == null || hqDistance < minDistance)
				{
					closestHealth = Building_HQ.team1;
				}
			}
		}
		else if (team == 1)
		{
			float hqDistance = ToolKit.Distance2D(position, Building_HQ.team0.cachedTransform.position);
			if (hqDistance < hqMaxDistance)
			{
				if (closestHealth == null || hqDistance < minDistance)
				{
					closestHealth = Building_HQ.team0;
				}
			}
		}

		return closestHealth;
	}

	/// <summary>
	/// Sets the given squad to either receive or clear cover. Handled on the server.
	/// </summary>
	/// <param name="status">True to give cover, false to clear cover</param>
	[Server]
	internal void SetInCover(bool status)
	{
		// Forwards the cover state to every non-destroyed member; cover lives on the characters.
		for (int i = 0; i < characters.Count; ++i)
		{
			Character character = characters[i];

			if (character)
			{
				character.SetInCover(status);
			}
		}
	}

	/// <summary>
	/// Query to find out if the squad is currently in cover.
	/// </summary>
	public bool isInCover
	{
		// True if any member is in cover, so a partly covered squad is skipped by CmdOrderCover.
		get
		{
			for (int i = 0; i < characters.Count; ++i)
			{
				Character character = characters[i];

				if (character && character.IsInCover)
				{
					return true;
				}
			}

			return false;
		}
	}

	/// <summary>
	/// Only the object holding authority can order cover; the server does the work.
	/// </summary>
	public void OrderCover(Vector3 digInPosition, float digInRange, int level)
	{
		if (!hasAuthority)
			return;

		CallCmdOrderCover(digInPosition, digInRange, level);
	}

	/// <summary>
	/// Runs on each client. The old visual is destroyed first so repeated calls don't stack, and
	/// false only clears it. GOLIATH and K9 squads get no visual. Otherwise the effect is placed at
	/// the average position of the leader and the other living members, facing the leader's
	/// rotation turned -90 degrees about Y.
	/// </summary>
	[ClientRpc]
    public void RpcShowCoverObject(bool status)
    {
		if ( InCoverObject ) Destroy(InCoverObject);

		if ( !status ) return;

		if (this.Type == CharacterModule.CharacterManager.SquadTypes.CARD_GOLIATH || this.Type == CharacterModule.CharacterManager.SquadTypes.CARD_K9) return;

		GameObject cover = Resources.Load("VFX/Commands/DigIn_VFX") as GameObject;
		
		if (cover == null)
		{
			return;
		}

		Vector3 newPos = leaderCharacter.cachedTransform.position;
		Quaternion newRot = leaderCharacter.cachedTransform.rotation;

		// Get average positon of all the square, so the DigIn effect is created in the middle of the squad
		int validCharacters = 1;
		// validCharacters starts at 1 for the leader. For example, a leader at (0,0,0) and members
		// at (2,0,0) and (4,0,0) give 6 / 3 = (2,0,0).
		for (int i = 0; i < this.characters.Count; ++i)
		{
			Character char1 = this.characters[i];
			if (char1 == null || !char1.isAlive) continue;

			if (char1 == this.leaderCharacter) continue;

			newPos += char1.cachedTransform.position;
			validCharacters++;
		}

		newPos *= (1f / (float)validCharacters);		
		
		Quaternion rot = Quaternion.Euler(0, -90, 0);

		InCoverObject = GameObject.Instantiate(cover, newPos, (newRot * rot)) as GameObject;
		Cover coverObjectScript = InCoverObject.GetComponent<Cover>();
		
		if (coverObjectScript)
		{
			coverObjectScript.squad = this;
		}
	}

	/// <summary>
	/// Runs on the server and covers every squad on this team, not just this one. Squads must be
	/// alive, not yet in cover, unit squads, and not tanks, K9, GOLIATH or engineers, with the
	/// average member position within digInRange of the dig-in point. The command sound plays once
	/// if any squad was covered.
	/// </summary>
	[Command]
	private void CmdOrderCover(Vector3 digInPosition, float digInRange, int level)
	{
		Vector3 wp = Vector3.zero;
		int validCharacters = 0;

		bool usedCover = false;

		// for each squad in the same team
		for (int i = 0; i < allInstances.Count; ++i)
		{
			Squad squad = allInstances[i];

			if (squad == null)
				continue;

			if (squad.team != this.team)
				continue;

			if (!squad.isAlive)
				continue;

			if (squad.isInCover)
				continue;

			if (squad.CommandType != CommandModule.CommandManager.CommandTypes.COMMAND_NONE)
				continue;

			bool invalidTanks = squad.Type == CharacterModule.CharacterManager.SquadTypes.CARD_GOLIATH ||
			 squad.Type == CharacterModule.CharacterManager.SquadTypes.CARD_K9 ||
			 squad.Type == CharacterModule.CharacterManager.SquadTypes.CARD_LIGHT_TANK ||
			 squad.Type == CharacterModule.CharacterManager.SquadTypes.CARD_MEDIUM_TANK ||
			 squad.Type == CharacterModule.CharacterManager.SquadTypes.CARD_HEAVY_TANK ||
			 squad.Type == CharacterModule.CharacterManager.SquadTypes.CARD_ENGINEER;

			if (invalidTanks)
				continue;

			wp = Vector3.zero;
			validCharacters = 0;

			// check proximity
			if( squad.characters != null && squad.characters.Count > 0)
			{ 
				for (int j = 0; j < squad.characters.Count; ++j)
				{ 
					if (squad.characters[j] == null || squad.characters[j].cachedTransform == null)
					{
						continue;
					}

					wp += squad.characters[j].cachedTransform.position;
					validCharacters++; 
				}

				// Math.Max keeps the division valid when every member entry is null or has no
				// transform.
				wp /= Math.Max ( 1, validCharacters );
			}
			else
			{ 
				continue; 
			}

			float distance = ToolKit.Distance2D(wp, digInPosition);

			if (distance > digInRange)
				continue;

			squad.SetInCover(true);
			squad.CallRpcShowCoverObject(true);
			usedCover = true;
		}

		if (usedCover)
		{			
			CallRpcPlayCommandSound(CommandModule.CommandManager.CommandTypes.COMMAND_DIG_IN, level, digInPosition);
		}
	}

	/// <summary>
	/// Runs on every client. It does nothing without an AudioManager, stats or a clip.
	/// </summary>
	[ClientRpc]
	internal void RpcPlayCommandSound(CommandModule.CommandManager.CommandTypes type, int level, Vector3 soundPosition)
	{
		// play sound and effect locally
		if (AudioManager.instance == null)
			return;

		CommandModule.CommandStat stats = CommandModule.CommandManager.GetCommandStats(type, level);
		if (stats == null)
			return;

		AudioClip clip = stats.GetDeploySoundClip();

		if (clip != null)
			AudioManager.instance.PlayOneShot(clip, soundPosition);
	}

	/// <summary>
	/// Handles the server-side stuff for removing cover from the squad.
	/// </summary>
	[Server]
	public void RemoveCover()
	{
		// Returning early when not in cover lets RallyTo call this without checking first.
		if (!isInCover)
			return;

		SetInCover(false);
		CallRpcShowCoverObject(false);
	}

	/// <summary>
	/// Command for removing cover from a squad. Makes it go back to normal mode.
	/// </summary>
	/// <param name="id">Networ id for object</param>
	[Command]
	public void CmdRemoveCover(NetworkInstanceId id)
	{
		// The squad is looked up by net id on the server and may be any squad. Invalid ids and
		// missing objects are ignored.
		if (id == NetworkInstanceId.Invalid)
			return;
		
		GameObject go = NetworkServer.FindLocalObject(id);

		if (go)
		{
			Squad squad = go.GetComponent<Squad>();

			if (squad)
			{
				squad.RemoveCover();
			}
		}
	}

	#endregion

	#region COMMANDER RALLY POINT

	/// <summary>
	/// The command is sent through the local player's squad with this squad's netId, because UNet
	/// only accepts commands from objects the client has authority over.
	/// </summary>
	public void OrderRally(float rallyDuration, Vector3 rallyPosition, float rallyMovementSpeedMultiplier)
	{
		if (playerInstance)
		{
			playerInstance.CallCmdRally (netId, rallyDuration, rallyPosition, rallyMovementSpeedMultiplier);
		}
	}

	/// <summary>
	/// Consumes the rally.
	/// </summary>
	internal void ConsumeRally()
	{
		// Routed through playerInstance for the same authority reason as OrderRally.
		if (playerInstance != null)
		{
			playerInstance.CallCmdConsumeRally(netId);
		}
	}

	/// <summary>
	/// Ends the rally of the identified squad by setting every member's RallyDuration to 0.
	/// </summary>
	[Command]
	private void CmdConsumeRally(NetworkInstanceId id)
	{
		if (id == NetworkInstanceId.Invalid)
			return;

		GameObject go = NetworkServer.FindLocalObject(id);

		if (go == null)
		{
			return;
		}

		Squad squad = go.GetComponent<Squad>();

		if (squad == null)
		{
			return;
		}

		for (int i = 0; i < squad.characters.Count; ++i)
		{
			Character character = squad.characters[i];

			if (character == null)
				continue;

			character.RallyDuration = 0.0f;
		}
	}

	/// <summary>
	/// Server side of OrderRally. It resolves the squad by net id and runs RallyTo on it.
	/// </summary>
	[Command]
	private void CmdRally(NetworkInstanceId id, float rallyDuration, Vector3 rallyPosition, float rallyMovementSpeedMultiplier)
	{
		if (id == NetworkInstanceId.Invalid)
			return;

		GameObject go = NetworkServer.FindLocalObject(id);

		if (go)
		{
			Squad squad = go.GetComponent<Squad>();
			
			if (squad)
			{
				squad.RallyTo(rallyDuration, rallyPosition, rallyMovementSpeedMultiplier);
			}
		}
	}

	#endregion

	// calculate spawned count
	public int spawnedCount { get { 

			// Returns 0 without authority. Otherwise it counts living non-author squads on this
			// team; a command squad counts only if it has a living character, since isAlive checks
			// characters.
			if ( !hasAuthority ) return 0;

			int spawned = 0;
			for ( int i = 0; i < allInstances.Count; ++i ) {
				Squad squad = allInstances[ i ];
				if ( !squad ) continue;
				if ( squad.isAuthorSquad ) continue;
				if ( squad.team != team ) continue;
				if ( !squad.isAlive ) continue;
				spawned++;
			}

			return spawned;
		}
	}


}
