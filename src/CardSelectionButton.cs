using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using CharacterModule;
using CommandModule;
using PlayerCommandsModule;
using PlayerUnitsModule;
using TMPro;
using System;

/// <summary>
/// Controller per a the buttons that lets the player select his squads and commands.
/// </summary>
public class CardSelectionButton : CardSelectionDragDrop, IPointerDownHandler, IPointerUpHandler
{
    
    //Action used to tell this button to resume the cooldown it had when it was destroyed from another card.
    
    internal Action<float> onCooldownResume;
    
    //Type of the squad that this button refers to.
    
    private CharacterManager.SquadTypes _typeUnit = CharacterManager.SquadTypes.NONE;
    
    //Stats of the character joined by this button. Available only if this button represents a squad and not a command.
    
    private CharacterStat _statsUnit;
    
    //PlayerCard that this button represents. Available only if this button represent a squad and not a command.
    
    internal PlayerCard _card;

    //Type of the command that this button refers to.
    
    private CommandManager.CommandTypes _typeCommand = CommandManager.CommandTypes.NONE;
    
    //Stats of the command joined by this button. Available only if this button represents a command and not a squad.
    
    internal CommandStat _statsCommand;

    //PlayerCommand that this button represents. Available only if this button represent a command and not a squad.
    
    internal PlayerCommand _command;
    
    //Enum to contain buttons state.
    private enum ButtonState { Unavailable, Available}

    //Portrait of the squad or command that this button represents.
    [Header("Visuals")]
    public Image CardPortrait;
    
    //Label to show cost of this squad or command.
    
    public TextMeshProUGUI CardCostLabel;
    
    //Canvas containing the UI element of this button.
    
    public CanvasGroup CardCanvas;
    
    //Animator to control the flasy effect used when this button become available.
    
    public Animator Animator;
    
    //Scale time. Var used to scale down the portrait of the squad when it's destroyed and to scale the portrait appearing.
    
    float ScaleSecond;
    
    //Index of the slot where this button is located.
    
    public int SlotIndex = 0;
    
    //Delay for the next time the player may use this button.
    
    float _nextDeployAvailable;

    //Is this button a copy created when we do drag and drop.
    
    public bool _isClone = false;
    
    //Do the player have enough man power to use this button?
    
    bool _haveManPower = false;
    
    //Is this squad waiting to be reinitialized?

    bool _reInitializing = false;
    
    //State of this button.
    
    ButtonState _currentState = ButtonState.Unavailable;
    /// <summary>
    /// Shared by every button, so it is only safe to use from the main thread within one call.
    /// </summary>
    private static System.Text.StringBuilder sb = new System.Text.StringBuilder();

    // Unity live updating doesn't really support multiline texts, neither updating layout groups at runtime
    public Text UnitDescription;
    public Text UnitDamage;
    public Text UnitHealth;

