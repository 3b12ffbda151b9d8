/*
 * Holds one damage-over-time debuff: whether it stacks, damage per second, duration, damage type,
 * the applying character, and an elapsed timer that starts at zero.
 */
using UnityEngine;

public class DebuffEffect
{
    public bool DebuffStacks;
    public float DamagePerSecond;
    public float DebuffTime;
    public float DebuffTimer;
    public DamageType.Type DebuffType;
    public Character DebuffOwner;
    public DebuffEffect(bool dbfStacks, float dps, float dbfTime, DamageType.Type debyffType, Character owner)
    {
        DebuffStacks = dbfStacks;
        DamagePerSecond = dps;
        DebuffTime = dbfTime;
        DebuffTimer = 0;
        DebuffType = debyffType;
        DebuffOwner = owner;
    }
}
