/*
 * A Unity button handler that opens the FAQ through the SupportManager singleton.
 */
using UnityEngine;


public class OpenFeedback : MonoBehaviour
{
    public void OnButtonPress()
    {
        SupportManager.Instance.ShowFAQ();
    }
}
