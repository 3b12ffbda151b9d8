/*
 * Drives the tutorial overlay in battle. It registers itself with TutorialManager on Awake, then
 * shows or hides HUD parts and speech and event prompts. It also spawns pointer indicators,
 * placing each over a card or command button and handing it to TweenToPosition to slide toward a
 * target. One spawned indicator and one helper object are tracked at a time, in
 * CurrentTutorialIndicator and CurrentTutorialHelperObject, and the Clear methods destroy and null
 * them. Enabling the component reports a guide dismiss to TutorialManager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public partial class TutorialUI : MonoBehaviour
{
    public  TextMeshProUGUI  SpeechBubbleLabel;
    public  TextMeshProUGUI  TutorialEventLabel;

    [Header("Show Deploy Objects")]
    public  RectTransform   DeployIndicatorSpawnTransform;
    public  RectTransform   ToTransform;
    public  CardSelection   CardSelectionReference;
    public  float           DeployTweenTime  = 1.0f;
    public  float           CommandTweenTime = 2.0f;
    /// <summary>
    /// CommandTutorialIndicator is the prefab every indicator method clones, and
    /// TutorialHelperObject is the one InstantiateTutorialHelperObjectToPosition clones; the other
    /// three are scene objects switched on and off.
    /// </summary>
    public GameObject TutorialHelperObject, TutorialEventObject, SpeechBubble, CommandTutorialIndicator, TargetHQIndicator;
    internal GameObject CurrentTutorialHelperObject;
    private GameObject CurrentTutorialIndicator;
    /// <summary>
    /// Maps a tutorial element to its GameObject for the Enable, Hide and tween methods; a key with
    /// no entry makes them do nothing.
    /// </summary>
    private System.Collections.Generic.Dictionary<TutorialUIElement, GameObject> _guiElements;

    /// <summary>
    /// Uses Unity's null comparison, so an indicator destroyed elsewhere also reads as inactive.
    /// </summary>
    internal bool HasActiveTutorialIndicator { get { return CurrentTutorialIndicator != null; } }

    public enum TutorialUIElement
    {
        ManPower,
        EnemyPoints,
        VictoryPoint,
    }

    void Awake( )
    {
        // Registers first so that TutorialManager already holds this UI when OnEnable, which runs
        // after Awake, reports the dismiss.
        TutorialManager.Instance.SetUI( this );
        _guiElements = new System.Collections.Generic.Dictionary<TutorialUIElement, GameObject>( );

        RemoveTween( TutorialUIElement.EnemyPoints );
        RemoveTween( TutorialUIElement.ManPower );
    }

    void OnEnable( )
    {
        // Every enable sends the same GUIDE_DISMISSED_BUTTON event a click would, so showing this
        // UI again counts as dismissing the guide.
        OnClick( );
    }

    internal void InstantiateTutorialHelperObjectToPosition( Vector3 screenPosition )
    {
        if ( TutorialHelperObject == null )
            return;

        GameObject prefab = Instantiate( TutorialHelperObject );

        prefab.transform.SetParent( this.transform, false );
        // SetParent with worldPositionStays false kept the prefab's local values, and the argument
        // is then applied as a local position under this object.
        prefab.transform.localPosition = screenPosition;

        // The reference is overwritten without destroying an earlier helper, so
        // ClearCurrentTutorialHelper must run first for the old one to be removed by it.
        CurrentTutorialHelperObject = prefab;
    }

#region Battle HUD
    internal void ShowBattleHUD( bool visible )
    {
        if ( BattleHUD.Instance == null )
            return;
        ToolKit.SetActive( BattleHUD.Instance.BattleHUDContent, visible );
    }

    internal void ShowNMLIndicators( bool visible )
    {
        if ( BattleHUD.Instance == null )
            return;
        BattleHUD.Instance.ShowNMLOwnerIndicator( visible );
    }

    internal void ShowTutorialEvent( bool visible, string prompt = "" )
    {
        // The label text is written even when hiding, so hiding with the default prompt empties
        // it.
        ToolKit.SetActive( TutorialEventObject, visible );
        if ( TutorialEventLabel != null )
            TutorialEventLabel.text = prompt;
    }
#endregion

#region HUD To Guide the player.
    internal void ShowSpeechBubble( bool visible, string prompt = "" )
    {
        ToolKit.SetActive( SpeechBubble, visible );
        if ( SpeechBubbleLabel != null )
            SpeechBubbleLabel.text = prompt;
    }

    public void ShowHowToDeploy()
    {
        if ( CommandTutorialIndicator == null )
            return;

        GameObject prefab = Instantiate( CommandTutorialIndicator );

        if ( DeployIndicatorSpawnTransform == null )
            return;

        RectTransform sourceTransform = CardSelectionReference.GetUnitButtonTransform( CharacterModule.CharacterManager.SquadTypes.CARD_FIRETEAM );
        // Parenting with worldPositionStays false puts the indicator at its prefab-local offset on
        // the fireteam card button.
        prefab.transform.SetParent( sourceTransform, false );

        // Reparenting with worldPositionStays true keeps it at that screen spot but makes it a
        // child of the tutorial UI, so it no longer moves or hides with the button.
        prefab.transform.SetParent( this.transform, true );
        // This overwrites the reference without destroying an earlier indicator, so
        // ClearCurrentTutorialIndicator must run first for the old one to be removed by it.
        CurrentTutorialIndicator = prefab;

        TweenToPosition indicatorTween = prefab.GetComponent<TweenToPosition>( );
        if ( indicatorTween == null )
            return;

        // Starts the tween from the current spot toward ToTransform over CommandTweenTime; the
        // motion waits until TweenToPosition.OnDeployComplete runs.
        indicatorTween.InitializeTween( ToTransform, CommandTweenTime );
    }

    internal void ShowTutorialNPCHelper( bool visible, string prompt = "" )
    {
        if ( GUIManager.instance == null )
            return;

        GUIManager.instance.ShowNPCDialogue( visible, prompt );
    }

    internal void ShowCommandUI( )
    {
        if ( CardSelectionReference == null )
            return;

        // Both flags are set before the selection appears, so TutorialManager already expects a
        // command spawn when the player acts.
        TutorialManager.Instance.WaitingForCommandSpawn = true;
        TutorialManager.Instance.ExplainingCommands     = true;
        CardSelectionReference.ShowCommandSelection( true );
        CardSelectionReference.ShowAllCommands( );
    }

    internal void ShowTargetHQIndicator( bool visible )
    {
        ToolKit.SetActive( TargetHQIndicator, visible );
    }

    internal void EnableCommandPointsAnimation( bool enable )
    {
        if ( CardSelectionReference == null )
            return;

        CardSelectionReference.EnableCommandPointSectionAnimation( enable );
    }

    internal void ShowHowToSpawnCommandsToRectTransform( RectTransform rectTransform )
    {
        if ( CommandTutorialIndicator == null || CardSelectionReference == null || rectTransform == null )
            return;

        GameObject prefab = Instantiate( CommandTutorialIndicator );

        RectTransform sourceTransform = CardSelectionReference.GetCommandButtonTransform( CommandModule.CommandManager.CommandTypes.COMMAND_BOMB_DROP );
        prefab.transform.SetParent( sourceTransform, false );

        prefab.transform.SetParent( this.transform, true );
        // Keeping the world position can leave a compensating local scale from the button's
        // hierarchy; resetting it restores the prefab's size.
        prefab.transform.localScale = Vector3.one;
        CurrentTutorialIndicator = prefab;

        TweenToPosition indicatorTween = prefab.GetComponent<TweenToPosition>( );
        if ( indicatorTween == null )
            return;

        // The indicator slides from the bomb-drop command button to the given rectTransform.
        indicatorTween.InitializeTween( rectTransform, CommandTweenTime );
    }

    internal void ShowDragIndicatorToRectTransformFromSource( RectTransform target, RectTransform source )
    {
        // Same placement as ShowHowToSpawnCommandsToRectTransform, but the start is the caller's
        // source rather than a fixed command button.
        if ( CommandTutorialIndicator == null || target == null || source == null )
            return;

        GameObject prefab = Instantiate( CommandTutorialIndicator );

        prefab.transform.SetParent( source, false );

        prefab.transform.SetParent( this.transform, true );
        prefab.transform.localScale = Vector3.one;
        CurrentTutorialIndicator = prefab;

        TweenToPosition indicatorTween = prefab.GetComponent<TweenToPosition>( );
        if ( indicatorTween == null )
            return;

        indicatorTween.InitializeTween( target, CommandTweenTime );
    }
#endregion

    public void ClearCurrentTutorialIndicator( )
    {
        if ( CurrentTutorialIndicator == null )
            return;

        // Unity's Destroy is deferred to the end of the frame; nulling the field now makes
        // HasActiveTutorialIndicator false at once.
        Destroy( CurrentTutorialIndicator );
        CurrentTutorialIndicator = null;
    }

    public void ClearCurrentTutorialHelper( )
    {
        if ( CurrentTutorialHelperObject == null )
            return;

        Destroy( CurrentTutorialHelperObject );
        CurrentTutorialHelperObject = null;
    }

    public void TweenElement( TutorialUIElement element )
    {
        if ( _guiElements == null )
            return;

        GameObject elementObject;
        if ( !_guiElements.TryGetValue( element, out elementObject ) )
            return;
    }

    public void RemoveTween( TutorialUIElement element )
    {
        if ( _guiElements == null )
            return;

        GameObject elementObject;
        if ( !_guiElements.TryGetValue( element, out elementObject ) )
            return;
    }

    public void EnableElement( TutorialUIElement element )
    {
        if ( _guiElements == null )
            return;

        GameObject elementObject;
        // Acts only when the element is registered and its object still exists; otherwise the call
        // is ignored.
        if ( _guiElements.TryGetValue( element, out elementObject ) && elementObject != null )
            elementObject.SetActive( true );
    }


    public void HideElement( TutorialUIElement element )
    {
        if ( _guiElements == null )
            return;

        GameObject elementObject;
        if ( _guiElements.TryGetValue( element, out elementObject ) && elementObject != null )
            elementObject.SetActive( false );
    }

    public void OnClick( )
    {
        Dismiss( );
    }

    private void Dismiss( )
    {
        // The descriptor tells TutorialManager which element was pressed; with no manager the
        // dismiss is dropped.
        var element = new TutorialElementDescriptor( );
        element.element = eHLElement.GUIDE_DISMISSED_BUTTON;
        if ( TutorialManager.Instance != null )
            TutorialManager.Instance.TutorialElementClicked( element );
    }
}
