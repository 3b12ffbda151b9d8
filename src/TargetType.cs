/*
 * Which targets a search accepts, and the extra rules a target distance check applies.
 */
public enum TargetType
{
	AllAvailable,
	CharacterOnly,
	InfantryOnly,
	VehicleOnly,
	BuildingOnly,
	Building_And_VehicleOnly,
	HealabeCharacterOnly
}

public enum CalculationParameters
{
	CalculateMeleeOffset,
	MinimumDistance
}
