/*
 * Extension methods on NetworkRequestManager that build the company server calls. Create and
 * update post the current contents of CompanyManager._myCompany at once. Every other call runs as
 * a coroutine on the manager that first waits, one frame at a time, until the profile is loaded,
 * so the player and clan ids are present before the path is built. Each POST wraps its fields in a
 * "bundle" object and appends the player's id to the path, and the raw reply string goes to the
 * caller's callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace CompanyModule
{
    public static class CompanyModuleRequests
    {
        #region createCompany
        /// <summary>
        /// Returns without a request or a callback if the draft company lacks a name, badge or
        /// type; otherwise it posts the draft's fields plus a starting xp of 0.
        /// </summary>
        public static void CreateCompany(this NetworkRequestManager manager, Action<string> callback)
        {
            if (string.IsNullOrEmpty(CompanyManager._myCompany._name) || 
                string.IsNullOrEmpty(CompanyManager._myCompany._icon) || 
                string.IsNullOrEmpty(CompanyManager._myCompany._type))
            {
                return;
            }

            JSONObject bundle = new JSONObject(JSONObject.Type.OBJECT);
            bundle.AddField("name", CompanyManager._myCompany._name);
            bundle.AddField("description", CompanyManager._myCompany._description);
            bundle.AddField("badge", CompanyManager._myCompany._icon);
            bundle.AddField("score", CompanyManager._myCompany._score);
            bundle.AddField("score_requirement", CompanyManager._myCompany._scoreReq);
            bundle.AddField("type", CompanyManager._myCompany._type);
            bundle.AddField("xp", 0);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundle);

            manager.LegacyRequest("/clan/create/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData), callback);
        }

        /// <summary>
        /// Same guard as CreateCompany; it also sends the company id and leaves out the score.
        /// </summary>
        public static void UpdateCompany(this NetworkRequestManager manager, Action<string> callback)
        {
            if (string.IsNullOrEmpty(CompanyManager._myCompany._name) ||
                string.IsNullOrEmpty(CompanyManager._myCompany._icon) ||
                string.IsNullOrEmpty(CompanyManager._myCompany._type))
            {
                return;
            }

            JSONObject bundle = new JSONObject(JSONObject.Type.OBJECT);
            bundle.AddField("id", CompanyManager._myCompany._id);
            bundle.AddField("name", CompanyManager._myCompany._name);
            bundle.AddField("description", CompanyManager._myCompany._description);
            bundle.AddField("badge", CompanyManager._myCompany._icon);
            bundle.AddField("score_requirement", CompanyManager._myCompany._scoreReq);
            bundle.AddField("type", CompanyManager._myCompany._type);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundle);

            manager.LegacyRequest("/clan/update/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData), callback);
        }
        #endregion

        /// <summary>
        /// Runs on the given manager's coroutine runner, so the wait stops if that object is
        /// disabled or destroyed.
        /// </summary>
        public static void GetCompanyInformation(this NetworkRequestManager manager, Action<string> callback)
        {
            manager.StartCoroutine(GetCompanyInfoCoRoutine(callback));
        }

        public static void PromoteCompanyMember(this NetworkRequestManager manager, CompanyMember member, Action<string> callback)
        {
            manager.StartCoroutine(PromoteCompanyMemberCoRoutine(member, callback));
        }

        public static void DemoteCompanyMember(this NetworkRequestManager manager, CompanyMember member, Action<string> callback)
        {
            manager.StartCoroutine(DemoteCompanyMemberCoRoutine(member, callback));
        }

        public static void KickCompanyMember(this NetworkRequestManager manager, CompanyMember member, Action<string> callback)
        {
            manager.StartCoroutine(KickCompanyMemberCoRoutine(member, callback));
        }

        public static void SearchCompany(this NetworkRequestManager manager, string companyID, Action<string> callback)
        {
            manager.StartCoroutine(SearchCompanyCoRoutine(companyID, callback));
        }

        public static void LeaveCompany(this NetworkRequestManager manager, Action<string> callback)
        {
            manager.StartCoroutine(LeaveCompanyCoRoutine(callback));
        }

        public static void ApplyForCompany(this NetworkRequestManager manager, Company company, Action<string> callback)
        {
            manager.StartCoroutine(ApplyForCompanyCoRoutine(company, callback));
        }

        public static void JoinForCompany(this NetworkRequestManager manager, Company company, Action<string> callback)
        {
            manager.StartCoroutine(JoinCompanyCoRoutine(company, callback));
        }

        #region coroutines
        /// <summary>
        /// Passes null to the callback when the player has no clan id, which
        /// CompanyManager.OnCompanyLoaded reads as no company; otherwise it requests /clan/
        /// followed by that id.
        /// </summary>
        private static IEnumerator GetCompanyInfoCoRoutine(Action<string> callback)
        {
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(ProfileManager.m_clanId))
            {
                if(callback != null)
                {
                    callback(null);
                }
                yield break;
            }

            NetworkRequestManager.Instance.Request("/clan/" + ProfileManager.m_clanId, callback);
        }

        /// <summary>
        /// Posts the search term as "item"; an empty term is sent unchanged, as CompanyManager does
        /// for players without a company.
        /// </summary>
        private static IEnumerator SearchCompanyCoRoutine(string companyID, Action<string> callback)
        {
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
            {
                yield return null;
            }

            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            bundleData.AddField("item", companyID);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundleData);

            NetworkRequestManager.Instance.LegacyRequest("/clan/search/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData), callback);
        }

        /// <summary>
        /// Kick, demote, promote and leave end with no request and no callback when the player has
        /// no clan id.
        /// </summary>
        private static IEnumerator KickCompanyMemberCoRoutine(CompanyMember member, Action<string> callback)
        {
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(ProfileManager.m_clanId))
            {
                yield break;
            }

            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            // Reads the member's own company id, so member._company must be set, as
            // CreateCompanyFromJson does.
            bundleData.AddField("clanId", member._company._id);
            bundleData.AddField("memberId", member._id);
            bundleData.AddField("memberName", member._name);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundleData);

            NetworkRequestManager.Instance.LegacyRequest("/clan/member/kick/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData), callback);
        }

        private static IEnumerator DemoteCompanyMemberCoRoutine(CompanyMember member, Action<string> callback)
        {
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(ProfileManager.m_clanId))
            {
                yield break;
            }

            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            bundleData.AddField("clanId", member._company._id);
            bundleData.AddField("memberId", member._id);
            // Demoting sends the next higher rank number, for example rank 2 becomes 3; no bound
            // is checked here.
            bundleData.AddField("rank", member._rank + 1);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundleData);

            NetworkRequestManager.Instance.LegacyRequest("/clan/member/update/role/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData), callback);
        }

        private static IEnumerator PromoteCompanyMemberCoRoutine(CompanyMember member, Action<string> callback)
        {
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(ProfileManager.m_clanId))
            {
                yield break;
            }

            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            bundleData.AddField("clanId", member._company._id);
            bundleData.AddField("memberId", member._id);
            // Promoting sends the rank number minus one, for example rank 3 becomes 2; promote and
            // demote share the role-update path.
            bundleData.AddField("rank", member._rank - 1);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundleData);

            NetworkRequestManager.Instance.LegacyRequest("/clan/member/update/role/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData), callback);
        }

        private static IEnumerator LeaveCompanyCoRoutine(Action<string> callback)
        {
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
            {
                yield return null;
            }

            if (string.IsNullOrEmpty(ProfileManager.m_clanId))
            {
                yield break;
            }

            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            // Sends the id of the company loaded into CompanyManager._myCompany, not the profile's
            // clan id.
            bundleData.AddField("clanId", CompanyManager._myCompany._id);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundleData);

            NetworkRequestManager.Instance.LegacyRequest("/clan/member/leave/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData), callback);
        }

        /// <summary>
        /// Apply and join run even without a clan id; apply posts the id as "clanId" and join posts
        /// it as "id", each to its own path.
        /// </summary>
        private static IEnumerator ApplyForCompanyCoRoutine(Company company, Action<string> callback)
        {
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
            {
                yield return null;
            }

            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            bundleData.AddField("clanId", company._id);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundleData);

            NetworkRequestManager.Instance.LegacyRequest("/clan/member/apply/request/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData), callback);
        }

        private static IEnumerator JoinCompanyCoRoutine(Company company, Action<string> callback)
        {
            while (ProfileManager.Instance == null || !ProfileManager.Instance.Loaded)
            {
                yield return null;
            }

            JSONObject bundleData = new JSONObject(JSONObject.Type.OBJECT);
            bundleData.AddField("id", company._id);

            JSONObject postData = new JSONObject(JSONObject.Type.OBJECT);
            postData.AddField("bundle", bundleData);

            NetworkRequestManager.Instance.LegacyRequest("/clan/join/" + ProfileManager.m_PlayerId, NetworkRequestManager.ConvertJSONtoByteData(postData), NetworkRequestManager.GetWWWHeader(postData), callback);
        }
        #endregion
    }
}
