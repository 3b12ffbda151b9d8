/*
 * Builds and sends the HTTP requests for clan chat, donations, friendly-battle challenges, the
 * company chest, asset bundles and live events, as extension methods on NetworkRequestManager.
 * Nearly every method has the same shape. It fills an inner JSON object with ids read from
 * ProfileManager's static fields at call time, wraps that object under a "bundle" key, and turns
 * the wrapper into a byte body and headers with NetworkRequestManager's static helpers. Path,
 * body, headers and callback then go to LegacyRequest. ProfileManager must already hold the
 * current clan and player ids before any call, because nothing is cached here. Each callback
 * receives the response as a string, which ChatView parses as JSON.
 */
using System;
using P31RestKit;
using UnityEngine;

namespace ChatModule
{
    /// <summary>
    ///     Requests for the clan chat feature
    /// </summary>
    public static class ChatModuleRequests
    {
        /// <summary>
        ///     This method retrieves a single chat message specified by the messageId
        /// </summary>
        public static void GetChatItem(this NetworkRequestManager manager, string messageId, Action<string> callback)
        {
            // The message id travels only in the URL path; the body carries just the current clan
            // id.
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);

            clanIdObj.AddField("clanId", ProfileManager.m_clanId);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            // Body bytes and headers are both produced from parentObj at this call, so every field
            // has to be added before it.
            manager.LegacyRequest("/clanchat/message/getSingleMessage/" + messageId, NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        /// <summary>
        ///     This method retrieves a list of messages from a clan specified by the clanId. This assumes the clanId is already
        ///     stored in the ProfileManager as clanId. Also you can get a list from a specified message that you already have so
        ///     that the list will begin with all messages newer than the sent messageId
        /// </summary>
        public static void GetChat(this NetworkRequestManager manager, string fromId, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);

            clanIdObj.AddField("clanId", ProfileManager.m_clanId);

            // ChatView passes its last received message id as fromId. On the first poll after a
            // reset that id is empty, so "newThan" is left out and the request carries only the
            // clan id. Example: fromId "abc" gives {"bundle":{"clanId":<clan>,"newThan":"abc"}}.
            if (!string.IsNullOrEmpty(fromId))
            {
                clanIdObj.AddField("newThan", fromId);
            }

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            // Unlike GetChatItem, the path ends with the player id, not a message id.
            manager.LegacyRequest("/clanchat/message/get/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        /// <summary>
        ///     This method sends a chat message to the clan specified in the ProfileManager.
        ///     An empty message is not sent; the callback then receives null.
        /// </summary>
        public static void SendChat(this NetworkRequestManager manager, string message, Action<string> callback)
        {
            // This early return sends no request and runs the callback synchronously, before
            // SendChat returns; ChatView's OnChatSent treats that null as nothing to add.
            if (string.IsNullOrEmpty(message))
            {
                // The null check guards only this early path; the request path passes callback
                // straight to LegacyRequest.
                if (callback != null)
                {
                    callback(null);
                }
                return;
            }

            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);
            clanIdObj.AddField("clanId", ProfileManager.m_clanId);
            // The message text is added as given; ChatView runs it through the word filter before
            // calling.
            clanIdObj.AddField("message", message);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            manager.LegacyRequest("/clanchat/message/send/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        /// <summary>
        /// Sends the clan id and message id in the body and the player id in the path.
        /// SendMaterialDonation below builds the identical body and differs only in its path.
        /// </summary>
        public static void SendMaterialDonationClaim(this NetworkRequestManager manager, string messageId, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);

            clanIdObj.AddField("clanId", ProfileManager.m_clanId);
            clanIdObj.AddField("messageId", messageId);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            manager.LegacyRequest("/clan/donation/claim/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        /// <summary>
        /// Here the roles swap: the message id goes in the path, while the player id moves into the
        /// body beside the clan id.
        /// </summary>
        public static void SendDonationUpdate(this NetworkRequestManager manager, string messageId, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);

            clanIdObj.AddField("clanId", ProfileManager.m_clanId);
            clanIdObj.AddField("playerId", ProfileManager.m_PlayerId);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            manager.LegacyRequest("/clan/donation/update/" + messageId, NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        public static void SendMaterialDonation(this NetworkRequestManager manager, string messageId, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);

            clanIdObj.AddField("clanId", ProfileManager.m_clanId);
            clanIdObj.AddField("messageId", messageId);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            manager.LegacyRequest("/clan/donation/donate/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        /// <summary>
        /// cardType is sent under the key "card"; no message id is sent.
        /// </summary>
        public static void SendMaterialDonationRequest(this NetworkRequestManager manager, string cardType, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);

            clanIdObj.AddField("clanId", ProfileManager.m_clanId);
            clanIdObj.AddField("card", cardType);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            manager.LegacyRequest("/clan/donation/request/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        /// <summary>
        /// callback comes first in the parameter list here, unlike most methods in this class.
        /// roomId is already a string; ChatView.SendChallenge converts its int room id before
        /// calling.
        /// </summary>
        public static void SendChallengeRequest(this NetworkRequestManager manager, Action<string> callback, string masterServerName, string roomId, string message)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);

            clanIdObj.AddField("clanId", ProfileManager.m_clanId);
            clanIdObj.AddField("masterServer", masterServerName);
            clanIdObj.AddField("roomId", roomId);
            clanIdObj.AddField("message", message);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            manager.LegacyRequest("/clan/member/challenge/send/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        /// <summary>
        /// Only the clan id is in the body; the player id goes in the path, as in
        /// SendChallengeRequest.
        /// </summary>
        public static void SendChallengeCancelRequest(this NetworkRequestManager manager, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);

            clanIdObj.AddField("clanId", ProfileManager.m_clanId);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            manager.LegacyRequest("/clan/member/challenge/cancel/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        /// <summary>
        /// challengerId names the other player and goes in the body, while the accepting player's
        /// own id goes in the path.
        /// </summary>
        public static void SendChallengeAcceptRequest(this NetworkRequestManager manager, string challengerId, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);

            clanIdObj.AddField("clanId", ProfileManager.m_clanId);
            clanIdObj.AddField("challengerId", challengerId);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            manager.LegacyRequest("/clan/member/challenge/accept/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        /// <summary>
        /// The company chest paths carry no id, so everything the server gets is in the body.
        /// Update and claim add the player's id and name as contributor, while get and status send
        /// only the clan id.
        /// </summary>
        public static void SendCompanyChestUpdate(this NetworkRequestManager manager, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);

            clanIdObj.AddField("clanId", ProfileManager.m_clanId);
            clanIdObj.AddField("contributorId", ProfileManager.m_PlayerId);
            clanIdObj.AddField("contributorName", ProfileManager.m_PlayerName);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            // The update, get and status paths end in a slash with nothing after it; the claim
            // path has no trailing slash.
            manager.LegacyRequest("/companychest/update/", NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        public static void SendCompanyChestGetRequest(this NetworkRequestManager manager, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);

            clanIdObj.AddField("clanId", ProfileManager.m_clanId);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            manager.LegacyRequest("/companychest/getCompanyChest/", NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        public static void SendCompanyChestStatus(this NetworkRequestManager manager, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);

            clanIdObj.AddField("clanId", ProfileManager.m_clanId);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            manager.LegacyRequest("/companychest/status/", NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        public static void SendCompanyChestClaim(this NetworkRequestManager manager, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);

            clanIdObj.AddField("clanId", ProfileManager.m_clanId);
            clanIdObj.AddField("contributorId", ProfileManager.m_PlayerId);
            clanIdObj.AddField("contributorName", ProfileManager.m_PlayerName);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            manager.LegacyRequest("/companychest/claimCompanyChest", NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        /// <summary>
        /// Sends an empty bundle object, {"bundle":{}}, to the path that lists all bundles, and
        /// reads no profile ids.
        /// </summary>
        public static void GetAssetBundles(this NetworkRequestManager manager, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            manager.LegacyRequest("/asset/getbundlesall", NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        /// <summary>
        /// assetObjects must not be null: its Count is read first, which would throw
        /// NullReferenceException.
        /// </summary>
        public static void GetAssetBundles(this NetworkRequestManager manager, System.Collections.Generic.List<AssetObject> assetObjects, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);

            // An empty list leaves "ids" out entirely, so the body becomes {"bundle":{}} like the
            // parameterless overload, though it goes to "/asset/getbundles". Example: two objects
            // give {"bundle":{"ids":[<first Id>,<second Id>]}} in list order.
            if (assetObjects.Count > 0)
            {
                JSONObject jsonIds = new JSONObject(JSONObject.Type.ARRAY);
                // The array is attached to the bundle first; the loop then appends each Id in list
                // order.
                clanIdObj.AddField("ids", jsonIds);

                for (int i = 0; i < assetObjects.Count; ++i)
                {
                    jsonIds.Add(assetObjects[i].Id);
                }
            }

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            manager.LegacyRequest("/asset/getbundles", NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        /// <summary>
        /// Sends a bundle holding one fixed literal field and takes no data from the caller or from
        /// ProfileManager.
        /// </summary>
        public static void SetAssetBundle(this NetworkRequestManager manager, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);
            clanIdObj.AddField("test", "testimies");

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            manager.LegacyRequest("/asset/setbundle", NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        /// <summary>
        /// The bundle id goes in the path. The body is built from an empty object with no "bundle"
        /// key, unlike every other request in this class.
        /// </summary>
        public static void GetAssetBundle(this NetworkRequestManager manager, string bundleId, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);

            manager.LegacyRequest("/asset/getbundle/" + bundleId, NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        /// <summary>
        /// Sends the clan id, player id and player name; SendGetEventProgression below sends
        /// exactly the same body to a different path.
        /// </summary>
        public static void SendGetActiveLiveEvent(this NetworkRequestManager manager, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);
            clanIdObj.AddField("clanId", ProfileManager.m_clanId);
            clanIdObj.AddField("playerId", ProfileManager.m_PlayerId);
            clanIdObj.AddField("playerName", ProfileManager.m_PlayerName);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            manager.LegacyRequest("/live_event_operation/getActiveEvent", NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        /// <summary>
        /// clanId is added only when companyEffort is true, so a solo update carries no clan at
        /// all, and companyEffort itself is also sent as a boolean. Example: operationId 3,
        /// progress 50 and companyEffort false give eventId, playerId, playerName, operationId 3,
        /// operationProgress 50 and companyEffort false, with no clanId.
        /// </summary>
        public static void SendUpdateEventProgression(this NetworkRequestManager manager, string eventId, int operationId, int operationProgress, bool companyEffort, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);
            clanIdObj.AddField("eventId", eventId);
            if (companyEffort)
            {
                clanIdObj.AddField("clanId", ProfileManager.m_clanId);
            }
            clanIdObj.AddField("playerId", ProfileManager.m_PlayerId);
            clanIdObj.AddField("playerName", ProfileManager.m_PlayerName);
            clanIdObj.AddField("operationId", operationId);
            clanIdObj.AddField("operationProgress", operationProgress);
            clanIdObj.AddField("companyEffort", companyEffort);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            manager.LegacyRequest("/live_event_operation/updateProgression", NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        public static void SendGetEventProgression(this NetworkRequestManager manager, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);
            clanIdObj.AddField("clanId", ProfileManager.m_clanId);
            clanIdObj.AddField("playerId", ProfileManager.m_PlayerId);
            clanIdObj.AddField("playerName", ProfileManager.m_PlayerName);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            manager.LegacyRequest("/live_event_operation/getProgression", NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }

        /// <summary>
        /// The event id is the fixed literal "TESTING" rather than a parameter, so every call names
        /// the same event. The remaining fields match SendGetActiveLiveEvent.
        /// </summary>
        public static void SendCreateEvent(this NetworkRequestManager manager, Action<string> callback)
        {
            var clanIdObj = new JSONObject(JSONObject.Type.OBJECT);
            clanIdObj.AddField("eventId", "TESTING");
            clanIdObj.AddField("clanId", ProfileManager.m_clanId);
            clanIdObj.AddField("playerId", ProfileManager.m_PlayerId);
            clanIdObj.AddField("playerName", ProfileManager.m_PlayerName);

            var parentObj = new JSONObject(JSONObject.Type.OBJECT);
            parentObj.AddField("bundle", clanIdObj);

            manager.LegacyRequest("/live_event_operation/createEvent", NetworkRequestManager.ConvertJSONtoByteData(parentObj), NetworkRequestManager.GetWWWHeader(parentObj), callback);
        }
    }
}
