/*
 * Runs the sell screen for spare cards, meaning those with BattleDeckPosition -1. RefreshSellMode
 * rebuilds both grids with one SellableUnit per spare unit or command and resets the picks. Each
 * SellableUnit then calls the Add and Remove methods, which keep UnitIds and CommandIds free of
 * duplicates and move the Sellable...Available counters in the opposite direction. ConfirmFirst
 * opens the confirm panel, and CheckForMultiSell sends the picked ids as comma-joined strings.
 * WaitForSell then polls the two running flags that the reply callbacks clear, shows the material
 * rewards and hides the menu; the remaining methods size the scroll content and clamp how far it
 * may scroll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CharacterModule;
using CommandModule;
using HUD;
using I2.Loc;
using PlayerCommandsModule;
using PlayerUnitsModule;
using ProfileModule;
using TMPro;
using UI.Stage.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class CardSellMenu : MonoBehaviour, IPointerDownHandler
{
    [Header("View Specific")] public Canvas ParentCanvas;
    public ScrollRect MenuScrollRect;
    public RectTransform Content;

    [Header("Misc")] public RectTransform DynamicContentDivider;
    public TextMeshProUGUI Amount;

    [Header("Collection Record")] public TextMeshProUGUI SpareCards;

    private RectTransform _rectTransform;
    /// <summary>
    /// Absolute y of the divider's anchored position, read once in Awake and used as the height of
    /// the content above the divider.
    /// </summary>
    private float _staticContentHeight;
    /// <summary>
    /// Top scroll limit, captured from the content's starting position in Awake;
    /// RestrictContentPosition snaps back to it when the content y goes negative.
    /// </summary>
    private Vector2 _allowedContentTopAnchoredPosition = Vector2.zero;
    private Vector2 _allowedContentBottomAnchoredPosition = Vector2.zero;
    /// <summary>
    /// Set by the first RestrictContentPosition call, so the bottom limit is recomputed once when
    /// scrolling starts.
    /// </summary>
    private bool _firstScroll;
    /// <summary>
    /// Stays false until Start has run InitializeMenu, so an OnEnable before that skips
    /// RefreshSellMode and Start's own refresh builds the grids.
    /// </summary>
    private bool _isInitailized;
    /// <summary>
    /// Extra scroll room added to the bottom limit in UpdateAllowedBottomPosition.
    /// </summary>
    private float _bottomOffset = 304;
    private List<CharacterManager.SquadTypes> _ownedUnitCardTypes = new List<CharacterManager.SquadTypes>();
    private List<CommandManager.CommandTypes> _ownedCommandCardTypes = new List<CommandManager.CommandTypes>();
    private List<CharacterManager.SquadTypes> _unownedUnitCardTypes = new List<CharacterManager.SquadTypes>();
    private List<CommandManager.CommandTypes> _unownedCommandCardTypes = new List<CommandManager.CommandTypes>();
    /// <summary>
    /// Picks still allowed: set to the spare count by the Populate methods, lowered by
    /// ValidateAvailableSellableCards, and moved by one on each add or remove; SellableUnit refuses
    /// a pick when it is zero or below.
    /// </summary>
    internal int SellableUnitCardsAvailable { get; private set; }
    internal int SellableCommandCardsAvailable { get; private set; }
    public List<string> UnitIds = new List<string>();
    public List<string> CommandIds = new List<string>();
    public GameObject LoadingIndicator, ToTopButton, ConfirmPanel, ConfirmLayer, SellableUnitPrefab;
    public GridLayoutGroup UnitCardsGrid, CommandCardsGrid;
    private GameObject GlobalBottomMenuBar, GlobalTopMenuBar;

    /// <summary>
    /// The content is never shorter than the screen: it takes the larger of GetScreenHeight and the
    /// static height plus GetDynamicContentHeight.
    /// </summary>
    public float MenuContentHeight
    {
        get { return Mathf.Max(GetScreenHeight(), (_staticContentHeight + GetDynamicContentHeight())); }
    }

    /// <summary>
    /// False while RefreshSellMode clears and repopulates the grids, and true once both grids are
    /// rebuilt.
    /// </summary>
    internal bool HasRefreshed { get; private set; }

    internal PlayerCard CurrentlySelectedUnitCard { get; set; }

    internal PlayerCommand CurrentlySelectedCommandCard { get; set; }
    
    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        _allowedContentTopAnchoredPosition = MenuScrollRect.content.anchoredPosition;
        _staticContentHeight = Mathf.Abs(DynamicContentDivider.anchoredPosition.y);
    }

    private void Start()
    {
        InitializeMenu();
        SetCollectionRecordLabel();
    }

    /// <summary>
    /// On re-enable the grids are rebuilt before ValidateAvailableSellableCards adjusts the fresh
    /// totals. The loading indicator is switched off last, because ConfirmPanelActivate(false)
    /// turns it on.
    /// </summary>
    private void OnEnable()
    {
        if (_isInitailized)
        {
            RefreshSellMode();
        }

        SetCollectionRecordLabel();
        UpdateAllowedBottomPosition();

        ConfirmPanelActivate(false);

        ValidateAvailableSellableCards();
        
        if (LoadingIndicator != null) LoadingIndicator.SetActive(false);
    }

    private void OnDisable()
    {
    }

    /// <summary>
    /// Removes the handlers InitializeMenu added, so the static events stop calling RefreshSellMode
    /// on a destroyed menu.
    /// </summary>
    private void OnDestroy()
    {
        PlayerUnitsManager.RefreshNewUnitsIndicator -= RefreshSellMode;
        PlayerCommandsManager.RefreshNewCommandsIndicator -= RefreshSellMode;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        OnBackgroundTap();
    }

    /// <summary>
    /// Holds back enough spare cards to fill the battle deck. Example: with CardAmountNeeded 8 and
    /// six deck units, squadSize is 2, so two fewer unit cards may be picked.
    /// </summary>
    private void ValidateAvailableSellableCards()
    {
    	int squadSize;
        squadSize = GameConfig.CardAmountNeeded - PlayerUnitsManager.PlayerBattleDeckUnits.Count;
        int commandSize;
        commandSize = GameConfig.CommandAmountNeeded - PlayerCommandsManager.PlayerBattleDeckCommands.Count;

        SellableCommandCardsAvailable -= commandSize;
        SellableUnitCardsAvailable -= squadSize;
    }

    /// <summary>
    /// An id that is already picked is ignored, so a repeated call never takes a second slot; a
    /// nulled list is recreated first.
    /// </summary>
    internal void AddUnitToSell(string unitId)
    {
        if (UnitIds == null)
        {
            UnitIds = new List<string>();
        }

        if (UnitIds.Contains(unitId))
        {
            return;
        }

        UnitIds.Add(unitId);
        SellableUnitCardsAvailable--;
    }

    internal void AddCommandToSell(string commandId)
    {
        if (CommandIds == null)
        {
            CommandIds = new List<string>();
        }

        if (CommandIds.Contains(commandId))
        {
            return;
        }

        CommandIds.Add(commandId);
        SellableCommandCardsAvailable--;
    }

    /// <summary>
    /// A slot is given back only for an id that is actually in the list, so removing unpicked ids
    /// never raises the counter.
    /// </summary>
    internal void RemoveUnitToSell(string unitId)
    {
        if (UnitIds == null)
        {
            return;
        }

        if (!UnitIds.Contains(unitId))
        {
            return;
        }

        UnitIds.Remove(unitId);
        SellableUnitCardsAvailable++;
    }

    internal void RemoveCommandToSell(string commandId)
    {
        if (CommandIds == null)
        {
            return;
        }

        if (!CommandIds.Contains(commandId))
        {
            return;
        }

        CommandIds.Remove(commandId);
        SellableCommandCardsAvailable++;
    }

    /// <summary>
    /// Uses the parent canvas rect height, which is in canvas units, when a canvas is known;
    /// otherwise it falls back to Screen.height in pixels.
    /// </summary>
    private float GetScreenHeight()
    {
        float returnValue = Screen.height;

        if (ParentCanvas == null)
        {
            return returnValue;
        }

        var parentRect = ParentCanvas.transform as RectTransform;
        returnValue = parentRect.rect.height;

        return returnValue;
    }

    public float GetDynamicContentHeight()
    {
        float returnValue = 0;

        if (DynamicContentDivider == null)
        {
            return returnValue;
        }

        var divideCount = DynamicContentDivider.childCount;
        var lastVertGrid = DynamicContentDivider.GetChild(divideCount - 1) as RectTransform;

        return returnValue;
    }

    /// <summary>
    /// One SellableUnit per card outside the battle deck (the spare cards the server sells); each
    /// can be picked until SellableUnitCardsAvailable runs out.
    /// </summary>
    private void PopulateSharedUnitCards()
    {
        SellableUnitCardsAvailable = 0;
        foreach (PlayerCard card in PlayerUnitsManager._playerunits)
        {
            if (card.BattleDeckPosition != -1)
                continue;
            Instantiate(SellableUnitPrefab, UnitCardsGrid.transform).GetComponent<SellableUnit>().ShowUnit(card.Id, this);
            SellableUnitCardsAvailable++;
        }
    }

    /// <summary>
    /// Same pattern as PopulateSharedUnitCards but for commands; it reuses SellableUnitPrefab, and
    /// ShowCommand marks each instance as a command card.
    /// </summary>
    private void PopulateSharedCommandCards()
    {
        SellableCommandCardsAvailable = 0;
        foreach (PlayerCommand command in PlayerCommandsManager._playercommands)
        {
            if (command.BattleDeckPosition != -1)
                continue;
            Instantiate(SellableUnitPrefab, CommandCardsGrid.transform).GetComponent<SellableUnit>().ShowCommand(command.Id, this);
            SellableCommandCardsAvailable++;
        }
    }

    public void BackToTop()
    {
        if (Content)
        {
            Content.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Shows the to-top button once the content has scrolled more than 250 units up; BackToTop
    /// zeroes the position, so the button hides on the next frame.
    /// </summary>
    private void Update()
    {
        if (Content && ToTopButton)
        {
            ToTopButton.SetActive(Content.localPosition.y > 250.0f);
        }
    }

    /// <summary>
    /// Skipped while the menu is inactive, since OnEnable refreshes when it opens. The scroll
    /// position resets even when an open IAP dialog then stops the rebuild; in that case picks and
    /// counters stay as they were.
    /// </summary>
    public void RefreshSellMode()
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (Content)
        {
            Content.localPosition = Vector3.zero;
        }

        if (GUIManager.instance != null && GUIManager.instance.IAPDialog != null &&
            GUIManager.instance.IAPDialog.activeInHierarchy)
        {
            return;
        }

        HasRefreshed = false;

        ClearCards();
        PopulateSharedUnitCards();
        PopulateSharedCommandCards();

        HasRefreshed = true;

        // New SellableUnits start unselected, so the picked ids and the Amount label are reset to
        // match.
        Amount.text = "0";
        UnitIds.Clear();
        CommandIds.Clear();
    }

    private void ClearCards()
    {
        ClearSharedCards();
        _ownedUnitCardTypes.Clear();
        _ownedCommandCardTypes.Clear();
        _unownedUnitCardTypes.Clear();
        _unownedCommandCardTypes.Clear();
    }

    private void ClearSharedCards()
    {
        // The true argument includes inactive cards. Destroy takes effect at the end of the frame,
        // but the list is gathered before the Populate calls, so only the old cards are collected.
        foreach (SellableUnit card in Content.GetComponentsInChildren<SellableUnit>(true))
            Destroy(card.gameObject);
    }

    /// <summary>
    /// Takes a Vector2 it does not read. Clamps the content between the top position from Awake and
    /// the bottom limit; any y below zero snaps back to the top.
    /// </summary>
    public void RestrictContentPosition(Vector2 changedPosition)
    {
        if (!_firstScroll)
        {
            _firstScroll = true;
            UpdateAllowedBottomPosition();
        }

        var pos = MenuScrollRect.content.anchoredPosition;

        if (pos.y < 0)
        {
            MenuScrollRect.content.anchoredPosition = _allowedContentTopAnchoredPosition;
        }

        if (MenuScrollRect.content.anchoredPosition.y > _allowedContentBottomAnchoredPosition.y)
        {
            MenuScrollRect.content.anchoredPosition = _allowedContentBottomAnchoredPosition;

        }
    }

    /// <summary>
    /// Sets the content height to MenuContentHeight and places the bottom limit at half + (half -
    /// screen) + _bottomOffset, which is content height minus screen height plus the offset.
    /// Example: content 3000 and screen 1920 give 1500 - 420 + 304 = 1384. Content already past the
    /// new limit is pulled back to it.
    /// </summary>
    public void UpdateAllowedBottomPosition()
    {
        MenuScrollRect.content.sizeDelta =
            new Vector2(MenuScrollRect.content.sizeDelta.x, MenuContentHeight);

        float halfHeight = MenuScrollRect.content.sizeDelta.y / 2;
        var screenHeight = GetScreenHeight();
        var distToBottom = halfHeight - screenHeight;
        var actualDist = halfHeight + distToBottom + this._bottomOffset;
        _allowedContentBottomAnchoredPosition =
            new Vector2(_allowedContentBottomAnchoredPosition.x, actualDist);
        if (MenuScrollRect.content.anchoredPosition.y > _allowedContentBottomAnchoredPosition.y)
        {
            MenuScrollRect.content.anchoredPosition = _allowedContentBottomAnchoredPosition;
        }
    }

    public void OnBackgroundTap()
    {
    }

    /// <summary>
    /// Counts spare cards the same way the Populate methods pick them, BattleDeckPosition -1, over
    /// units and commands together, and formats the total into the localized label.
    /// </summary>
    private void SetCollectionRecordLabel()
    {
        if (SpareCards == null)
        {
            return;
        }

        int amountSpareCards = 0;

        for (int i = 0; i < PlayerUnitsManager._playerunits.Count; i++)
        {
            if (PlayerUnitsManager._playerunits[i].BattleDeckPosition == -1)
            {
                amountSpareCards++;
            }
        }
        for (int i = 0; i < PlayerCommandsManager._playercommands.Count; i++)
        {
            if (PlayerCommandsManager._playercommands[i].BattleDeckPosition == -1)
            {
                amountSpareCards++;
            }
        }
        SpareCards.text = String.Format(ScriptLocalization.Get("MoW/SPARE_CARDS"), amountSpareCards);
    }

    /// <summary>
    /// Searches this menu's siblings under the same parent and returns the first one with a
    /// BottomMenuPanel, or null when there is no parent or no match.
    /// </summary>
    private GameObject TryFindGlobalBottomMenuBar()
    {
        var parent = transform.parent;
        if (parent == null)
        {
            return null;
        }

        foreach (Transform Panel in parent)
        {
            var bmb = Panel.GetComponent<BottomMenuPanel>();
            if (bmb != null)
            {
                return Panel.gameObject;
            }
        }
        return null;
    }

    /// <summary>
    /// Same sibling search as TryFindGlobalBottomMenuBar, but looking for a TopMenu.
    /// </summary>
    private GameObject TryFindGlobalTopMenuBar()
    {
        var parent = transform.parent;
        if (parent == null)
        {
            return null;
        }

        foreach (Transform Panel in parent)
        {
            var bmb = Panel.GetComponent<TopMenu>();
            if (bmb != null)
            {
                return Panel.gameObject;
            }
        }
        return null;
    }

    private Canvas TryFindParentCanvas()
    {
        var canvasRenderer = GetComponentInParent<Canvas>();
        return canvasRenderer == null ? null : canvasRenderer;
    }

    /// <summary>
    /// Runs from Start. ParentCanvas is replaced by the nearest Canvas up the hierarchy, which
    /// GetScreenHeight then uses.
    /// </summary>
    private void InitializeMenu()
    {
        GlobalBottomMenuBar = TryFindGlobalBottomMenuBar();
        GlobalTopMenuBar = TryFindGlobalTopMenuBar();
        ParentCanvas = TryFindParentCanvas();
        RefreshSellMode();

        // These refresh events are subscribed here and removed in OnDestroy.
        PlayerUnitsManager.RefreshNewUnitsIndicator += RefreshSellMode;
        PlayerCommandsManager.RefreshNewCommandsIndicator += RefreshSellMode;
        _isInitailized = true;

        Amount.text = "0";
    }

    public void CloseWindow()
    {
        GUIManager.instance.ChangeTo(GUIManager.Panel.ArmyPanel);
        ConfirmPanelActivate(false);
    }

    /// <summary>
    /// Does nothing unless at least one card is picked. It clears both running flags, and
    /// CheckForMultiSell sets them again when the sale starts.
    /// </summary>
    public void ConfirmFirst()
    {
        if (UnitIds.Count == 0 && CommandIds.Count == 0)
        {
            return;
        }

        _unitSellRunning = false;
        _commandSellRunning = false;
        ConfirmPanelActivate(true);
    }

    /// <summary>
    /// The loading indicator is set opposite to the panel: shown when the panel closes and hidden
    /// while it is open.
    /// </summary>
    public void ConfirmPanelActivate(bool active)
    {
        if (ConfirmPanel)
        {
            ConfirmPanel.SetActive(active);
        }

        if (ConfirmLayer != null)
        {
            ConfirmLayer.SetActive(active);
        }

        if (LoadingIndicator != null)
        {
            LoadingIndicator.SetActive(!active);
        }
    }

    /// <summary>
    /// Both flags start true, and each is cleared when its list is empty or its request finishes,
    /// so WaitForSell waits only for requests actually sent. With nothing picked, the method
    /// returns before any request or the wait coroutine starts.
    /// </summary>
    public void CheckForMultiSell()
    {
        _unitSellRunning = true;
        _commandSellRunning = true;

        if (ConfirmLayer != null)
            ConfirmLayer.SetActive(false);
        if (LoadingIndicator != null)
            LoadingIndicator.SetActive(true);

        if (UnitIds.Count == 0 && CommandIds.Count == 0)
        {
            return;
        }

        if (UnitIds.Count == 0)
        {
            _unitSellRunning = false;
        }

        if (CommandIds.Count == 0)
        {
            _commandSellRunning = false;
        }

        // Rewards from the previous sale are dropped before the callbacks record new ones.
        _rewards.Clear();

        if (UnitIds.Count > 0)
        {
            // Ids are sent as one comma-joined string such as "a,b,c"; the callback splits it
            // again to count the sold cards.
            var unitIds = string.Join(",", UnitIds.ToArray());
            SellUnits(unitIds);
        }

        if (CommandIds.Count > 0)
        {
            var commandIds = string.Join(",", CommandIds.ToArray());
            SellCommands(commandIds);
        }

        StartCoroutine(WaitForSell());
    }

    /// <summary>
    /// Polls once per frame until both callbacks have cleared their flags. It then fills the reward
    /// panel with each material's recorded amount, using 0 when a type is absent, and hides the
    /// menu, so the next OnEnable rebuilds the grids.
    /// </summary>
    IEnumerator WaitForSell()
    {
        while (_commandSellRunning || _unitSellRunning)
        {
            yield return null;
        }

        if (DuplicateRewardPanel != null)
        {
            int infAmount = 0;
            if (_rewards.ContainsKey(CharacterManager.UpgradeMaterial.INFRANTRY))
                infAmount = _rewards[CharacterManager.UpgradeMaterial.INFRANTRY];
            int cmdAmount = 0;
            if (_rewards.ContainsKey(CharacterManager.UpgradeMaterial.COMMAND))
                cmdAmount = _rewards[CharacterManager.UpgradeMaterial.COMMAND];
            int vhcAmount = 0;
            if (_rewards.ContainsKey(CharacterManager.UpgradeMaterial.VEHICLE))
                vhcAmount = _rewards[CharacterManager.UpgradeMaterial.VEHICLE];

            DuplicateRewardPanel.SetLabels(infAmount, cmdAmount, vhcAmount);
        }
        _unitsSold = _commandsSold = 0;
        gameObject.SetActive(false);
    }

    private bool _unitSellRunning;
    private bool _commandSellRunning;
    private int _unitsSold;
    private int _commandsSold;
    public DuplicateEarnings DuplicateRewardPanel;
    /// <summary>
    /// Material amounts from this sale's replies, keyed by type; if a later reply reports a type
    /// that is already stored, the first amount is kept.
    /// </summary>
    private Dictionary<CharacterManager.UpgradeMaterial, int> _rewards = new Dictionary<CharacterManager.UpgradeMaterial, int>();

    /// <summary>
    /// Without a NetworkRequestManager the flag is cleared at once, so WaitForSell does not wait on
    /// a request that was never sent. A null reply also just clears the flag; otherwise the unit
    /// list is reloaded from the "squad" field.
    /// </summary>
    void SellUnits(string ids)
    {
        if (NetworkRequestManager.Instance == null)
        {
            _unitSellRunning = false;
            return;
        }
        PlayerUnitsModuleRequests.DestroyPlayerUnits(NetworkRequestManager.Instance, ids, (reply) =>
        {
            var jsonData = new JSONObject(reply, -2, false, false);
            if (jsonData.IsNull)
            {
                _unitSellRunning = false;
                return;
            }

            PlayerUnitsManager.LoadPlayerUnitsFromJSON(jsonData.GetField("squad"));
            Debug.LogError(reply, 0);
            // Reads up to two material types from the first two keys of "materials", adds each to
            // the profile and records it in _rewards. The second is skipped while it stays NONE,
            // for example when there is only one key.
            if (jsonData.HasField("materials"))
            {
                var rewards = jsonData.GetField("materials");
                var reward0 = CharacterManager.UpgradeMaterial.NONE;
                ToolKit.TryParseEnum(ref reward0, rewards.keys[0]);

                var reward1 = CharacterManager.UpgradeMaterial.NONE;
                if (rewards.keys.Count > 1)
                    ToolKit.TryParseEnum(ref reward1, rewards.keys[1]);

                ProfileManager.Instance.AddUpgradeMaterial(reward0, rewards.GetInt(reward0.ToString(), 0));
                if (reward1 != CharacterManager.UpgradeMaterial.NONE)
                {
                    ProfileManager.Instance.AddUpgradeMaterial(reward1, rewards.GetInt(reward1.ToString(), 0));
                    if (!_rewards.ContainsKey(reward1))
                        _rewards.Add(reward1, rewards.GetInt(reward1.ToString(), 0));
                }

                if (!_rewards.ContainsKey(reward0))
                    _rewards.Add(reward0, rewards.GetInt(reward0.ToString(), 0));

                _unitSellRunning = false;
                var unitIds = ids.Split(new[] {','});
                // Example: ids "a,b,c" give _unitsSold 3; WaitForSell resets it to 0.
                _unitsSold = unitIds.Length;
            }
            else
            {
                _unitSellRunning = false;
            }
        });
    }

    /// <summary>
    /// Mirrors SellUnits for commands: it reloads the list from "commands" and reads only the first
    /// material key.
    /// </summary>
    void SellCommands(string ids)
    {
        if (NetworkRequestManager.Instance == null)
        {
            _commandSellRunning = false;
            return;
        }
        PlayerUnitsModuleRequests.DestroyPlayerCommands(NetworkRequestManager.Instance, ids, (reply) =>
        {

            var jsonData = new JSONObject(reply, -2, false, false);
            if (jsonData.IsNull)
            {
                _commandSellRunning = false;
                return;
            }

            PlayerCommandsManager.LoadPlayerCommandsFromJSON(jsonData.GetField("commands"));

            if (jsonData.HasField("materials"))
            {
                var rewards = jsonData.GetField("materials");
                var reward0 = CharacterManager.UpgradeMaterial.NONE;
                ToolKit.TryParseEnum(ref reward0, rewards.keys[0]);

                ProfileManager.Instance.AddUpgradeMaterial(reward0, rewards.GetInt(reward0.ToString(), 0));
                
                if (!_rewards.ContainsKey(reward0))
                    _rewards.Add(reward0, rewards.GetInt(reward0.ToString(), 0));

                _commandSellRunning = false;
                var commandIds = ids.Split(new[] {','});
                _commandsSold = commandIds.Length;
            }
            else
            {
                _commandSellRunning = false;
            }
        });
    }
}
