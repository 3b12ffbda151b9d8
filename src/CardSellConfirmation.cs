/*
 * Drives a sell-confirmation dialog for one unit card or command card. SetSellInformation stores
 * the target. ConfirmClicked then runs StartSellProcess, which swaps the confirm layer for a
 * loading indicator, picks the lowest-level owned item of the same type and sends one destroy
 * request for it. The reply callback reloads the squad or command list from the JSON, credits the
 * returned upgrade material and clears isSellProcessRunning, which blocks further confirm clicks
 * while a request is pending. A stored command takes precedence over a stored card.
 */
using CharacterModule;
using PlayerCommandsModule;
using PlayerUnitsModule;
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Behaviour for CardSellConfirmation.
/// </summary>
public partial class CardSellConfirmation : MonoBehaviour
{
	public Button ConfirmationNoButton;
	public Button ConfirmationYesButton;

    public SellDuplicates DuplicateCalculation;
    public GameObject confirmLayer, loadingIndicator, MultipleDuplicates;

    private PlayerCard CurrentPlayerCard { get; set; }
    private PlayerCommand CurrentPlayerCommand { get; set; }

    /// <summary>
    /// Each time the dialog is enabled it returns to the confirm state. During the first-time
    /// tutorial, while it waits for the sell press, the No button is disabled so the player cannot
    /// back out.
    /// </summary>
    private void OnEnable()
    {
		isSellProcessRunning = false;
		if (confirmLayer != null)
		{
			confirmLayer.SetActive (true);
		}
		if (loadingIndicator != null)
		{
			loadingIndicator.SetActive (false);
		}

		if (TutorialManager.Instance != null && TutorialManager.Instance.IsInFTUETutorial() && TutorialManager.Instance.IsWaitingForSellButtonPress)
		{
			SetConfirmationNoButtonInteractibilityState (false);
		}
		else
		{
			SetConfirmationNoButtonInteractibilityState (true);
		}
    }

    /// <summary>
    /// Only the card and command are stored; maxDuplicates is not read here. Because
    /// StartSellProcess checks the command first, pass null for whichever one is not being sold.
    /// </summary>
    public void SetSellInformation(PlayerCard _card, PlayerCommand _cmd, int maxDuplicates)
    {
        CurrentPlayerCard = _card;
        CurrentPlayerCommand = _cmd;
    }

    public int DuplicatesAmount;

    private string _cardName = string.Empty;
    private int _cardRank;
    private bool useSlider = true;
    private Sprite cardIcon;

    /// <summary>
    /// The slider starts one below the duplicate count. For example, 5 duplicates gives Amount 5
    /// and HowManyToSell 4, and then the fill bar is recalculated.
    /// </summary>
    private void ActivateSlider()
    {

        if (MultipleDuplicates != null)
        {
            MultipleDuplicates.SetActive(true);
        }

        if (DuplicateCalculation != null)
        {
            DuplicateCalculation.Amount = DuplicatesAmount;
            DuplicateCalculation.HowManyToSell = DuplicatesAmount - 1;
            DuplicateCalculation.CalculateSellFillBar();
        }
    }

    private void DeactivateSlider()
    {
        if (MultipleDuplicates != null)
        {
            MultipleDuplicates.SetActive(false);
        }
    }

	/// <summary>
	/// Set when a sell starts. It is cleared by OnEnable or by a reply that contains a materials
	/// field. While it is true, ConfirmClicked and CancelClicked return immediately.
	/// </summary>
	private bool isSellProcessRunning = false;

	public void ConfirmClicked()
	{
		if (isSellProcessRunning)
			return;

		StartSellProcess ();
	}

	public void CancelClicked()
	{
		if (isSellProcessRunning)
			return;
	}

	internal void SetConfirmationNoButtonInteractibilityState(bool state)
	{
		if (ConfirmationNoButton != null && ConfirmationNoButton.interactable != state)
		{
			ConfirmationNoButton.interactable = state;
		}
	}

	/// <summary>
	/// Outside a tutorial the requested state is overridden, so the Yes button is made interactable
	/// whatever value was passed.
	/// </summary>
	internal void TutorialSetConfirmationYesButtonInteractibilityState(bool state)
	{
		if (TutorialManager.Instance == null || !TutorialManager.Instance.IsInTutorial())
		{
			state = true;
		}

		if (ConfirmationYesButton != null && ConfirmationYesButton.interactable != state)
		{
			ConfirmationYesButton.interactable = state;
		}
	}

