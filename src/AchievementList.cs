/*
 * Rebuilds the achievement grid each time it is enabled, with one list item per entry in
 * ProfileManager.AchievementList. Multi-step achievements are placed before single-step ones.
 * Selecting an item toggles one shared description popup that carries an AchievementInfo.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using SimpleJSON;
using UnityEngine.UI;

public class AchievementList : BaseWindow {
    public RectTransform grid;
    public AchievementListItem SelectedItem = null;
    public TextMeshProUGUI DescPopUp;
    public GameObject DescPopObj, listItemPrefab;

    private void OnEnable() {

        if (LobbyMainMenu.instance != null) {
            // Opening the list hides the lobby's medal notification.
            LobbyMainMenu.instance.ShowAchievementMedalsAmountNotificaiton(false);
        }

        ClearGrid();

        var tempdict = ProfileManager.AchievementList;

        int i = 0;
        foreach (KeyValuePair<ProfileManager.ACHIEVEMENT_ID, ProfileManager.Achievement> item in tempdict) {
            GameObject go = GameObject.Instantiate(listItemPrefab);
            AchievementListItem item2 = go.GetComponent<AchievementListItem>();

            item2.SetValues(item.Value);
            item2.transform.SetParent(grid.transform);

            item2.transform.localScale = Vector3.one;
            item2.transform.localPosition = Vector3.zero;

            item2.ParentList = this;

            if(item.Value.StepCount > 1) {
                // Multi-step achievements are moved to index 0, so the last one added ends up
                // nearest the top; single-step ones go to the end.
                item2.transform.SetSiblingIndex(0);
            } else {
                // Single-step items go to the last position.
                item2.transform.SetSiblingIndex(grid.transform.childCount - 1);
            }
                
            

            i++;
        }

        // The height is 550 units for every two children, so 6 items give 1650.
        RectTransform tempRect = grid.transform.GetComponent<RectTransform>();
        //Expand the grid
        tempRect.sizeDelta = new Vector2(tempRect.sizeDelta.x, (550f*grid.transform.childCount/2));
        // The fixed y of 655 puts the grid back at its starting scroll position on every open.
        tempRect.localPosition = new Vector3(tempRect.localPosition.x,655, tempRect.localPosition.z);
    }

    public override void SendBackButtonClick() {
        if (GUIManager.instance != null) {
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
        }
    }

    private void ClearGrid() {
        for (int i = grid.transform.childCount - 1; i >= 0; i--) {
            Destroy(grid.transform.GetChild(i).gameObject);
        }
    }

    void OnDisable() {
        ClearGrid();
    }

    public void GoBackClick() {
        GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
    }

    public void OnSelectItem(AchievementListItem item) {

        // Any open popup is hidden first; selecting the same item again just clears the selection.
        if (SelectedItem) {
            DescPopObj.SetActive(false);
        }

        if (SelectedItem != item) {
            // Parenting to the item and resetting places the popup on it. Moving it back under the
            // list keeps that world position, and ClearGrid's destruction of items then no longer
            // takes the popup with them.
            DescPopObj.transform.SetParent(item.transform);
            DescPopObj.transform.ResetLocal();
            SelectedItem = item;
            DescPopObj.SetActive(true);
            DescPopUp.text = SelectedItem._ach.StepDescription;
            // The popup's AchievementInfo is filled right after SetActive(true), in the same frame
            // its OnEnable runs.
            DescPopObj.GetComponent<AchievementInfo>().SetAchievement(SelectedItem._ach);
            DescPopObj.transform.SetParent(transform);
        } else {
            SelectedItem = null;
        }
    }

    public void OnScrolling() {
        // Scrolling hides the popup but leaves SelectedItem set.
        if (DescPopObj) {
            DescPopObj.SetActive(false);
        }

    }

}
