/*
 * Shows a social event message as a banner: SetSocialEvent upper-cases the text and uses the
 * negative banner when it contains LEFT or CANCEL, otherwise the positive one.
 */
using System.Linq;
using System.Security.Cryptography;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

public partial class SocialEvent : MonoBehaviour
{
    public TextMeshProUGUI PositiveText;
    public TextMeshProUGUI NegativeText;
    public GameObject Positive, Negative;

    public void SetPositive(string msg)
    {
        Positive.SetActive(true);
        PositiveText.text = msg;
    }

    public void SetNegative(string msg)
    {
        Negative.SetActive(true);
        NegativeText.text = msg;
    }

    public void SetSocialEvent(string msg)
    {
        // Upper-casing first makes the match case-insensitive; for example "Bob left" becomes "BOB
        // LEFT" and goes negative. The displayed text is upper-cased as well.
        msg = msg.ToUpper();
        if (msg.Contains("LEFT") || msg.Contains("CANCEL"))
            SetNegative(msg);
        else
            SetPositive(msg);
    }
}
