/*
 * Shows a lobby status message and animates it by adding and removing one trailing dot every 0.7
 * seconds until the next message replaces it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class WaitScreenPanel : MonoBehaviour
{
    public TextMeshProUGUI infoText;

    /// <summary>
    /// Change the lobby status message.
    /// </summary>
    public void SetText(string msg)
    {
        // Stopping the previous dot routine first keeps two routines from editing the same text at
        // once.
        StopAllCoroutines();

        if (infoText != null)
        {
            infoText.text = msg;
            StartCoroutine(DotRoutine());
        }
    }

    IEnumerator DotRoutine()
    {
        bool add = true;

        while (true)
        {
            yield return new WaitForSeconds(0.7f);

            if (add)
            {
                infoText.text += '.';
            }
            else
            {
                // This removes only the dot added on the previous pass, so the label alternates
                // between msg and msg followed by one dot.
                infoText.text = infoText.text.Substring(0, infoText.text.Length - 1);
            }
            add = !add;
        }
    }
}
