/*
 * Finds duplicate unit and command cards in the player's collection, asks for confirmation, sells
 * them on the server and shows the materials earned. OnClick and QuickCheck rebuild the duplicate
 * dictionaries through CheckUnits and CheckCommands. CheckForMultiSell sends comma-joined id lists
 * for units and commands as two separate requests. Each reply reloads its collection, credits the
 * materials to the profile, records them in _rewards and clears its running flag. WaitForSell
 * polls both flags, then fills DuplicateRewardPanel, hides the panels and this object, and may
 * advance the tutorial. UnitList and CommandList are filled only by OnClick, so OnClick must run
 * before CheckForMultiSell.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using MaterialNamespace;
using CharacterModule;
using CompanyModule.Particle;

public partial class SellAllDuplicates : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened instance.
    /// </summary>
    public static SellAllDuplicates instance;

    /// <summary>
    /// Cleared by each reply callback or early exit. WaitForSell does not finish until both are
    /// false.
    /// </summary>
    private bool _unitSellRunning;
    private bool _commandSellRunning;
    private int _unitsSold;
    private int _commandsSold;

    /// <summary>
    /// Maps each card id chosen for sale to the number of other same-type cards counted when it was
    /// chosen. Only the keys are sent.
    /// </summary>
    private Dictionary<string, int> UnitIds = new Dictionary<string, int>();
    private Dictionary<string, int> CommandIds = new Dictionary<string, int>();

    public ParticleAttractor VfxTriggerScript;
    public DuplicateEarnings DuplicateRewardPanel;
    private List<string> UnitList = new List<string>();
    private List<string> CommandList = new List<string>();

    /// <summary>
    /// Types already settled in this pass. Any further card of a listed type is skipped as an outer
    /// card.
    /// </summary>
    private List<CharacterManager.SquadTypes> CheckedUnits = new List<CharacterManager.SquadTypes>();
    private List<CommandModule.CommandManager.CommandTypes> CheckedCommands = new List<CommandModule.CommandManager.CommandTypes>();

    /// <summary>
    /// Maps each material to the amount a reply reported for it. WaitForSell reads it and
    /// CheckForMultiSell clears it.
    /// </summary>
    private Dictionary<CharacterManager.UpgradeMaterial, int> _rewards = new Dictionary<CharacterManager.UpgradeMaterial, int>();
    public GameObject IntelVFX, MunitionVFX, BluePrintsVFX, ConfirmPanel, ConfirmLayer, LoadingIndicator;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Gives every list and dictionary of the check a fresh, empty instance. _rewards and the sold
    /// counters are not touched.
    /// </summary>
    private void ResetEverything()
    {
        UnitList = new List<string>();
        CommandList = new List<string>();
        UnitList.Clear();
        CommandList.Clear();

        CheckedUnits = new List<CharacterManager.SquadTypes>();
        CheckedCommands = new List<CommandModule.CommandManager.CommandTypes>();
        CheckedUnits.Clear();
        CheckedCommands.Clear();

        UnitIds = new Dictionary<string, int>();
        CommandIds = new Dictionary<string, int>();
        UnitIds.Clear();
        CommandIds.Clear();
    }

    private void CheckEverything()
    {
        CheckUnits();
        CheckCommands();
    }

    public void OnClick()
    {
        // The order matters: reset, then find duplicates, then copy their ids into the lists that
        // CheckForMultiSell joins and sends.
        ResetEverything();
        CheckEverything();

        foreach(KeyValuePair<string, int> ID in UnitIds) 
		{
            UnitList.Add(ID.Key);
        }

        foreach (KeyValuePair<string, int> CommandID in CommandIds)
        {
            CommandList.Add(CommandID.Key);
        }

        // With no duplicates the confirm panel never opens.
        if (UnitIds.Count == 0 && CommandIds.Count == 0)
            return;

        ConfirmFirst();
    }

    public void CloseWindow()
    {
        ConfirmPanelActivate(false);
    }

    public void ConfirmFirst()
    {
        // Clears any leftover running state before the player decides.
        _unitSellRunning = false;
        _commandSellRunning = false;

        ConfirmPanelActivate(true);
    }

    /// <summary>
    /// The loading indicator is always set opposite to the panel. Closing the window through
    /// CloseWindow therefore turns the indicator on.
    /// </summary>
    public void ConfirmPanelActivate(bool active)
    {
        if (ConfirmPanel)
        {
            ConfirmPanel.SetActive(active);
        }

        if (ConfirmLayer != null) { 
            ConfirmLayer.SetActive(active);
        }

		if(LoadingIndicator != null){
			LoadingIndicator.SetActive (!active);
		}
    }

    /// <summary>
    /// For each outer card, compares every other card of the same type not already chosen. Each
    /// match increments count. The other card is picked when its level is at most the outer card's
    /// and its BattleDeckPosition is -1. The outer card is picked when the other card's level is at
    /// least its own and its own position is -1. Example: A at level 3 in position 2, with B at
    /// level 1 and C at level 2 both at -1. B and C are picked, each with count 2, and A is kept.
    /// </summary>
    private void CheckUnits()
    {
        foreach (PlayerUnitsModule.PlayerCard playerCard in PlayerUnitsModule.PlayerUnitsManager._playerunits)
        {
            if (CheckedUnits.Contains(playerCard.Type))
                continue;

            var count = 0;
            var FoundIds = new List<string>();
            // Starts as the outer card. It is replaced by any compared card with a higher level
            // than the outer card, and that id is never sold.
            var highestLevelUnitId = playerCard.Id;

            foreach (PlayerUnitsModule.PlayerCard playerUnit in PlayerUnitsModule.PlayerUnitsManager._playerunits)
            {
                if (playerUnit.Id == playerCard.Id)
                {
                    continue;
                }

                if (UnitIds.ContainsKey(playerUnit.Id))
                {
                    continue;
                }

                if (playerUnit.Type == playerCard.Type)
                {
                    count++;
                    if (playerUnit.Level <= playerCard.Level && playerUnit.BattleDeckPosition == -1)
                        FoundIds.Add(playerUnit.Id);

                    if (playerUnit.Level >= playerCard.Level && playerCard.BattleDeckPosition == -1)
                        FoundIds.Add(playerCard.Id);
                    
                    if (playerUnit.Level > playerCard.Level)
                        highestLevelUnitId = playerUnit.Id;
                }
            }

            // The type is marked as checked only when at least one id was picked. The lookup reads
            // the type of the picked card.
            if (count > 0)
            {
                foreach (string unitId in FoundIds)
                {
                    if(highestLevelUnitId == unitId)
                        continue;

                    if (!UnitIds.ContainsKey(unitId))
                        UnitIds.Add(unitId, count);

                    CheckedUnits.Add(PlayerUnitsModule.PlayerUnitsManager.GetPlayerCard(unitId).Type);
                }
            }
        }
    }

    /// <summary>
    /// Works the same way as CheckUnits, applied to the player's commands.
    /// </summary>
    private void CheckCommands()
    {
        foreach (PlayerCommandsModule.PlayerCommand playerCommand in PlayerCommandsModule.PlayerCommandsManager._playercommands)
        {
            if (CheckedCommands.Contains(playerCommand.Type))
                continue;

            var count = 0;
            var FoundIds = new List<string>();
            string highestLevelCommandId = playerCommand.Id;

            foreach (PlayerCommandsModule.PlayerCommand playerCommand2 in PlayerCommandsModule.PlayerCommandsManager._playercommands)
            {
                if (playerCommand2.Id == playerCommand.Id)
                {
                    continue;
                }

                if (CommandIds.ContainsKey(playerCommand2.Id))
                {
                    continue;
                }

                if (playerCommand2.Type == playerCommand.Type)
                {
                    count++;
                    if (playerCommand2.Level <= playerCommand.Level && playerCommand2.BattleDeckPosition == -1)
                        FoundIds.Add(playerCommand2.Id);

                    if (playerCommand2.Level >= playerCommand.Level && playerCommand.BattleDeckPosition == -1)
                        FoundIds.Add(playerCommand.Id);
                    
                    if (playerCommand2.Level > playerCommand.Level)
                        highestLevelCommandId = playerCommand2.Id;
                }
            }

            if (count > 0)
            {
                foreach (string commandId in FoundIds)
                {
                    if(highestLevelCommandId == commandId)
                        continue;

                    if (!CommandIds.ContainsKey(commandId))
                        CommandIds.Add(commandId, count);

                    CheckedCommands.Add(PlayerCommandsModule.PlayerCommandsManager.GetPlayerCommand(commandId).Type);
                }
            }
        }
    }

    /// <summary>
    /// Starts the sale. The confirm layer is hidden and the loading indicator shown while the
    /// requests run.
    /// </summary>
    public void CheckForMultiSell()
    {
        _unitSellRunning = true;
        _commandSellRunning = true;

        if (ConfirmLayer != null){
            ConfirmLayer.SetActive(false);
        }

		if(LoadingIndicator != null){
			LoadingIndicator.SetActive (true);
		}

        // A side with nothing to sell is marked finished at once, so WaitForSell does not wait on
        // it.
        if (UnitIds.Count == 0)
        {
            _unitSellRunning = false;
        }
        if (CommandIds.Count == 0)
        {
            _commandSellRunning = false;
        }

        // Cleared before any request, so only this sale's replies fill the rewards.
        _rewards.Clear();

        if (UnitIds.Count > 0)
        {
            // Ids are joined with commas, so the ids "a" and "b" are sent as "a,b".
            string sendList = string.Join(",", UnitList.ToArray());
            SellUnits(sendList);
        }
        
        if(CommandIds.Count > 0)
        {
            string sendList2 = string.Join(",", CommandList.ToArray());
            SellCommands(sendList2);
        }

        // If both flags are already false, the coroutine runs to its end inside this call.
        StartCoroutine(WaitForSell());
    }

    private IEnumerator WaitForSell()
    {
        // Waits one frame per check until both reply callbacks, or their early exits, have cleared
        // their flags.
        while (_commandSellRunning || _unitSellRunning)
        {
            yield return null;
        }

        if (DuplicateRewardPanel != null)
        {
            DuplicateRewardPanel.gameObject.SetActive(true);

            // A material that no reply reported is shown as 0.
            var infantry = _rewards.ContainsKey(CharacterManager.UpgradeMaterial.INFRANTRY) ? _rewards[CharacterManager.UpgradeMaterial.INFRANTRY] : 0;
            var command = _rewards.ContainsKey(CharacterManager.UpgradeMaterial.COMMAND) ? _rewards[CharacterManager.UpgradeMaterial.COMMAND] : 0;
            var vehicle = _rewards.ContainsKey(CharacterManager.UpgradeMaterial.VEHICLE) ? _rewards[CharacterManager.UpgradeMaterial.VEHICLE] : 0;
            DuplicateRewardPanel.SetLabels(infantry, command, vehicle);

			if(LoadingIndicator != null){
				LoadingIndicator.SetActive (false);
			}

			if(  ConfirmPanel) {
				ConfirmPanel.SetActive(false);    
			}

			if(ConfirmLayer != null){
				ConfirmLayer.SetActive(false);
			}
        }

        _unitsSold = _commandsSold = 0;

        // Hides this object once the sale is done, whether or not a reward panel is assigned.
        this.gameObject.SetActive(false);

        if(TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial() && TutorialManager.Instance.IsWaitingForSellButtonPress) {
            TutorialManager.Instance.CurrentTutorial.AdvanceTutorial();
        }
    }

    private void SellUnits(string ids)
    {
        // Without a request manager, the unit side is marked done and nothing is sold.
        if (NetworkRequestManager.Instance == null)
        {
            _unitSellRunning = false;
            return;
        }

        PlayerUnitsModule.PlayerUnitsModuleRequests.DestroyPlayerUnits(NetworkRequestManager.Instance, ids, reply =>
           {
               var json = new JSONObject(reply);
               // A reply that parses to null ends the wait without reloading units or crediting
               // anything.
               if (json.IsNull)
               {
                   _unitSellRunning = false;
                   return;
               }

               // The unit collection is reloaded from the reply's "squad" field before the
               // materials are read.
               PlayerUnitsModule.PlayerUnitsManager.LoadPlayerUnitsFromJSON(json.GetField("squad"));
               Debug.LogError(reply);

               if (json.HasField("materials"))
               {
                   var materialsJSON = json.GetField("materials");

                   CharacterManager.UpgradeMaterial material1 = CharacterManager.UpgradeMaterial.NONE;
                   // Up to two materials are read, from the first and second keys of the
                   // "materials" object.
                   ToolKit.TryParseEnum(ref material1, materialsJSON.keys[0]);

                   CharacterManager.UpgradeMaterial material2 = CharacterManager.UpgradeMaterial.NONE;
                   if (materialsJSON.keys.Count > 1)
                       ToolKit.TryParseEnum(ref material2, materialsJSON.keys[1]);

                   ProfileManager.Instance.AddUpgradeMaterial(material1, materialsJSON.GetInt(material1.ToString(), 0));
                   // The second material is credited only if it parsed to something other than
                   // NONE.
                   if (material2 != CharacterManager.UpgradeMaterial.NONE)
                   {
                       ProfileManager.Instance.AddUpgradeMaterial(material2, materialsJSON.GetInt(material2.ToString(), 0));

                       if (!_rewards.ContainsKey(material2))
                           _rewards.Add(material2, materialsJSON.GetInt(material2.ToString(), 0));
                   }

                   // Only the first amount recorded for a material is kept in _rewards.
                   if (!_rewards.ContainsKey(material1))
                       _rewards.Add(material1, materialsJSON.GetInt(material1.ToString(), 0));

                   _unitSellRunning = false;

                   string[] splits = ids.Split(new char[] { ',' });
                   // The count equals the number of comma-separated ids sent. For "a,b,c" it is 3.
                   _unitsSold = splits.Length;
               }
               else
               {
                   // A reply without materials still ends the wait, but credits nothing.
                   _unitSellRunning = false;
               }
           });
    }

    private void SellCommands(string ids)
    {
        // Without a request manager, the command side is marked done and nothing is sold.
        if (NetworkRequestManager.Instance == null)
        {
            _commandSellRunning = false;
            return;
        }

        PlayerUnitsModule.PlayerUnitsModuleRequests.DestroyPlayerCommands(NetworkRequestManager.Instance, ids, reply =>
       {
           var json = new JSONObject(reply);
           if (json.IsNull)
           {
               _commandSellRunning = false;
               return;
           }

           // The command collection is reloaded from the reply's "commands" field. Only the first
           // key of "materials" is credited.
           PlayerCommandsModule.PlayerCommandsManager.LoadPlayerCommandsFromJSON(json.GetField("commands"));

           if (json.HasField("materials"))
           {
               var materialsJSON = json.GetField("materials");

               CharacterManager.UpgradeMaterial material = CharacterManager.UpgradeMaterial.NONE;
               ToolKit.TryParseEnum(ref material, materialsJSON.keys[0]);

               ProfileManager.Instance.AddUpgradeMaterial(material, materialsJSON.GetInt(material.ToString(), 0));

               if (!_rewards.ContainsKey(material))
                   _rewards.Add(material, materialsJSON.GetInt(material.ToString(), 0));

               _commandSellRunning = false;

               string[] splits = ids.Split(new char[] { ',' });
               // The count equals the number of comma-separated command ids sent.
               _commandsSold = splits.Length;
           }
           else
           {
               _commandSellRunning = false;
           }
       });
    }

    // Returns true if either the command or unit ids hold any duplicates
    public bool QuickCheck()
    {
        // Rebuilds the duplicate dictionaries but not the send lists, so it does not prepare a
        // sale.
        ResetEverything();
        CheckEverything();

        if (UnitIds.Count == 0 && CommandIds.Count == 0)
            return false;

        return true;
    }
}
