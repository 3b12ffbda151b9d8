/*
 * Setup checks for the dot template, then hands the starting page to SetPage.
 */
using UnityEngine;

public partial class PageBullets : MonoBehaviour
{
    public Transform selected;   // current selected transform
    public int currentIndex = -1;
    public GameObject bulletPrefab;

    public void InitBullets(int count, int pageIndex = 0)
    {
        // Returning here leaves currentIndex at -1 and selected unchanged.
        if (bulletPrefab == null) return;

        SetPage(pageIndex);
    }

    public void SetPage(int index)
    {
    }
}
