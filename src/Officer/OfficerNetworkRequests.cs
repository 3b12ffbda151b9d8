/*
 * Extension methods on NetworkRequestManager that build the officer requests and hand each reply
 * string to the caller's callback.
 */
using System;

namespace Officer
{
    public static class OfficerNetworkRequests
    {
        /// <summary>
        /// Sends out a request to get all available officer data
        /// </summary>
        /// <param name="manager">NetworkRequestManager</param>
        /// <param name="callback">Callback from the response</param>
        public static void GetOfficerStats(this NetworkRequestManager manager,
            Action<string> callback)
        {
            manager.Request("/officerstats", callback);
        }

        public static void TriggerClientOfficer(this NetworkRequestManager manager
                                                    , Action<string> callback)
        {
            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            // The request body takes the form {"bundle":{"current_officer": <enum name>}}, using
            // the officer currently active in ProfileManager.
            bundleData.AddField("current_officer", ProfileManager.PlayersActiveOfficer.ToString());

            JSONObject json = new JSONObject(JSONObject.Type.OBJECT);
            json.AddField("bundle", bundleData);

            // The player id is appended to the path, so the request is tied to the current player.
            string urlString = "/player/triggerOfficer/" + ProfileManager.m_PlayerId;

            manager.Request(urlString, json, null, callback);
        }
    }
}
