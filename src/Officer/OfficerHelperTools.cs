/*
 * Builds a battle perk whose damage and health factors are 1 and whose condition damage and
 * interval are 0; OfficerDescription shows a factor of 1 as 0 percent.
 */
using UnityEngine;

namespace Officer
{
	public static class OfficerHelperTools
	{
		internal static OfficerBattlePerk GetDefaultBattlePerk()
		{
			return new OfficerBattlePerk
			{
				InfantryDamageInrcease = 1f,
				VehicleDamageIncrease = 1f,
				BuildingDamageIncrease = 1f,
				InfantryHealthIncrease = 1f,
				VehicleHealthIncrease = 1f,
				BuildingHealthIncrease = 1f,
				InfantryConditionDamage = 0f,
				VehicleConditionDamage = 0f,
				BuildingConditionDamage = 0f,
				ConditionDamageInterval = 0f
			};
		}
	}
}
