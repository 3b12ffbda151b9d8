using UnityEngine;
using UnityEngine.UI;

public partial class PlayerProfileCardItem : MonoBehaviour
{
    [Header("Visuals")]
    public Image CardPortrait;
    public Image OfficerInsignia;
    public System.Collections.Generic.List<GameObject> CardEdgeList = new System.Collections.Generic.List<GameObject>();
    public GameObject OfficerContent, LegendaryStar, LegendaryBackground;

    /// <summary>
    /// Set the card portrait.
    /// </summary>
    /// <param name="sprite">The sprite to be placed in the image.</param>
    internal void SetCardPortrait(Sprite sprite)
    {
        // A missing sprite keeps whatever portrait the slot already had rather than blanking it.
        if (this.CardPortrait != null && sprite != null)
        {
            this.CardPortrait.sprite = sprite;
        }
    }

    /// <summary>
    /// Set the officer type insignia.
    /// </summary>
    /// <param name="sprite">The sprite of the Officer type.</param>
    internal void SetOfficerInsignia(Sprite sprite)
    {
        if (this.OfficerInsignia != null && sprite != null)
        {
            this.OfficerInsignia.sprite = sprite;
        }
    }

    /// <summary>
    /// Set the highlighter for card edge.
    /// </summary>
    /// <param name="rank">Rank of the card.</param>
    internal void SetCardEdge(int rank)
    {
        // Ranks are 1-based while the edge list is 0-based, so rank 1 lights the first edge. A
        // rank below 1 gives a negative index that matches no edge and hides them all, while a
        // rank past the list leaves the current edges untouched.
        int index = rank - 1;
        if (this.CardEdgeList == null || index >= this.CardEdgeList.Count)
        {
            return;
        }

        // Exactly one edge stays active, so a reused slot never shows two rarity borders.
        for (int i = 0; i < this.CardEdgeList.Count; i++)
        {
            ToolKit.SetActive(this.CardEdgeList[i], index == i);
        }
    }

    /// <summary>
    /// Show or hide the officer content.
    /// </summary>
    /// <param name="visible">Flag for showing officer content.</param>
    internal void ShowOfficerContent(bool visible)
    {
        ToolKit.SetActive(this.OfficerContent, visible);
    }

    /// <summary>
    /// Show or hide the legendary star.
    /// </summary>
    /// <param name="visible">Flag for showing the legendary status + background.</param>
    internal void ShowLegendaryStatus(bool visible)
    {
        ToolKit.SetActive(this.LegendaryStar, visible);
        ToolKit.SetActive(this.LegendaryBackground, visible);

    }
}
