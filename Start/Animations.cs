// The animator controllers that the code waits for (editor data, like the scenes): each one's states with their
// lengths, triggers, clip events (method names sent to the components of the animator's object) and next states,
// and which component's Animator field holds an animator of which controller. The scene and prefab builders of
// Start/ call Wire on what they build.
using System;
using System.Linq;
using System.Reflection;
using LiveEventsModule;
using UnityEngine;

namespace Start
{
	public static class Animations
	{
		/// <summary>A state: its name, its clip's length in seconds, the trigger that enters it from any state, the state
		/// entered at its end, and its clip's events (second, method).</summary>
		static AnimatorState State(string name, float length, string trigger = null, string next = null, params (float, string)[] events)
		{
			return new AnimatorState { name = name, length = length, trigger = trigger, next = next, events = events };
		}

		/// <summary>A controller of these states; the first is the default state, played when the animator is enabled.</summary>
		static RuntimeAnimatorController Controller(params AnimatorState[] states)
		{
			var c = new RuntimeAnimatorController();
			c.states.AddRange(states);
			return c;
		}

		static readonly RuntimeAnimatorController HudReveal = Controller(
			State("Reveal", 1f, null, "Shown", (0f, "PlayBattleStartSound"), (1f, "OnRevealComplete")),
			State("Shown", 1f),
			State("Hide", 0.5f, "hide"));

		static readonly RuntimeAnimatorController BattleResults = Controller(
			State("Intro", 0.5f, null, null, (0.5f, "AnimationEventSetAnimation")),
			State("Victory", 1f, "victory", null, (1f, "AnimationEventAllowContinueTap")),
			State("Defeat", 1f, "defeat", null, (1f, "AnimationEventAllowContinueTap")),
			State("Draw", 1f, "draw", null, (1f, "AnimationEventAllowContinueTap")),
			State("Rewards", 1f, "rewards", null, (0f, "AnimationEventRefreshResults"), (1f, "AnimationEventAllowContinueTap")),
			State("Hide", 0.5f, "hide", null, (0.5f, "AnimationEventQuitResults")));

		static readonly RuntimeAnimatorController AchievementEarned = Controller(
			State("Show", 1f, "restart", null, (1f, "AnimatonEventAllowContine")),
			State("Hide", 0.5f, "HideAchievement"));

		static readonly RuntimeAnimatorController LiveEventComplete = Controller(
			State("Show", 1f, null, null, (1f, "AnimationEventAllowExit")),
			State("Hide", 0.5f, "hide", null, (0.5f, "AnimationEventExit")));

		static readonly RuntimeAnimatorController RaidRewards = Controller(
			State("_RaidProgressScreen_Rewards_Idle", 1f),
			State("_RaidProgressScreen_Rewards_Init", 1f, null, "_RaidProgressScreen_Rewards_Idle"));

		static readonly RuntimeAnimatorController CardUpgrade = Controller(
			State("Idle", 1f),
			State("Normal", 1f, "Normal", null, (0.3f, "AnimationEventShowUpgradeRays"), (0.6f, "AnimationEventShowVFXContent"), (0.8f, "AnimationEventPlayAttributeSFX")),
			State("Legendary", 1f, "Legendary", null, (0.3f, "AnimationEventShowUpgradeRays"), (0.6f, "AnimationEventShowVFXContent"), (0.8f, "AnimationEventPlayAttributeSFX")));

		static readonly RuntimeAnimatorController Pointer = Controller(
			State("Deploy", 0.5f, "deploy", null, (0.5f, "OnDeployComplete")),
			State("Move", 1f, "move"),
			State("End", 0.5f, "end", null, (0.5f, "OnEndComplete")));

		static readonly RuntimeAnimatorController Artillery = Controller(
			State("Idle", 1f),
			State("Shoot", 1f, "shoot", "Idle", (0.5f, "ShootEvent")));

		static readonly RuntimeAnimatorController Chest = Controller(
			State("Idle", 1f),
			State("Open", 1f, "Open", null, (0.5f, "PlayExplosionParticle"), (1f, "NextState")));

		/// <summary>(component, its Animator field, where the animator is: null = on the component's object, else on a child
		/// of that name, which the component's GameObject field of that name (if any) also holds; a component of the
		/// child that receives the clip's events; the controller).</summary>
		static readonly (Type owner, string field, string child, Type receiver, RuntimeAnimatorController controller)[] Animators =
		{
			(typeof(BattleHUD), "RevealAnimator", "BattleHUDContent", typeof(BattleHUDRevealAnimationTrigger), HudReveal),
			(typeof(BattleResultsPanel), "PanelAnimator", null, null, BattleResults),
			(typeof(AchievementEarnedPanel), "PanelAnimator", null, null, AchievementEarned),
			(typeof(LiveEventCompletePanel), "PanelAnimator", null, null, LiveEventComplete),
			(typeof(RaidProgressPanel), "battleRewardsAnim", "BattleRewards", null, RaidRewards),
			(typeof(CardInfoUpgrade), "CardUpgrade", null, null, CardUpgrade),
			(typeof(TweenToPosition), "AnimationController", null, null, Pointer),
			(typeof(ChestItem), "ChestAnimator", "Model", typeof(ChestAnimationBehaviour), Chest),
			(typeof(HQArtilleryPlatform), "ArtilleryAnimator", null, null, Artillery),
		};

		/// <summary>Gives the components under root that the table names their animators; returns root.</summary>
		public static GameObject Wire(GameObject root)
		{
			const BindingFlags fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
			foreach (var c in root.GetComponentsInChildren<MonoBehaviour>(true))
				foreach (var (owner, field, child, receiver, controller) in Animators.Where(a => a.owner.IsInstanceOfType(c)))
				{
					var go = c.gameObject;
					if (child != null)
					{
						go = Scenes.Add(c.transform, child, receiver == null ? new Type[0] : new[] { receiver });
						owner.GetField(child, fields)?.SetValue(c, go);
					}
					var animator = go.GetComponent<Animator>() ?? go.AddComponent<Animator>();
					animator.runtimeAnimatorController = controller;
					owner.GetField(field, fields).SetValue(c, animator);
				}
			return root;
		}
	}
}
