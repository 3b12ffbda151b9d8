/*
 * Panel that lists the running event's operations twice under SubItemParent: as progress rows from
 * OpsProgressPrefab and as reward rows from LiveEventRewardItem. OnEnable fetches
 * GetAllLiveEventOperations and passes it to both Create methods. Each Create method first
 * destroys the rows it made before. Reward rows go directly after RewardReceiveLabel among its
 * siblings. UpdateOperationProgressItems refreshes the existing progress rows by event id and
 * operation id.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace LiveEventsModule
{
    public partial class EventRewardsPanel : MonoBehaviour
    {
        public Transform SubItemParent;

        private List<LiveOperationProgressItem> _progressItems = new List<LiveOperationProgressItem>();
        private List<OperationRewardItem> _rewardItems = new List<OperationRewardItem>();
        public GameObject OpsProgressPrefab, LiveEventRewardItem, RewardReceiveLabel;

        public void CreateOperationProgressItems(List<LiveEventOperation> ops)
        {
            if (ops != null)
            {
                // i stays at 0. The first row is destroyed and removed until the list is empty,
                // which clears the old progress rows before the rebuild.
                for (int i = 0; i < _progressItems.Count;)
                {
                    DestroyImmediate(_progressItems[i].gameObject);
                    _progressItems.RemoveAt(i);
                }

                for (int i = 0; i < ops.Count; i++)
                {
                    var item = Instantiate(OpsProgressPrefab, SubItemParent);

                    LiveOperationProgressItem createdItem = item.GetComponent<LiveOperationProgressItem>();
                    createdItem.SetLiveEventOperationInfo(ops[i]);

                    // Progress rows take the first sibling slots in list order. This shifts the
                    // label and everything after it down.
                    item.transform.SetSiblingIndex(i);
                    item.transform.localScale = new Vector3(1f, 1f, 1f);
                    item.transform.localPosition = Vector3.zero;

                    _progressItems.Add(createdItem);
                }
            }
        }

        public void CreateOperationRewardItems(List<LiveEventOperation> ops)
        {
            if (ops != null)
            {
                for (int i = 0; i < _rewardItems.Count;)
                {
                    DestroyImmediate(_rewardItems[i].gameObject);
                    _rewardItems.RemoveAt(i);
                }

                for (int i = 0; i < ops.Count; i++)
                {
                    var item = Instantiate(LiveEventRewardItem, SubItemParent);

                    OperationRewardItem createdItem = item.GetComponent<OperationRewardItem>();
                    createdItem.SetRewardInfo(ops[i]._rewardType, ops[i].rewardAmount, ops[i].description);

                    // Each new reward row is placed right after the label, so later rows push
                    // earlier ones down. Operations A, B and C end up ordered C, B, A below the
                    // label.
                    int labelIndex = RewardReceiveLabel.transform.GetSiblingIndex();
                    item.transform.SetSiblingIndex(labelIndex + 1);
                    item.transform.localScale = new Vector3(1f, 1f, 1f);
                    item.transform.localPosition = Vector3.zero;

                    _rewardItems.Add(createdItem);
                }
            }
        }

        public void UpdateOperationProgressItems(List<LiveEventOperation> ops)
        {
            if(_progressItems != null && _progressItems.Count > 0 )
            {
                for (int i = 0; i < _progressItems.Count; i++)
                {
                    // SingleOrDefault throws InvalidOperationException when two operations share
                    // both event id and id. With no match it returns null, and the row is left
                    // unchanged.
                    var op = ops.SingleOrDefault(x => x._eventId.Equals(_progressItems[i].Operation._eventId) && x.id == _progressItems[i].Operation.id);
                    if (op != null)
                    {
                        _progressItems[i].SetLiveEventOperationInfo(op);
                    }
                }
            }
        }

        /// <summary>
        /// Clears both row lists, using the same first-element loop as the Create methods.
        /// </summary>
        public void DestroyAllItems()
        {
            for (int i = 0; i < _progressItems.Count;)
            {
                DestroyImmediate(_progressItems[i].gameObject);
                _progressItems.RemoveAt(i);
            }

            for (int i = 0; i < _rewardItems.Count;)
            {
                DestroyImmediate(_rewardItems[i].gameObject);
                _rewardItems.RemoveAt(i);
            }
        }

        /// <summary>
        /// Shown, the panel lists the running event's challenges and their rewards.
        /// </summary>
        void OnEnable()
        {
            if (EventManager.Instance == null)
            {
                return;
            }
            CreateOperationProgressItems(EventManager.Instance.GetAllLiveEventOperations());
            // Each Create call leaves its current rows in place if the list it receives is null.
            CreateOperationRewardItems(EventManager.Instance.GetAllLiveEventOperations());
        }

        void OnDisable()
        {

        }
    }
}
