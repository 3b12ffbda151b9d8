/*
 * Process-wide lists of health, weapon and team objects, each starting with room for 12, plus a
 * shared death callback.
 */
using System;
using System.Collections.Generic;

public static class InterfaceInstances
{
    public static List<IHealth> healthInstances = new List<IHealth>(12);
    public static List<IWeapon> weaponInstances = new List<IWeapon>(12);
    public static List<ITeam> teamInstances = new List<ITeam>(12);
	public static Action<IHealth> onDeath;
}
