using UnityEngine;

/// <summary>
/// Both handlers are empty, so these buttons do nothing.
/// </summary>
public class ChangeMapType : MonoBehaviour {

    [HideInInspector]
    public CreateFriendlyBattlePanel Panel;

    /// <summary>
    /// Called when [previous map type click].
    /// </summary>
    public void OnPreviousMapTypeClick()
    {

    }

    /// <summary>
    /// Called when [next map type click].
    /// </summary>
    public void OnNextMapTypeClick()
    {

    }
}
