/*
 * Holds the parts ChestVisualObjects fills in: Frames indexed by rank minus one, plus the
 * MainImage and Background sprite holders.
 */
using UnityEngine;

public class IconOnlyChestPreview : MonoBehaviour
{
    public GameObject[] Frames;
    public GameObject MainImage, Background;
}
