/*
 * Deactivates its own GameObject when DisableGameObject is called.
 */
using UnityEngine;

public class PreBattleAnimRemoveTrigger : MonoBehaviour
{
    public void DisableGameObject()
    {
        if( gameObject != null )
            gameObject.SetActive(false);
    }
}
