/*
 * Confirmation panel shown after a raid entry is bought. On each enable it takes the title from
 * the active live event and builds the description from a localized template filled with the
 * raid's total mission count. Its OK button moves on to the raid progress panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
public class RaidBoughtPanel : MonoBehaviour
{
    public TextMeshProUGUI titleLabel;
    public TextMeshProUGUI descriptionLabel;

    private void OnEnable()
    {
        // Without a manager or an active event, the labels keep whatever text they already had.
        if (LiveEventManager.Instance == null || LiveEventManager.Instance.activeEvent == null) { return; }
        //Change labels for current language
        LiveEventRaid raid = (LiveEventRaid)LiveEventManager.Instance.activeEvent;
        if(titleLabel != null)
        {
            titleLabel.text = LiveEventManager.Instance.activeEvent.title;
        }
        if(descriptionLabel!=null)
        {
            string desc = descriptionLabel.text;
            descriptionLabel.text = string.Format(ScriptLocalization.Get("MoW/RAID_DESCRIPTION"), raid.TotalMissionCount().ToString());
        }
    }

    public void OkButtonClicked()
    {
        GUIManager.instance.ChangeTo(GUIManager.Panel.RaidProgressPanel);
    }
}
