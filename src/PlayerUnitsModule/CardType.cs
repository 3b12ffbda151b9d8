/*
 * Kind of a unit card: a squad of units or a building. Sent to analytics by name.
 */
namespace PlayerUnitsModule
{
	public enum CardType
	{
		NONE,
		UNIT,
		BUILDING
	}
}
