// The battle's scenes and prefabs: what each battle scene holds (ground, the players' cameras, the two HQs, the
// squad spawn points and No-Man's-Land spawn points, the HUD objects and its card slots) and the Resources.Load paths
// the battle loads (MatchManager, LobbyPlayer's game player "Squad", the characters with their behaviour trees from
// BehaviourTrees.cs and the command agents by enum name: strikes, mines and buildings, ...).
// Scenes.Register calls Battle.Register through RegisterBattle.
// The first scene registered is the tutorial's (NGNetworkManager.scenes[0]); the campaign names its scenes
// through CampaignItem.GetSceneName ("01_Summer_HQ", "02_Winter_HQ"); ranked picks the "..._HQ" ones.
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using CharacterModule;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;
using static Start.Scenes;
using CommandTypes = CommandModule.CommandManager.CommandTypes;

namespace Start
{
	public static partial class Scenes
	{
		static partial void RegisterBattle() => Battle.Register();
	}

	public static class Battle
	{
		/// <summary>The HUD's card slots, which CardSelection deals the hand to: four unit cards of the deck's six, the
		/// deck's three commands; each slot is a card button that a drag takes onto the field.</summary>
		static void CardSlots(CardSelection cards)
		{
			cards.UnitCardGrid = Add(cards.transform, "UnitCardGrid", typeof(UnityEngine.UI.GridLayoutGroup)).GetComponent<UnityEngine.UI.GridLayoutGroup>();
			cards.CommandCardGrid = Add(cards.transform, "CommandCardGrid", typeof(UnityEngine.UI.GridLayoutGroup)).GetComponent<UnityEngine.UI.GridLayoutGroup>();
			for (int i = 0; i < 4 + GameConfig.CommandAmountNeeded; i++)
			{
				var slot = Add((i < 4 ? cards.UnitCardGrid : cards.CommandCardGrid).transform, "CardSlot" + i, typeof(CardSelectionButton)).GetComponent<CardSelectionButton>();
				slot.cloneOnDrag = true;
				slot.DropEndReceive = cards;
			}
		}

		public static readonly string[] SceneNames = { "01_Summer_HQ", "02_Winter_HQ" };

		public static void Register()
		{
			foreach (var name in SceneNames)
				FrameLoop.Scenes[name] = BuildBattle;
			FrameLoop.Assets["Squad"] = () => Networked("Squad", true, typeof(Squad));
			FrameLoop.Assets["MatchManager"] = () =>
			{
				var mm = Networked("MatchManager", false, typeof(MatchManager)).GetComponent<MatchManager>();
				mm.CaptureAreaGameObject = Resources.Load<GameObject>("CaptureArea");
				return mm.gameObject;
			};
			FrameLoop.Assets["CaptureArea"] = () =>
			{
				var go = Networked("CaptureArea", false, typeof(BoxCollider));
				var box = go.GetComponent<BoxCollider>();
				box.isTrigger = true;
				box.size = new Vector3(30, 10, 30);
				var area = go.AddComponent<CaptureAreaComponent>();
				area.m_borderLines = new List<GameObject> { Add(go.transform, "Border", typeof(MeshRenderer)) };
				return go;
			};
			FrameLoop.Assets["ArtilleryShell"] = () =>
			{   // flies the arc that its launch sets, pulled down by its own downforce; explodes where it lands
				var go = Networked("ArtilleryShell", false, typeof(Rigidbody), typeof(Downforce), typeof(Grenade));
				go.GetComponent<Rigidbody>().useGravity = false;
				go.GetComponent<Grenade>().rigidBody = go.GetComponent<Rigidbody>();
				return go;
			};
			foreach (CharacterManager.CharacterTypes type in Enum.GetValues(typeof(CharacterManager.CharacterTypes)))
				FrameLoop.Assets["Characters/" + type] = () => Unit(type);
			foreach (CommandTypes type in Enum.GetValues(typeof(CommandTypes)))
				FrameLoop.Assets["CommandAgents/" + type] = () => Agent(type);
			BehaviourTrees.Register();
		}

