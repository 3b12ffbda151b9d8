using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class ManPowerProgressBar : MonoBehaviour
{
    private enum FlashState { Empty = 0, Full = 1}
    
    private List<ManPowerProgressBarItem> _progressBarItems = new List<ManPowerProgressBarItem>();

    private List<float> _progressBarFillSteps = new List<float>();
    
    public Color DefaultColor;
    public bool  IsFullAlphaBar;

    private FlashState _currentFlashState = FlashState.Empty;
    private float      _supplyCap;
    private float      _currentManpower;
    private float      _currentPrediction;
    /// <summary>
    /// Starting above 1 makes the first full-bar frame switch state at once.
    /// </summary>
    private float      _flashTimeStep       = 1.5f;
    private float      _secondsPerManpower  = 1f; 
    private float      predictionStep = 1f;
    private float      _predictionSpeed = 1f;

    // Use this for initialization.
    void Start()
    {
        _progressBarItems.Clear();

        // Includes inactive children; the order of items follows the hierarchy.
        GetComponentsInChildren<ManPowerProgressBarItem>(true, _progressBarItems);
        _supplyCap = GameConfig.BASE_SUPPLY_CAP;
        // Seconds per unit of supply from the regen rate; never read in the shown code.
        _secondsPerManpower = 1f / GameConfig.BASE_SUPPLY_REGEN;
        predictionStep = GameConfig.BASE_SUPPLY_REGEN;
    }

    private void OnEnable()
    {
        if (MatchManager.instance)
        {
            MatchManager.instance.manPowerChanged += ManPowerChanged;
        }
    }

    private void OnDisable()
    {
        if (MatchManager.instance)
        {
            MatchManager.instance.manPowerChanged -= ManPowerChanged;
        }
    }

    /// <summary>
    /// The host provides us with the supply count, which we interpolate
    /// locally, stuttering to the next level when the host interrupts; so
    /// the two ends might have up to 500ms of different value. This is by
    /// design; to keep the flow fast and not wait for network propagation
    /// delay.
    /// </summary>
    /// <param name="team"></param>
    /// <param name="value"></param>
    void ManPowerChanged(int team, float value)
    {
        // Host updates snap the prediction and set a temporary speed boost of 8 that fades in
        // LateUpdate.
        if (team == Squad.playerInstance.team)
        {
            _currentPrediction = value;
            _predictionSpeed = 8f;
        }
    }

    // Update is called once per frame.
    void LateUpdate()
    {
        if (_progressBarItems.Count == 0)
        {
            return;
        }

        //Do not do anything if we dont have a match manager.
        if (MatchManager.instance == null)
        {
            return;
        }

        //Do not do anything if we dont have a player instance.
        if (Squad.playerInstance == null)
        {
            return;
        }

        //Check for tutorial status
        if (MatchManager.instance.TutorialFTUEIsActive)
        {
            // While the FTUE is paused or resources are held back, the bar freezes.
            if (TutorialManager.Instance.TutorialPaused || !TutorialManager.Instance.generateResources)
            {
                return;
            }
        }

        // Current checks and updates. Manpower will never be negative
        if (MatchManager.instance.matchStarted)
        {
            float doubleSupplyCoefficient = 0f;
            if (MatchManager.instance && MatchManager.instance._supplyDoubled)
                doubleSupplyCoefficient = predictionStep;
            
            float predicted = _currentPrediction + (predictionStep + doubleSupplyCoefficient) * Time.unscaledDeltaTime;
            
            int before = Mathf.FloorToInt(_currentPrediction);
            int after = Mathf.FloorToInt(predicted);
            // The prediction never crosses the next whole unit by itself; it stops just under it
            // until the host confirms. With 2.9 and a step to 3.1, it holds at 2.99999.
            if (after > before)
            {
                _currentPrediction = (after - 1e-5f);
            }
            else
            {
                _currentPrediction = predicted;
            }

            // Generated new supply unit, accelerate fast filling but quickly slow down to normal speed
            float diff = Mathf.Abs(_currentPrediction - _currentManpower);
            // A larger gap gives a higher speed: from 1 when about equal up to 8 at a gap of 1 or
            // more.
            float speed = Mathf.SmoothStep(1f, 8f, diff);
            // The host boost falls by 5 per second back to 1; from 8 that takes about 1.4 s.
            _predictionSpeed = Mathf.Max(1f, _predictionSpeed - Time.unscaledDeltaTime * 5f);
            speed *= _predictionSpeed;
            
            // Uses unscaled time, so the bar keeps moving when timeScale changes.
            _currentManpower = Mathf.MoveTowards(_currentManpower, _currentPrediction, Time.unscaledDeltaTime * speed);
        }
        else
        {
            // Default common stuff to see in the preview battle scene
            _currentManpower = GameConfig.GetConfigValue("PVP_START_SUPPLY", 4);
        }
        
        
        Fill();
        // Clamping happens after Fill, so the items may show the overflow for one frame.
        if (_currentManpower >= _supplyCap)
        {
            _currentManpower = _supplyCap;
            FlashBarFull();
        }
        else
        {
            ShowNormalColor();
        }
    }

    /// <summary>
    /// Set correctly the supply amount for each item.
    /// </summary>
    void Fill()
    {
        // Items whose index is at or below the ceiling get the leftover amount; SetFillAmount
        // shows 1 or more as full.
        int _valueInt = Mathf.CeilToInt(_currentManpower);
        // Computed but never used.
        float oneFifth = 1.0f / _progressBarItems.Count;

        for (int i = 0; i < _progressBarItems.Count; ++i)
        {
            ManPowerProgressBarItem item = _progressBarItems[i];
            if (_valueInt < i)
            {
                item.SetFillAmount(0.0f);
            }
            else
            {
                float value = ((float) i);
                // The remainder may be 1 or more, which draws a full item; between 0 and 1, only
                // the partial alpha layer fills.
                float diff = _currentManpower - value;
                item.SetFillAmount(diff);
            }
        }
    }

    private void FlashBarFull()
    {
        if(_flashTimeStep > 1)
        {
            if(_currentFlashState == FlashState.Empty)
                _currentFlashState = FlashState.Full;
            else
                _currentFlashState = FlashState.Empty;
            _flashTimeStep = 0;
        }
        
        
        for(int i = 0; i < _progressBarItems.Count; i++)
        {
            ManPowerProgressBarItem item = _progressBarItems[i];
            if(_currentFlashState == FlashState.Empty)
                item.color = Color.Lerp(item.color, Color.red, _flashTimeStep);
            else
                item.color = Color.Lerp(item.color, DefaultColor, _flashTimeStep);
        }

        _flashTimeStep += Time.unscaledDeltaTime;
    }

    private void ShowNormalColor()
    {
        // Leaving the full state resets the flash phase, so the next flash starts toward red.
        _currentFlashState = FlashState.Empty;
        for(int i = 0; i < _progressBarItems.Count; i++)
        {
            ManPowerProgressBarItem item = _progressBarItems[i];
            item.color = DefaultColor;
        }
    }
}
