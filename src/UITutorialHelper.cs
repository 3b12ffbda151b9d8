/*
 * Places tutorial pointer and helper prefabs over menu UI, registering with TutorialManager once
 * that manager exists. Two indicators and two helper objects are held, the first in each Current
 * field and later ones in each Extra field, and ClearTutorialIndicators destroys all four. One
 * indicator can follow a target RectTransform: Update repositions it every frame from the stored
 * target and local offset.
 */
using UnityEngine;
using System.Collections;

public partial class UITutorialHelper : MonoBehaviour
{
    private RectTransform   _tutorialIndicatorsTargetTransform;
    private Vector3         _indicatorOffset                        = Vector3.zero;
    public GameObject CardCollectionMenuIndicator, TutorialHelperObject;
    internal GameObject CurrentTutorialIndicator;
    private GameObject CurrentTutorialHelperObject, ExtraTutorialHelperObject, ExtraTutorialIndicator;

    /// <summary>
    /// Runs as a coroutine, polling once per frame until TutorialManager.Instance exists, so this
    /// helper may start before the manager.
    /// </summary>
    IEnumerator Start( )
    {
        while ( TutorialManager.Instance == null )
        {
            yield return null;
        }

        TutorialManager.Instance.RegisterUITutorialHelper( this );
    }

    void Update( )
    {
        if ( _tutorialIndicatorsTargetTransform != null && CurrentTutorialIndicator != null )
        {
            // The offset is in the target's local space, so TransformPoint turns it into a world
            // position.
            CurrentTutorialIndicator.transform.position = _tutorialIndicatorsTargetTransform.TransformPoint( _indicatorOffset );
        }
    }

    internal void ShowBottomMenuButtonIndicator( GUIManager.Panel panelToIndicate )
    {
        if ( CardCollectionMenuIndicator == null )
            return;

        // Looks up the bottom menu button for the panel; with no match nothing is spawned.
        RectTransform sourceTransform = GetBottomMenuButtonRectTransformByPanel( panelToIndicate );
        if ( sourceTransform == null )
            return;

        GameObject prefab = Instantiate( CardCollectionMenuIndicator );
        prefab.transform.SetParent( sourceTransform, false );

        Vector3 position = Vector3.zero;

        // The indicator stays a child of the button at its pivot, so it moves with the button and
        // needs no follow logic in Update.
        prefab.transform.localPosition = position;

        CurrentTutorialIndicator = prefab;
    }

    internal void ShowSquadCardIndicatorOnRectTransform( RectTransform targetTransform )
    {
        if ( CardCollectionMenuIndicator == null || targetTransform == null )
            return;

        GameObject prefab = Instantiate( CardCollectionMenuIndicator );

        prefab.transform.SetParent( targetTransform, false );
        prefab.transform.localPosition = Vector3.zero;

        // Moving it under this object with worldPositionStays false keeps its local values; its
        // screen spot is then set every Update from the target.
        prefab.transform.SetParent( this.transform, false );
        _tutorialIndicatorsTargetTransform = targetTransform;
        _indicatorOffset = Vector3.zero;
        // The offset is half the target's width along its local x. For example, a card 200 wide
        // gives 100, placing the indicator that far right of the card's pivot.
        _indicatorOffset.x = targetTransform.rect.width/2.0f;
        CurrentTutorialIndicator = prefab;
    }

    internal void InstantiateTutorialHelperObjectToPosition( Vector3 screenPosition )
    {
        if ( TutorialHelperObject == null )
            return;

        GameObject prefab = Instantiate( TutorialHelperObject );

        prefab.transform.SetParent( this.transform, false );
        prefab.transform.localPosition = screenPosition;

        // Only two helper objects are tracked; once both slots are filled, later clones replace
        // the Extra reference.
        if ( CurrentTutorialHelperObject == null )
        {
            CurrentTutorialHelperObject = prefab;
        } else
        {
            ExtraTutorialHelperObject = prefab;
        }
    }

    internal void ShowIndicatorOnRectTransform( RectTransform targetTransform, RectTransform masterParent = null, float offsetX = 0, float offsetY = 0 )
    {
        if ( CardCollectionMenuIndicator == null || targetTransform == null )
            return;

        GameObject prefab = Instantiate( CardCollectionMenuIndicator );

        prefab.transform.SetParent( targetTransform, false );
        // The offsets are added to the prefab's own local position, measured in the target's local
        // space.
        Vector3 position = prefab.transform.localPosition;
        position.x += offsetX;
        position.y += offsetY;
        prefab.transform.localPosition = position;
        if ( masterParent != null )
        {
            // Reparenting with worldPositionStays true keeps the indicator where it was placed but
            // ties it to masterParent instead of the target.
            prefab.transform.SetParent( masterParent, true );
        }
        
        if ( CurrentTutorialIndicator == null )
        {
            CurrentTutorialIndicator = prefab;
        } else
        {
            ExtraTutorialIndicator = prefab;
        }
    }

    internal void ClearTutorialIndicators( )
    {
        // The follow target and offset are reset so that a later indicator does not inherit them.
        _tutorialIndicatorsTargetTransform  = null;
        _indicatorOffset                    = Vector3.zero;

        if ( ExtraTutorialIndicator != null )
        {
            Destroy( ExtraTutorialIndicator );
            ExtraTutorialIndicator = null;
        }

        if ( CurrentTutorialIndicator != null )
        {
            Destroy( CurrentTutorialIndicator );
            CurrentTutorialIndicator = null;
        }

        if ( CurrentTutorialHelperObject != null )
        {
            Destroy( CurrentTutorialHelperObject );
            CurrentTutorialHelperObject = null;
        }

        if ( ExtraTutorialHelperObject != null )
        {
            Destroy( ExtraTutorialHelperObject );
            ExtraTutorialHelperObject = null;
        }
    }

    private RectTransform GetBottomMenuButtonRectTransformByPanel( GUIManager.Panel panel )
    {
        if ( GUIManager.instance == null || GUIManager.instance.bottomMenu == null )
            return null;

        var bottomMenuPanel = GUIManager.instance.bottomMenu != null ? GUIManager.instance.bottomMenu.GetComponent<BottomMenuPanel>( ) : null;
        if ( bottomMenuPanel == null || bottomMenuPanel.MenuGrid == null )
            return null;

        // Only direct children of MenuGrid are checked; children without BottomMenuItem are
        // skipped, and the first whose panel matches is returned.
        foreach ( Transform child in bottomMenuPanel.MenuGrid.transform )
        {
            var panelButton = child.GetComponent<BottomMenuItem>( );
            if ( panelButton == null )
                continue;

            if ( panelButton.m_MenuPanel == panel )
                return child.transform as RectTransform;
        }
        return null;
    }
}