		/// <summary>A networked prefab: NetworkIdentity first, then the components.</summary>
		static GameObject Networked(string name, bool localPlayerAuthority, params Type[] components)
		{
			var go = Add(null, name, typeof(NetworkIdentity));
			go.GetComponent<NetworkIdentity>().localPlayerAuthority = localPlayerAuthority;
			foreach (var c in components)
				go.AddComponent(c);
			return go;
		}

		/// <summary>A character: it walks (NavMeshAgent), is hit and felt by triggers (collider, kinematic body),
		/// shoots (ShootAI at its behaviour tree's "target", a Weapon in a child), acts by its kind's tree; a Goliath blows up.</summary>
		static GameObject Unit(CharacterManager.CharacterTypes type)
		{
			var go = Networked(type.ToString(), true, typeof(CapsuleCollider), typeof(Rigidbody), typeof(NavMeshAgent), typeof(BehaviorTree), typeof(Character), typeof(ShootAI));
			go.GetComponent<Rigidbody>().isKinematic = true;
			go.GetComponent<BehaviorTree>().Source = BehaviourTrees.For(type);
			if (type == CharacterManager.CharacterTypes.GOLIATH)
				go.AddComponent<GoliathSelfDestruction>();
			if (type == CharacterManager.CharacterTypes.ENGINEER)   // builds (its animator plays building and dying)
			{
				go.AddComponent<Animator>();
				go.AddComponent<Engineer>();
			}
			Add(go.transform, "Weapon", typeof(Weapon));
			return go;
		}

		/// <summary>The building class that each building command puts up (the served command data names the same).</summary>
		static readonly Dictionary<CommandTypes, Type> Buildings = new Dictionary<CommandTypes, Type>
		{
			{ CommandTypes.COMMAND_MACHINE_GUN_BUILDING, typeof(MachineGun_Building) }, { CommandTypes.COMMAND_BARRACKS, typeof(Barracks_Building) },
			{ CommandTypes.COMMAND_RADAR, typeof(Radar_Building) }, { CommandTypes.COMMAND_KENNEL, typeof(Kennel_Building) },
			{ CommandTypes.COMMAND_SUPERCANNON, typeof(SuperCannon_Building) }, { CommandTypes.COMMAND_SUPPLYDEPOT, typeof(SupplyDepot_Building) },
			{ CommandTypes.COMMAND_MORTAR_BUILDING, typeof(Mortar_Building) },
		};
		static readonly Type[] Shooting = { typeof(MachineGun_Building), typeof(Mortar_Building), typeof(SuperCannon_Building) };
		static readonly CommandTypes[] Strikes = { CommandTypes.COMMAND_MISSILE_STRIKE, CommandTypes.COMMAND_NAVAL_BOMBARDMENT,
			CommandTypes.COMMAND_BOMB_DROP, CommandTypes.COMMAND_NAPALM_STRIKE, CommandTypes.COMMAND_GAS_STRIKE, CommandTypes.COMMAND_FIRST_AID };

		/// <summary>A command's agent: a strike or area command falls as a Grenade that goes off where it lands; a mine
		/// waits with its trigger sphere; a building command holds its building (first of its behaviours, so that it is
		/// what shooters find on the object), which its engineer builds.</summary>
		static GameObject Agent(CommandTypes type)
		{
			Type building;
			if (Buildings.TryGetValue(type, out building))
			{
				var go = Networked(type.ToString(), false, typeof(BoxCollider), building, typeof(BuildingEngineering), typeof(CommandAgent));
				if (Array.IndexOf(Shooting, building) >= 0)
				{   // once built, shoots the enemies in its range (ShootAI at its tree's "target", a Weapon in a child)
					go.AddComponent<BehaviorTree>().Source = BehaviourTrees.Building;
					go.AddComponent<ShootAI>();
					Add(go.transform, "Weapon", typeof(Weapon));
				}
				return go;
			}
			var agent = Networked(type.ToString(), false, typeof(Rigidbody), typeof(CommandAgent));
			if (type == CommandTypes.COMMAND_MINE)
			{
				agent.AddComponent<SphereCollider>().isTrigger = true;
				agent.AddComponent<Mine>();
			}
			else if (Array.IndexOf(Strikes, type) >= 0)
				agent.AddComponent<Grenade>().rigidBody = agent.GetComponent<Rigidbody>();
			return agent;
		}

