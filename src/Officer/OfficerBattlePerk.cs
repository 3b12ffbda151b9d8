/*
 * An officer's battle perk: damage and health factors for infantry, vehicles and buildings, plus
 * the condition damage dealt every interval. Sent to clients field by field in this order.
 */
namespace Officer
{
	public struct OfficerBattlePerk
	{
		public float InfantryDamageInrcease;
		public float VehicleDamageIncrease;
		public float BuildingDamageIncrease;
		public float InfantryHealthIncrease;
		public float VehicleHealthIncrease;
		public float BuildingHealthIncrease;
		public float InfantryConditionDamage;
		public float VehicleConditionDamage;
		public float BuildingConditionDamage;
		public float ConditionDamageInterval;
	}
}
