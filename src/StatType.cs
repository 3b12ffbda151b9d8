/*
 * The stats a card info panel can list, each with its own row.
 */
public enum StatType
{
	Health,
	HealthMultiplier,
	Damage,
	DamageTimesX,
	DamageOverTime,
	Heal,
	HealPerSecond,
	MovementSpeed,
	MovementSpeedMultiplier,
	Range,
	Duration
}
