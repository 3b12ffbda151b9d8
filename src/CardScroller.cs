/*
 * Builds a grid of child objects in a coroutine and tears it down when the object is disabled.
 * initScrollCoroutine doubles as a guard: while a build runs, neither OnEnable nor InitScroll
 * starts another. A build destroys the previous children, waits one frame and then calls InitPage.
 * SelectPage keeps the page index within the known page count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class CardScroller : MonoBehaviour, ISelectPageTarget
{
    protected List<string> _scrollViewExclude = new List<string>();

    protected int currentPageIndex;
    protected int pageCount;

    public PageBullets pageBullets;

    public int maxPerPage = 8;
    public int maxRows = 2;
    private Coroutine initScrollCoroutine;
    protected List<GameObject> _gridChildren = new List<GameObject>();

    /// <summary>
    /// Only starts a build if none is running. InitScroll will not start a second one either.
    /// </summary>
    protected virtual void OnEnable()
    {
        if (initScrollCoroutine == null)
            initScrollCoroutine = StartCoroutine(InitScrollView());
    }

    protected virtual void OnDisable()
    {
        if (initScrollCoroutine != null)
        {
            // Stopping an unfinished build clears the guard so the next OnEnable can start a fresh
            // one.
            StopCoroutine(initScrollCoroutine);
            initScrollCoroutine = null;
        }
        ClearScrollView();
    }

    protected void ClearScrollView()
    {
        for (int i = (_gridChildren.Count - 1); i >= 0; i--)
        {
            // Children already destroyed elsewhere compare equal to null and are skipped.
            if (_gridChildren[i] == null)
                continue;
            Destroy(_gridChildren[i]);
        }
        _gridChildren.Clear();
    }

    protected void InitScroll(List<string> scrollViewExclude)
    {
        if (initScrollCoroutine != null)
            return;
        _scrollViewExclude = new List<string>();

        // The caller's list is stored by reference, so later changes the caller makes to it show
        // up here.
        if (scrollViewExclude != null)
            _scrollViewExclude = scrollViewExclude;

        if (_scrollViewExclude != null)
            _scrollViewExclude.TrimExcess();

        // When inactive, the exclude list is still stored and OnEnable builds with it later.
        if (gameObject.activeSelf) //IT MUST BE ACTIVE SELF
            initScrollCoroutine = StartCoroutine(InitScrollView());
    }

    private IEnumerator InitScrollView()
    {
        ClearScrollView();
        // Destroy takes effect at the end of the frame, so waiting one frame lets the old children
        // disappear before InitPage adds new ones.
        yield return null;
        InitPage();
        initScrollCoroutine = null;
    }

    public void SelectPage(int pageIndex)
    {
        // Example: with pageCount 3, index 5 becomes 2 and -1 becomes 0; with pageCount 0 every
        // index becomes 0.
        if (pageIndex >= pageCount)
            pageIndex = Mathf.Max(0, pageCount - 1);
        else if (pageIndex < 0)
            pageIndex = 0;
        currentPageIndex = pageIndex;
    }

    public void RefreshNoCardLabel()
    {
        if (this == null)
            return;
    }

    protected void InitPage()
    {
    }

    public void RefreshPageCount()
    {
    }

    protected void PageSelected(GameObject pageObject)
    {
    }
}