    /// <summary>
    /// Starts the selling.
    /// </summary>
    public void StartSellProcess()
    {
		isSellProcessRunning = true;

		if (confirmLayer != null)
		{
			confirmLayer.SetActive (false);
		}
		if (loadingIndicator != null)
		{
			loadingIndicator.SetActive (true);
		}

        string unitIds = string.Empty;
        string commandIds = string.Empty;

        if (CurrentPlayerCommand != null)
        {
            int lowestLevel = 99;
            string allCommands = CurrentPlayerCommand.Id;

            // Walks every owned command of the same type and keeps the Id of the lowest-level one
            // seen, looking the current candidate up by Id on each comparison. Owned levels 3, 1
            // and 2 result in the level-1 command's Id.
            foreach (PlayerCommand cmd in PlayerCommandsManager._playercommands)
            {
                if (cmd.Type != CurrentPlayerCommand.Type)
                    continue;

                if (cmd.Level < PlayerCommandsManager.GetPlayerCommand(allCommands).Level)
                    allCommands = cmd.Id;
            }
                 		
            commandIds = allCommands;

            _cardName = CommandModule.CommandManager.GetName(CurrentPlayerCommand.Type);
            _cardRank = CommandModule.CommandManager.GetRank(CurrentPlayerCommand.Type);
            cardIcon = PlayerCommandsManager.GetCardSprite(CurrentPlayerCommand.Type);
        }
        else if (CurrentPlayerCard != null)
        {
            int lowestLevel = 99;
            string allUnits = CurrentPlayerCard.Id;

            // Uses the same lowest-level search over owned units of the selected card's type.
            foreach (PlayerCard unit in PlayerUnitsManager._playerunits)
            {
                if (unit.Type != CurrentPlayerCard.Type)
                    continue;

                if (unit.Level < PlayerUnitsManager.GetPlayerCard(allUnits).Level)
                    allUnits = unit.Id;
            }
        
            unitIds = allUnits;

            _cardName = CharacterManager.GetName(CurrentPlayerCard.Type);
            _cardRank = CharacterManager.GetRank(CurrentPlayerCard.Type);
            cardIcon = PlayerUnitsManager.GetCardSprite(CurrentPlayerCard.Type);
        }

        // Returns early when no request manager exists. The dialog then stays in its loading
        // state, with selling blocked, until it is re-enabled.
        if (NetworkRequestManager.Instance == null)
            return;

        // Sell units
        bool isWaitingUnitsSell = false;
        bool isWaitingCommandsSell = false;
        if (!string.IsNullOrEmpty(unitIds))
        {
            isWaitingUnitsSell = true;
            PlayerUnitsModuleRequests.DestroyPlayerUnit(NetworkRequestManager.Instance, unitIds,

                (reply) =>
                {
					// The reply can arrive after this component is destroyed. Unity's overloaded
					// equality makes this == null true in that case, so the reply is ignored.
					if (this == null)
					{
						return;
					}

                    JSONObject rep = new JSONObject(reply);
                    					
                    // The local squad is reloaded from the reply's squad field before the
                    // materials are examined.
                    PlayerUnitsManager.LoadPlayerUnitsFromJSON(rep.GetField("squad"));
					Debug.Log (reply);
                    					
                    // Only a reply with a materials field ends the sell. Otherwise the loading
                    // indicator stays visible and further confirm clicks stay blocked.
                    if (rep.HasField("materials"))
                    {

                        isWaitingUnitsSell = false;

                        JSONObject mats = rep.GetField("materials");

                        CharacterManager.UpgradeMaterial mat = CharacterManager.UpgradeMaterial.NONE;
                        // Only the first key under materials is used. It is parsed into an
                        // UpgradeMaterial, and the amount stored under that enum's name is
                        // credited, defaulting to 0. If the key does not parse, mat stays NONE.
                        ToolKit.TryParseEnum(ref mat, mats.keys[0]);
						ProfileManager.Instance.AddUpgradeMaterial(mat, mats.GetInt(mat.ToString(), 0));

						// Completes the tutorial's sell step: the sold flag is saved to the
						// profile, and the tutorial moves on to waiting for the card collection
						// menu.
						if (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial() && TutorialManager.Instance.IsWaitingForSellConfirmation)
						{
							TutorialManager.Instance.IsWaitingForSellConfirmation = false;
							ProfileManager.m_TutorialUnitSoldCompleted = true;
							ProfileManager.Instance.SavePlayer ();

							TutorialManager.Instance.IsWaitingForCardCollectionMenu = true;
						}

						isSellProcessRunning = false;
						if (loadingIndicator != null)
						{
							loadingIndicator.SetActive (false);
						}

						string[] units = unitIds.Split(',');
                    }
                });
        }       

        // Sell commands
		if (!string.IsNullOrEmpty(commandIds))
        {
			// Command sells follow the same request pattern but reload the commands list and leave
			// tutorial state untouched.
			PlayerUnitsModuleRequests.DestroyPlayerCommand(NetworkRequestManager.Instance, commandIds,

                (reply) =>
                {
                    JSONObject rep = new JSONObject(reply);

					PlayerCommandsManager.LoadPlayerCommandsFromJSON(rep.GetField("commands"));

                    if (rep.HasField("materials"))
                    {

                        isWaitingCommandsSell = false;

                        JSONObject mats = rep.GetField("materials");

                        CharacterManager.UpgradeMaterial mat = CharacterManager.UpgradeMaterial.NONE;
                        ToolKit.TryParseEnum(ref mat, mats.keys[0]);
                        ProfileManager.Instance.AddUpgradeMaterial(mat, mats.GetInt(mat.ToString(), 0));

						isSellProcessRunning = false;
						if (loadingIndicator != null)
						{
							loadingIndicator.SetActive (false);
						}

						string[] cmds = commandIds.Split(',');
                    }
                });
        }        
    }
}
