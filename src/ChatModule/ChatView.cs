/*
 * Shows a clan's chat feed in a Unity scroll view, polling the server every few seconds while the
 * component is enabled and adding one prefab instance per new message. A coroutine calls
 * GetChatData, which sends ChatModuleRequests.GetChat with _lastReceivedId as a cursor.
 * OnChatReceived parses the reply and sorts each entry by its sub_type into a plain chat item, a
 * social event or a friendly-battle request, and each Add method advances the cursor. _loading and
 * _sending each allow one request of their kind in flight at a time, and a change of
 * ProfileManager.m_clanId clears the cursor and the tracked chat items. Sending messages, the
 * challenge flows and the three Show filters act on the same grid and lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using CompanyModule;
using Crosstales.BWF;
using Crosstales.BWF.Model;
using NG;
using UnityEngine;
using UnityEngine.UI;

namespace ChatModule
{
    public partial class ChatView : MonoBehaviour
    {
        /// <summary>
        /// Parent for every created message object; each Add method returns null without
        /// instantiating when it is unassigned.
        /// </summary>
        public VerticalLayoutGroup _chatGrid;
        public ScrollRect _scrollPanel;
        public CompanyChatInput ChatInput;

        /// <summary>
        /// Set when GetChat is sent and cleared first thing in OnChatReceived, so while a reply is
        /// slow the next polls skip instead of stacking requests.
        /// </summary>
        private bool _loading;
        /// <summary>
        /// Set by OnSubmit and cleared by OnChatSent and OnChallengeSent; while it is set, further
        /// submits are ignored.
        /// </summary>
        private bool _sending;
        private bool _showChallenges;
        private bool _showDonationRequests;
        /// <summary>
        /// Cursor passed to GetChat as fromId. Every successful Add method overwrites it with the
        /// added message's _id, and ResetChat empties it.
        /// </summary>
        private string _lastReceivedId = string.Empty;
        /// <summary>
        /// Clan id seen on the previous poll; a mismatch with ProfileManager.m_clanId triggers
        /// ResetChat.
        /// </summary>
        private string _lastClanId = string.Empty;

        /// <summary>
        /// Only _eventKey is matched against a message's "type". The other keys are matched against
        /// "sub_type" in OnChatReceived or against a ChatItem's eventType.
        /// </summary>
        private const string _eventKey = "EVENT";
        private const string _challengeKey = "CHALLENGE";
        private const string _challengeAcceptKey = "CHALLENGE_ACCEPT";
        private const string _requestDonationKey = "REQUEST_DONATION";
        private const string _challengeCancelKey = "CHALLENGE_CANCEL";
        private const string _joinKey = "JOIN";
        private const string _promoteKey = "PROMOTE";
        private const string _leaveKey = "LEAVE";
        private const string _demoteKey = "DEMOTE";
        private const string _kickedKey = "KICK_OUT";

        [Header("Misc")]
        public int _cap = 10;

        /// <summary>
        /// Seconds between polls. The WaitForSeconds built from it is created once per coroutine
        /// start, so a change takes effect only after the routine restarts.
        /// </summary>
        private float _refreshInterval = 6f;
        private Coroutine _updateRoutine;

        /// <summary>
        /// Holds only items created by AddChatItem; ResetChat, DeleteDonateItem and the Show
        /// filters act on this list alone.
        /// </summary>
        List<ChatItem> ChatItemList = new List<ChatItem>();
        internal List<ChatFriendlyBattleRequestItem> BattleRequestItemList = new List<ChatFriendlyBattleRequestItem>();
        public Sprite[] MaterialImages;

        public CompanyChatPanel CompanyPanel;

        /// <summary>
        /// Set in Awake, so Instance returns the most recently awoken ChatView.
        /// </summary>
        private static ChatView _instance;
        public GameObject SocialEventPrefab, FriendlyBattleRequestPrefab, _chatItemPrefab;

        public static ChatView Instance
        {
            get
            { return _instance; }
        }

        private void Awake()
        {
            _instance = this;
        }

        /// <summary>
        /// Starting only when no routine is stored prevents a second polling loop if OnEnable runs
        /// while one is still tracked.
        /// </summary>
        private void OnEnable()
        {
            if (_updateRoutine == null)
            {
                _updateRoutine = StartCoroutine(UpdateChatRoutine());
            }
        }

        /// <summary>
        /// Clearing the field lets the next OnEnable start a fresh loop.
        /// </summary>
        private void OnDisable()
        {
            if (_updateRoutine != null)
            {
                StopCoroutine(_updateRoutine);
            }
            _updateRoutine = null;
        }

        IEnumerator UpdateChatRoutine()
        {
            // One WaitForSeconds is reused for every iteration instead of being allocated per
            // wait.
            var refresh = new WaitForSeconds(_refreshInterval);

            Debug.Log("Chat update routine BEGIN");

            // this != null is Unity's destroyed-object check. The loop also ends once the
            // component is disabled or its object leaves the active hierarchy, and the first poll
            // runs before the first wait.
            while (this != null && enabled && gameObject.activeInHierarchy)
            {
                GetChatData();

                yield return refresh;
            }

            _updateRoutine = null;
            Debug.Log("Chat update routine END");
        }

        private void GetChatData()
        {
            if (_loading)
            {
                return;
            }

            // Runs before _lastClanId is updated, so the first poll after joining or switching
            // clans clears the cursor and fetches without "newThan". Example: moving from clan "A"
            // to "B" empties _lastReceivedId and destroys the tracked chat items before the
            // request for B.
            if (ProfileManager.m_clanId != _lastClanId)
            {
                ResetChat();
            }

            _lastClanId = ProfileManager.m_clanId;

            // With no clan, no request is sent and _loading stays false, so the next poll checks
            // again.
            if (string.IsNullOrEmpty(_lastClanId))
            {
                return;
            }

            _loading = true;

            ChatModuleRequests.GetChat(NetworkRequestManager.Instance, _lastReceivedId, OnChatReceived);
        }

        private void OnChatReceived(string data)
        {
            // Cleared before the destroyed check, so a reply that arrives late never leaves
            // polling blocked.
            _loading = false;

            var containsCompanyEvent = false;
            var containsDonationRequest = false;

            if (this == null)
            {
                return;
            }

            var chat = new JSONObject(data, -2, false, false);
            JSONObject prevChatItem = null;

            if (chat == null)
            {
                return;
            }

            GameObject lastItem = null;

            // Walks the array from its last element to its first. Elements are added to the grid
            // in that order, and the element at index 0 is added last and becomes the new cursor.
            for (int chatIndex = chat.Count - 1; chatIndex >= 0; chatIndex--)
            {
                JSONObject chatItem = chat[chatIndex];

                if (chatItem == null)
                {
                    continue;
                }

                var id = chatItem.GetString("_id", string.Empty);

                // Entries without an _id are skipped, as is the one matching the cursor, so the
                // message already held as the cursor is not added twice.
                if (string.IsNullOrEmpty(id) || id == _lastReceivedId)
                {
                    continue;
                }

                var messageObj = chatItem.GetField("message");

                if (messageObj == null)
                {
                    continue;
                }

                var type = messageObj.GetString("type", string.Empty);
                var subType = messageObj.GetString("sub_type", string.Empty);

                // Both flags are sticky for the whole batch: once any entry sets them, they stay
                // true for every later entry.
                if (!string.IsNullOrEmpty(type) && string.Equals(type, _eventKey))
                {
                    containsCompanyEvent = true;
                }

                if (!string.IsNullOrEmpty(subType) && subType.Contains(_requestDonationKey))
                {
                    containsDonationRequest = true;
                }

                // The duplicate check runs only after some entry in this batch was an EVENT and
                // while no donation request has been seen. It compares against the previous entry
                // actually added, not the previous array element. Example: two consecutive EVENT
                // entries with equal sub_type and msg keep only the first; once a REQUEST_DONATION
                // entry appears, later repeats are all added.
                if (!containsDonationRequest && containsCompanyEvent != false && IsDuplicate(chatItem, prevChatItem))
                {
                    continue;
                }

                // An accepted challenge removes the matching pending request by the sender's id
                // and adds nothing to the grid. Without a "sender" field the entry falls through
                // and is added as a plain chat item.
                if (string.Equals(subType, _challengeAcceptKey))
                {
                    var senderObj = chatItem.GetField("sender");

                    if (senderObj != null)
                    {
                        var challengerId = senderObj.GetString("id", string.Empty);

                        if (Instance != null)
                        {
                            Instance.DeleteBattleRequestItem(challengerId);
                        }

                        continue;
                    }
                }

                // sub_type picks the prefab. CHALLENGE gives a battle request, JOIN and PROMOTE a
                // positive social event, and DEMOTE, LEAVE, KICK_OUT and CHALLENGE_CANCEL a
                // negative one. Anything else, including a missing sub_type, gives a plain chat
                // item.
                if (string.Equals(subType, _challengeKey))
                {
                    lastItem = AddFriendlyBattleRequestItem(chatItem);
                }
                else if (string.Equals(subType, _joinKey) || string.Equals(subType, _promoteKey))
                {
                    lastItem = AddSocialEvent(chatItem, true, subType);
                }
                else if (string.Equals(subType, _demoteKey) || string.Equals(subType, _leaveKey) || string.Equals(subType, _kickedKey) || string.Equals(subType, _challengeCancelKey))
                {
                    lastItem = AddSocialEvent(chatItem, false, subType);
                }
                else
                {
                    lastItem = AddChatItem(chatItem);
                }

                // Only added entries become the comparison base for the next IsDuplicate call.
                prevChatItem = chatItem;
            }

            // Company information is refreshed at most once per batch, however many EVENT entries
            // arrived.
            if (containsCompanyEvent)
            {
                CompanyManager.UpdateCompanyInformation();
            }

            // lastItem is whatever the final Add call returned, so a failed last add leaves it
            // null.
            if (lastItem != null)
            {
                ScrollTo(lastItem.transform);
            }
        }

        /// <summary>
        /// Instantiates the social event prefab under the grid and lets the item validate the
        /// entry. When TrySetMessage rejects it, the object is destroyed, null is returned and the
        /// cursor does not move.
        /// </summary>
        GameObject AddSocialEvent(JSONObject data, bool isPositive, string eventKey)
        {
            if (_chatGrid == null || data == null)
            {
                return null;
            }

            var newObj = Instantiate(SocialEventPrefab);

            newObj.transform.SetParent(_chatGrid.gameObject.transform, false);

            var item = newObj.GetComponent<ChatSocialEventItem>();

            if (item == null || !item.TrySetMessage(data, isPositive, eventKey))
            {
                Destroy(newObj);
                return null;
            }

            item.ParentVerticalLayoutGroup = _chatGrid;

            var id = data.GetString("_id", string.Empty);

            // An entry without _id keeps the previous cursor instead of blanking it; the other Add
            // methods follow the same rule.
            _lastReceivedId = string.IsNullOrEmpty(id) ? _lastReceivedId : id;

            return newObj;
        }

        /// <summary>
        /// Unlike AddSocialEvent, the item is kept whatever PopulateFromJSON does; only a missing
        /// component causes destruction.
        /// </summary>
        GameObject AddFriendlyBattleRequestItem(JSONObject data)
        {
            if (_chatGrid == null || data == null)
            {
                return null;
            }

            var newObj = Instantiate(FriendlyBattleRequestPrefab);

            newObj.transform.SetParent(_chatGrid.gameObject.transform, false);

            var item = newObj.GetComponent<ChatFriendlyBattleRequestItem>();

            if (item == null)
            {
                Destroy(newObj);
                return null;
            }

            item.ParentVerticalLayoutGroup = _chatGrid;

            item.PopulateFromJSON(data);

            var id = data.GetString("_id", string.Empty);

            _lastReceivedId = string.IsNullOrEmpty(id) ? _lastReceivedId : id;

            return newObj;
        }

        /// <summary>
        /// Grid is set before PopulateFromJSON, and UpdateHeight runs after it, so the height is
        /// measured on the filled item. The item goes into ChatItemList so that reset and filtering
        /// can reach it.
        /// </summary>
        GameObject AddChatItem(JSONObject dataObj)
        {
            if (_chatGrid == null)
            {
                return null;
            }

            var newObj = Instantiate(_chatItemPrefab);

            newObj.transform.SetParent(_chatGrid.gameObject.transform, false);

            var item = newObj.GetComponent<ChatItem>();

            if (item)
            {
                item.Grid = _chatGrid;
                item.PopulateFromJSON(dataObj);
            }

            var id = dataObj.GetString("_id", string.Empty);

            _lastReceivedId = string.IsNullOrEmpty(id) ? _lastReceivedId : id;

            ChatItemList.Add(item);

            item.UpdateHeight();

            return newObj;
        }

        public void OnSubmit()
        {
            if (ChatInput == null)
            {
                return;
            }

            // The placeholder text "WRITE A MESSAGE" counts as empty, so it is never sent.
            if (string.IsNullOrEmpty(ChatInput._chatInputField.text) ||
                ChatInput._chatInputField.text == "WRITE A MESSAGE")
            {
                return;
            }

            if (_sending)
            {
                return;
            }

            _sending = true;
            // Matches found by the bad word filter across every manager are replaced before
            // sending, so the server receives the filtered text.
            var message = BWFManager.ReplaceAll(ChatInput._chatInputField.text, ManagerMask.All);

            ChatModuleRequests.SendChat(NetworkRequestManager.Instance, message, OnChatSent);

            // The input closes and the bottom bar returns right away, without waiting for
            // OnChatSent.
            CompanyModule.CompanyMenu.Instance.CompanyChatPanel.ToggleChatInput(false);
            CompanyModule.CompanyMenu.Instance.CompanyChatPanel.ToggleChatBottomBar(true);
        }

        public void OnChallengeSubmit(string message, string field)
        {
            // The hosting flag is set before the matchmaker starts the friend battle;
            // OnChallengeCancel clears it and cancels both the friend battle and ordinary
            // matchmaking.
            NGNetworkManager.instance.IsFriendlyMatchHosting = true;
            GameServer.Instance.m_MatchMaker.BeginFriendBattle(field, message);
        }

        public void OnChallengeCancel()
        {
            NGNetworkManager.instance.IsFriendlyMatchHosting = false;
            GameServer.Instance.m_MatchMaker.CancelFriendBattle();
            GameServer.Instance.m_MatchMaker.CancelMatchMaking();
        }

        public void OnChatSent(string data)
        {
            // Cleared before the destroyed check so that a reply to a destroyed view still
            // unblocks sending. An empty reply, including SendChat's null for an empty message,
            // adds nothing.
            _sending = false;

            if (this == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            var chatItem = new JSONObject(data, -2, false, false);

            // The sent message is added at once only if its _id differs from the cursor, and
            // adding it moves the cursor so the next poll passes that id as newThan. Example: with
            // cursor "m5", a reply with _id "m6" adds one item and sets the cursor to "m6".
            if (chatItem && chatItem.HasField("_id") && chatItem.GetString("_id", string.Empty) != _lastReceivedId)
            {
                var newItem = AddChatItem(chatItem);
                if (newItem != null)
                {
                    ScrollTo(newItem.transform);
                }
            }
        }

        /// <summary>
        /// The int room id is turned into text for the request, and the reply goes to
        /// OnChallengeSent.
        /// </summary>
        public void SendChallenge(string masterServerName, int roomId, string message)
        {
            ChatModuleRequests.SendChallengeRequest(NetworkRequestManager.Instance, OnChallengeSent, masterServerName, roomId.ToString(), message);
        }

        /// <summary>
        /// Handles the reply exactly as OnChatSent does, adding it as a plain chat item through
        /// AddChatItem.
        /// </summary>
        public void OnChallengeSent(string data)
        {
            _sending = false;

            if (this == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            var chatItem = new JSONObject(data, -2, false, false);

            if (chatItem && chatItem.HasField("_id") && chatItem.GetString("_id", string.Empty) != _lastReceivedId)
            {
                var newItem = AddChatItem(chatItem);
                if (newItem != null)
                {
                    ScrollTo(newItem.transform);
                }
            }
        }

        /// <summary>
        /// Iterates backwards so that List.Remove during the loop skips no element. Every item
        /// whose ChallengerId equals senderId is removed and destroyed, while null entries stay in
        /// the list.
        /// </summary>
        internal void DeleteBattleRequestItem(string senderId)
        {
            for (int i = BattleRequestItemList.Count - 1; i >= 0; i--)
            {
                var item = BattleRequestItemList[i];

                if (item == null) continue;

                if (string.Equals(senderId, item.ChallengerId))
                {
                    BattleRequestItemList.Remove(item);
                    Destroy(item.gameObject);
                }
            }
        }

        /// <summary>
        /// Removes and destroys only the first ChatItem whose sender matches and whose eventType
        /// equals REQUEST_DONATION exactly; with no match, nothing happens.
        /// </summary>
        public void DeleteDonateItem(string senderId)
        {
            if (ChatItemList.Any(x => x._senderId == senderId && x.eventType == _requestDonationKey))
            {
                var item = ChatItemList.Find(x => x._senderId == senderId && x.eventType == _requestDonationKey);

                ChatItemList.Remove(item);

                Destroy(item.gameObject);
            }
        }

        private void ScrollTo(Transform t)
        {
        }

        /// <summary>
        /// Returns true only when both entries have message.sub_type and message.msg and both pairs
        /// have equal str values; a null entry or any missing field gives false. Example: two
        /// entries with sub_type "X" and msg "hi" are duplicates.
        /// </summary>
        bool IsDuplicate(JSONObject a, JSONObject b)
        {
            if (a == null || b == null)
            {
                return false;
            }

            if (!a.HasField("message") || !b.HasField("message"))
            {
                return false;
            }

            if (!(a["message"].HasField("sub_type") && b["message"].HasField("sub_type")))
            {
                return false;
            }

            if (a["message"]["sub_type"].str != b["message"]["sub_type"].str)
            {
                return false;
            }

            if (!(a["message"].HasField("msg") && b["message"].HasField("msg")))
            {
                return false;
            }

            if (a["message"]["msg"].str != b["message"]["msg"].str)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Empties the cursor so the next GetChat omits newThan, and destroys only objects tracked
        /// in ChatItemList.
        /// </summary>
        void ResetChat()
        {
            _lastReceivedId = string.Empty;

            foreach (var t in ChatItemList)
            {
                if (t && t.gameObject)
                {
                    Destroy(t.gameObject);
                }
            }

            ChatItemList.Clear();
        }

        /// <summary>
        /// Shows ChatItemList entries whose eventType equals CHALLENGE and hides the rest. Only
        /// plain chat items are in that list, so social events and battle requests keep their
        /// current visibility.
        /// </summary>
        public void ShowChallenges()
        {
            _showChallenges = true;
            _showDonationRequests = false;
            for (int i = 0; i < ChatItemList.Count; i++)
            {
                if (ChatItemList[i].eventType != _challengeKey && ChatItemList[i] != null)
                {
                    ChatItemList[i].gameObject.SetActive(false);
                }
                else if(ChatItemList[i] != null)
                {
                    ChatItemList[i].gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Works like ShowChallenges but keeps visible only entries whose eventType is exactly
        /// REQUEST_DONATION.
        /// </summary>
        public void ShowDonationRequests()
        {
            _showChallenges = false;
            _showDonationRequests = true;
            for (int i = 0; i < ChatItemList.Count; i++)
            {
                if (ChatItemList[i].eventType != _requestDonationKey && ChatItemList[i] != null)
                {
                    ChatItemList[i].gameObject.SetActive(false);
                }
                else if (ChatItemList[i] != null)
                {
                    ChatItemList[i].gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Reactivates every non-null tracked item and clears both filter flags.
        /// </summary>
        public void ShowAll()
        {
            _showChallenges = false;
            _showDonationRequests = false;
            for (int i = 0; i < ChatItemList.Count; i++)
            {
                if (ChatItemList[i] != null)
                {
                    ChatItemList[i].gameObject.SetActive(true);
                }
            }
        }
    }
}
