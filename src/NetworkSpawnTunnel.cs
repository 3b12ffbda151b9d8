/*
 * Spawns squads, their characters and command agents on the server during a match. A unit or
 * command request looks up the owner through NetworkPlayerHub and checks the stats. It then
 * charges manpower or command points, instantiates the player prefab as a Squad, fills its synced
 * fields and spawns it on the network. SpawnCharacters and SpawnCommandAgents later create members
 * against that squad. Agents with a deploy delay stay unspawned until a coroutine hosted on
 * MatchManager.instance releases them. Resources, perks, spawn points and the assassination target
 * live on the MatchManager singleton, and most paths use it without a null check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;
using CharacterModule;
using CommandModule;

public static class NetworkSpawnTunnel
{
    /// <summary>
    /// Server-authoritative objects are spawned plainly. Otherwise client authority goes to the
    /// owner's object, found on the server by its netId, or to the owner's connection when that
    /// object is not found. A null object is ignored.
    /// </summary>
    static void SpawnNetworkObject(GameObject obj, bool usesServerAuthority, NetworkPlayerData ownerPlayer)
    {
        if (obj == null)
            return;

        if (usesServerAuthority)
            NetworkServer.Spawn(obj);
        else
        {
            GameObject stationObj = NetworkServer.FindLocalObject(ownerPlayer.NetIdentity.netId);
            if (stationObj != null)
                NetworkServer.SpawnWithClientAuthority(obj, stationObj);
            else
                NetworkServer.SpawnWithClientAuthority(obj, ownerPlayer.NetIdentity.connectionToClient);
        }
    }

    /// <summary>
    /// Builds a bot engineer squad carrying the same buildingId that the command's building
    /// receives. Passing true as isReinforcements skips the manpower charge, keeps the team spawn
    /// position computed here and returns before any stats or command points are added.
    /// </summary>
    static void SpawnEngineer(NetworkPlayerData ownerPlayer, int level, int rank, Vector3 waypoint, int id) {
        CharData characterData = new CharData();
        characterData.characterType = CharacterManager.CharacterTypes.ENGINEER;
        characterData.squadType     = CharacterManager.SquadTypes.CARD_ENGINEER;
        characterData.rank          = rank;
        characterData.level         = level;
        characterData.isBot         = true;
        characterData.isBoss        = false;
        characterData.buildingId    = id;
        Vector3 spawnPosition = MatchManager.instance.TeamSquadSpawnPosition(ownerPlayer.Team, waypoint);

        SpawnUnitSquad(characterData, spawnPosition, waypoint, ownerPlayer.NetIdentity.netId, true, NetworkInstanceId.Invalid);
    }

    /// <summary>
    /// Reinforcement commands spawn a squad instead of agents. Whole-map commands put it at the
    /// waypoint rather than the given spawn position, and missing stats spawn nothing.
    /// </summary>
    static void SpawnReinforcements(CommandData data, NetworkPlayerData ownerPlayer, Vector3 spawnPosition, Vector3 waypointPosition)
    {
        CharData characterData;
        if (!TryGetReinforcementCharData(CommandManager.GetCommandStats(data.commandType, data.level), out characterData))
            return;

        if (CommandManager.IsWholeMapAllowed(data.commandType))
            spawnPosition = waypointPosition;

        SpawnUnitSquad(characterData, spawnPosition, waypointPosition, ownerPlayer.NetIdentity.netId, true, NetworkInstanceId.Invalid);
    }

    /// <summary>
    /// characterData is assigned even when false is returned, as the out parameter requires.
    /// Missing keys fall back to NONE types and level 1, and rank comes from the squad type. A
    /// reinforcement is always a single non-boss bot.
    /// </summary>
    static bool TryGetReinforcementCharData(CommandStat commandStat, out CharData characterData)
    {
        characterData = new CharData();

        if (commandStat == null)
        {
            Debug.LogError("*** NetworkSpawnTunnel.TryGetReinforcementCharData(): No Command Stat Found");
            return false;
        }

        characterData.characterType = commandStat.GetEnum("reinforcements_char_type", CharacterManager.CharacterTypes.NONE);
        characterData.squadType     = commandStat.GetEnum("reinforcements_squad_type", CharacterManager.SquadTypes.NONE);
        characterData.rank          = CharacterManager.GetRank(characterData.squadType);
        characterData.level         = commandStat.GetInt("reinforcements_level", 1);
        characterData.characterCount= 1;
        characterData.isReinforcements = true;
        characterData.isBot         = true;
        characterData.isBoss        = false;

        return true;
    }

    /// <summary>
    /// The deploy cost is taken in command points before anything is instantiated, so a player
    /// short of points gets nothing and pays nothing.
    /// </summary>
    internal static void SpawnCommandSquad(CommandData data, Vector3 position, NetworkInstanceId ownerNetId)
    {
        NetworkPlayerData ownerPlayer = NetworkPlayerHub.GetPlayer(ownerNetId);

        if (ownerPlayer.NetIdentity == null || ownerPlayer.NetIdentity.netId == NetworkInstanceId.Invalid)
        {
            Debug.LogError("*** NetworkSpawnTunnel.SpawnCommandSquad(): Invalid NetworkInstanceId");
            return;
        }

        CommandStat commandStat = CommandManager.GetCommandStats(data.commandType, data.level);

        if (commandStat == null)
        {
            Debug.LogError("*** NetworkSpawnTunnel.SpawnCommandSquad() No Command Stats Found");
            return;
        }

        if (!TryRemoveClientCommandPoints(ownerPlayer, commandStat.DeployCost))
            return;

        Quaternion rotation;
        // Buildings face by team: TeamA yaws +90 and any other team -90. Other commands face by
        // map side: x = 12 gives -90, while x = 0 or negative gives +90.
        if (data.isBuilding)
            rotation = ownerPlayer.Team != (int)Player.Team.TeamA ? Quaternion.Euler(0, -90, 0) : Quaternion.Euler(0, 90, 0);
        else
            rotation = position.x > 0 ? Quaternion.Euler(0, -90, 0) : Quaternion.Euler(0, 90, 0);

        // The same player prefab serves unit squads and command squads, and the name suffix is the
        // numeric command type.
        GameObject obj = UnityEngine.Object.Instantiate(NGNetworkManager.instance.playerPrefab, position, rotation);
        obj.name = "PlayerCommand_" + (int)data.commandType;

        Squad squad = GetSquad(obj, ownerPlayer, data);
        if (squad == null)
        {
            Debug.LogError("*** NetworkSpawnTunnel.SpawnCommandSquad(): Unable To Spawn Null Squad");
            UnityEngine.Object.Destroy(obj);
            return;
        }

        if (MatchManager.instance != null)
            MatchManager.instance.AddSessionStat(ownerPlayer.NetIdentity.netId, "Spawn_Command", 1f);

        // Command squads are always spawned with client authority given to the owner.
        SpawnNetworkObject(obj, false, ownerPlayer);
    }

    /// <summary>
    /// Spawns one squad object, whose characters are created separately by SpawnCharacters.
    /// Player-requested squads (isReinforcements false) pay manpower and move to the team's squad
    /// spawn point. They also add a Spawn_Unit stat and award the team one command point.
    /// Reinforcements and building engineers skip all of these steps.
    /// </summary>
    internal static void SpawnUnitSquad(CharData data, Vector3 spawnPosition, Vector3 waypoint, NetworkInstanceId ownerNetId, bool isReinforcements, NetworkInstanceId parentLinkId)
    {
        NetworkPlayerData ownerPlayer = NetworkPlayerHub.GetPlayer(ownerNetId);

        if (ownerPlayer.NetIdentity.netId == NetworkInstanceId.Invalid)
        {
            Debug.LogError("*** NetworkSpawnTunnel.SpawnUnitSquad(): Invalid NetworkInstanceId");
            return;
        }

        CharacterStat characterStats = CharacterManager.GetCharacterStats(data.squadType, data.level);
        
        if (characterStats == null)
        {
            Debug.LogError("*** NetworkSpawnTunnel.SpawnUnitSquad() No Character Stats Found");
            return;
        }

        // The deploy cost depends on squad type only, not on level.
        int deployCost = CharacterManager.GetDeployCost(data.squadType);

        // Rotation is chosen before the spawn position is replaced below, so player-requested
        // squads face according to the passed spawnPosition rather than the final one.
        Quaternion rotation = Quaternion.identity;
        if (isReinforcements && !MatchManager.IsAssassinationMission)
        {
            Vector3 clientHQPosition = GetClientHQPosition(ownerPlayer);
            // Outside assassination missions, reinforcements face toward negative x when their HQ
            // is at x >= 0, including the zero returned when the HQ lookup fails; otherwise they
            // face positive x.
            rotation = clientHQPosition.x >= 0 ? Quaternion.Euler(0, -90, 0) : Quaternion.Euler(0, 90, 0);
        }
        else
        {
            rotation = spawnPosition.x > 0 ? Quaternion.Euler(0, -90, 0) : Quaternion.Euler(0, 90, 0);
        }

        // Manpower is checked and removed before instantiation, and failure returns with nothing
        // created.
        if (!isReinforcements)
        {
            if (!TryRemoveClientManpower(ownerPlayer, deployCost))
                return;

            spawnPosition = MatchManager.instance.TeamSquadSpawnPosition(ownerPlayer.Team, waypoint);
        }

        GameObject obj = UnityEngine.Object.Instantiate(NGNetworkManager.instance.playerPrefab, spawnPosition, rotation);
        obj.name = "PlayerSquad_" + (int)data.squadType;

        Squad squad = GetSquad(obj, ownerPlayer, data, isReinforcements);
        if (squad == null)
        {
            Debug.LogError("*** NetworkSpawnTunnel.SpawnUnitSquad(): Unable To Spawn Null Squad");
            UnityEngine.Object.Destroy(obj);
            return;
        }

        if (parentLinkId != NetworkInstanceId.Invalid)
        {
            // Linking happens only when the parent's squad has no link yet. The parent is then
            // flagged as linked, so a later squad naming the same parent stays unlinked.
            if(!NetworkServer.FindLocalObject(parentLinkId).GetComponent<Character>().squad.HasSquadLinked){
                squad.LinkedParent = NetworkServer.FindLocalObject(parentLinkId); 
                squad.LinkedParent.GetComponent<Character>().squad.NetworkHasSquadLinked = true;
            }
        }

        // The waypoint is snapped to the NavMesh before spawning, so the value is final when the
        // squad goes live.
        SetSquadWaypoint(squad, waypoint);

        // Clearing localPlayerAuthority before spawning keeps the squad under server control.
        NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
        identity.localPlayerAuthority = false;

        // GetSquad always marks squads as bots, so this spawns with server authority.
        SpawnNetworkObject(obj, squad.isBot, ownerPlayer);

        // Building engineers and reinforcements return here, so only player-requested squads add
        // the stat and the command point below.
        if (data.buildingId != 0)
            return;

        if (isReinforcements)
            return;

        if (MatchManager.instance != null)
        {
            MatchManager.instance.AddSessionStat(ownerPlayer.NetIdentity.netId, "Spawn_Unit", 1f);
        }

        // The command point award also needs MatchManager to hold authority, while the stat only
        // needs it to exist.
        if (MatchManager.instance != null && MatchManager.instance.hasAuthority)
            MatchManager.instance.AddCommandPoints(ownerPlayer.Team, 1f);
    }

    /// <summary>
    /// Fills the squad's synced fields. isBot is forced true whatever data holds, and playerIndex
    /// receives the team number.
    /// </summary>
    static Squad GetSquad(GameObject obj, NetworkPlayerData ownerPlayer, CharData data, bool isReinforcements)
    {
        Squad squad = obj.GetComponent<Squad>();
        if (squad == null)
            return null;

        squad.NetworkType              = data.squadType;
        squad.NetworkRank              = data.rank;
        squad.NetworkLevel             = data.level;
        squad.NetworkisBot             = true;
        squad.NetworkisReinforcements  = isReinforcements;
        squad.NetworkplayerIndex       = ownerPlayer.Team;
        squad.Network_team             = ownerPlayer.Team;
        squad.NetworkBuildingId        = data.buildingId;

        return squad;
    }

    /// <summary>
    /// This overload sets the command type instead of the squad type and uses the owner's Index as
    /// player index. It leaves isBot and the reinforcement flag as the prefab has them.
    /// </summary>
    static Squad GetSquad(GameObject obj, NetworkPlayerData ownerPlayer, CommandData data)
    {
        Squad squad = obj.GetComponent<Squad>();
        if (squad == null)
            return null;

        squad.NetworkCommandType    = data.commandType;
        squad.NetworkRank           = data.rank;
        squad.NetworkLevel          = data.level;
        squad.Network_team          = ownerPlayer.Team;
        squad.NetworkplayerIndex    = ownerPlayer.Index;

        return squad;
    }

    /// <summary>
    /// The raw waypoint is kept when no NavMesh point lies within 50 units.
    /// </summary>
    static void SetSquadWaypoint(Squad squad, Vector3 waypoint)
    {
        if (squad == null)
            return;

        squad.WantedSpawnWaypointPosition = waypoint;

        NavMeshHit closestHit;
        if (NavMesh.SamplePosition(squad.WantedSpawnWaypointPosition, out closestHit, 50.0f, NavMesh.AllAreas))
            squad.WantedSpawnWaypointPosition = closestHit.position;
    }


    /// <summary>
    /// Instantiates data.characterCount characters from Resources at the squad's transform, so a
    /// count of zero or less spawns none. Each one is set up, inherits the squad's linked parent,
    /// is placed and spawned. It then gets a delayed movement start or becomes the assassination
    /// target when needed.
    /// </summary>
    internal static void SpawnCharacters(Squad squad, CharData data, NetworkInstanceId networkInstanceId)
    {
        NetworkPlayerData ownerPlayer = NetworkPlayerHub.GetPlayer(networkInstanceId);

        if (ownerPlayer.NetIdentity == null || ownerPlayer.NetIdentity.netId == NetworkInstanceId.Invalid)
        {
            Debug.LogError("*** NetworkSpawnTunnel.SpawnCharacters(): Invalid NetworkInstanceId");
            return;
        }
        // The path is Characters/ followed by the enum name; for example, ENGINEER loads
        // Characters/ENGINEER.
        GameObject go = Resources.Load<GameObject>("Characters/" + data.characterType.ToString());
        if (go == null)
        {
            Debug.LogError("*** NetworkSpawnTunnel.SpawnCharacters(): Invalid Path Characters/" + data.characterType.ToString());
            return;
        }
        for (int idx = 0; idx < data.characterCount; idx++)
        {
            GameObject obj = UnityEngine.Object.Instantiate(go, squad.cachedTransform.position, squad.cachedTransform.rotation);
            // Bot characters are server-controlled, so local authority is cleared before spawning.
            if (data.isBot)
            {
                NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
                identity.localPlayerAuthority = false;
            }
            // GetCharacter can return null when the component or the stats are missing. Such an
            // object is destroyed and skipped.
            Character character = GetCharacter(obj, ownerPlayer, squad, data, idx);
            if (character == null)
            {
                Debug.LogError("*** NetworkSpawnTunnel.SpawnCharacters(): Character Is Null");
                UnityEngine.Object.Destroy(obj);
                continue;
            }
            if (squad.LinkedParent != null)
                character.LinkedParent = squad.LinkedParent;
            
            // Placement happens before spawning, so the synced real position is already set when
            // clients receive the object.
            SetValidCharacterSpawnPosition(character, squad, data);

            SpawnNetworkObject(obj, data.isBot, ownerPlayer);

            // Movement is re-enabled after StartDelay seconds by a coroutine hosted on
            // MatchManager.instance.
            if (character.CharacterLevelStat != null && character.CharacterLevelStat.StartDelay > 0.0f){
                MatchManager.instance.StartCoroutine(DelayAllowMovement(character, character.CharacterLevelStat.StartDelay));
            }

            // isBoss is true only when the request asked for a boss and no assassination target
            // existed while the character was set up.
            if(character.isBoss){
                MatchManager.instance.TrySetAssassinationTarget(obj);
            }

        }
    }

    /// <summary>
    /// Fills the synced identity, health and movement fields. It then appends the character to the
    /// squad's list and, for engineers, to BuildingEngineering.EngineerList. Names look like
    /// Owner_Character_2_ENGINEER for index 2.
    /// </summary>
    static Character GetCharacter(GameObject obj, NetworkPlayerData ownerPlayer, Squad ownerSquad, CharData data, int characterIndex)
    {
        Character character = obj.GetComponent<Character>();
        if (character == null)
            return null;

        character.NetworkcharacterName        = ownerPlayer.Name + "_Character_" + characterIndex + "_" + data.characterType.ToString();
        character.NetworksquadId              = ownerSquad.netId;
        character.NetworksquadSlot            = characterIndex;
        character.NetworkcharacterType        = data.characterType;
        character.NetworksquadType            = ownerSquad.Type;
        character.NetworkisBoss               = data.isBoss && MatchManager.instance.AssassinationTarget == null;
        character.NetworkcharacterLevel       = data.level;
        character.NetworkcharacterRank        = data.rank;

        // A boss with BotAI.BossLevel above 1 gets its stats at that level. The synced level above
        // was already set from the requested level, and data.level itself is overwritten.
        if(character.isBoss && BotAI.BossLevel > 1){
            data.level = BotAI.BossLevel;
        } 
        CharacterStat characterStats    = CharacterManager.GetCharacterStats(data.squadType, data.level);

        if (characterStats == null)
            return null;

        // Health is MaxHealth times the team's perk multiplier, floored at 1 so a perk below 1
        // never lowers it. MaxHealth 200 with perk 1.25 gives 250, and with perk 0.5 gives 200.
        // TeamA reads Team0 perks and every other team reads Team1 perks.
        if (character.IsVehicle)
            character.Networkhealth = characterStats.MaxHealth * (ownerPlayer.Team != (int)Player.Team.TeamA ? Mathf.Max(1, MatchManager.instance.Team1BattlePerks.VehicleHealthIncrease) : Mathf.Max(1, MatchManager.instance.Team0BattlePerks.VehicleHealthIncrease));
        else
            character.Networkhealth = characterStats.MaxHealth * (ownerPlayer.Team != (int)Player.Team.TeamA ? Mathf.Max(1, MatchManager.instance.Team1BattlePerks.InfantryHealthIncrease) : Mathf.Max(1, MatchManager.instance.Team0BattlePerks.InfantryHealthIncrease));
        // Characters with a start delay stay frozen until DelayAllowMovement sets canMove.
        character.canMove = characterStats.StartDelay > 0.0f ? false : true;
        
        if (character.characterType == CharacterManager.CharacterTypes.ENGINEER) {
            BuildingEngineering.EngineerList.Add(character.GetComponent<Engineer>());
        }

        ownerSquad.characters.Add(character);

        return character;
    }

    static void SetValidCharacterSpawnPosition(Character character, Squad ownerSquad, CharData data)
    {
        if (character == null || ownerSquad == null)
            return;

        Transform characterTransform = character.transform;

        // The diamond offset depends on squad size and spreads members around the squad position.
        Vector3 position = ownerSquad.cachedTransform.position + character.GetDiamondFormationPosition(data.characterCount);

        NavMeshHit closestHit;
        if (NavMesh.SamplePosition(position, out closestHit, 50.0f, NavMesh.AllAreas))
            position = closestHit.position;

        // Paratroopers are lifted to height 260 after the NavMesh snap, so the snap does not pull
        // them down.
        if(data.characterType == CharacterManager.CharacterTypes.PARATROOPER){
            position.y = 260f;
        }
        characterTransform.position = position;
        characterTransform.rotation = ownerSquad.cachedTransform.rotation;

        character.NetworkrealPosition = characterTransform.position;
        character.NetworkrealRotation = characterTransform.rotation;
    }

    /// <summary>
    /// Extension coroutine that waits dealyTime seconds and then allows movement. It needs a
    /// MonoBehaviour host to run, here MatchManager.instance.
    /// </summary>
    public static IEnumerator DelayAllowMovement(this Character character, float dealyTime){
        yield return new WaitForSeconds(dealyTime);
        character.canMove = true;
    }

    /// <summary>
    /// Either routes reinforcement commands to a squad spawn, or spawns data.agentCount agents from
    /// Resources/CommandAgents for the command squad. Each agent is placed and wired to the squad's
    /// activation callbacks. It is then spawned at once or handed to DelayeAgentDeployment. Agents
    /// carrying BuildingEngineering also get an engineer squad that shares a random buildingId.
    /// </summary>
    internal static void SpawnCommandAgents(Squad ownerSquad, CommandData data, NetworkInstanceId ownerNetId, Vector3 spawnPosition, Vector3 waypointPosition)
    {
        NetworkPlayerData ownerPlayer = NetworkPlayerHub.GetPlayer(ownerNetId);

        if (ownerPlayer.NetIdentity == null || ownerPlayer.NetIdentity.netId == NetworkInstanceId.Invalid)
        {
            Debug.LogError("*** NetworkSpawnTunnel.SpawnCommandAgents(): Invalid NetworkInstanceId");
            return;
        }

        if (CommandManager.IsReinforcements(data.commandType))
        {
            SpawnReinforcements(data, ownerPlayer, spawnPosition, waypointPosition);
            return;
        }

        GameObject go = Resources.Load("CommandAgents/" + data.commandType.ToString()) as GameObject;
        if (go == null)
        {
            Debug.LogError("*** NetworkSpawnTunnel.SpawnCommandAgents(): Invalid Path CommandAgents/" + data.commandType.ToString());
            return;
        }

        for (int idx = 0; idx < data.agentCount; idx++)
        {
            GameObject obj = UnityEngine.Object.Instantiate(go);

            if (data.isBot)
            {
                NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
                identity.localPlayerAuthority = false;
            }

            CommandAgent agent = GetCommandAgent(obj, ownerPlayer, ownerSquad, data, idx);

            if (agent == null)
            {
                Debug.LogError("*** NetworkSpawnTunnel.SpawnCommandAgents(): Command Agent Is Null");
                UnityEngine.Object.Destroy(obj);
                continue;
            }

            SetValidCommandAgentSpawnPosition(agent, ownerSquad, data);
            // Explosion callbacks are attached before spawning, using the stats that
            // GetCommandAgent stored on the agent.
            TrySetExplosiveActivation(obj, ownerSquad, agent.CommandStat);

            // The rigidbody is moved onto its placed transform and its gravity is switched off.
            // Any fall comes from the downward velocity set below or in DelayeAgentDeployment.
            Rigidbody rb = obj.GetComponent<Rigidbody>();
            if(rb != null){
                rb.MovePosition(obj.transform.position);
                rb.useGravity = false;
            }


            int buildingId = 0;
            float deployDelay = agent.CommandStat == null ? 0.0f : agent.CommandStat.DeployDelay;
            // Agents are staggered by Duration / NumberOfAgents each. Duration 6 with 3 agents
            // gives extra waits of 0, 2 and 4 seconds for idx 0, 1 and 2. The stagger applies only
            // on the delayed path.
            float delay = agent.CommandStat == null ? 0.0f : (agent.CommandStat.Duration/agent.CommandStat.NumberOfAgents);

            BuildingEngineering mgb = agent.GetComponent<BuildingEngineering>();
            if (mgb != null) {
                buildingId = UnityEngine.Random.Range(0, int.MaxValue);
                SpawnEngineer(ownerPlayer, data.level, data.rank, waypointPosition, buildingId);
            }
            


            // With a deploy delay the object stays unspawned until the coroutine spawns it. Mines
            // get addSpeed false, so they receive no downward velocity.
            if (deployDelay > 0.0f)
            {
                MatchManager.instance.StartCoroutine(MatchManager.instance.DelayeAgentDeployment(obj, ownerPlayer, deployDelay, (delay * idx), data, buildingId, data.commandType != CommandManager.CommandTypes.COMMAND_MINE));
            }
            else
            {
                // Non-mine agents are sent straight down at 750 units per second.
                if (rb != null && data.commandType != CommandManager.CommandTypes.COMMAND_MINE) {
                    rb.velocity = Vector3.down * 750f;
                }

                // The building is initialized before spawning and its RPC is sent after, so
                // clients already have the object when the call arrives.
                if (mgb != null) mgb = InitBuilding(obj, ownerPlayer, data, buildingId);
                SpawnNetworkObject(obj, data.isBot, ownerPlayer);
                if (mgb != null) mgb.CallRpcInit(buildingId, data.level, ownerPlayer.Team);
            }
        }
    }

    /// <summary>
    /// Returns null when the component or the command stats are missing. Otherwise it sets the
    /// agent's synced fields and its squad reference, and stores the stats on both agent and squad.
    /// It then appends the agent to the squad's commandAgents.
    /// </summary>
    static CommandAgent GetCommandAgent(GameObject obj, NetworkPlayerData ownerPlayer, Squad ownerSquad, CommandData data, int agentIndex)
    {
        CommandAgent commandAgent = obj.GetComponent<CommandAgent>();
        if (commandAgent == null)
            return null;

        commandAgent.NetworkcommandAgentName      = ownerPlayer.Name + "_CommandAgent_" + agentIndex + "_" + data.commandType.ToString();
        commandAgent.NetworksquadId               = ownerSquad.netId;
        commandAgent.squad                        = ownerSquad;
        commandAgent.NetworksquadSlot             = agentIndex;
        commandAgent.NetworkcommandType           = data.commandType;
        commandAgent.NetworkcommandLevel          = data.level;
        commandAgent.NetworkcommandRank           = data.rank;

        CommandStat commandLevelStat              = CommandManager.GetCommandStats(data.commandType, data.level);

        if (commandLevelStat == null)
            return null;

        commandAgent._commandLevelStat            = commandLevelStat;
        ownerSquad.agentStat = commandLevelStat;

        // In the tutorial, the first command spawned sets a wait of Duration + 1 seconds before
        // commands are explained; for example, 5 seconds becomes 6.
        if(MatchManager.instance.TutorialFTUEIsActive) { 
            if(!TutorialManager.Instance.FirstCommandSpawned)
            {
                TutorialManager.Instance.FirstCommandSpawned = true;
                TutorialManager.Instance.TimeBeforeExplainingCommands = commandLevelStat.Duration + 1.0f;
            }
        }

        ownerSquad.commandAgents.Add(commandAgent);

        return commandAgent;
    }

    /// <summary>
    /// Agents start at the squad position, snapped to the NavMesh within 50 units.
    /// </summary>
    static void SetValidCommandAgentSpawnPosition(CommandAgent commandAgent, Squad ownerSquad, CommandData data)
    {
        if (commandAgent == null || ownerSquad == null)
            return;

        Transform commandAgentTransform = commandAgent.transform;

        Vector3 position = ownerSquad.cachedTransform.position;

        NavMeshHit closestHit;
        if (NavMesh.SamplePosition(position, out closestHit, 50.0f, NavMesh.AllAreas))
            position = closestHit.position;

        // Artillery is raised to height 255 after the snap.
        if (CommandManager.IsArtillery(data.commandType))
            position.y = 255f;
            
        // Naval bombardment and missile strike scatter each agent on the ground plane. A random
        // fraction from 0 to 1 of CommandRadius is applied along a random direction. For example,
        // radius 20 and fraction 0.5 give a point 10 units from the squad position.
        if (data.commandType == CommandManager.CommandTypes.COMMAND_NAVAL_BOMBARDMENT || data.commandType == CommandManager.CommandTypes.COMMAND_MISSILE_STRIKE) 
        {
        	double angle=UnityEngine.Random.Range(1f, 360f) * System.Math.PI * 2;
			float distance=UnityEngine.Random.Range(0f,1f);
			float radius=commandAgent.CommandStat.CommandRadius*distance;
			Vector3 offset= new Vector3 ( radius*(float)System.Math.Cos(angle), 0, radius*(float)System.Math.Sin(angle));
			position += offset;
        }
        commandAgentTransform.position = position;
        commandAgentTransform.rotation = ownerSquad.cachedTransform.rotation;
    }


    /// <summary>
    /// Wires a grenade or mine explosion to the matching squad callback. Nothing is wired once the
    /// result sequence has started, or when the stats or squad are missing.
    /// </summary>
    static void TrySetExplosiveActivation(GameObject obj, Squad ownerSquad, CommandStat commandStat)
    {
        if (commandStat == null || ownerSquad == null)
            return;

        if(MatchManager.instance.resultSequence){
            return;
        }

        Grenade grenade = obj.GetComponent<Grenade>();
        if (grenade != null)
        {
            // Napalm, first aid and gas keep their effect for Duration + 1.5 seconds, so 8 becomes
            // 9.5. Other grenades keep their prefab lifetime and use the generic activation.
            if (commandStat.CommandType == CommandManager.CommandTypes.COMMAND_NAPALM_STRIKE)
            {
                grenade.VFXLifeTime = commandStat.Duration + 1.5f;
                grenade.exploded = ownerSquad.OnNapalmStrikeActivation;
            }
            else if (commandStat.CommandType == CommandManager.CommandTypes.COMMAND_FIRST_AID)
            {
                grenade.VFXLifeTime = commandStat.Duration + 1.5f;
                grenade.exploded = ownerSquad.OnAgentHealActivation;
            }
            else if (commandStat.CommandType == CommandManager.CommandTypes.COMMAND_GAS_STRIKE)
            {
                grenade.VFXLifeTime = commandStat.Duration + 1.5f;
                grenade.exploded = ownerSquad.OnGasStrikeActivation;
            }
            else
                grenade.exploded = ownerSquad.OnAgentActivation;
        }

        Mine mine = obj.GetComponent<Mine>();
        if (mine != null)
        {
            // The mine's trigger sphere takes the command radius, and a mine without a
            // SphereCollider only gets the callback.
            SphereCollider collider = obj.GetComponent<SphereCollider>();
            if (collider != null)
                collider.radius = commandStat.CommandRadius;

            mine.exploded = ownerSquad.OnAgentActivation;
        }
    }

    /// <summary>
    /// Returns null for objects without BuildingEngineering, which lets callers skip the RPC.
    /// </summary>
    static BuildingEngineering InitBuilding(GameObject obj, NetworkPlayerData ownerPlayer, CommandData data, int id) {
        var mg = obj.GetComponent<BuildingEngineering>();
        if (mg) mg.Initialize(id, data.level, ownerPlayer.Team);
        return mg;
    }

    /// <summary>
    /// Extension coroutine that waits delay + delayAddition seconds and stops if the object was
    /// destroyed meanwhile. Otherwise it sets the downward velocity when addSpeed is true and
    /// spawns the object. Any building is initialized and its RPC sent only after spawning.
    /// </summary>
    internal static IEnumerator DelayeAgentDeployment(this MatchManager manager, GameObject obj, NetworkPlayerData ownerPlayer, float delay, float delayAddition, CommandData data, int buildingId, bool addSpeed = true)
    {
        yield return new WaitForSeconds(delay + delayAddition);

        if (obj == null)
            yield break;

        Rigidbody rb = obj.GetComponent<Rigidbody>();
        if (rb) {
            if (addSpeed) {
                float speed = 750f;
                rb.velocity = Vector3.down * speed;
            }
        }

        SpawnNetworkObject(obj, data.isBot, ownerPlayer);

        BuildingEngineering mg = InitBuilding(obj, ownerPlayer, data, buildingId);
        if (mg != null) mg.CallRpcInit(buildingId, data.level, ownerPlayer.Team);
    }


    /// <summary>
    /// Manpower is truncated to int before the comparison. With cost 5, a current 4.7 fails while
    /// 5.2 passes and removes 5; an equal value passes.
    /// </summary>
    static bool TryRemoveClientManpower(NetworkPlayerData ownerPlayer, int cost)
    {

		int currentManpower=(int) MatchManager.instance.GetManPower(ownerPlayer.Team);
		if(currentManpower < cost){
			Debug.LogError("*** NetworkSpawnTunnel.TryRemoveClientManpower(): Not Enough Manpower");
			Debug.LogError("*** NetworkSpawnTunnel.TryRemoveClientManpower(): Required: " + cost + ", Current: "+currentManpower);
			return false;
		}

        MatchManager.instance.RemoveManPower(ownerPlayer.Team, cost);
        return true;
    }

    /// <summary>
    /// The same check applies to command points: 3.9 points against cost 3 passes and removes 3,
    /// and 2.9 fails.
    /// </summary>
    static bool TryRemoveClientCommandPoints(NetworkPlayerData ownerPlayer, int cost)
    {
        int currentCommandpoints = (int)MatchManager.instance.GetCommandPoints(ownerPlayer.Team);
        if (currentCommandpoints < cost) {
            Debug.LogError("*** NetworkSpawnTunnel.TryRemoveClientCommandPoints(): Not Enough Command Points");
            Debug.LogError("*** NetworkSpawnTunnel.TryRemoveClientCommandPoints(): Required: " + cost + ", Current: " + currentCommandpoints);
            return false;
        }

        MatchManager.instance.RemoveCommandPoints(ownerPlayer.Team, cost);
        return true;
    }

    /// <summary>
    /// Returns the HQ position whose team equals the player's team. It returns Vector3.zero when
    /// the player id is invalid, when either HQ is missing or when neither team matches.
    /// </summary>
    static Vector3 GetClientHQPosition(NetworkPlayerData player)
    {
        if (player.NetIdentity.netId == NetworkInstanceId.Invalid)
        {
            Debug.LogError("*** NetworkSpawnTunnel.SpawnCommandSquad(): Invalid NetworkInstanceId");
            return Vector3.zero;
        }

        Building_HQ Team0 = Building_HQ.team0;
        Building_HQ Team1 = Building_HQ.team1;

        if (Team0 == null)
        {
            Debug.LogError("*** NetworkSpawnTunnel.GetClientHQPosition(): Building_HQ Team0 Is Null");
            return Vector3.zero;
        }

        if (Team1 == null)
        {
            Debug.LogError("*** NetworkSpawnTunnel.GetClientHQPosition(): Building_HQ Team1 Is Null");
            return Vector3.zero;
        }

        if (player.Team == Team0.team)
            return Team0.cachedTransform.position;

        if (player.Team == Team1.team)
            return Team1.cachedTransform.position;

        return Vector3.zero;
    }

}
