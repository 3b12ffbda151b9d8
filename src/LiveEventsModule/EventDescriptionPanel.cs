/*
 * UI panel that shows the running live event's title, description, date range and countdown, plus
 * one progress row per event operation. OnEnable passes EventManager.Instance.LiveEventData to
 * SetEventDescription and builds rows from GetAllLiveEventOperations. UpdateOperationProgressItems
 * later refreshes those rows in place by matching event id and operation id. The countdown runs in
 * Update once SetEventDescription has parsed both dates. _progressItems holds the instantiated
 * rows, and DestroyAllItems removes them before each rebuild.
 */
using I2.Loc;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LiveEventsModule
{
    public partial class EventDescriptionPanel : MonoBehaviour
    {

        [Header("Sub UI objects")]
        public Transform SubItemParent;
        public TextMeshProUGUI TimeLeftText;

        [Header("Event Description")]
        public TextMeshProUGUI Title;
        public TextMeshProUGUI SubHeader;
        public TextMeshProUGUI Description;

        TimeSpan timeLeft;
        private float refreshTimer;
        /// <summary>
        /// Seconds between countdown redraws. timeLeft is recomputed from the clock each time, so
        /// this only sets how often the text changes.
        /// </summary>
        float RefreshTimeInSeconds = 5;
        DateTimeOffset datetimeEnd;
        /// <summary>
        /// Set only after both dates parse. It gates Update so the countdown never formats an unset
        /// datetimeEnd.
        /// </summary>
        bool timerInitialized;

        private List<LiveOperationProgressItem> _progressItems = new List<LiveOperationProgressItem>();
        public GameObject EventImage, OpsProgressPrefab;

        void Update()
        {
            if(timerInitialized)
            {
                refreshTimer += Time.deltaTime;
                if(refreshTimer > RefreshTimeInSeconds)
                {
                    DateTimeOffset dtNow;
                    // Takes "now" as the current UTC time, independent of the device time zone.
                    dtNow = DateTimeOffset.UtcNow;
                    timeLeft = datetimeEnd - dtNow;
                    // Under one day this shows hours, minutes and seconds, so 3h 4m 5s left gives
                    // "3H 4M 5S". Otherwise it shows days, such as "2D 5H 30M". Past the end date
                    // the parts are negative, so thirty minutes after the end gives "0H -30M 0S".
                    TimeLeftText.text = timeLeft.Days < 1 ? string.Format("{0}H {1}M {2}S", timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds) : string.Format("{0}D {1}H {2}M", timeLeft.Days, timeLeft.Hours, timeLeft.Minutes);
                    refreshTimer = 0;
                }
            }
        }


        public void SetEventDescription(JSONObject eventDataObj)
        {
            // Stops the countdown until the new dates parse, so a failed parse leaves no timer
            // running on an old end date.
            timerInitialized = false;
            // A non-empty description_term is looked up as "MoW/" plus the term. Otherwise the raw
            // description is used. The title on the next line follows the same rule.
            string description = !string.IsNullOrEmpty( eventDataObj["eventData"].GetString("description_term", string.Empty))? ScriptLocalization.Get("MoW/" + eventDataObj["eventData"].GetString("description_term", string.Empty)) : eventDataObj["eventData"].GetString("description", string.Empty);
            string title = !string.IsNullOrEmpty(eventDataObj["eventData"].GetString("title_term", string.Empty)) ? ScriptLocalization.Get("MoW/" + eventDataObj["eventData"].GetString("title_term", string.Empty)) : eventDataObj["eventData"].GetString("title", string.Empty);
            string eventDateString = eventDataObj["eventData"].GetString("startDate", string.Empty);
            string imageUrl = eventDataObj["eventData"].GetString("imageUrl", string.Empty);
            // An empty imageUrl skips loading and leaves the previous image in place.
            if (!string.IsNullOrEmpty(imageUrl))
            {
                EventImage.GetComponent<ImageFromURL>().LoadImage(imageUrl);
            }

            bool companyEffort = eventDataObj["eventData"].GetBool("companyEffort", false);
            string endDateString = eventDataObj["eventData"].GetString("endDate", string.Empty);

            Title.SetText(title);
            Description.SetText(description);

            DateTimeOffset eventDateTry;
            // The second TryParse writes straight into datetimeEnd, which Update reads. If the
            // start date fails to parse, that second parse never runs.
            if (DateTimeOffset.TryParse(eventDateString, out eventDateTry) && DateTimeOffset.TryParse(endDateString, out datetimeEnd))
            {
                // Each end is shown as the day with its ordinal suffix, then the full month name
                // from the current culture, then the year.
                if(SubHeader)
                    SubHeader.text = eventDateTry.Day.DisplayWithSuffix() + " " + eventDateTry.ToString("MMMM") + " " + eventDateTry.Year + " - " +
                        datetimeEnd.Day.DisplayWithSuffix() + " " + datetimeEnd.ToString("MMMM") + " " + datetimeEnd.Year;

                DateTimeOffset dtNow;
                dtNow = DateTimeOffset.UtcNow;
                timeLeft = datetimeEnd - dtNow;
                // Primes the timer at its limit. The next Update adds deltaTime, goes past
                // RefreshTimeInSeconds and draws the countdown at once rather than after 5
                // seconds.
                refreshTimer = RefreshTimeInSeconds;
                timerInitialized = true;
            }
            else
            {
                // As in the success branch, SubHeader is null-checked here.
                if(SubHeader)
                    SubHeader.text = "-";
                TimeLeftText.text = "-";
                Debug.Log("Parse Error! \n: " + eventDateString);
            }
        }

        /// <summary>
        /// Sets fixed texts directly and leaves the countdown state as it is.
        /// </summary>
        public void SetEventDescription(string title, string description, string subheader)
        {
            Title.SetText(title);
            Description.SetText(description);

            if(SubHeader)
                SubHeader.SetText(subheader);
        }
        /// <summary>
        /// A null list keeps the existing rows. The canvas is force-updated in either case, so the
        /// layout takes in new rows in the same frame.
        /// </summary>
        public void CreateOperationProgressItems(List<LiveEventOperation> ops)
        {
            if (ops != null)
            {
                DestroyAllItems();

                for (int i = 0; i < ops.Count; i++)
                {
                    var item = Instantiate(OpsProgressPrefab, SubItemParent);

                    LiveOperationProgressItem createdItem = item.GetComponent<LiveOperationProgressItem>();
                    createdItem.SetLiveEventOperationInfo(ops[i]);

                    // Sibling index i keeps the rows in list order under SubItemParent. Scale and
                    // position are reset so layout alone places each row.
                    item.transform.SetSiblingIndex(i);
                    item.transform.localScale = new Vector3(1f, 1f, 1f);
                    item.transform.localPosition = Vector3.zero;

                    _progressItems.Add(createdItem);
                }
            }
            Canvas.ForceUpdateCanvases();
        }

        public void UpdateOperationProgressItems(List<LiveEventOperation> ops)
        {
            if (_progressItems != null && _progressItems.Count > 0)
            {
                for (int i = 0; i < _progressItems.Count; i++)
                {
                    // Matches on both _eventId and id. Each match updates the row, so if ops holds
                    // duplicates the last one is shown.
                    for (int x = 0; x < ops.Count; x++)
                    {
                        if(ops[x]._eventId.Equals(_progressItems[i].Operation._eventId) && ops[x].id == _progressItems[i].Operation.id)
                        {
                            var op = ops[x];
                            if(op != null)
                            {
                                _progressItems[i].SetLiveEventOperationInfo(op);
                            }
                        }
                    }
                }
            }
        }

        public void DestroyAllItems()
        {
            // i never advances. Removing element 0 shrinks the list until it is empty, and
            // DestroyImmediate removes each object before any new rows are instantiated.
            for (int i = 0; i < _progressItems.Count;)
            {
                DestroyImmediate(_progressItems[i].gameObject);
                _progressItems.RemoveAt(i);
            }
        }

        /// <summary>
        /// Shown, the panel describes the running event and lists its challenges.
        /// </summary>
        void OnEnable()
        {
            // With no manager or no event data, the panel keeps whatever it showed before.
            if (EventManager.Instance == null || EventManager.Instance.LiveEventData == null)
            {
                return;
            }
            SetEventDescription(EventManager.Instance.LiveEventData);
            CreateOperationProgressItems(EventManager.Instance.GetAllLiveEventOperations());
        }

        void OnDisable()
        {

        }
    }
}
