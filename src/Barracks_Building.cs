/*
 * A networked barracks building whose serialization overrides add nothing of their own and simply
 * defer to the base building.
 */
using UnityEngine;
using UnityEngine.Networking;
using BuildingModule;

public class Barracks_Building : Building
{
    bool testBuilding = false;
    void UNetVersion() { }

    /// <summary>
    /// Overriding Serialize with default values to Start game
    /// </summary>
    public override bool OnSerialize(NetworkWriter writer, bool forceAll)
    {
        bool wroteSyncVar = false;

        // wroteSyncVar is never set to true, so the result equals the base result.
        return base.OnSerialize(writer, forceAll) || wroteSyncVar;
    }

    /// <summary>
    /// Over ride of Deserialize to start with the values we needed 
    /// </summary>
    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        base.OnDeserialize(reader, initialState);
    }
}
