/*
 * Shows the officer selection window. On enable, every OfficerVisualItem in OfficerList redraws
 * itself, and the item matching the profile's active officer becomes the shared selection. The
 * back button returns to the army panel.
 */
using CardCollectionModule;
using CharacterModule;
using CommandModule;
using Officer;
using PlayerCommandsModule;
using PlayerUnitsModule;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OfficerMenuPanel : BaseWindow
{
    [Header("Buttons")]
    public Button BackButton;
    [Header("Officers")]
    public List<OfficerVisualItem> OfficerList;

    void OnEnable()
    {
        Refresh();
    }

    private void Awake()
    {
    }

    void SetBackButtonInteractibleState(bool state)
    {
        if (BackButton != null)
        {
            if (BackButton.interactable != state)
            {
                BackButton.interactable = state;
            }
        }
    }

    void Refresh()
    {
        PopulateOfficerGrid();
    }

    public override void SendBackButtonClick()
    {
        if (GUIManager.instance != null)
        {
            GUIManager.instance.ChangeTo(GUIManager.Panel.ArmyPanel);
        }
    }

    void PopulateOfficerGrid()
    {
        for (int i = 0; i < OfficerList.Count; i++)
        {
            OfficerList[i].ShowOfficer();
            // There is no break, so if several items match the active officer, the last one
            // becomes CurrentlySelectedOfficer.
            if (OfficerList[i].OfficerType == ProfileManager.PlayersActiveOfficer)
            {
                OfficerVisualItem.CurrentlySelectedOfficer = OfficerList[i];
            }
        }
    }
}
