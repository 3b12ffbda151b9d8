/*
 * Shows one raid act's status. The act opens dayIndex whole days after startDate, compared against
 * the current UTC time. The label's background color switches to the open color with "Open", or to
 * the closed color with the time left until the act opens. The title then gets the act number.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using I2.Loc;
using System.Text;
public class RaidActInfo : MonoBehaviour
{
    public Image background;
    public Image actLabelBackground;
    public TextMeshProUGUI stateText;
    public TextMeshProUGUI actTitle;
    public Color actOpenColor = Color.white;
    public Color actClosedColor = Color.white;
    public Color lastActLabelColor = Color.white;
    public Color normalActLabelColor = Color.white;
    public void CheckIsActive(DateTime startDate, int dayIndex, int maxAct)
    {
        DateTime currentTime = DateTime.UtcNow;
        // With dayIndex 2, the act opens exactly two days after the raid's start date and time.
        DateTime dtTo = startDate.AddDays(dayIndex);
        UnityEngine.Debug.Log(" DATE TO OPEN " + dtTo);
        if (dtTo < currentTime)
        {
            background.color = actOpenColor;
            stateText.text = "Open";
        }
        else
        {
            TimeSpan timeSpan = dtTo - currentTime;
            background.color = actClosedColor;
            StringBuilder b = new StringBuilder();
            ToolKit.TimeLeftToString(timeSpan,ref b, 2);
            stateText.text = b.ToString();
        }

        // Act numbers count from one, so index 0 shows the localized act word followed by 1.
        actTitle.text = ScriptLocalization.Get("MoW/ACT") + " " + (dayIndex + 1);
    }
}
