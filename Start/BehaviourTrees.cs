// The behaviour trees of the characters and of the buildings that shoot (editor data of the Behavior Designer
// plug-in, in their plainest form): each kind's tree, built from the game's own tasks, with the shared variables under
// the names the tasks and the code use. "target" is what FindAttackTarget picks and ShootAI shoots at;
// "targetPosition" is where a unit walks first (its squad's waypoint, a rally point, the last building it made for);
// Character sets it, "speed", "range" and "AttackSpeed" (the seconds of a shot cycle) from its stats and orders, a
// Building its "AttackSpeed". The global variables HealthList_Team0/1 are the teams' living units, which Character fills.
using System;
using System.Collections.Generic;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime.Tasks.BrameVan;
using CharacterModule;
using UnityEngine;

namespace Start
{
	static class BehaviourTrees
	{
		internal static void Register()
		{
			for (int team = 0; team < 2; team++)
				GlobalVariables.Instance.SetVariable("HealthList_Team" + team, (SharedHealthList)new List<IHealth>());
		}

		/// <summary>The tree of a character kind.</summary>
		internal static Func<Task> For(CharacterManager.CharacterTypes type)
		{
			switch (type)
			{
				case CharacterManager.CharacterTypes.K9:   // rushes first
					return () => Unit(Rush(), Fight());
				case CharacterManager.CharacterTypes.GOLIATH:   // rushes first; blows itself up at the enemies in its range or the target it reached
					return () => Unit(Rush(), new Selector { Children = {
						new Sequence { Children = { new FindTargetsInRange { range = Var<SharedFloat>("range"), closestTargetInRange = Var<SharedGameObject>("target"), targetsInRange = new List<GameObject>() }, new Suicide() } },
						new Sequence { Children = { new FindAttackTarget { target = Var<SharedGameObject>("target") }, new Suicide() } } } });
				case CharacterManager.CharacterTypes.SABOTEUR:   // goes for the enemy buildings only, and vanishes when none is left
					return () => Running(new Selector { Children = {
						new Sequence { Children = { new HasFoundBuildingTarget { target = Var<SharedGameObject>("target") }, new Selector { Children = {
							new Sequence { Children = { new IsInRange { range = Var<SharedFloat>("range"), target = Var<SharedGameObject>("target") }, Attack() } },
							Seek(Var<SharedGameObject>("target")) } } } },
						new SaboteurDissapear { TargetGameObject = Var<SharedGameObject>("target") } } });
				case CharacterManager.CharacterTypes.ENGINEER:   // walks to where its building goes up
					return () => Running(Seek());
				default:
					return () => Unit(Fight());
			}
		}

		/// <summary>The tree of a building that shoots: once built, a target in its weapon range: shoot it, wait for the next shot.</summary>
		internal static Task Building()
		{
			return Running(new Sequence { Children = {
				new IsBuildingFinished(),
				new FindAttackTarget { target = Var<SharedGameObject>("target") },
				new Shoot(),
				new Wait { waitTime = Var<SharedFloat>("AttackSpeed") } } });
		}

		/// <summary>While the match runs: fight (the given branches in order), else walk to "targetPosition", then
		/// hold a capture area the team doesn't own, or make for the nearest enemy building.</summary>
		static Task Unit(params Task[] fight)
		{
			var choice = new Selector();
			choice.Children.AddRange(fight);
			choice.Children.Add(new Sequence { Children = {
				Seek(),
				new Selector { Children = {
					new IsCapturing(),
					new Sequence { Children = {
						new HasFoundBuildingTarget { target = Var<SharedGameObject>("target") },
						new GetTargetPosition { target = Var<SharedGameObject>("target"), targetPosition = Var<SharedVector3>("targetPosition") },
						Seek(Var<SharedGameObject>("target")) } } } } } });
			return Running(choice);
		}

		static Task Running(Task task)
		{
			return new Sequence { Children = { new HasMatchStarted(), new IsMatchOver(), task } };
		}

		/// <summary>A target in weapon range (medics: a wounded friend first): turn to it, aim, shoot, wait for the next shot.</summary>
		static Task Fight()
		{
			return new Sequence { Children = { new FindAttackTarget { target = Var<SharedGameObject>("target") }, Attack() } };
		}

		static Task Attack()
		{
			return new Sequence { Children = {
				new SlerpLookAt { targetGameObject = Var<SharedGameObject>("target") },
				new SetAim { TargetGameObject = Var<SharedGameObject>("target") },
				new Shoot(),
				new Wait { waitTime = Var<SharedFloat>("AttackSpeed") } } };
		}

		/// <summary>Rushes an enemy between its rush ranges when it can.</summary>
		static Task Rush()
		{
			return new Sequence { Children = { new CanRush(), new HasRushTarget { targetGameObject = Var<SharedGameObject>("target") }, new Rush { target = Var<SharedGameObject>("target") } } };
		}

		static Task Seek(SharedGameObject target = null)
		{
			return new SeekWithAvoidance { targetGameObject = target, targetPosition = Var<SharedVector3>("targetPosition"), speed = Var<SharedFloat>("speed"), arriveDistance = 1f };
		}

		static T Var<T>(string name) where T : SharedVariable, new()
		{
			return new T { Name = name };
		}
	}
}
