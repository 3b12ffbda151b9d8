public partial class CardSelection : UnityEngine.MonoBehaviour {
    /// <summary>
    /// Grid whose direct children are the unit card slots. EnableUnitCards activates each child and
    /// records it in _cardSlots.
    /// </summary>
    public UnityEngine.UI.GridLayoutGroup UnitCardGrid;
    public UnityEngine.UI.GridLayoutGroup CommandCardGrid;
    /// <summary>
    /// Unit slots in the grid's child order. A button's SlotIndex is its position in this list.
    /// </summary>
    private System.Collections.Generic.List<UnityEngine.Transform> _cardSlots = new System.Collections.Generic.List<UnityEngine.Transform>();
    private System.Collections.Generic.List<UnityEngine.Transform> _commandSlots = new System.Collections.Generic.List<UnityEngine.Transform>();
    /// <summary>
    /// Maps each dealt unit button to the card it currently shows. SetButtonCard fills it, and
    /// ConsumeButtonCard reads and replaces entries, so a button must be mapped here before it can
    /// be consumed.
    /// </summary>
    private System.Collections.Generic.Dictionary<CardSelectionButton, Card> _buttonCards;
    /// <summary>
    /// Buttons appended by SetButtonCard, once per card dealt to them. ConsumeButtonCard and the
    /// drag handlers index this list by SlotIndex, so lookups rely on entries having been added in
    /// slot order.
    /// </summary>
    private System.Collections.Generic.List<CardSelectionButton> _buttons;
    /// <summary>
    /// Draw pile: cards that are not currently in the hand. GetRandomCardFromDeck picks from here,
    /// and discarded cards are appended back.
    /// </summary>
    private System.Collections.Generic.List<Card> _playerBattleDeck;
    private System.Collections.Generic.List<Card> _playerHand;
    public UnityEngine.GameObject CommandPointSection;

    /// <summary>
    /// Returns a random deck card without removing it, or null when the deck is empty. The caller
    /// moves it out of the deck through DiscardAndDrawCard.
    /// </summary>
    private Card GetRandomCardFromDeck() {
        if (_playerBattleDeck.Count == 0) {
            return null;
        }

        // The int overload of Random.Range excludes its upper bound, so the index falls in
        // 0..Count-1.
        int index = UnityEngine.Random.Range(0, _playerBattleDeck.Count);
        Card card = _playerBattleDeck[index];

        return card;
    }

    /// <summary>
    /// Swaps one hand card with one deck card and exchanges their BattleDeckPosition values, so the
    /// drawn card takes over the discarded card's slot. For example, discarding a card at position
    /// 2 for a drawn card at position 7 leaves the drawn card at 2 and the discarded one at 7. If
    /// either card is null, nothing changes.
    /// </summary>
    private void DiscardAndDrawCard(Card cardToDiscard, Card cardToDraw) {
        if (cardToDiscard == null || cardToDraw == null) {
            return;
        }

        _playerHand.Remove(cardToDiscard);
        _playerHand.Add(cardToDraw);

        _playerBattleDeck.Remove(cardToDraw);
        // The discarded card goes to the end of the deck, so it can be drawn again on a later
        // consume.
        _playerBattleDeck.Add(cardToDiscard);

        int temp = cardToDraw.BattleDeckPosition;
        cardToDraw.BattleDeckPosition = cardToDiscard.BattleDeckPosition;
        cardToDiscard.BattleDeckPosition = temp;
    }

    /// <summary>
    /// Moves a card from the deck into the hand and overwrites its BattleDeckPosition with the
    /// given index.
    /// </summary>
    private void AddCardToHand(Card cardToAdd, int handIndex) {
        _playerBattleDeck.Remove(cardToAdd);
        _playerHand.Add(cardToAdd);

        cardToAdd.BattleDeckPosition = handIndex;
    }

    /// <summary>
    /// Runs on every enable and picks one setup path. Both paths rebuild the slot lists and all
    /// card collections from scratch.
    /// </summary>
    private void OnEnable() {
        if (TutorialManager.Instance.IsInFTUETutorial()) {
            EnableTutorialMatchCardSelection();
        }
        else {
            EnableNormalMatchCardSelection();
        }
    }

    /// <summary>
    /// Activates every child of the unit grid and collects them in child order. With no grid
    /// assigned it returns early and keeps the previous slot list.
    /// </summary>
    private void EnableUnitCards() {
        if (UnitCardGrid == null) {
            return;
        }

        // A fresh list, so enabling the component again does not append duplicate slots.
        _cardSlots = new System.Collections.Generic.List<UnityEngine.Transform>();

        int count = UnitCardGrid.transform.childCount;
        for (int i = 0; i < count; i++) {
            UnityEngine.Transform child = UnitCardGrid.transform.GetChild(i);
            if (child == null) {
                continue;
            }

            ToolKit.SetActive(child.gameObject, true);
            _cardSlots.Add(child);
        }
        _cardSlots.TrimExcess();
    }

    /// <summary>
    /// Same as EnableUnitCards, for the command grid and _commandSlots.
    /// </summary>
    private void EnableCommandCards() {
        if (CommandCardGrid == null) {
            return;
        }

        _commandSlots = new System.Collections.Generic.List<UnityEngine.Transform>();

        int count = CommandCardGrid.transform.childCount;
        for (int i = 0; i < count; i++) {
            UnityEngine.Transform child = CommandCardGrid.transform.GetChild(i);
            if (child == null) {
                continue;
            }

            ToolKit.SetActive(child.gameObject, true);
            _commandSlots.Add(child);
        }
        _commandSlots.TrimExcess();
    }

    /// <summary>
    /// Resets the button map, button list, deck and hand. It then fills the deck with one Card for
    /// each player unit whose BattleDeckPosition is not -1. It must run before SetButtonCard, which
    /// writes into all four collections.
    /// </summary>
    private void SetClientBattleDeck() {
        _buttonCards = new System.Collections.Generic.Dictionary<CardSelectionButton, Card>();
        _buttons = new System.Collections.Generic.List<CardSelectionButton>();
        _playerBattleDeck = new System.Collections.Generic.List<Card>();
        _playerHand = new System.Collections.Generic.List<Card>();

        System.Collections.Generic.List<PlayerUnitsModule.PlayerCard> units = PlayerUnitsModule.PlayerUnitsManager._playerunits;

        for (int i = 0; i < units.Count; i++) {
            if (units[i].BattleDeckPosition != -1) {
                _playerBattleDeck.Add(new Card(units[i]));
            }
        }
    }

    /// <summary>
    /// Tutorial setup: deals cards like the normal path but never randomizes the hand, and leaves
    /// the command grid hidden at the end.
    /// </summary>
    private void EnableTutorialMatchCardSelection() {
        EnableUnitCards();
        EnableCommandCards();

        SetClientBattleDeck();

        // With no unit slots, it returns before the command slots are initialized, so they stay
        // active but unset.
        if (_cardSlots.Count == 0) {
            return;
        }

        // Provide all Unit slots with a card
        int count = _cardSlots.Count;
        for (int i = 0; i < count; i++) {
            CardSelectionButton button = _cardSlots[i].GetComponent<CardSelectionButton>();

            if (button != null) {
                button.SlotIndex = i;
                SetButtonCard(button, i);
            }
        }

        System.Collections.Generic.List<PlayerCommandsModule.PlayerCommand> commands = PlayerCommandsModule.PlayerCommandsManager.PlayerBattleDeckCommands;
        for (int i = 0; i < _commandSlots.Count; i++) {
            // More buttons than commands in battle deck
            if (i >= commands.Count) {
                UnityEngine.Transform button = _commandSlots[i];
                ToolKit.SetActive(button.gameObject, false);
            }
            else {
                CardSelectionButton button = _commandSlots[i].GetComponent<CardSelectionButton>();
                if (button != null) {
                    button.Initialize(commands[i]);
                }
            }
        }

        // The command grid starts hidden here. ShowCommandSelection(true) and ShowAllCommands can
        // reveal it later.
        ShowCommandSelection(false);
    }

    /// <summary>
    /// Re-shows the command slots that have a matching battle-deck command without initializing
    /// them again. Slots past the command count are hidden.
    /// </summary>
    internal void ShowAllCommands() {
        System.Collections.Generic.List<PlayerCommandsModule.PlayerCommand> commands = PlayerCommandsModule.PlayerCommandsManager.PlayerBattleDeckCommands;
        for (int i = 0; i < _commandSlots.Count; i++) {
            // More buttons than commands in battle deck
            if (i >= commands.Count) {
                ToolKit.SetActive(_commandSlots[i].gameObject, false);
            }
            else {
                // activeInHierarchy is false while any parent, such as the command grid, is
                // inactive. In that case SetActive(true) is called even if the slot itself is
                // already active.
                if (!_commandSlots[i].gameObject.activeInHierarchy) {
                    _commandSlots[i].gameObject.SetActive(true);
                }
            }
        }
    }

    public void ShowCommandSelection(bool visible) {
        ToolKit.SetActive(CommandCardGrid, visible);
    }

    internal void ShowCommandPointSection(bool visible) {
        ToolKit.SetActive(CommandPointSection, visible);
    }

    /// <summary>
    /// Turns the Animator on the command point section on or off. Nothing happens if the section or
    /// its Animator is missing.
    /// </summary>
    internal void EnableCommandPointSectionAnimation(bool enable) {
        if (CommandPointSection == null)
		{
			return;
		}

        UnityEngine.Animator animator = CommandPointSection.GetComponent<UnityEngine.Animator>();

        if (animator == null)
		{
			return;
		}

        animator.enabled = enable;
    }

    /// <summary>
    /// Normal setup order: show the command grid, collect the slots, build the deck, deal one card
    /// per slot by position, optionally reshuffle the hand, then initialize the command slots.
    /// </summary>
    private void EnableNormalMatchCardSelection() {
        ShowCommandSelection(true);
        EnableUnitCards();
        EnableCommandCards();

        SetClientBattleDeck();

        if (_cardSlots.Count == 0) {
            return;
        }

        int count = _cardSlots.Count;
        for (int i = 0; i < count; i++) {
            CardSelectionButton button = _cardSlots[i].GetComponent<CardSelectionButton>();

            if (button != null) {
                button.SlotIndex = i;
                SetButtonCard(button, i);
            }
        }

        // Outside the match tutorial, each dealt card is immediately swapped for a random deck
        // card, so the starting hand does not follow deck positions.
        if (MatchManager.instance != null && !MatchManager.instance.TutorialIsActive) {
            // Randomize current hand
            RandomizeCurrentHand();
        }

        System.Collections.Generic.List<PlayerCommandsModule.PlayerCommand> commands = PlayerCommandsModule.PlayerCommandsManager.PlayerBattleDeckCommands;
        for (int i = 0; i < _commandSlots.Count; i++) {
            // More buttons than commands in battle deck
            if (i >= commands.Count) {
                UnityEngine.Transform button = _commandSlots[i];
                ToolKit.SetActive(button.gameObject, false);
            }
            else {
                CardSelectionButton button = _commandSlots[i].GetComponent<CardSelectionButton>();
                if (button != null)
				{
					button.Initialize(commands[i]);
				}
            }
        }
    }

    /// <summary>
    /// Returns the first active unit slot whose button's TypeUnit matches. The result is null if
    /// there are no slots, no match, or the slot is not a RectTransform.
    /// </summary>
    internal UnityEngine.RectTransform GetUnitButtonTransform(CharacterModule.CharacterManager.SquadTypes squadType) {
        if (_cardSlots == null) {
            return null;
        }

        for (int i = 0; i < _cardSlots.Count; i++) {
            UnityEngine.Transform child = _cardSlots[i];
            if (child == null) {
                continue;
            }

            CardSelectionButton button = child.GetComponent<CardSelectionButton>();
            if (button == null || !button.gameObject.activeInHierarchy) {
                continue;
            }

            if (button.TypeUnit == squadType) {
                return child as UnityEngine.RectTransform;
            }
        }

        return null;
    }

    /// <summary>
    /// Command counterpart of GetUnitButtonTransform, matching on TypeCommand.
    /// </summary>
    internal UnityEngine.RectTransform GetCommandButtonTransform(CommandModule.CommandManager.CommandTypes commandType) {
        if (_commandSlots == null) {
            return null;
        }

        for (int i = 0; i < _commandSlots.Count; i++) {
            UnityEngine.Transform child = _commandSlots[i];
            if (child == null) {
                continue;
            }

            CardSelectionButton button = child.GetComponent<CardSelectionButton>();
            if (button == null || !button.gameObject.activeInHierarchy) {
                continue;
            }

            if (button.TypeCommand == commandType) {
                return child as UnityEngine.RectTransform;
            }
        }

        return null;
    }

    /// <summary>
    /// Consumes every slot's button once. Each slot's card goes back to the deck in exchange for a
    /// random card, which works only while the deck still has cards.
    /// </summary>
    private void RandomizeCurrentHand() {
        for (int i = 0; i < _cardSlots.Count; i++) {
            CardSelectionButton button = _cardSlots[i].GetComponent<CardSelectionButton>();

            if (button != null) {
                ConsumeButtonCard(button);
            }
        }
    }

    /// <summary>
    /// Deals to a button every deck card whose BattleDeckPosition equals buttonIndex. The scan runs
    /// from the end because AddCardToHand removes the matched card from _playerBattleDeck during
    /// the loop, and going backwards keeps the unvisited lower indices valid. If no card matches,
    /// the button is left untouched.
    /// </summary>
    private void SetButtonCard(CardSelectionButton button, int buttonIndex) {
        for (int i = _playerBattleDeck.Count - 1; i >= 0; i--) {
            if (_playerBattleDeck[i].BattleDeckPosition != buttonIndex) {
                continue;
            }

            Card card = _playerBattleDeck[i];
            if (card == null)
            {
                button.gameObject.SetActive(false);
            }
            else if (card.PlayerUnit != null) {
                // If we don't already have a mapping for this button, register it in the dictonary
                if (!_buttonCards.ContainsKey(button)) {
                    _buttonCards.Add(button, card);
                }

                _buttons.Add(button);

                button.Initialize(card.PlayerUnit);
                AddCardToHand(card, i);
            }
            else {
                // A card without a PlayerUnit hides the button instead of dealing it.
                button.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Returns the first player unit whose BattleDeckPosition equals slot, or null.
    /// </summary>
    private PlayerUnitsModule.PlayerCard GetPlayerUnitInSlot(int slot) {
        System.Collections.Generic.List<PlayerUnitsModule.PlayerCard> units = PlayerUnitsModule.PlayerUnitsManager._playerunits;

        for (int i = 0; i < units.Count; i++) {
            if (units[i].BattleDeckPosition == slot) {
                return units[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Handles the release of a dragged unit or command card. It checks the inputs and match state,
    /// then returns the card to the hand if the drop is below the threshold. A release over the
    /// card itself does nothing. Otherwise it spawns a unit (then refills the slot) or a command,
    /// and finally starts the timeout on matching unit buttons.
    /// </summary>
    public void OnDragEnd(
        UnityEngine.EventSystems.PointerEventData data,
        CardSelectionButton draggedButton,
        UnityEngine.Vector2 offset) {

        if (data == null) {
            return;
        }

        if (draggedButton == null) {
            return;
        }

        if (!MatchManager.instance || !MatchManager.instance.matchStarted) {
            return;
        }

        // PointerEventData positions are screen pixels with the origin at the bottom, so any
        // release lower than this height counts as a drop back onto the card area.
        float uiPositionThreshold = GameConfig.GetConfigValue("ui_position_threshold", 325f); //325 as the fallback in case something goes wrong

        // User did not declare a spawn location, return card to hand
        if (data.position.y < uiPositionThreshold) {
            // For slot index 4 the dragged button itself is unhidden. For any other index, the
            // _buttons entry at that index is unhidden.
            if (draggedButton.SlotIndex != 4) {
                _buttons[draggedButton.SlotIndex].UnHideBottom();
            } else {
                draggedButton.UnHideBottom();
            }
            return;
        }

        //Check if the spawn location is not the button itself
        foreach (UnityEngine.GameObject item in data.hovered) {
            if (item.GetInstanceID() == draggedButton.gameObject.GetInstanceID()) {
                //Do Nothing
                return;
            }
        }

        // The unit branch needs a card and no command, and the command branch the reverse. A
        // button with both or neither set spawns nothing.
        if (draggedButton && draggedButton._card != null && draggedButton._command == null) {
            if (SpawnUnit(draggedButton._card, data.position, UnityEngine.Networking.NetworkInstanceId.Invalid)) {
                // The slot is refilled only while the deck still has cards. The spawn happens
                // either way.
                if (_playerBattleDeck.Count > 0) {
                    ConsumeButtonCard(draggedButton);
                }
            }
        } else if (draggedButton && draggedButton._command != null && draggedButton._card == null) {
            // COMMAND_COLLEEN is placed at the raw pointer position. Every other command adds the
            // drag offset first.
            if (draggedButton._command.Type == CommandModule.CommandManager.CommandTypes.COMMAND_COLLEEN) {
                SpawnCommand(draggedButton._command, data.position);
            }
            else {
                SpawnCommand(draggedButton._command, data.position + offset);
            }
        }

        // Show toast logic
        foreach (UnityEngine.Transform slot in UnitCardGrid.transform) {
            if (slot == null) {
                continue;
            }

            CardSelectionButton button = slot.gameObject.GetComponentInChildren<CardSelectionButton>();
            if (button == null || draggedButton == null) {
                continue;
            }

            if (button.TypeUnit == CharacterModule.CharacterManager.SquadTypes.NONE) {
                continue;
            }

            if (button.TypeUnit != draggedButton.TypeUnit) {
                continue;
            }

            button.ActivateTimeout();
        }
    }

    /// <summary>
    /// Unit-only drag end. It does the same threshold and self-drop checks as OnDragEnd, then looks
    /// for an allied character to link the new squad to before spawning.
    /// </summary>
    public void OnUnitDragEnd(UnityEngine.EventSystems.PointerEventData data, CardSelectionButton draggedButton) {
        if (data == null) {
            return;
        }

        if (draggedButton == null) {
            return;
        }

        if (!MatchManager.instance || !MatchManager.instance.matchStarted) {
            return;
        }

        if (Squad.playerInstance == null) {
            return;
        }

        var releasePos = data.position;
        float uiPositionThreshold = GameConfig.GetConfigValue("ui_position_threshold", 325f); //325 as the fallback in case something goes wrong

        // User did not declare a spawn location, return card to hand
        if (releasePos.y < uiPositionThreshold) {
            if (draggedButton.SlotIndex != 4) {
                _buttons[draggedButton.SlotIndex].UnHideBottom();
            } else {
                draggedButton.UnHideBottom();
            }
            return;
        }

        //Check if the spawn location is not the button itself
        foreach (UnityEngine.GameObject item in data.hovered) {
            if (item == null) {
                continue;
            }

            if (item.GetInstanceID() == draggedButton.gameObject.GetInstanceID()) {
                return;
            }
        }


        // This world point, snapped to the navmesh, is used only to choose the link parent.
        // SpawnUnit still receives the raw screen position.
        UnityEngine.Vector3 spawnPos = ScreenToWorldPlane(releasePos);

        UnityEngine.Networking.NetworkInstanceId parentId = UnityEngine.Networking.NetworkInstanceId.Invalid;


        UnityEngine.AI.NavMeshHit navMeshHit;
        // If no navmesh point lies within 50 units, the unsnapped projected point is kept.
        if (UnityEngine.AI.NavMesh.SamplePosition(spawnPos, out navMeshHit, 50, UnityEngine.AI.NavMesh.AllAreas)) {
            spawnPos = navMeshHit.position;
        }

        int team = Squad.playerInstance.team;
        float linkRadius = 20;
        // Each living same-team character whose level stats allow link parenting and whose squad
        // is not yet linked gets highlighted. Any such character within 20 units (2D distance)
        // becomes the parent, and later matches overwrite earlier ones, so the last qualifying
        // character in allInstances wins.
        for (int i = 0; i < Character.allInstances.Count; ++i) {
            // Without a Loader the loop stops and the parent stays Invalid.
            if (Loader.instance == null) {
                break;
            }

            Character character = Character.allInstances[i];

            if (!character || character.team != team || !character.isAlive) {
                continue;
            }

            if (character.CharacterLevelStat == null || !character.CharacterLevelStat.LinkParent) {
                continue;
            }

            if (character.squad == null || character.squad.HasSquadLinked) {
                continue;
            }

            character.SetHighlight(Loader.instance.characterHighlightColorLink);

            float characterDist = ToolKit.Distance2D(spawnPos, character.cachedTransform.position);

            if (characterDist <= linkRadius) {
                parentId = character.netId;
            }
        }


        if (SpawnUnit(draggedButton._card, data.position, parentId)) {
            if (_playerBattleDeck.Count > 0) {
                ConsumeButtonCard(draggedButton);
            }
        }

        // Show toast logic
        foreach (UnityEngine.Transform slot in UnitCardGrid.transform) {
            if (slot == null) {
                continue;
            }

            CardSelectionButton button = slot.gameObject.GetComponentInChildren<CardSelectionButton>();
            if (button == null)
			{
				continue;
			}

            if (button.TypeUnit == CharacterModule.CharacterManager.SquadTypes.NONE)
			{
				continue;
			}

            if (button.TypeUnit != draggedButton.TypeUnit) {
                continue;
            }

            button.ActivateTimeout();
        }
    }

    /// <summary>
    /// Replaces the card in the button at _buttons[SlotIndex], not necessarily the button passed
    /// in, with a random deck card. An out-of-range SlotIndex only logs. With an empty deck,
    /// newCard is null: the swap is skipped and the mapping and button stay as they were.
    /// </summary>
    private void ConsumeButtonCard(CardSelectionButton cardButton) {
        if (cardButton.SlotIndex < 0 || cardButton.SlotIndex >= _buttons.Count) {
            Debug.LogError("SlotIndex out of bounds" + cardButton.SlotIndex);
            return;
        }

        // The new card is picked before the consumed card returns to the deck in
        // DiscardAndDrawCard.
        Card newCard = GetRandomCardFromDeck();

        CardSelectionButton buttonToBeConsumed = _buttons[cardButton.SlotIndex];
        // The dictionary indexer throws KeyNotFoundException if SetButtonCard never mapped this
        // button.
        Card cardToBeConsumed = _buttonCards[buttonToBeConsumed];

        DiscardAndDrawCard(cardToBeConsumed, newCard);

        // Add newCard to dictionary or change the button's card if for some reason newCard isn't already in the dictionary
        if (newCard != null) {
            _buttonCards[buttonToBeConsumed] = newCard;
        }

        if (newCard != null && newCard.PlayerUnit != null) {
            buttonToBeConsumed.ReInitialize(newCard.PlayerUnit);
        }
    }

    /// <summary>
    /// Returns false and spawns nothing while there is no MatchManager, a result sequence is
    /// running, or there is no player squad. Otherwise it returns true as soon as the spawn is
    /// requested, without checking what the squad does with it.
    /// </summary>
    private bool SpawnUnit(PlayerUnitsModule.PlayerCard card, UnityEngine.Vector2 pos, UnityEngine.Networking.NetworkInstanceId parentId) {
        if (MatchManager.instance == null || MatchManager.instance.resultSequence) {
            UnityEngine.Debug.LogWarning("MatchManager in invalid state while trying to spawn unit.");
            return false;
        }

        if (Squad.playerInstance == null) {
            UnityEngine.Debug.LogWarning("Squad is in invalid state while trying to spawn unit.");
            return false;
        }

        UnityEngine.Vector3 screenWorldPos = ScreenToWorldPlane(pos);
        UnityEngine.Vector3 spawnPos = screenWorldPos;
        UnityEngine.Vector3 swipeDir = new UnityEngine.Vector3(0, 0, 0);

        // Only the z of the drop point survives. FindNearestSpawnPos fixes x by team and y at 0,
        // and the raw projected point is passed as swipeDir.
        spawnPos = FindNearestSpawnPos(screenWorldPos, Squad.playerInstance.team);
        swipeDir = screenWorldPos;

        // Request squad be created
        Squad.playerInstance.SpawnSquadAt(card, spawnPos, swipeDir, parentId);

        NGHaptics.Notification(NGHaptics.NotificationType.Success);

        AnalyticsEventSender.CardSpawned(true);

        return true;
    }

    /// <summary>
    /// Dig-in and rally go through GiveOrder at a navmesh-snapped point, and the haptic fires only
    /// if GiveOrder returns true. Every other command is handed to the squad at the projected
    /// point, and the haptic fires unconditionally.
    /// </summary>
    private void SpawnCommand(PlayerCommandsModule.PlayerCommand skill, UnityEngine.Vector2 pos) {
        if (skill == null) {
            return;
        }

        if (MatchManager.instance == null || MatchManager.instance.resultSequence) {
            return;
        }

        if (Squad.playerInstance == null) {
            return;
        }

        if (skill.Type == CommandModule.CommandManager.CommandTypes.COMMAND_DIG_IN
            || skill.Type == CommandModule.CommandManager.CommandTypes.COMMAND_RALLY) {
            UnityEngine.Vector3 spawnPos = ScreenToWorldPlane(pos);

            // Snap to the nearest navmesh point within the sample radius.
            UnityEngine.AI.NavMeshHit navMeshHit;
            if (UnityEngine.AI.NavMesh.SamplePosition(spawnPos, out navMeshHit, 50, UnityEngine.AI.NavMesh.AllAreas)) {
                spawnPos = navMeshHit.position;
            }

            if (GiveOrder(skill, spawnPos)) {
                NGHaptics.Notification(NGHaptics.NotificationType.Success);
            }
        }
        else {
            UnityEngine.Vector3 spawnPos = ScreenToWorldPlane(pos);

            Squad.playerInstance.SpawnCommandAt(skill, spawnPos);

            NGHaptics.Notification(NGHaptics.NotificationType.Success);
        }
    }

    /// <summary>
    /// Looks up the stats for the command's type and level and compares the team's command points
    /// with DeployCost, returning false if short. The points are only compared here, not spent.
    /// Rally is only pre-activated, dig-in activates only if pre-activation succeeds, and other
    /// orders activate directly.
    /// </summary>
    private bool GiveOrder(PlayerCommandsModule.PlayerCommand command, UnityEngine.Vector3 spawnPos) {
        if (MatchManager.instance == null || command == null) {
            return false;
        }

        CommandModule.CommandStat commandStats = CommandModule.CommandManager.GetCommandStats(command.Type, command.Level);

        if (commandStats == null || Squad.playerInstance == null) {
            return false;
        }

        int cost = commandStats.DeployCost;
        int team = Squad.playerInstance.team;

        if (MatchManager.instance.GetCommandPoints(team) < cost) {
            UnityEngine.Debug.LogWarning("Not enough command points to spawn " + command.Type + ", need " + cost + "!");
            return false;
        }

        // ORDER BEGINS

        Orders.OrderBase orderBase = Orders.OrderFactory.GetOrder(commandStats);

        if (orderBase == null) {
            return false;
        }

        if (command.Type == CommandModule.CommandManager.CommandTypes.COMMAND_RALLY) {
            orderBase.PreActivate(spawnPos);
        }
        else if (command.Type == CommandModule.CommandManager.CommandTypes.COMMAND_DIG_IN) {
            if (orderBase.PreActivate(spawnPos)) {
                orderBase.Activate(spawnPos);
            }
        }
        else {
            // ORDER PROCESSES [NO PRE_ACTIVATION] 
            orderBase.Activate(spawnPos);
        }

        // ORDER ENDS

        return true;
    }

    /// <summary>
    /// Clears the pre-activation state held by OrderFactory, which the rally and dig-in paths in
    /// GiveOrder set.
    /// </summary>
    private void OnDisable() {
        Orders.OrderFactory.ClearPreActivation();
    }

    /// <summary>
    /// Vector2 arguments convert implicitly with z = 0.
    /// </summary>
    internal static UnityEngine.Vector3 ScreenToWorldPlane(UnityEngine.Vector3 pos) {
        // Projects a screen position through the main camera onto the ground plane (y = 0)
        UnityEngine.Vector3 posOut = UnityEngine.Vector3.zero;
        UnityEngine.Plane plane = new UnityEngine.Plane(UnityEngine.Vector3.up, UnityEngine.Vector3.zero);

        UnityEngine.Ray ray = UnityEngine.RectTransformUtility.ScreenPointToRay(UnityEngine.Camera.main, pos);

        float enter;
        // Raycast fails when the ray is parallel to the plane or the plane is behind the camera.
        // The method then returns Vector3.zero.
        if (plane.Raycast(ray, out enter)) {
            posOut = ray.GetPoint(enter);
        }

        return posOut;
    }

    /// <summary>
    /// Ignores pos.x and pos.y and places the point on a fixed line per team: x = -45 for team 0
    /// and +45 for any other team, y = 0, with z kept from pos. For example, team 1 and pos (10, 3,
    /// 30) give (45, 0, 30). It returns Vector3.zero while there is no MatchManager.
    /// </summary>
    internal static UnityEngine.Vector3 FindNearestSpawnPos(UnityEngine.Vector3 pos, int teamIndex, bool limit = true) {
        if (MatchManager.instance == null) {
            return UnityEngine.Vector3.zero;
        }

        int team = teamIndex;

        float sign = (team != 0 ? -1f : 1f);

        float xLimit = -45f;

        float y = 0f;
        float z = pos.z;

        float x = xLimit * sign;

        return new UnityEngine.Vector3(x, y, z);
    }
}
