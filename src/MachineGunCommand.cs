/*
 * Machine gun building command whose initialisation only logs that it is ready.
 */
using UnityEngine;

public class MachineGunCommand : BuildingCommand {
    public override void Init() {
        Debug.Log("Machine gun is ready to fire");
    }
}
