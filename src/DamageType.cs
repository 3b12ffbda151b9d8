/*
 * Lists damage categories with a display color for each. CalculateStrength returns 1 for every
 * attacker and defender pair and ignores both arguments.
 */
using UnityEngine;

public class DamageType : MonoBehaviour {

	
	public enum Type
	{
		None,
		BUILDING,
		UNIT,
		VEHICLE,
		FIRE,
		POISON
	};

	public static Color BUILDINGCOLOR = Color.gray;
	public static Color UNITCOLOR = Color.yellow;
	public static Color VEHICLECOLOR = Color.red;
	public static Color FIRECOLOR = Color.gray;
	public static Color POISONCOLOR = Color.gray;

	public static float CalculateStrength(DamageType.Type attacker, DamageType.Type defender)
	{
		return  1;
		
	}
}
