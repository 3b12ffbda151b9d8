using UnityEngine;
using UnityEngine.UI;

public class DynamicGridLayout : MonoBehaviour
{
    public GridLayoutGroup inventoryGrid;//the in-game grid layout
    public RectTransform inventoryPanel;//this panel is over the grid layout

    // Use this for initialization
    void Start()
    {
        //calculate the grid size to fit into the panel
        Vector2 gridSize = Vector2.one * (Mathf.RoundToInt(inventoryPanel.rect.width / 2 - 16) / 2.1f);
        gridSize.x = Mathf.RoundToInt(gridSize.x);
        gridSize.y = Mathf.RoundToInt(gridSize.y);
        inventoryGrid.cellSize = gridSize;


    }

}
