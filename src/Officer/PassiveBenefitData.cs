/*
 * Models one passive benefit. A gains object gives, by its first key and that key's string value,
 * the base type and type it applies to, and by its second key and number the operation and its
 * operand. The nested trigger data maps trigger point names to lists of detail strings. IsValid
 * needs a non-null gains object and at least one trigger point with details.
 * GetValueThroughPassiveBenefit changes a value only when both the base type and the type match.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Officer
{
    public class PassiveBenefitData
    {
        private JSONObject _benefitGainData;

        internal bool IsValid { get; private set; }
        internal PassiveBenefitTriggerData TriggerData { get; private set; }

        public PassiveBenefitData(JSONObject gainsData, JSONObject triggerPoints, JSONObject triggerDetails)
        {
            PassiveBenefitTriggerData triggerData = new PassiveBenefitTriggerData(triggerPoints, triggerDetails);

            if (triggerData != null)
                TriggerData = triggerData;

            _benefitGainData = gainsData;
            // Because the trigger data is always constructed, validity depends on whether it
            // recorded any trigger point and whether gainsData was supplied.
            IsValid = TriggerData != null && TriggerData.IsValid && _benefitGainData != null;
        }

        internal bool ContainsTrigger(string triggerPoint)
        {
            if (TriggerData == null)
                return false;

            return TriggerData.ContainsTrigger(triggerPoint);
        }

        internal bool ContainsDetail(string triggerPoint, string triggerDetail)
        {
            if (TriggerData == null)
                return false;

            return TriggerData.ContainsDetail(triggerPoint, triggerDetail);
        }

        internal string GetBenefitBaseType()
        {
            // The order of keys in the gains object matters: key 0 is the base type and key 1 is
            // the operation.
            if (_benefitGainData.Count > 0)
                return _benefitGainData.keys[0];

            return string.Empty;
        }

        internal string GetBenefitType()
        {
            if (_benefitGainData.Count > 0)
                return _benefitGainData.GetString(_benefitGainData.keys[0], string.Empty);

            return string.Empty;
        }

        internal string GetOperationType()
        {
            if (_benefitGainData.Count > 1)
                return _benefitGainData.keys[1];

            return string.Empty;
        }

        internal float GetOperationValue()
        {
            if (_benefitGainData.Count > 1)
                return _benefitGainData.GetFloat(_benefitGainData.keys[1]);

            return 0f;
        }

        /// <summary>
        /// Example: gains with first key k0 holding the value v0, and second key "multiply" holding
        /// 2. Called with value 10, baseType k0 and type v0, it returns 20. Any mismatch, or an
        /// unknown operation, returns 10 unchanged.
        /// </summary>
        internal float GetValueThroughPassiveBenefit(float value, string baseType, string type)
        {
            string benefitBaseType = GetBenefitBaseType();
            string benefitType = GetBenefitType();
            string operationType = GetOperationType();
            float operationValue =  GetOperationValue();

            if (string.Compare(benefitBaseType, baseType) != 0)
                return value;

            if (string.Compare(benefitType, type) != 0)
                return value;

            if (string.IsNullOrEmpty(operationType))
                return value;

            switch (operationType)
            {
                case "add":         return (value + operationValue);
                case "subtract":    return (value - operationValue);
                case "multiply":
                {
                    // An operand of zero is treated as 1, so multiplying or dividing by zero
                    // leaves the value unchanged and never produces a division by zero.
                    if (operationValue == 0)
                        operationValue = 1;

                    return (value * operationValue);
                }
                case "divide":
                {
                    if (operationValue == 0)
                        operationValue = 1;

                    return (value / operationValue);
                }
            }

            return value;
        }

        // Trigger Data
        public class PassiveBenefitTriggerData
        {
            /// <summary>
            /// Maps each trigger point name to its distinct, non-empty detail strings.
            /// </summary>
            private Dictionary<string, List<string>> _triggerPointsData = new Dictionary<string, List<string>>();

            public PassiveBenefitTriggerData(JSONObject triggerPoints, JSONObject triggerDetails)
            {
                // Iterate through all available keys within the triggerPoints JSON object
                for (int i = 0; i < triggerPoints.Count; i++)
                {
                    // Get the key we are trying to extract
                    string triggerKey = string.Format("trigger_{0}", i);

                    // Keys are read as trigger_0 up to trigger_{Count-1}, so a key numbered at or
                    // past the object's count is never read.
                    string triggerValue = triggerPoints.GetString(triggerKey);

                    if (string.IsNullOrEmpty(triggerValue))
                        continue;

                    // Get all the detail data related with this key
                    List<string> triggerKeyDetails = GetTriggerDetails(triggerKey, triggerDetails);

                    // A trigger point with no usable details is dropped and does not count toward
                    // IsValid.
                    if (triggerKeyDetails == null || triggerKeyDetails.Count == 0)
                        continue;

                    // Add the information to the dictionary
                    bool bAddTriggerPoint = TryAddTriggerPoint(triggerValue, triggerKeyDetails);
                }

                IsValid = _triggerPointsData.Count > 0;
            }

            internal bool IsValid { get; private set; }

            internal bool ContainsTrigger(string triggerPoint)
            {
                if (_triggerPointsData.ContainsKey(triggerPoint))
                    return true;

                return false;
            }

            internal bool ContainsDetail(string triggerPoint, string triggerDetail)
            {
                List<string> triggerDetails = null;

                if (!_triggerPointsData.TryGetValue(triggerPoint, out triggerDetails))
                    return false;

                return triggerDetails.Contains(triggerDetail);
            }

            private List<string> GetTriggerDetails(string triggerKey, JSONObject triggerDetails)
            {
                // Details for trigger_i sit under the same key in triggerDetails, named detail_0,
                // detail_1 and so on. For example, {"detail_0":"a","detail_1":"a"} yields ["a"]
                // because duplicates are skipped.
                JSONObject detailsObject = triggerDetails.GetField(triggerKey);

                if (detailsObject == null || detailsObject.Count == 0)
                    return null;

                List<string> details = new List<string>();

                for (int i = 0; i < detailsObject.Count; i++)
                {
                    string detailKey = string.Format("detail_{0}", i);

                    string detailData = detailsObject.GetString(detailKey, string.Empty);

                    if (string.IsNullOrEmpty(detailData) || details.Contains(detailData))
                        continue;

                    details.Add(detailData);
                }

                return details;
            }

            private bool TryAddTriggerPoint(string triggerPoint, List<string> triggerPointDetails)
            {
                if (string.IsNullOrEmpty(triggerPoint) || triggerPointDetails.Count == 0)
                    return false;

                // If two trigger keys name the same point, the first one read keeps its details
                // and the later one is ignored.
                if (_triggerPointsData.ContainsKey(triggerPoint))
                    return false;

                _triggerPointsData.Add(triggerPoint, triggerPointDetails);
                return true;
            }
        }
    }
}