    private bool _isHolding;
    private float _holdCounter;
    private bool Initialized;
    private bool _wasOverUI;
    /// <summary>
    /// Seconds the pointer must stay down without dragging before the unit details open.
    /// </summary>
    private float _showInformationTreshhold = 1f;
    public GameObject UnitInformation, InformationSquare;
    
    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);
        // Screen y below this threshold counts as over the card area at the bottom; the value
        // comes from config with 325 as fallback.
        if (eventData.position.y < GameConfig.GetConfigValue("ui_position_threshold",325f))
        {
            _wasOverUI = true;
        }
        NGHaptics.SelectionPrepare();
    }

    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);
        
        var over = eventData.position.y < GameConfig.GetConfigValue("ui_position_threshold",325f);
        
        // Haptic feedback fires only when the drag crosses the threshold, not on every drag event.
        if (_wasOverUI != over)
        {
            _wasOverUI = over;
            NGHaptics.SelectionChanged();
        }
    }

    private bool IsHolding
    {
        get
        {
            return _isHolding;
        }
        set
        {
            // Setting either way restarts the hold timer, so every press counts from zero.
            _holdCounter = 0f;
            _isHolding = value;
        }
    }

    /// <summary>
    /// Type of the squad of this button. Available only if this button represents a squad and not a command.
    /// </summary>
    public CharacterManager.SquadTypes TypeUnit
    {
        get
        {
            return _typeUnit;
        }
    }

    /// <summary>
    /// Type of the command of this button. Available only if this button represents a command and not a squad.
    /// </summary>
    public CommandManager.CommandTypes TypeCommand
    {
        get
        {
            return _typeCommand;
        }
    }

    /// <summary>
    /// Create a new button as a copy of the one given as a parameter.
    /// </summary>
    /// <param name="source">Button to copy from.</param>
    public void OnClone(GameObject source)
    {
        // Outside a running match, or once the result sequence has begun, nothing is cloned and
        // the clone keeps its default state.
        if(!MatchManager.instance || !MatchManager.instance.matchStarted || MatchManager.instance.resultSequence)
            return;
        
        //Set that this button is a clone. 
        _isClone = true;
        //Make sure button canvas is not hidden;
        UnHideBottom();
        //Set scale to 1 to avoid appearing scaling effect.
        ScaleSecond = 1;
        //Hide original object that is being cloned.
        CardSelectionButton originalCard = source != null ? source.GetComponent<CardSelectionButton>() : null;
        if (originalCard == null)
        {
            return;
        }

        // The original fades out so only the dragged copy shows; HideBottom does nothing for a
        // command button.
        originalCard.HideBottom();
        //Copy attributes of the card this object is cloned from.
        if (originalCard._card)
        {
            SlotIndex = originalCard.SlotIndex;
            _card = originalCard._card;
            _typeUnit = originalCard._typeUnit;
            _statsUnit = originalCard._statsUnit;
            // Only the stats of the other kind are cleared here; a command clone keeps any
            // leftover squad fields until they are overwritten.
            _statsCommand = null;
        }
        else if(originalCard._command)
        {
            SlotIndex = originalCard.SlotIndex;
            _command = originalCard._command;
            _statsCommand = originalCard._statsCommand;
            _typeCommand = originalCard._typeCommand;
        }
        // Clearing the flag forces Initialize to refresh portrait and cost with the copied data.
        Initialized = false;
        Initialize();
        //Enable this button for the match.
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Only squad buttons fade; command buttons keep their alpha.
    /// </summary>
    public void HideBottom()
    {
        
        //Fade out while we adapt handcards. Netcode doesn't hide objects until right before the match starts when we receive the handcards.
        if(_command == null)
            CardCanvas.alpha = 0;
    }

    public void UnHideBottom()
    {
        
        //Fade out while we adapt handcards. Netcode doesn't hide objects until right before the match starts when we receive the handcards.
        if(_command == null)
            CardCanvas.alpha = 1;
    }

    /// <summary>
    /// Signal this button to use a new squad type. Decoupling the original reference but we'll still have the original index.
    /// </summary>
    /// <param name="unit">New squad type to use with this button.</param>
    internal void ReInitialize(PlayerCard unit)
    {
        if (unit == null || unit.Type == CharacterManager.SquadTypes.NONE)
            return;
        UnHideBottom();
        // Starting from zero makes Update grow the portrait back to full size over one second.
        ScaleSecond = 0;
        CardPortrait.transform.localScale = new Vector3(ScaleSecond, ScaleSecond, ScaleSecond);
        // ResetInit clears both squad and command fields, so a button never holds both.
        ResetInit();
        _card = unit;
        _typeUnit = _card.Type;
        _statsUnit = CharacterManager.GetCharacterStats(_typeUnit, _card.Level);
        if (_statsUnit != null)
        {
            // The counter counts up in Update and starts from the full delay.
            _nextDeployAvailable = _statsUnit.DeployDelay;
        }
        _reInitializing = false;
        Initialized = false;
        Initialize();
    }

    /// <summary>
    /// Signal this button to use a new command type. Decoupling the original reference but we'll still have the original index.
    /// </summary>
    /// <param name="command">New command type to use with this button.</param>
    internal void ReInitialize(PlayerCommand command)
    {
        if (command == null || command.Type == CommandManager.CommandTypes.NONE)
            return;
        UnHideBottom();
        ScaleSecond = 0;
        CardPortrait.transform.localScale = new Vector3(ScaleSecond, ScaleSecond, ScaleSecond);
        ResetInit();
        _command = command;
        _typeCommand = command.Type;
        _statsCommand = CommandManager.GetCommandStats(_typeCommand, command.Level);
        if (_statsCommand != null)
        {
            _nextDeployAvailable = _statsCommand.DeployDelay;
        }
        _reInitializing = false;
        Initialized = false;
        Initialize();
    }

    /// <summary>
    /// Initialize this button using a squad as a starter.
    /// </summary>
    /// <param name="unit">Squad to initialize this button to represent.</param>
    internal void Initialize(PlayerCard unit)
    {
        // A missing or NONE squad hides the whole button.
        if(unit == null || unit.Type == CharacterManager.SquadTypes.NONE)
        {
            gameObject.SetActive(false);
            return;
        }
        
        gameObject.SetActive(true);
        
        ResetInit();
        
        _card = unit;
        _typeUnit = unit.Type;

        if (CardCostLabel != null)
        {
            CardCostLabel.text = CharacterManager.GetDeployCost(_typeUnit).ToString();
        }
        
        _statsUnit = CharacterManager.GetCharacterStats(_typeUnit, _card.Level);
        if (_statsUnit != null)
        {
            _nextDeployAvailable = _statsUnit.DeployDelay;
        }

        Initialized = false;
        Initialize();
    }

    /// <summary>
    /// Initialize this button using a command as a starter.
    /// </summary>
    /// <param name="command">Command to initialize this button to represent.</param>
    internal void Initialize(PlayerCommand command)
    {
        if (command == null || command.Type == CommandManager.CommandTypes.NONE)
        {
            // Unlike the squad overload, an empty command still leaves the button active; it stays
            // uninitialized and Update skips it.
            gameObject.SetActive(true);
            return;
        }
        gameObject.SetActive(true);
        
        ResetInit();
        
        _command = command;
        _typeCommand = command.Type;
        
        if(CardCostLabel != null)
        {
            CardCostLabel.text = CommandManager.GetDeployCost(_typeCommand).ToString();
        }

        _statsCommand = CommandManager.GetCommandStats(_typeCommand, _command.Level);
        Initialized = false;
        Initialize();
    }

    /// <summary>
    /// When this button is enabled.
    /// </summary>
    void OnEnable()
    {
        ToggleInformation(false);
        // UnitInformation is declared in the base class.
        ToolKit.SetActive(UnitInformation, false);
        // Enabling always rebuilds the visuals, because cards may have changed while the object
        // was off.
        Initialized = false;
        Initialize();
    }

    /// <summary>
    /// Initialize this button looking at it's status.
    /// </summary>
    void Initialize()
    {
        if(Initialized)
        {
            return;
        }
        
        // Initialize needs both a card or command and its stats; without either, Initialized stays
        // false and Update tries again.
        if(_card == null && _command == null)
        {
            return;
        }
        
        if(_statsUnit == null && _statsCommand == null)
        {
            return;
        }

        SetCardPortrait();
        
        SetCardCost();
        
        Initialized = true;
        
        // Commands reset the counter to zero after initializing; squads keep the deploy delay set
        // by the caller.
        if (CardCostLabel != null && _command)
        {
            _nextDeployAvailable = 0;
        }
    }

    /// <summary>
    /// Decides the image to use for this button.
    /// </summary>
    private void SetCardPortrait()
    {
        if(CardPortrait == null)
        {
            return;
        }
        if (_card != null)
        {
            CardPortrait.sprite = PlayerUnitsManager.GetCardSprite(_typeUnit);
        }
        else if (_command != null)
        {
            CardPortrait.sprite = PlayerCommandsManager.GetCardSprite(_typeCommand);
        }
    }

    /// <summary>
    /// Sets the cost of a squad or a command shown in the button.
    /// </summary>
    private void SetCardCost()
    {
        if(CardCostLabel == null)
        {
            return;
        }
        if (_card != null)
        {
            CardCostLabel.text = CharacterManager.GetDeployCost(_typeUnit).ToString();
        }
        else if (_command != null)
        {
            CardCostLabel.text = CommandManager.GetDeployCost(_typeCommand).ToString();
        }
    }

    /// <summary>
    /// Logic to update this button every frame.
    /// </summary>
    void Update()
    {
        // The player squad marks that the local player exists; before that no button logic runs.
        if(Squad.playerInstance == null)
        {
            return;
        }
        
        //Don't update if we're a clone as we're created from a button that have the controller to update us.
        if (_isClone)
        {
            return;
        }
        
        //We're active for gameplay but we can't deploy anything because we haven't been initialized.
        if(_card == null && _command == null)
        {
            return;
        }

        //We're active for gameplay but we can't deploy anything because we haven't been initialized.
        if(_statsUnit == null && _statsCommand == null)
        {
            //If we have a card try to reinitialize it again.
            if(_card != null)
            {
                // When the stats lookup fails, the button retries every frame until the stats can
                // be found.
                ReInitialize(_card);
            }
            //If we have a command try to reinitialize it again.
            else if(_command != null)
            {
                ReInitialize(_command);
            }
            return;
        }

        if(_reInitializing)
        {
            return;
        }
        
        if(!Initialized)
        {
            Initialize();
        }

        //Do not do anything if we dont have a match manager.
        if(!MatchManager.instance)
        {
            return;
        }
        
        //Add up the delay time for the next time this button may be used.
        _nextDeployAvailable += Time.deltaTime;
        
        //Update the scale of the portrait while it is created until it have it's normal scale
        if(ScaleSecond < 1)
        {
            // Grows by deltaTime, so the portrait reaches full size in about one second.
            ScaleSecond += Time.deltaTime;
            CardPortrait.transform.localScale = new Vector3(ScaleSecond, ScaleSecond, ScaleSecond);
        }
        
        //Do not do anything if the button doesn't have a canvas.
        if(CardCanvas == null)
        {
            return;
        }

        // Dragging stops the hold timer, so a long press that turns into a drag never opens the
        // details.
        if (_isHolding && !isDragging)
        {
            _holdCounter += Time.deltaTime;
            if (_holdCounter >= _showInformationTreshhold)
            {
                // Set the field directly so the counter is not reset when the details open.
                _isHolding = false;
                ToggleInformation(true);
            }
        }

        //If we have enough resources and the deploy delay have finished the button is fully active.
        if (HasResources() && CanDeploy() && !DisabledByTutorial())
        {
            CardCanvas.alpha = 1;
            dragEnable = true;
            // The Flash trigger fires only on the change from unavailable to available, not every
            // frame.
            if(_currentState != ButtonState.Available)
            {
                if(Animator != null && Animator.isInitialized)
                    Animator.SetTrigger("Flash");
            }
            _currentState = ButtonState.Available;
        }
        //If we don't have enough resources or the cooldown delay haven't finished the button is shown half translucent.
        else
        {
            CardCanvas.alpha = 0.5F;
            _haveManPower = false;
            dragEnable = false;
            _currentState = ButtonState.Unavailable;
        }
    }

    /// <summary>
    /// Set if we have resources to spawn a squad or a command.
    /// </summary>
    private bool HasResources()
    {
        //Do not do anything if we dont have a player instance.
        if(Squad.playerInstance == null)
        {
            return false;
        }

        int team = Squad.playerInstance.team;
        // Defaults cost 1 and have 0, so a button with no stats is never affordable.
        int costsManPower = 1;
        int haveManPower = 0;
        
        //If our button is a squad
        if (_statsUnit != null)
        {
            costsManPower = CharacterManager.GetDeployCost(_typeUnit);
            // Resources are floored; 2.9 manpower against a cost of 3 is not enough.
            haveManPower = Mathf.FloorToInt(MatchManager.instance.GetManPower(team));
        }
        //If our button is a command
        else if (_statsCommand != null)
        {
            costsManPower = _statsCommand.DeployCost;
            haveManPower = Mathf.FloorToInt(MatchManager.instance.GetCommandPoints(team));
        }

        return haveManPower >= costsManPower;
    }

    /// <summary>
    /// Set if can we deploy another squad or command.
    /// </summary>
    private bool CanDeploy()
    {
        //While we don't have a MatchManager?
        float deployDelay = _statsUnit != null ? _statsUnit.DeployDelay : (_statsCommand != null ? _statsCommand.DeployDelay : 0f);
        return MatchManager.instance != null && MatchManager.instance.matchStarted == true && _nextDeployAvailable >= deployDelay;
    }
    
    private bool DisabledByTutorial()
    {
        //While we don't have a MatchManager?
        if (!MatchManager.instance || !MatchManager.instance.TutorialIsActive && !MatchManager.instance.TutorialFTUEIsActive)
        {
            return false;
        }

        //Get the card we're waiting that the user to deploy
        CharacterManager.SquadTypes wantedCard = TutorialManager.Instance.WantedSquadTypeSpawn;
        CommandManager.CommandTypes wantedCommand = TutorialManager.Instance.WantedCommandTypeSpawn;
        
        // If there are no wanted cards, that's it
        if (wantedCard == CharacterManager.SquadTypes.NONE && wantedCommand == CommandManager.CommandTypes.NONE)
        {
            // Not disabled
            return false;
        }

        // If we're not the kind of card the tutorial waits for, we're disabled
        if (_card != null && _card.Type == wantedCard)
        {
            return false;
        }
        
        // If we're not the kind of command the tutorial waits for, we're disabled
        if (_command != null && _command.Type == wantedCommand)
        {
            return false;
        }
        
        // Any card or command the tutorial is not waiting for stays disabled.
        return true;
    }
    
    /// <summary>
    /// Resume cooldown that this button have when it was created.
    /// </summary>
    /// <param name="cooldownLeft">Time left of cooldown that this button had when it was created.</param>
    internal void OnCooldownResume(float cooldownLeft)
    {
        _nextDeployAvailable = cooldownLeft;
        if(onCooldownResume != null)
        {
            // The handler removes itself after the first call, so a resumed cooldown is applied
            // only once.
            onCooldownResume -= OnCooldownResume;
        }
    }
    
    /// <summary>
    /// Let this button to be used again. Useful for example when some gameevent change and we may use this button again.
    /// </summary>
    internal void ActivateTimeout()
    {
        // Only squads with a positive delay are reset; commands are unaffected.
        if (_statsUnit != null && _statsUnit.DeployDelay > 0)
        {
            _nextDeployAvailable = 0;
        }
    }
    
    /// <summary>
    /// Reset to unknown this button.
    /// </summary>
    internal void ResetInit()
    {
        _command = null;
        _card = null;
        _typeCommand = CommandManager.CommandTypes.NONE;
        _typeUnit = CharacterManager.SquadTypes.NONE;
        _statsCommand = null;
        _statsUnit = null;
    }

    /// <summary>
    /// Display information about a squad or a command when the user clicks this button.
    /// </summary>
    /// <param name="activate">Whether the information is shown or hidden.</param>
    public void ToggleInformation(bool activate)
    {
        // All five fields are needed; if any is unassigned, showing and hiding both do nothing.
        if( UnitInformation == null || 
            InformationSquare == null ||
            UnitDescription == null ||
            UnitDamage == null ||
            UnitHealth == null )
        {
            return;
        }

        if (_statsUnit != null)
        {
            UnitDescription.text = CharacterManager.GetDescription(_typeUnit);
            UnitDamage.text = _statsUnit.Damage.ToString();
            UnitHealth.text = _statsUnit.MaxHealth.ToString();
        }
        else if (_statsCommand != null)
        {
            UnitDescription.text = CommandManager.GetDescription(_typeCommand);
            UnitDamage.text = _statsCommand.DamageOfAgents.ToString();
            // Commands have no health value, so that field is cleared.
            UnitHealth.text = string.Empty;
        }

        InformationSquare.SetActive(activate);
        UnitInformation.SetActive(activate);
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        IsHolding = true;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        IsHolding = false;
        // The setter already clears the counter; this repeats it.
        _holdCounter = 0f;
        ToggleInformation(false);
    }
}
