/*
 * Draws the player's command points as a row of child Images and refreshes them from MatchManager
 * in every LateUpdate once the match has started. Start collects each child Image along with a
 * matching fill-progress entry, so both lists share indexes. LateUpdate empties the points above
 * the current count and animates the rest through FillCommandPoint. It hands colour over to
 * FlashBarFull while the tutorial explains commands, or when the count equals the maximum of five.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class CommandPointBar : MonoBehaviour
{
    private enum FlashState { Empty = 0, Full = 1}

    public float PointFillTime = 0.25f;
    public Color DefaultColor;
    private List<Image> _commandPointImages = new List<Image>();
    /// <summary>
    /// Holds one progress value per image, at the same index. The value climbs toward 1 to drive
    /// the Lerp in FillCommandPoint, and drops back to 0 whenever the count falls below that point.
    /// </summary>
    private List<float> _commandPointFillSteps = new List<float>();
    private int _maxCommandPoints = 5;
    private FlashState _currentFlashState = FlashState.Empty;
    private float _currentCommandPoints;
    /// <summary>
    /// Counts the seconds spent in the current flash phase; FlashBarFull flips the phase once this
    /// passes 1.
    /// </summary>
    private float _flashTimeStep = 0;
    private bool _flashBar = false;

    void OnEnable()
    {
        foreach(var commandPoint in _commandPointImages)
        {
            commandPoint.fillAmount = 0;
        }
    }

    void Start()
    {
        foreach(Transform point in transform)
        {
            Image commandPointImage = point.gameObject.GetComponent<Image>();
            if(commandPointImage != null)
            {
                _commandPointImages.Add(commandPointImage);
                _commandPointFillSteps.Add(0);
            }
        }
        foreach(var commandPoint in _commandPointImages)
        {
            commandPoint.fillAmount = 0;
        }
    }

    void LateUpdate()
    {
        if(MatchManager.instance == null || !MatchManager.instance.matchStarted)
        {
            return;
        }
        
        //Do not do anything if we dont have a player instance.
        if(Squad.playerInstance == null)
        {
            return;
        }

        if(TutorialManager.Instance != null && TutorialManager.Instance.IsInFTUETutorial() && TutorialManager.Instance.ExplainingCommands)
        {
            _flashBar = true;
            FlashBarFull();
        }
        else
        {
            _flashBar = false;
        }
        
        _currentCommandPoints = MatchManager.instance.GetCommandPoints(Squad.playerInstance.team);
        for(int i = 0; i < _commandPointImages.Count; i++)
        {
            Image commandPointToFill = _commandPointImages[i];
            if(commandPointToFill == null)
            {
                continue;
            }

            // Below the maximum, each point is reset to DefaultColor every frame unless the
            // tutorial flash runs, which clears any red left over from a full bar.
            if(_currentCommandPoints != _maxCommandPoints && !_flashBar)
            {
                _commandPointImages[i].color = DefaultColor;
            }

            // Index i stands for the (i+1)th point. For example, with 2.4 points, indexes 0 and 1
            // fill while index 2 and above empty, because 2.4 < 3. A point only starts filling
            // once the whole point is earned.
            if (_currentCommandPoints < (i + 1))
            {
                commandPointToFill.fillAmount = 0f;
                _commandPointFillSteps[i] = 0f;
            }
            else
            {
                FillCommandPoint(commandPointToFill, i);
            }
        }

        // If the user reaches the maximum of CP's
        if(_currentCommandPoints == _maxCommandPoints && !_flashBar)
        {
            FlashBarFull();
        }
    }

    private void FillCommandPoint(Image commandPointToFill, int commandPointIndex)
    {
        //Add one unit of frames per second divided the configured time to points. 
        //Example if in our config points takes 3 seconds to be filled, this adds 1/3 to each of them. When it gets 1 it's full.
        _commandPointFillSteps[commandPointIndex] += Time.deltaTime / PointFillTime;
        // The upper bound of the Lerp is min(points − index, 1), which is always 1 here. The fill
        // therefore grows from 0 to full over PointFillTime seconds, and stays clamped once the
        // step passes 1.
        commandPointToFill.fillAmount = Mathf.Lerp(0,Mathf.Min(_currentCommandPoints - commandPointIndex, 1), _commandPointFillSteps[commandPointIndex]);
    }

    private void FlashBarFull()
    {
        // Alternates between fading toward red and fading back toward DefaultColor. Each phase
        // lasts just over a second, since the step only resets after it exceeds 1.
        if(_flashTimeStep > 1)
        {
            if(_currentFlashState == FlashState.Empty)
                _currentFlashState = FlashState.Full;
            else
                _currentFlashState = FlashState.Empty;
            _flashTimeStep = 0;
        }

        for(int i = 0; i < _commandPointImages.Count; i++)
        {
            if(_currentFlashState == FlashState.Empty)
                _commandPointImages[i].color = Color.Lerp(_commandPointImages[i].color, Color.red, _flashTimeStep);
            else
                _commandPointImages[i].color = Color.Lerp(_commandPointImages[i].color, DefaultColor, _flashTimeStep);
        }

        // Uses scaled time, so the flash stops while Time.timeScale is 0.
        _flashTimeStep += Time.deltaTime;
    }
    
}
