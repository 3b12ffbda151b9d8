/*
 * Tracks supply depots through static state shared by every instance: a count and the most
 * recently published stats. On server start, a coroutine waits until this depot has stats and is
 * built, then increments the count and publishes its stats. Death decrements the count and clears
 * the shared stats.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Networking;

public class SupplyDepot_Building : Building {
    public static int ActiveSupplyDepots = 0;
    public static BuildingModule.BuildingStat SupplyDepotStats;
    protected override void OnDeath()
    {
        base.OnDeath();
        ActiveSupplyDepots--;
        SupplyDepotStats = null;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();
        StartCoroutine(WaitForStats());
    }
    internal IEnumerator WaitForStats()
    {
        // Yielding null resumes once per frame, so both conditions are re-checked each frame until
        // they hold.
        while(BuildingStats == null || !IsBuilt)
            yield return null;
        
        ActiveSupplyDepots++;
        SupplyDepotStats = BuildingStats;
    }

    private void UNetVersion()
    {
    }

    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool result = false;
        bool baseResult = base.OnSerialize(writer, forceAll);
        return (result || baseResult);
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
}
