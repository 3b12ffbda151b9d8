/*
 * Currencies and chest price kinds. Parsed from and sent to the server by name.
 */
public enum InGameCurrency
{
	NONE,
	GOLD,
	SILVER_KEYS,
	GOLDEN_KEYS,
	ENERGY,
	CASH,
	FREE,
	DAILY,
	COMPANY,
	RAID_CHEST
}
