/*
 * Building subclass that only adds a private flag, initially false.
 */
using UnityEngine;
using UnityEngine.Networking;

public class Command_Building : Building
{
    bool testBuilding = false;
}
