/*
 * Scroll rect that, when a drag begins, stops the move coroutine recorded on CampaignItem and
 * clears its owner, then runs the standard drag handling.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class CampaignScrollRect : ScrollRect
{

    public override void OnBeginDrag(PointerEventData eventData)
    {
        if(CampaignItem.MoveRoutine!=null && CampaignItem.CurrentCampaignItemMoveRoutiner!=null){
            CampaignItem.CurrentCampaignItemMoveRoutiner.StopCoroutine(CampaignItem.MoveRoutine);
            CampaignItem.CurrentCampaignItemMoveRoutiner = null;
        }
        base.OnBeginDrag(eventData);
    }
}
