/*
 * Moves a UI element between its starting position and a target RectTransform in LateUpdate, by a
 * step that grows by deltaTime over TimeBetweenPositions. InitializeTween arms it, but motion
 * starts only when OnDeployComplete runs. With Loop on and BackAndForth off, each cycle goes
 * through an animator: reaching the target fires "end", OnEndComplete snaps back to the start and
 * fires "deploy", and OnDeployComplete resumes movement.
 */
using UnityEngine;

public class TweenToPosition : MonoBehaviour 
{
    [Header( "Animator" )]
    public  Animator        AnimationController;

    [Header( "Tween Variables" )]
    public  float           TimeBetweenPositions    = 1.0f;
    public  bool            Loop                    = true;
    public  bool            BackAndForth            = true;
    public  GameObject      FromGameObject, ToGameObject;
    private State           _currentState           = State.Waiting;

    private enum State
    {
        Waiting = -1,
        MovingToEnd = 0,
        MovingToStart = 1,
    }

    private Vector3         _startPosition          = Vector3.zero;
    private Vector3         _toPosition             = Vector3.zero;

    private RectTransform   cachedRectTransform;
    private RectTransform   _toTransform;
    private float           _tweenStep;
    private bool            _initialized;
    private bool            _moving;
    private bool            _waitingEnd;


    void Awake( )
    {
        cachedRectTransform = transform as RectTransform;
    }

    public void InitializeTween( RectTransform toTransform, float tweenTime )
    {
        // The start is read in world space from where the element sits now, so callers place it
        // before this call.
        _startPosition = cachedRectTransform.position;
        _toTransform = toTransform;
        _currentState = State.MovingToEnd;
        TimeBetweenPositions = tweenTime;
        _initialized = true;
    }

    void LateUpdate( )
    {
        if ( !_initialized || !_moving)
            return;
        
        // Example: TimeBetweenPositions 2 at 60 frames per second adds about 0.0083 a frame, so
        // one leg takes about 120 frames.
        _tweenStep += Time.deltaTime / TimeBetweenPositions;

        switch( _currentState )
        {
            case State.MovingToEnd:
                {
                    MovingToEndPosition( );
                } break;
            case State.MovingToStart:
                {
                    MovingToStartPosition( );
                } break;
        }
    }

    public void OnDeployComplete( )
    {
        if ( AnimationController != null )
        {
            AnimationController.TrySetTrigger("move");
        }

        // Lifts the hold that applies after InitializeTween or an "end" trigger; until then
        // LateUpdate leaves the element still.
        _moving = true;
    }

    public void OnEndComplete()
    {
        if ( BackAndForth )
        {
            _currentState = State.MovingToStart;
        } else
        {
            // Without BackAndForth the element jumps straight back to the start instead of
            // travelling there.
            cachedRectTransform.position = _startPosition;

            if ( AnimationController != null )
            {
                AnimationController.TrySetTrigger( "deploy" );
            }
        }

        _waitingEnd = false;
        _tweenStep = 0.0f;
    }

    private void MovingToEndPosition( )
    {
        if ( _waitingEnd )
            return;

        // Vector3.Lerp clamps the step to 1, so overshoot on the last frame leaves the element
        // exactly on the target; with no _toTransform the target is _toPosition.
        cachedRectTransform.position = Vector3.Lerp( _startPosition, _toTransform == null ? _toPosition : _toTransform.position, _tweenStep);

        // The step is reset here in BackAndForth mode, so the return leg starts from the target
        // on its first frame.
        if ( _tweenStep > 1.0f )
        {
            if ( Loop )
            {
                if ( !BackAndForth )
                {
                    if ( AnimationController != null )
                    {
                        AnimationController.TrySetTrigger( "end" );
                        _waitingEnd = true;
                        _moving = false;
                    }
                } else
                {
                    _currentState = State.MovingToStart;
                    _tweenStep = 0.0f;
                }
            } else
            {
                // Waiting has no case in LateUpdate, so a non-looping tween stops at the target.
                _currentState = State.Waiting;
            }
        }
    }

    private void MovingToStartPosition( )
    {
        cachedRectTransform.position = Vector3.Lerp( _toTransform == null ? _toPosition : _toTransform.position, _startPosition, _tweenStep);

        if ( _tweenStep > 1.0f )
        {
            if ( Loop )
            {
                _currentState = State.MovingToEnd;
            } else
            {
                _currentState = State.Waiting;
            }

            _tweenStep = 0.0f;
        }
    }
}
