/*
 * Building variant with no synced state of its own. Serialization returns only the base dirty
 * flag, and deserialization simply defers to Building.
 */
using UnityEngine;
using UnityEngine.Networking;

public class MachineGun_Building : Building
{
    private bool testBuilding = false;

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
