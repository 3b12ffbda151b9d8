/*
 * Switches a tab between selected, with the underline and selected label shown and the unselected
 * label hidden, and unselected; only assigned objects whose state differs are changed.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class LeaderboardButton : MonoBehaviour
{
    public GameObject UnderlineSprite, SelectedLabel, UnselectedLabel;
    internal void Deactivate()
    {
        if(UnderlineSprite && UnderlineSprite.activeSelf)
            UnderlineSprite.SetActive(false);

        if(SelectedLabel && SelectedLabel.activeSelf)
            SelectedLabel.SetActive(false);

        if (UnselectedLabel && !UnselectedLabel.activeSelf)
            UnselectedLabel.SetActive(true);
    }

    internal void Activate()
    {
        if (UnderlineSprite && !UnderlineSprite.activeSelf)
            UnderlineSprite.SetActive(true);

        if (SelectedLabel && !SelectedLabel.activeSelf)
            SelectedLabel.SetActive(true);

        if (UnselectedLabel && UnselectedLabel.activeSelf)
            UnselectedLabel.SetActive(false);
    }
}
