/*
 * Shows one pointer indicator under ChestIndicatorSpawn for the chest menu tutorial, destroying
 * any earlier one first, and passes menu button enabling on to GUIManager.
 */
using UnityEngine;

public partial class TutorialUIChestMenu : MonoBehaviour
{
    public  RectTransform   ChestIndicatorSpawn;
    public GameObject ChestMenuIndicator;
    private GameObject CurrentIndicator;

    public void ShowChestMenuIndicator( )
    {
        if ( ChestMenuIndicator == null )
            return;

        ClearCurrentIndicator( );
        GameObject prefab = Instantiate( ChestMenuIndicator );
        CurrentIndicator = prefab;

        if ( ChestIndicatorSpawn == null )
        {
            // Without a spawn point the fresh clone is destroyed again, so no unparented indicator
            // stays in the scene.
            ClearCurrentIndicator( );
            return;
        }

        prefab.transform.SetParent( ChestIndicatorSpawn, false );
    }

    public void ClearCurrentIndicator( )
    {
        if ( CurrentIndicator == null )
            return;

        Destroy( CurrentIndicator );
        CurrentIndicator = null;
    }

    public void SetMenuButtonStates( bool state )
    {
        if ( GUIManager.instance == null )
            return;
        GUIManager.instance.SetSubMenuButtonsState( state );
    }
}
