/*
 * Dig-in order. PreActivate collects the distinct squads on the local player's team that have a
 * living character within CommandRadius of the point, measured in 2D. It registers itself as
 * pending only when at least one squad is found. Activate clears the pending state. If the player
 * has spawned units, it then asks the player's squad to take cover at the point using the stat's
 * radius and level, and deducts the deploy cost.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace Orders {
    public class OrderDigIn : OrderBase {
        private List<Squad> affectedSquads = new List<Squad>();

        #region Methods
        public OrderDigIn(CommandModule.CommandStat command) : base(command) { }
        #endregion

        #region Virtual Methods
        internal override bool PreActivate(Vector3 position) {
            if(stats == null || Squad.playerInstance == null) {
                return false;
            }
           
            int team = Squad.playerInstance.team;
            float radius = stats.CommandRadius;

            // get all the squads within the affected area
            for(int i=0; i<Character.allInstances.Count; i++) {
                Character character = Character.allInstances[i];
                if(character == null || character.team != team || !character.isAlive)
                    continue;

                // Each squad is added once, even when several of its characters are in range.
                if(affectedSquads == null || affectedSquads.Contains(character.squad))
                    continue;

                float distance = ToolKit.Distance2D(position, character.cachedTransform.position);
                if(distance <= radius) {
                    affectedSquads.Add(character.squad);
                }
            }

            // The && short-circuits, so the order is registered with OrderFactory only when the
            // list is non-empty.
            return affectedSquads.Count > 0 && base.PreActivate(position);
        }

        internal override bool Activate(Vector3 activationPos) {
            // Cleared before the checks, so a failed activation still drops the pending order.
            ClearPreActivation ();

            // A player with no spawned units gets no cover order and pays nothing.
            if(stats == null || Squad.playerInstance == null || Squad.playerInstance.spawnedCount <= 0) {
                return false;
            }
            else
            {
                Squad.playerInstance.OrderCover(activationPos, stats.CommandRadius,stats.Level);
				int deploycost = stats.DeployCost;
				if(deploycost > 0)
				{
					Squad.playerInstance.CallCmdRemoveCommandPoints(deploycost);
				}

                return true;
            }
        }

        #endregion
    }
}
