/*
 * A paged view (the card scroller, the squad selection screen) that page buttons and swipes can
 * move to a page.
 */
public interface ISelectPageTarget
{
	void SelectPage(int pageIndex);
}
