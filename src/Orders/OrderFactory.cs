/*
 * Maps a CommandStat's CommandType to a new order instance, and holds the one order that is
 * waiting for activation.
 */
namespace Orders {
	internal static class OrderFactory {
		internal static OrderBase m_preActivatedOrder;

		internal static OrderBase GetOrder(CommandModule.CommandStat command) {
			// A null or false command gives null. So does any type other than rally and dig-in.
			if (!command) {
				return null;
			}

		    switch (command.CommandType) {
		        case CommandModule.CommandManager.CommandTypes.COMMAND_RALLY:
		            return new OrderRally(command);
		        case CommandModule.CommandManager.CommandTypes.COMMAND_DIG_IN:
		            return new OrderDigIn(command);
		        default:
		            return null;
            }
		}

		/// <summary>
		/// Only one order can be pending. A new one simply replaces the old one.
		/// </summary>
		internal static void SetPreActivatedOrder(OrderBase order) {
			if (m_preActivatedOrder != null) {
				ClearPreActivation ();
			}
			m_preActivatedOrder = order;
		}

		internal static void ClearPreActivation() {
			m_preActivatedOrder = null;
		}

	}
}
