/*
 * Shows the detail popup for one achievement. The player can step through its steps, and each step
 * has a medal in a horizontal scroll list. SetAchievement must run in the same frame the object is
 * enabled. WaitInit runs at the end of that frame, and by then the medals it scrolls to must
 * already exist. The arrow clicks keep the step index between 0 and StepCount - 1. They refresh
 * the texts and animate the scroll. The show-off button sends a toggle request and stores the
 * server's answer in ProfileManager.ShowOffAchievement. OnDisable destroys the medals, so each
 * SetAchievement starts with an empty list.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class AchievementInfo : MonoBehaviour {
    public TextMeshProUGUI achievementNameLabel;
    public TextMeshProUGUI achievementDescriptionLabel;
    public TextMeshProUGUI stepDescriptionLabel;
    public Image progressbar;
    public TextMeshProUGUI progressBarLabel;
    public HorizontalLayoutGroup itemListObject;
    public ScrollRect scrollArea;
    private int currentStepIndex = 0;
    private ProfileManager.Achievement _ach;
    public Button setShowOffAchievement;
    public TextMeshProUGUI showOffLabel;
    /// <summary>
    /// Indexed by step index, giving names for steps 0 to 2.
    /// </summary>
    string[] stepValueText = new string[] { "Bronze", "Silver", "Gold" };
    /// <summary>
    /// Entry i is the medal for step i; ShowMedalAtScroll indexes it by currentStepIndex.
    /// </summary>
    public List<GameObject> medalObjects = new List<GameObject>();
    public GameObject leftArrowButton, rightArrowButton, listItemPrefab;

    public void SetAchievement(ProfileManager.Achievement ach) {

        _ach = ach;

        if (achievementDescriptionLabel) {
            achievementDescriptionLabel.text = ach.StepDescription;
        }

        if (ach.StepCount > 1) {
            leftArrowButton.SetActive(true);
            rightArrowButton.SetActive(true);
        } else {
            leftArrowButton.SetActive(false);
            rightArrowButton.SetActive(false);
        }

        // The popup opens on the player's current step.
        currentStepIndex = ach.CurrentStep;

        SetInfos();
        SetMedals();
    }

    void SetMedals() {
        for (int i = 0; i < _ach.StepCount; i++) {
            GameObject go = GameObject.Instantiate(listItemPrefab);
            Transform t = go.transform;

            t.SetParent(itemListObject.transform);
            go.GetComponent<AchievementMedal>().SetAchievement(_ach.ID, i);
            // Resets the local transform after parenting so each medal sits cleanly in the layout
            // group.
            t.ResetLocal();

            medalObjects.Add(go);
        }
    }

    void SetInfos() {

        // For example, name "X" on step 1 of 3 becomes "X(Silver)"; single-step achievements show
        // the bare name.
        achievementNameLabel.text = _ach.StepCount <= 1 ? _ach.Name : _ach.Name + "(" + stepValueText[currentStepIndex] + ")";

        if (stepDescriptionLabel) {
            stepDescriptionLabel.text = _ach.GetStepInfo(currentStepIndex).Description;
        }

        if (progressbar) {
            int current = _ach.GetStepInfo(currentStepIndex).CurrentProgress;
            int max = _ach.GetStepInfo(currentStepIndex).CompletedProgressValue;
            if (_ach.GetStepInfo(currentStepIndex).IsCompleted())
            {
                progressBarLabel.text = ScriptLocalization.Get("MoW/COMPLETED");
                progressbar.fillAmount = 1;

            } else
            {
                // For example, current 3 and max 10 give a fill of 0.3 and the label "3/10".
                progressbar.fillAmount = (float)((float)current / (float)max);
                progressBarLabel.text = current + "/" + max.ToString();
            }

            // Showing off is only allowed for a step whose bar is full.
            setShowOffAchievement.interactable = progressbar.fillAmount >= 1;
        }

        if(showOffLabel != null) {
            // The label offers HIDE only when this exact achievement and step is the one currently
            // shown off.
            if(ProfileManager.ShowOffAchievement.ID == _ach.ID && ProfileManager.ShowOffAchievement.step == currentStepIndex) {
                showOffLabel.text = ScriptLocalization.Get("MoW/HIDE");
            } else {
                showOffLabel.text = ScriptLocalization.Get("MoW/SHOW_OFF");
            }
        }

    }
    void CheckScrollButtonsVisibility() {
        // With StepCount 3, the right arrow hides at index 2 and the left arrow hides at index 0.
        rightArrowButton.SetActive(!(currentStepIndex == _ach.StepCount - 1));
        if (currentStepIndex > 0) {
            leftArrowButton.SetActive(true);
        } else if (currentStepIndex == 0) {
            leftArrowButton.SetActive(false);
        }
    }

    public void NextStepClick() {
        currentStepIndex++;
        // Clamping keeps the index valid for medalObjects and GetStepInfo.
        if (currentStepIndex > _ach.StepCount - 1) {
            currentStepIndex = _ach.StepCount - 1;
        }
        CheckScrollButtonsVisibility();
        SetInfos();
        ShowMedalAtScroll();
    }

    private void OnEnable()
    {
        StartCoroutine(WaitInit());
    }

    IEnumerator WaitInit()
    {
        // Waiting for the end of the frame lets the layout size the content and lets
        // SetAchievement create the medals before the scroll position is computed.
        yield return new WaitForEndOfFrame();
        ShowMedalAtScroll(false);
        CheckScrollButtonsVisibility();
    }

    public void SetShowOffAchievement() {
        JSONObject achievementData = new JSONObject();
        achievementData.AddField("achievementStep", currentStepIndex);
        // Sending NONE when this achievement is already shown off at the displayed step toggles
        // the show-off off.
        achievementData.AddField("achievementId", (_ach.ID != ProfileManager.ShowOffAchievement.ID || ProfileManager.ShowOffAchievement.step != currentStepIndex) ? _ach.ID.ToString() : ProfileManager.ACHIEVEMENT_ID.NONE.ToString());

        JSONObject bundle = new JSONObject();
        bundle.AddField("bundle", achievementData);

        NetworkRequestManager.Instance.Request("/player/setShowOffAchievement/" + ProfileManager.m_PlayerId, bundle, null, (string response) => {
            // A null response leaves the local state and labels unchanged.
            if(response != null) {
                var dataJson = new JSONObject(response, -2, false, false);
                var showOfData = dataJson.GetField("showOffAchievement");
                string achievementId = showOfData.GetString("achievementId", string.Empty);
                int step = showOfData.GetInt("achievementStep", 0);

                // An empty id leaves the stored show-off as it was; SetInfos then refreshes the
                // label either way.
                if(!string.IsNullOrEmpty(achievementId)) {
                    ToolKit.TryParseEnum(ref ProfileManager.ShowOffAchievement.ID, achievementId);
                    ProfileManager.ShowOffAchievement.step = step;
                }

                SetInfos();
            }
        });
    }

    void ShowMedalAtScroll(bool animate = true)
    {
        float scrollSizeX = 0.0f;


        scrollSizeX = scrollArea.content.sizeDelta.x;
        GameObject currentStepObject = medalObjects[currentStepIndex];
        float leftPadding = scrollArea.content.GetComponent<HorizontalLayoutGroup>().padding.left;
        RectTransform objRect = currentStepObject.GetComponent<RectTransform>();
        // With width 200 and pivot 0.5, objectSize is 300. At step 2 with padding 20, the distance
        // is 620, and on content 1000 wide the scroll position is 0.62.
        float objectSize = objRect.sizeDelta.x + (objRect.sizeDelta.x * objRect.pivot.x);
        float targetDistance = objectSize * currentStepIndex;
        targetDistance += leftPadding;
        float scrollPos = targetDistance / scrollSizeX;

        Debug.Log("ScrollPOs " + scrollPos);
        // Stops any running scroll so two lerps do not fight over the position.
        if (currentAnimationRoutine != null)
        {
            StopCoroutine(currentAnimationRoutine);
            currentAnimationRoutine = null;
        }
        // The first positioning after enable snaps; arrow clicks animate.
        if (!animate)
        {
            scrollArea.horizontalNormalizedPosition = scrollPos;
        }
        else
        {
            currentAnimationRoutine = StartCoroutine(Animate(scrollArea.horizontalNormalizedPosition, scrollPos));
        }
    }
    Coroutine currentAnimationRoutine;
    IEnumerator Animate(float from, float scrollPos)
    {
        float t = 0;
        float time = .3f;
        time = 1/time; // inverse it so we can just use multiplier to make the anim faster/slower
        while (t < 1.0f)
        {
            // t may pass 1 on the last frame; Mathf.Lerp clamps t, so the final position is
            // exactly scrollPos.
            t +=  Time.deltaTime * time;
            scrollArea.horizontalNormalizedPosition = Mathf.Lerp(from, scrollPos, t);
            yield return null;
        }
        yield break;
    }


    public void PreviousStepClick() {
        currentStepIndex--;
        if (currentStepIndex < 0) {
            currentStepIndex = 0;
        }
        CheckScrollButtonsVisibility();
        ShowMedalAtScroll();
        SetInfos();
    }

    void OnDisable()
    {
        // Walks backwards so RemoveAt never shifts entries that are still to be visited.
        for (int i = medalObjects.Count-1; i >= 0; i--)
        {
            DestroyImmediate(medalObjects[i]);
            medalObjects.RemoveAt(i);
        }

    }

    public void GoBackClick() {
        GUIManager.instance.ChangeTo(GUIManager.Panel.AchievementListPanel);
    }


}
