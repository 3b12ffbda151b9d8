/*
 * Base for orders built from a CommandStat. PreActivate marks the order as pending and makes it
 * the single pre-activated order held by OrderFactory. Activate charges the stat's deploy cost to
 * the local player's squad through a server command.
 */
namespace Orders {
	using UnityEngine;
	using UnityEngine.UI;
using UnityEngine.Networking;

	public abstract class OrderBase {

		#region Properties

		public string Name{
			// Falls back to a fixed label when the order was built without stats.
			get{ return stats ? stats.Name : "unnamed order"; }
		}
		#endregion

		#region Members
		protected bool m_hasPreActivated;
		protected CommandModule.CommandStat stats;
		#endregion



		#region Virtual Methods
		internal virtual bool Activate(Vector3 activationPos) {
			
			if(stats != null && Squad.playerInstance != null)
            {
				int deploycost = stats.DeployCost;
				// A deploy cost of zero or less sends no server command.
				if(deploycost > 0)
				{
					Squad.playerInstance.CallCmdRemoveCommandPoints(deploycost);
				}
			}

			return true;
		}

		internal virtual bool PreActivate(Vector3 activationPos) {
			m_hasPreActivated = true;
			// Registering here replaces any order that was pending before.
			OrderFactory.SetPreActivatedOrder (this);
			return true;
		}
        #endregion

		#region Methods
		public OrderBase(CommandModule.CommandStat command) {
			stats = command;
		}

		internal void ClearPreActivation() {
			m_hasPreActivated = false;
			OrderFactory.ClearPreActivation ();
		}

		#endregion
	}
}
