/*
 * Holds the client's officer data as static state shared by every caller: a list of OfficerStat
 * built from the server's officer stats reply, lookups of a stat or name by OfficerType, and a
 * mapping from type to sprite names. LoadOfficerStats sends the request and OnOfficerStatsLoaded
 * parses the reply, while HasLoadedStats reports when that reply has been handled. ChangeOfficer
 * saves the chosen officer through ProfileManager. Its reply carries battle deck data, which is
 * loaded and pruned before OnOfficerChanged is raised.
 */
using System;
using System.Collections.Generic;
using CharacterModule;
using CommandModule;
using PlayerCommandsModule;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Officer
{
    public static class OfficerManager
    {
        /// <summary>
        /// Filled only by LoadOfficerStatsFromJSON, which clears it first. The lookups below return
        /// the first entry whose Type matches.
        /// </summary>
        internal static List<OfficerStat> OfficerStats = new List<OfficerStat>();

        internal static Dictionary<OfficerType, OfficerBattlePerk> OfficerBattlePerks
            = new Dictionary<OfficerType, OfficerBattlePerk>();

        /// <summary>
        /// False from the start of LoadOfficerStats until a reply has been handled, even an empty
        /// one. It stays false if no request could be sent because NetworkRequestManager.Instance
        /// was null.
        /// </summary>
        internal static bool HasLoadedStats { get; private set; }

        /// <summary>
        /// Raised only at the end of a non-empty change reply, after the new deck has been loaded
        /// and pruned. It is not raised when the reply is empty.
        /// </summary>
        internal static Action OnOfficerChanged;

        internal static PassiveBenefitData LatestTriggeredPassive { get; private set; }

        internal static void LoadOfficerStats()
        {
            // Reset before the request. It is set true again when the reply arrives, whether
            // it is empty or a load that succeeds.
            HasLoadedStats = false;

            if (NetworkRequestManager.Instance != null)
                OfficerNetworkRequests.GetOfficerStats(NetworkRequestManager.Instance, OnOfficerStatsLoaded);
        }

        internal static void ChangeOfficer(OfficerType newOfficer)
        {
            // Nothing local changes here; the switch takes effect only when
            // OnChangeOfficerResponse receives the reply.
            ProfileManager.Instance.SavePlayerOfficer(newOfficer, OnChangeOfficerResponse);
        }

        /// <summary>
        /// Linear search that returns null when no stat of that type is loaded, for example before
        /// the stats reply arrives.
        /// </summary>
        internal static OfficerStat GetOfficerStat(OfficerType officerType)
        {
            for (int i = 0; i < OfficerStats.Count; i++)
            {
                if (OfficerStats[i].Type == officerType)
                    return OfficerStats[i];
            }

            return null;
        }

        internal static void TriggerClientOfficer()
        {
            // The reply is only written to the log by OnTriggerClientOfficerResponse.
            if (NetworkRequestManager.Instance != null)
                OfficerNetworkRequests.TriggerClientOfficer(NetworkRequestManager.Instance, OnTriggerClientOfficerResponse);
        }

        internal static void OnTriggerClientOfficerResponse(string response)
        {
            UnityEngine.Debug.Log("OnTriggerClientOfficerResponse response: " + response);
        }

        internal static void OnChangeOfficerResponse(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                // An empty reply leaves the deck untouched and raises no change event, so the
                // loading screen is hidden here instead.
                GUIManager.instance.HideLoadingScreen();
                return;
            }

            // The reply is read as the new battle deck. The two prune calls come after it so they
            // act on the freshly loaded deck, and the event is raised last so listeners see the
            // pruned result.
            PlayerUnitsModule.PlayerUnitsManager.OnPlayerBattleDeckLoaded(data);
            PlayerUnitsModule.PlayerUnitsManager.RemoveInvalidUnitsFromBattleDeck();
            PlayerCommandsModule.PlayerCommandsManager.RemoveInvalidCommandsFromBattleDeck();

            CardCollectionMenu.OfficerHasChanged = true;
            UnityEngine.Debug.Log("OnChangeOfficerResponse received!");

            if (OnOfficerChanged != null)
                OnOfficerChanged();
        }

        internal static Sprite GetOfficerSprite(OfficerType officerType)
        {
            // The sprite getters return null when there is no SpriteManager. A type not listed
            // falls back to the Maverick assets, except in GetOfficerIcon.
            if (SpriteManager.Instance == null)
                return null;

            switch (officerType)
            {
                case OfficerType.JACK_MAVERICK:
                {
                    return SpriteManager.Instance.GetOfficerSprite("MaverickBust");
                }
                case OfficerType.TINCAN:
                {
                    return SpriteManager.Instance.GetOfficerSprite("GrenadierBust");
                }
                case OfficerType.KRUGER:
                {
                    return SpriteManager.Instance.GetOfficerSprite("KrugerBust");
                }
            }

            return SpriteManager.Instance.GetOfficerSprite("MaverickBust");
        }

        internal static Sprite GetOfficerRenderSprite(OfficerType officerType)
        {
            if (SpriteManager.Instance == null)
                return null;

            switch (officerType)
            {
                case OfficerType.JACK_MAVERICK:
                {
                    return SpriteManager.Instance.GetOfficerSprite("MaverickRender");
                }
                case OfficerType.TINCAN:
                {
                    return SpriteManager.Instance.GetOfficerSprite("TincanRender");
                }
                case OfficerType.KRUGER:
                {
                    return SpriteManager.Instance.GetOfficerSprite("KrugerRender");
                }
            }

            return SpriteManager.Instance.GetOfficerSprite("MaverickRender");
        }

        internal static Sprite GetFlippedOfficerSprite(OfficerType officerType)
        {
            if (SpriteManager.Instance == null)
                return null;

            switch (officerType)
            {
                case OfficerType.JACK_MAVERICK:
                {
                    return SpriteManager.Instance.GetOfficerSprite("MaverickPortrait_Flipped");
                }
                case OfficerType.TINCAN:
                {
                    return SpriteManager.Instance.GetOfficerSprite("TincanPortrait_Flipped");
                }
                case OfficerType.KRUGER:
                {
                    return SpriteManager.Instance.GetOfficerSprite("KrugerPortrait_Flipped");
                }
            }

            return SpriteManager.Instance.GetOfficerSprite("MaverickPortrait_Flipped");
        }

        internal static Sprite GetOfficerIcon(OfficerType officerType)
        {
            if (SpriteManager.Instance == null)
                return null;

            switch (officerType)
            {
                case OfficerType.JACK_MAVERICK:
                {
                    return SpriteManager.Instance.GetOfficerSprite("MaverickIcon_256");
                }
                case OfficerType.TINCAN:
                {
                    return SpriteManager.Instance.GetOfficerSprite("TincanIcon_256");
                }
                case OfficerType.KRUGER:
                {
                    return SpriteManager.Instance.GetOfficerSprite("KrugerIcon_256");
                }
            }

            // Unlike the other three getters, an unlisted type gets no fallback here.
            return null;
        }

        internal static string GetOfficerName(OfficerType officerType)
        {
            // Returned both when the list is null and when no entry matches the requested type.
            string unknownOfficer = "Unknown Officer";

            if (OfficerStats == null)
                return unknownOfficer;

            for (int i = 0; i < OfficerStats.Count; i++)
            {
                OfficerStat currentOfficerType = OfficerStats[i];

                if (currentOfficerType.Type != officerType)
                    continue;

                return currentOfficerType.Name;
            }

            return unknownOfficer;
        }

        internal static void OnOfficerStatsLoaded(string data)
        {
            if (String.IsNullOrEmpty(data))
            {
                HasLoadedStats = true;
                Debug.LogError("OnOfficerStatsLoaded: data is null or empty!");
                return;
            }

            JSONObject json = new JSONObject(data);
            LoadOfficerStatsFromJSON(json);
            // Set only after the list is filled, so code waiting on HasLoadedStats sees the
            // complete list.
            HasLoadedStats = true;
        }

        private static void LoadOfficerStatsFromJSON(JSONObject json)
        {
            // A null object leaves the previously loaded stats in place.
            if (json == null)
                return;

            // Both collections are cleared so that a reload replaces the old entries rather than
            // appending to them.
            OfficerStats.Clear();
            OfficerBattlePerks.Clear();

            // Each element, read by position, describes one officer, with nested specific_cards,
            // passive_abilities and battle_perks objects.
            for (int i = 0; i < json.Count; i++)
            {
                JSONObject dataObject = json[i];
                JSONObject specificCardsObject = json[i].GetField("specific_cards");
                JSONObject passivesObject = json[i].GetField("passive_abilities");
                JSONObject battlePerksObject = json[i].GetField("battle_perks");

                // Entries without a specific_cards field are skipped. The passives and perks
                // objects are passed to OfficerStat as read, and may be null.
                if (dataObject == null || specificCardsObject == null || dataObject == null)
                    continue;

                OfficerStat officerStat = new OfficerStat(dataObject, specificCardsObject, passivesObject, battlePerksObject);
                OfficerStats.Add(officerStat);
            }
        }
    }
}
