/*
 * Shows a badge with the number of unit cards whose _new flag is set, counting cards rather than
 * types. It refreshes on Start, on each enable and on the RefreshNewUnitsIndicator event.
 */
using UnityEngine;
using UnityEngine.UI;

public class NewUnitsIndicator : MonoBehaviour {

    public Text newUnitsLabel;
    public Image newUnitsBackground;


    // Use this for initialization
    void Start () {
        PlayerUnitsModule.PlayerUnitsManager.RefreshNewUnitsIndicator += RefreshUnitsIndicator;
        RefreshUnitsIndicator();
    }

    void OnEnable()
    {
        RefreshUnitsIndicator();
    }

    void OnDestroy()
    {
        PlayerUnitsModule.PlayerUnitsManager.RefreshNewUnitsIndicator -= RefreshUnitsIndicator;
    }

    private void RefreshUnitsIndicator()
    {
        // A destroyed component can still be reached through the static event; Unity's equality
        // treats it as null, so it is skipped.
        if (this == null)
        {
            return;
        } else
        {
            int amountOfNewUnits = 0;
            foreach (PlayerUnitsModule.PlayerCard unit in PlayerUnitsModule.PlayerUnitsManager._playerunits)
            {
                if(unit._new)
                {
                    amountOfNewUnits++;
                }
            }

            if(newUnitsLabel != null)
            {
                // Zero hides the label and the background, though the text is still updated.
                newUnitsLabel.enabled = amountOfNewUnits > 0;
                newUnitsLabel.text = amountOfNewUnits.ToString();
            }

            if(newUnitsBackground != null)
            {
                newUnitsBackground.enabled = amountOfNewUnits > 0;
            }
        }

    }
}
