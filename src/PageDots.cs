using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class PageDots: MonoBehaviour
{
  /// <summary>
  /// Image assigned to a dot when current page is selected.
  /// </summary>
  public Sprite Active = null;
  /// <summary>
  /// Image assigned to a dot when current page is not selected.
  /// </summary>
  public Sprite InActive = null;

  private int _page_count = 0;

  private int _page = 0;
  public GameObject DotTemplate;
  private List<GameObject> Dots;

  public PageDots()
  {
    this.Dots = new List<GameObject>();
  }

  /// <summary>
  /// Get page count.
  /// </summary>
  public int PageCount
  {
      get
      {
        return this._page_count;
      }
      set
      {
        if(this._page_count != value)
        {
          this._page_count = value;
          this.UpdateDots();
        }
      }
  }

  /// <summary>
  /// Get page.
  /// </summary>
  public int Page
  {
    get
    {
      return this._page;
    }
    set
    {
      // set all dots to be inactive.
      foreach (GameObject dot in this.Dots)
      {
        dot.GetComponent<Image>().sprite = this.InActive;
      }

      // An out-of-range page resets to 0 and leaves every dot inactive.
      this._page = 0;

      if(this.Dots.Count > value)
      {
        this._page = value;

        // give currect page an active state.
        this.Dots[this._page].GetComponent<Image>().sprite = this.Active;
      }
    }
  }

	// Use this for initialization
	void Start()
  {
      DotTemplate.SetActive(false);
	}

  /// <summary>
  /// Update dots to reflect current PageCount value.
  /// </summary>
  public void UpdateDots()
  {
    // Adds or removes dots from the end until there is exactly one dot per page.
    int difference = this._page_count - this.Dots.Count;

    // remove dots
    if(difference < 0)
    {
      while(this.Dots.Count > this._page_count)
      {
        GameObject dot = this.Dots[this.Dots.Count-1];
        GameObject.Destroy(dot);
        this.Dots.Remove(dot);
      }
    }
    // add dots
    else if(difference > 0)
    {
      while(this.Dots.Count < this._page_count)
      {
        GameObject dot = GameObject.Instantiate(this.DotTemplate, transform, false);
        dot.SetActive(true);
        this.Dots.Add(dot);
      }
    }

    // Reapplies the sprites after the dot count changes, since new dots start with the template
    // sprite.
    this.Page = this._page;

    foreach (GameObject dot in this.Dots)
    {
      // With zero or one page, the dots are hidden.
      dot.SetActive((this._page_count > 1));
    }
  }
}
