/*
 * Shows a badge with the number of command cards whose New flag is set, counting each card rather
 * than each type. It refreshes on Start, on each enable and when PlayerCommandsManager raises
 * RefreshNewCommandsIndicator. A zero count hides the label and the background.
 */
using PlayerCommandsModule;
using UnityEngine;
using UnityEngine.UI;

public class NewCommandsIndicator : MonoBehaviour {

    public Text NewCommandsAmountLabel;
    public Image BackgroundImage;


    // Use this for initialization
    void Start () {
        // Removed only in OnDestroy, so updates still arrive while the object is disabled.
        PlayerCommandsManager.RefreshNewCommandsIndicator += RefreshCommandsIndicator;
        RefreshCommandsIndicator();
    }

    void OnEnable()
    {
        RefreshCommandsIndicator();
    }

    void OnDestroy()
    {
        PlayerCommandsManager.RefreshNewCommandsIndicator -= RefreshCommandsIndicator;
    }

    private void RefreshCommandsIndicator()
    {
        // Skips a destroyed component still reached through the static event.
        if(this == null)
        {
            return;
        } else
        {
            int amountOfNewCommands = 0;
            foreach (PlayerCommand command in PlayerCommandsManager._playercommands)
            {
                if (command.New)
                {
                    amountOfNewCommands++;
                }
            }

            if (NewCommandsAmountLabel != null)
            {
                NewCommandsAmountLabel.enabled = amountOfNewCommands > 0;
                NewCommandsAmountLabel.text = amountOfNewCommands.ToString();
            }

            if (BackgroundImage != null)
            {
                BackgroundImage.enabled = amountOfNewCommands > 0;
            }
        }
    }
}
