/*
 * Extension methods on NetworkRequestManager fetch character and squad stats from their endpoints
 * and pass the raw reply string to the callback.
 */
using System;
using UnityEngine;

namespace CharacterModule
{
    public static class CharacterModuleRequests
    {
        public static void GetCharacterStats(this NetworkRequestManager manager, Action<string> callback)
        {
            manager.Request("/characterstats", callback);
        }
        
        public static void GetSquadStats(this NetworkRequestManager manager, Action<string> callback)
        {
            manager.Request("/squadstats", callback);
        }
    }
}
