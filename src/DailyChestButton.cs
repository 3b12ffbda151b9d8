/*
 * Button that scrolls the scene's ChestScroll to its chest index. It shows itself only while a
 * daily reward amount is pending and no tutorial is running.
 */
using UnityEngine;

public class DailyChestButton : MonoBehaviour {

    public int selectChest;    

    public void SelectChest()
    {
        ChestScroll scroller = Object.FindObjectOfType<ChestScroll>();

        scroller.Scroll(selectChest);
    }

    public void CheckStatus()
    {
        if(DailyRewardManager.Instance.currentRewardAmount > 0)
        {
            SetStatus(true);
        }
        else
        {
            SetStatus(false);
        }
    }

    public void SetStatus(bool status)
    {        
        gameObject.SetActive(status && !TutorialManager.Instance.IsInTutorial());
    }
}
