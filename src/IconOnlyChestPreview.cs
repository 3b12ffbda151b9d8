using UnityEngine;

/// <summary>
/// Frames, MainImage and Background, used by ShowCommandRewardObject, live in another part of this
/// class.
/// </summary>
public class IconOnlyChestPreview : MonoBehaviour
{
}
