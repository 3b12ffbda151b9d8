/*
 * Lists weekend live-event operations and shows a countdown to the event's end. On enable it hides
 * every item, then fills them from EventManager either at once or after live-ops loading finishes,
 * behind a loading overlay. Refresh also reads the event's dates and starts the timer. Update
 * rewrites the countdown at most every five seconds, and OnProgressReceived updates shown items
 * from incoming operations matched by event id and operation id.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace LiveEventsModule
{
    public class WeekendChallengesList : BaseWindow
    {
        public LiveOperationProgressItem[] weekendChallengeItems;
        public TextMeshProUGUI timeLeftText;
        private System.TimeSpan timeLeft;
        private float refreshTimer = 0;
        private float RefreshTimeInSeconds = 5;
        private System.DateTimeOffset datetimeEnd;
        /// <summary>
        /// Set only after both event dates parse; until then Update leaves the countdown text
        /// alone.
        /// </summary>
        private bool timerInitialized = false;

        // Localization
        string locTimeLeft;
        string locDays;
        string locHours;
        string locMinutes;
        string locSeconds;
        public GameObject loadingOverlay;

        private void OnEnable()
        {
            if (LobbyMainMenu.instance != null)
            {
                LobbyMainMenu.instance.ShowDailyMissionsAmountNotification(false, 0);
            }
            for (int i = 0; i < weekendChallengeItems.Length; ++i)
            {
                if (weekendChallengeItems[i] == null)
                    continue;

                weekendChallengeItems[i].gameObject.SetActive(false);
            }
            ShowLoading(false);
            if (ProfileManager.Instance.isLoadingLiveOps)
            {
                StartCoroutine(WaitForWeekendChallengesList());
            }
            else
            {
                Refresh();
            }

            // The strings are loaded after Refresh, which works because the countdown text is only
            // written in Update.
            locTimeLeft = I2.Loc.ScriptLocalization.Get("MoW/TIME_LEFT");
            locDays = I2.Loc.ScriptLocalization.Get("MoW/TIME_DAYS");
            locHours = I2.Loc.ScriptLocalization.Get("MoW/TIME_HOURS");
            locMinutes = I2.Loc.ScriptLocalization.Get("MoW/TIME_MINUTES");
            locSeconds = I2.Loc.ScriptLocalization.Get("MoW/TIME_SECONDS");
        }

        private void OnDisable()
        {

        }

        public void SetEventDescription(JSONObject eventDataObj)
        {
            timerInitialized = false;

            var startDate = eventDataObj["eventData"].GetString("startDate", string.Empty);
            var endDate = eventDataObj["eventData"].GetString("endDate", string.Empty);

            // Both dates must parse for the timer to start, but only the end date is kept. On
            // failure the text shows "-" and the timer stays off.
            if (System.DateTimeOffset.TryParse(startDate, out System.DateTimeOffset datetimeStart) && System.DateTimeOffset.TryParse(endDate, out datetimeEnd))
            {
                // Current UTC time is taken as a DateTimeOffset for the subtraction
                // with the event end.
                System.DateTimeOffset utcNow = System.DateTimeOffset.UtcNow;
                timeLeft = datetimeEnd - utcNow;
                // Starting at the full interval makes the next Update exceed it and write the text
                // without a five-second wait.
                refreshTimer = RefreshTimeInSeconds;

                timerInitialized = true;
            }
            else
            {
                timeLeftText.text = "-";
                Debug.Log("Parse Error! \n: " + startDate);
            }
        }

        void Update()
        {
            if (timerInitialized)
            {
                refreshTimer += Time.deltaTime;

                if (refreshTimer > RefreshTimeInSeconds)
                {
                    System.DateTimeOffset utcNow = System.DateTimeOffset.UtcNow;
                    timeLeft = datetimeEnd - utcNow;
                    // Under one day it shows hours and minutes, otherwise days and hours. So 1 day
                    // 4 h 30 min gives "<time left>: 1 <days> 4 <hours>", and 3 h 20 min gives
                    // "<time left>: 3 <hours> 20 <minutes>".
                    timeLeftText.text = (timeLeft.Days < 1) ? string.Format("{0}: {1} {2} {3} {4}", locTimeLeft, timeLeft.Hours, locHours, timeLeft.Minutes, locMinutes) :
                        string.Format("{0}: {1} {2} {3} {4}", locTimeLeft, timeLeft.Days, locDays, timeLeft.Hours, locHours);
                    refreshTimer = 0;
                }
            }
        }

        public void ShowLoading(bool b)
        {
            if (loadingOverlay != null)
            {
                loadingOverlay.SetActive(b);
            }

        }

        IEnumerator WaitForWeekendChallengesList()
        {
            // The overlay stays up while ProfileManager reports live-ops loading, which is checked
            // once per frame.
            ShowLoading(true);
            while (ProfileManager.Instance.isLoadingLiveOps == true)
            {
                yield return null;
            }
            ShowLoading(false);
            Refresh();
        }

        public void Refresh()
        {
            List<LiveEventOperation> ops = EventManager.Instance.GetAllLiveEventOperations();

            if (EventManager.Instance.LiveEventData != null)
            {
                SetEventDescription(EventManager.Instance.LiveEventData);
            }

            int itemListIndex = 0;
            // Operations are assigned to items in list order, and operations past the item array's
            // length are ignored. Leftover items keep their state, which is hidden after OnEnable.
            for (int i = 0; i < ops.Count; ++i)
            {

                if (i < weekendChallengeItems.Length)
                {
                    if (itemListIndex > weekendChallengeItems.Length)
                        continue;
                    if (weekendChallengeItems[itemListIndex] == null)
                        continue;

                    weekendChallengeItems[itemListIndex].gameObject.SetActive(true);
                    weekendChallengeItems[itemListIndex].SetLiveEventOperationInfo(ops[i]);

                    itemListIndex++;
                }
            }
        }

        public void UpdateWeekendChallengeItems(List<LiveEventOperation> ops)
        {
            if (weekendChallengeItems != null && weekendChallengeItems.Length > 0)
            {
                for (int i = 0; i < weekendChallengeItems.Length; ++i)
                {
                    // Items with no operation yet are skipped. An item is updated only from an
                    // operation with the same event id and operation id.
                    if (weekendChallengeItems[i] == null || weekendChallengeItems[i].Operation == null)
                        continue;
                    for (int j = 0; j < ops.Count; ++j)
                    {
                        if ((ops[j]._eventId.Equals(weekendChallengeItems[i].Operation._eventId)) && ops[j].id == weekendChallengeItems[i].Operation.id)
                        {
                            LiveEventOperation op = ops[j];
                            if (op != null)
                            {
                                weekendChallengeItems[i].SetLiveEventOperationInfo(op);
                            }
                        }
                    }
                }
            }
        }

        public void OnProgressReceived(List<LiveEventOperation> ops)
        {
            // Incoming progress only updates items already showing an operation; it adds no new
            // items.
            UpdateWeekendChallengeItems(ops);
        }
    }
}