		static void BuildBattle()
		{
			var ground = Add(null, "Ground", typeof(BoxCollider));
			ground.layer = LayerMask.NameToLayer("Ground");
			var box = ground.GetComponent<BoxCollider>();
			box.center = new Vector3(0, -0.5f, 0);
			box.size = new Vector3(2000, 1, 2000);

			// Team 0 holds the west end (x < 0), team 1 the east end: squads land on their side's line at x = -45 / 45
			// (CardSelection.FindNearestSpawnPos, MatchManager.TeamSquadSpawnPosition) and bots' squads walk to the centre
			// line, where the two No-Man's-Land sections lie (where MatchManager.SpawnNoMansLandSections puts them without
			// spawn points). Each player looks through its own camera, from behind its HQ.
			for (int team = 0; team < 2; team++)
			{
				float side = team == 0 ? -1 : 1;
				var cam = Add(null, "Main Camera (Player0" + (team + 1) + ")", typeof(Camera), typeof(AudioListener));
				cam.tag = "MainCamera";
				cam.transform.position = new Vector3(side * 105, 95, 0);   // the field from the own HQ up to the enemy's, above the HUD's cards
				cam.transform.rotation = Quaternion.Euler(60, -side * 90, 0);
				var hq = Networked("HQ" + team, false, typeof(BoxCollider), typeof(Building_HQ), typeof(HQArtilleryPlatform)).GetComponent<Building_HQ>();
				hq.team = team;
				hq.health = 1000;
				hq.transform.position = new Vector3(side * 55, 0, 0);
				hq.ArtilleryPlatofrm = hq.GetComponent<HQArtilleryPlatform>();   // its artillery shells the enemy HQ while the team holds No-Man's-Land
				hq.ArtilleryPlatofrm.LaunchPoint = Add(hq.transform, "LaunchPoint").transform;
				hq.ArtilleryPlatofrm.LaunchPoint.localPosition = new Vector3(0, 10, 0);
				hq.ArtilleryPlatofrm.AmmoPrefab = Resources.Load<GameObject>("ArtilleryShell");
				Animations.Wire(hq.gameObject);
				var spawn = Networked("SquadSpawnPoint" + team, false, typeof(SquadSpawnPointRegisterer));
				spawn.GetComponent<SquadSpawnPointRegisterer>().TeamIndex = team;
				spawn.transform.position = new Vector3(side * 45, 0, 0);
				var nml = Add(null, "NMLSpawnPoint" + team, typeof(NML_SpawnPoint));
				nml.GetComponent<NML_SpawnPoint>().side = team == 0 ? NML_SpawnPoint.Side.LEFT : NML_SpawnPoint.Side.RIGHT;
				nml.transform.position = new Vector3(side * 7.5f, 0, -side * 20);
				nml.transform.eulerAngles = new Vector3(0, -12, 0);
			}
			Add(null, "OrderSelection", typeof(OrderSelection));

			// The battle's UI: the HUD is GUIManager's in-game panel (shown at the match start); the tutorial's UI
			// registers itself with TutorialManager when the scene wakes.
			var ui = Add(null, "BattleUI", typeof(Canvas)).transform;
			Add(ui, "DragDropRoot", typeof(DragDropRoot));
			var hud = Off(ui, "BattleHUD", typeof(BattleHUD), typeof(CardSelection));
			CardSlots(hud.GetComponent<CardSelection>());
			if (GUIManager.instance != null)
				GUIManager.instance.ingamePanel = hud;
			Add(ui, "TutorialUI", typeof(TutorialUI)).GetComponent<TutorialUI>().CardSelectionReference = hud.GetComponent<CardSelection>();
			ui.GetComponentInChildren<TutorialUI>().CommandTutorialIndicator = Prefab("TutorialIndicator", typeof(TweenToPosition));   // the tutorial's drag pointer
			Animations.Wire(ui.gameObject);
		}
	}
}
