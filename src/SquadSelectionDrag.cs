/*
 * Pages a ScrollRect of squad cards. When a drag ends, the content is aimed at the current,
 * previous or next page, and Update glides it there each frame until it arrives or a new touch
 * stops it. The optional pageCount label shows the page number counting from 1.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class SquadSelectionDrag : MonoBehaviour, IEndDragHandler, IPointerDownHandler
{
	public Text pageCount;
	private Vector3 finalPos;
	public int maxPage
	{
		get
		{
			if (!this.ScrollView)
			{
				return 0;
			}
			// Last valid page index counting from 0: 20 cards at 16 per page give (20 + 15) / 16 -
			// 1 = 1, and an empty grid gives -1.
			return (this.ScrollView.content.childCount + this.cardsPerPage - 1) / this.cardsPerPage - 1;
		}
	}

	private void Awake()
	{
		if (!this.ScrollView)
		{
			this.ScrollView = base.GetComponent<ScrollRect>();
		}
	}

	private void Update()
	{
		if (!this.isMoving)
		{
			return;
		}
		if (this.ScrollView)
		{
            // Uses unscaled time, so paging still moves while the game is paused; each frame
            // covers a fixed share of the remaining distance.
            Vector3 current = this.ScrollView.content.anchoredPosition;
            Vector3 pos = Vector3.Lerp(current, this.finalPos, Time.unscaledDeltaTime * this.Speed);
			this.ScrollView.content.anchoredPosition = pos;
			float distanceLeft = Vector3.Distance(pos, this.finalPos);
			if (Mathf.Approximately(distanceLeft, 0f) || (Time.unscaledDeltaTime > 0f && distanceLeft >= Vector3.Distance(current, this.finalPos)))
			{
				this.ScrollView.content.anchoredPosition = this.finalPos;
				this.isMoving = false;
			}
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
        Vector3 contentPosition = this.ScrollView.content.anchoredPosition;
		float pageStep = -this.pageWidth;
		float currentPageX = (float)this.currentPage * pageStep;
		float nextPageX = (float)(this.currentPage + 1) * pageStep;
		float previousPageX = (float)(this.currentPage - 1) * pageStep;
		this.finalPos = contentPosition;
		// Positive when the content sits left of the current page. Example: on page 0 at x = -100
		// this gives 100, which is past snapDistance 50, so page 1 at -635 becomes the target.
		float offsetFromPage = currentPageX - contentPosition.x;
		bool pastSnapDistance = Mathf.Abs(offsetFromPage) > this.snapDistance;
		if (pastSnapDistance && this.currentPage > 0 && offsetFromPage < 0f)
		{
			this.currentPage--;
			this.finalPos.x = previousPageX;
		}
		else if (pastSnapDistance && this.currentPage < this.maxPage && offsetFromPage > 0f)
		{
			this.currentPage++;
			this.finalPos.x = nextPageX;
		}
		else
		{
			this.finalPos.x = currentPageX;
		}
		this.isMoving = true;
		if (this.pageCount)
		{
			this.pageCount.text = "PAGE: " + (this.currentPage + 1);
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		this.isMoving = false;
	}

	public float Speed = 20f;

	public float snapDistance = 50f;

	public int cardsPerPage = 16;

	public float pageWidth = 635f;

	public ScrollRect ScrollView;

	private bool isMoving;

	private int currentPage;
}
