/*
 * Rally order. PreActivate collects the distinct squads on the local player's team that have a
 * living character within CommandRadius of the point, measured in 2D. If any are found, it shows
 * the HUD rally prompt and registers as pending. Activate moves the target to the nearest navmesh
 * point within 50 units. It orders each selected squad that is still alive to rally there for the
 * stat's Duration at its speed multiplier. It then spawns a ground effect that lasts the same
 * Duration, plays the deploy sound, and charges the deploy cost through the base class.
 */
namespace Orders {
    using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.AI;
	using UnityEngine.Networking;

	public class OrderRally : OrderBase {
        private List<Squad> selectedSquads = new List<Squad>();

        #region Methods
        public OrderRally(CommandModule.CommandStat command) : base(command) { }
        #endregion



        #region Virtual Methods

        internal override bool PreActivate(Vector3 position) {
            if(stats == null) {
                return false;
            }
            if (!Squad.playerInstance)
                return false;

            // cache some values
            int team = Squad.playerInstance.team;
			float radius = stats.CommandRadius;
                
            // get all the squads within the affected area
            for(int i=0; i<Character.allInstances.Count; i++) {
                Character character = Character.allInstances[i];
                if(!character || character.team != team || !character.isAlive)
                    continue;

				// Keeps each squad once, even when several of its characters fall inside the
				// radius.
				if (selectedSquads.Contains (character.squad))
					continue;

                float distance = ToolKit.Distance2D(position, character.cachedTransform.position);
                if(distance <= radius) {
                    selectedSquads.Add(character.squad);
                }
            }

            // confirm selection
			if (selectedSquads.Count > 0) 
			{
				if (BattleHUD.Instance != null) {
					// The prompt is shown only when at least one squad was selected.
					ToolKit.SetActive (BattleHUD.Instance.RallyPrompt, true);
				}
				return base.PreActivate (position);
			}

			return false;
        }

        internal override bool Activate(Vector3 rallyPos) {
		    // Cleared first, so the pending order is dropped even if activation fails.
		    ClearPreActivation();

		    if (stats != null && selectedSquads.Count > 0) {
		        // make sure the rally position is on navmesh
                NavMeshHit resultHit;
                // If no navmesh point lies within 50 units, the position the player chose is used
                // unchanged.
                if (NavMesh.SamplePosition(rallyPos, out resultHit, 50.0f, NavMesh.AllAreas)) {
                    rallyPos = resultHit.position;
                }

                // get the property values
                float movementMultiplier = stats.GetFloat("movement_speed_multiplier", 1f);
                float duration = stats.Duration;

		        // rally highlighted squads
                for(int i=0; i<selectedSquads.Count; i++) {
                    Squad squad = selectedSquads[i];
                    // A squad may have died between selection and activation, so each one is
                    // checked again.
                    if(squad && squad.isAlive) {
                        squad.OrderRally(duration, rallyPos, movementMultiplier);
                    }
                }
			    
			    // spawn the effect on the ground
                GameObject prefab = Resources.Load("Rally_Particle") as GameObject;
			    if (prefab) {
                    GameObject filledFlag = (GameObject)Object.Instantiate(prefab, rallyPos, Quaternion.identity);
			        // The effect is destroyed after Duration, matching how long the rally lasts.
			        Object.Destroy (filledFlag, duration);
			    }
			    
		        // play the spawn sound
		        AudioManager.instance.PlayOneShot(stats.GetDeploySoundClip(), rallyPos);
			    
				// The base class deducts the deploy cost and returns true.
				return base.Activate (rallyPos);
		    }

		    return false;
		}

        #endregion
    }
}
