using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Collections;


public class IapSpecialOfferBanner : MonoBehaviour
{   
    // ----------------
    // Editor Properties
    // ---------------- 
 
    [Header("Settings")]

    // Should the content automatically scroll on its own?
    public bool AutoScroll = true;

    // Seconds to scroll one page
    public float AutoScrollSpeed = 0.5f;

    // Interval for the automatic scroll
    public float Interval = 5.0f;

    [Header("Components")]

    // The transform of the item contents. Items will be added as children to this transform.
    public RectTransform Transform;

    // The Scroll View object.
    public SlideScrollRect Scroll;

    // The object that controls the page dot display.
    public PageDots Dots;


    // -------------------------
    // Public Properties
    // ------------------------- 

    // The offer cards currently in the banner.
    public List<GameObject> Offers = new List<GameObject>();

    // Whether a new card may be added right now.
    private bool ready_to_add = true;

    // Running auto-scroll and page dot loops.
    private Coroutine auto_scroll_routine;
    private Coroutine page_dots_routine;
 
    // Currently selected item. Do not modify directly.
    private int _selected_item = 0;
    /// <summary>
    /// Values at or beyond the offer count wrap to 0, which lets auto-scroll loop back to the first
    /// card by incrementing.
    /// </summary>
    public int SelectedItem
    {
        get { return _selected_item; }
        set
        {
            if (Offers.Count > value)
            {
                _selected_item = value;
            }
            else
            {
                _selected_item = 0;
            }
                // Every set scrolls, even when the value is unchanged.
                ScrollTo(_selected_item);
        }
    }

    // Width of the content. Do not modify directly.
    private float _content_width = 0;
    public float ContentWidth
    {
        get { return _content_width; }
        // Setting the width also resizes the content transform so the scroll view matches the
        // number of cards.
        private set
        {
            _content_width = value;

            // Modify the width of the content.
            Vector2 size = Transform.sizeDelta;
            size.x = value;
            Transform.sizeDelta = size;
        }
    }
  

    private void OnEnable()
    {
        auto_scroll_routine = StartCoroutine(_AutoScroll());
        page_dots_routine = StartCoroutine(_UpdatePageDots());

        SelectedItem = 0;
    }

    private void OnDisable()
    {
        StopCoroutine(auto_scroll_routine);
        StopCoroutine(page_dots_routine);
    }

    /// <summary>
    /// Adds a next offer card. The card will be automatically positioned next to the existing ones.
    /// </summary>
    public void Add(GameObject item)
    {
        StartCoroutine(_Add(item));
    }

   
    /// <summary>
    /// Resets the cards banner.
    /// </summary>
    public void Reset()
    {
        // Only the list and dots are cleared; card objects already parented stay in the hierarchy.
        Dots.PageCount = 0;
        Offers.Clear();
    }


    /// <summary>
    /// Scrolls to a certain item.
    /// </summary>
    private void ScrollTo(int index)
    { 
        if (Offers.Count > 0)
        {
            // Cards map evenly onto 0..1; with 3 cards index 1 is 0.5. A single card sits at 0.
            float target_pos = Offers.Count > 1 ? (float)index / (Offers.Count - 1) : 0f;
            StartCoroutine(_SmoothScroll(target_pos));
        }
    }
     

    // Automatically scrolls between items.
    private IEnumerator _AutoScroll()
    {
        while (this != null && Application.isPlaying)
        {
            yield return new WaitForSeconds(Interval);
              
            // Auto-scroll pauses while the user drags so it does not fight the gesture.
            if (!Scroll.IsBeingDragged )
            { 
                 SelectedItem++;
            }
        }
    }


    // Scrolls to a target position.
    private IEnumerator _SmoothScroll(float target_pos)
    {
        float current_pos = Scroll.horizontalNormalizedPosition;
        float velocity = 0;

        // Stops within 0.01 of the target or when a drag starts, then snaps to the exact target
        // below unless a drag started.
        while (Mathf.Abs(current_pos - target_pos) > 0.01f && !Scroll.IsBeingDragged)
        {
            current_pos = Mathf.SmoothDamp(current_pos, target_pos, ref velocity, AutoScrollSpeed);
            Scroll.horizontalNormalizedPosition = current_pos;

            yield return new WaitForEndOfFrame();
        }

        // Skipped when a drag interrupted the scroll, so the position stays under the user's finger.
        if (!Scroll.IsBeingDragged)
        {
            Scroll.horizontalNormalizedPosition = target_pos;
        }
    }
    // Updates the page dots.
    private IEnumerator _UpdatePageDots()
    { 
        // Wait until there are at least two pages to show.
        while (Scroll == null || !Scroll.isActiveAndEnabled || Offers.Count < 2)
        {
            yield return new WaitForEndOfFrame();
        }

        while (this != null && Application.isPlaying)
        {
            // Convert the normalized scroll position into a page.
            float pos = Scroll.horizontalNormalizedPosition;

            int page = 0;
            float min_diff = float.PositiveInfinity;

            // Picks the page whose normalized position lies nearest the scroll position; with 4
            // cards, 0.4 maps to page 1 (0.33).
            for (int i = 0; i < Offers.Count; i++)
            {
                // Get the normalized scroll position of item i.
                float t = (float)i / (Offers.Count - 1);

                // Save page closest to scroll position.
                float diff = Mathf.Abs(pos - t);
                if (diff < min_diff)
                {
                    page = i;
                    min_diff = diff;
                }
            }

            Dots.Page = page;

            // Dots refresh five times a second rather than every frame.
            yield return new WaitForSeconds(0.2f);
        }
    }


    // Adds a card to the scroll area. 
    private IEnumerator _Add(GameObject item)
    { 
        // Adds run one at a time so each card's position uses a settled count and viewport width.
        while (!ready_to_add)
        {
            yield return null;
        }

        ready_to_add = false;

        // Add the item to the list. This helps us control the overall size and check if it currently exists.
        Offers.Add(item);

        // Rebuild transform layout. This helps us get the viewport size.
        LayoutRebuilder.ForceRebuildLayoutImmediate(Transform);

        // Waits a frame so the forced layout rebuild has sized the viewport before it is read.
        yield  return new WaitForEndOfFrame();

        // Set as child of the transform
        item.transform.SetParent(Transform, false);


        // Get the native size of the viewport
        Vector2 item_size = item.GetComponent<RectTransform>().sizeDelta;
        // Each card takes the viewport width, so one card fills one page.
        item_size.x = Scroll.viewport.sizeDelta.x;
        item.GetComponent<RectTransform>().sizeDelta = item_size;

        // Position the content next to the others
        Vector2 item_position = new Vector2((Offers.Count - 1) * item_size.x, 0);
        item.GetComponent<RectTransform>().anchoredPosition = item_position;

        // Increase the overall size
        ContentWidth = Offers.Count * item_size.x;

        // Add a new page dot.
        Dots.PageCount++;

        ready_to_add = true;
    }
}
