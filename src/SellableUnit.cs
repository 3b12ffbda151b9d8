/*
 * Shows one spare unit or command card in the sell grid and toggles whether it is picked for sale.
 * ShowUnit or ShowCommand binds the card's id and its owning CardSellMenu and fills the visuals.
 * MarkSelected then adds or removes the id in that menu's lists, within the menu's
 * remaining-capacity count. UpdateAmount writes the combined pick count to the menu's Amount label
 * and enables its button only when something is picked.
 */
using I2.Loc;
using PlayerCommandsModule;
using PlayerUnitsModule;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UI.Stage.Data;

public partial class SellableUnit : MonoBehaviour
{
    public Image Sprite;
    public Image Edge;
    public TextMeshProUGUI Level;
    public TextMeshProUGUI Cost;

    public string ID;

    public Image ResourceIcon;
    public Sprite CommandSprite;
    public Sprite UnitSprite;

    public bool IsSelectedToSell;
    public Image SellImage;

    public bool isCommand;
    public CardSellMenu ParentMenu;
    public GameObject SellIcon;

    public void ShowUnit(string id, CardSellMenu parent)
    {
        // If no card has this id, the component is left unbound with ParentMenu null, so
        // MarkSelected and UpdateAmount do nothing for it.
        var unit = PlayerUnitsManager.GetPlayerCard(id);
        if (unit == null)
        {
            return;
        }

        ID = id;
        ParentMenu = parent;
        UpdateAmount();
        isCommand = false;
        SetVisualInfoPrefabs(PlayerUnitsManager.GetCardSprite(unit.Type),
                CharacterModule.CharacterManager.GetRank(unit.Type),
                CharacterModule.CharacterManager.GetDeployCost(unit.Type),
                unit.Level,
                CharacterModule.CharacterManager.GetUnitCount(unit.Type));
    }

    public void ShowCommand(string id, CardSellMenu parent)
    {
        var command = PlayerCommandsManager.GetPlayerCommand(id);
        if (command == null)
        {
            return;
        }

        ID = id;
        ParentMenu = parent;
        UpdateAmount();
        // isCommand must be set before SetVisualInfoPrefabs, which uses it to choose the resource
        // icon sprite.
        isCommand = true;
        SetVisualInfoPrefabs(PlayerCommandsManager.GetCardSprite(command.Type),
                CommandModule.CommandManager.GetRank(command.Type),
                CommandModule.CommandManager.GetDeployCost(command.Type),
                command.Level,
                0);
    }

    /// <summary>
    /// Each target field is optional; a null field just skips that part of the card.
    /// </summary>
    private void SetVisualInfoPrefabs(Sprite iconSprite, int rank, int deployCost, int level, int count)
    {
        if (Sprite != null)
        {
            Sprite.sprite = iconSprite;
        }

        if (Edge != null)
        {
            Edge.color = ColorManager.Instance.GetRankColor(rank);
        }

        if (Cost != null)
        {
            Cost.text = deployCost.ToString();
        }

        if (Level != null)
        {
            Level.text = string.Format(ScriptLocalization.Get("MoW/LEVEL_1PARM"), level);
        }

        if (ResourceIcon)
        {
            ResourceIcon.sprite = isCommand ? CommandSprite : UnitSprite;
        }
    }


    /// <summary>
    /// Does nothing for a card whose Show call found no matching unit or command.
    /// </summary>
    public void MarkSelected()
    {
        if (ParentMenu == null)
        {
            return;
        }

        // The flag flips before the capacity check. When no slots are left the method clears the
        // flag again and returns without adding the id or updating the icon.
        IsSelectedToSell = !IsSelectedToSell;

        if (IsSelectedToSell)
        {
            if (this.isCommand)
            {
                if (this.ParentMenu.SellableCommandCardsAvailable <= 0)
                {
                    IsSelectedToSell = false;
                    return;
                }
                this.ParentMenu.AddCommandToSell(this.ID);
            }
            else
            {
                if (this.ParentMenu.SellableUnitCardsAvailable <= 0)
                {
                    IsSelectedToSell = false;
                    return;
                }
                this.ParentMenu.AddUnitToSell(this.ID);
            }
        }
        else
        {
            // Deselecting needs no capacity check; the Remove methods ignore ids that are not in
            // the list and give back a slot otherwise.
            if (this.isCommand)
            {
                this.ParentMenu.RemoveCommandToSell(this.ID);
            }
            else
            {
                this.ParentMenu.RemoveUnitToSell(this.ID);
            }
        }

        if (SellIcon != null)
        {
            SellIcon.SetActive(IsSelectedToSell);
        }

        UpdateAmount();
    }

    private void UpdateAmount()
    {
        if (ParentMenu == null)
            return;

        // Example: two units and one command picked show "3" with an active button, while zero
        // picks disables it. The Amount label's parent object is expected to carry the Button.
        int amount = ParentMenu.UnitIds.Count + ParentMenu.CommandIds.Count;
        if (ParentMenu.Amount == null)
        {
            return;
        }

        ParentMenu.Amount.text = amount.ToString();
        ParentMenu.Amount.transform.parent.GetComponent<Button>().interactable = !(amount == 0);
        
    }
}
