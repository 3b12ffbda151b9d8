using UnityEngine;

/// <summary>
/// The click handler is empty.
/// </summary>
public class DonateCard : MonoBehaviour
{
    /// <summary>
    /// Called when [click donate].
    /// </summary>
    public void OnClickDonate()
    {
    }
}
