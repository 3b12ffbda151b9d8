/*
 * Creates a range indicator for a card selection button through GUIManager, then sizes and shows
 * it from the stats of the button's command or unit card. A command takes precedence over a card
 * in both the creation step and the sizing step, so the same branch is chosen for both.
 */
using CharacterModule;
using UnityEngine;

public class RangeIndicatorDragObject : MonoBehaviour {
    private RangeIndicator3D rangeObj = null;

    #region public static methods

    public static GameObject InstantiateRangeIndicator(CardSelectionButton sourceButton, Vector3 offset, GameObject indicatorPrefab) {
        if (sourceButton == null) {
            return null;
        }

        RangeIndicator3D rangeIndicator = null;
        if (sourceButton._command) {
            rangeIndicator = GUIManager.instance.AddCommandRangeIndicator3D(sourceButton.transform, offset, indicatorPrefab);
        }
        else if (sourceButton._card) {
            rangeIndicator = GUIManager.instance.AddUnitRangeIndicator3D(sourceButton.transform, offset, indicatorPrefab);
        }

        // The result is null when the button has neither a command nor a card, or when GUIManager
        // returns no indicator.
        if (rangeIndicator == null) {
            return null;
        }

        if (sourceButton._command) { //commands first since squad is inherited in commands
            CommandRangeIndicatorObj(sourceButton, rangeIndicator);
        }

        else if (sourceButton._card) {
            UnitRangeIndicatorObj(sourceButton, rangeIndicator);
        }

        return rangeIndicator ? rangeIndicator.gameObject : null;
    }

    private static void UnitRangeIndicatorObj(CardSelectionButton sourceButton, RangeIndicator3D rangeObj) {
        CharacterStat stat = CharacterManager.GetCharacterStats(sourceButton._card.Type, sourceButton._card.Level);
        // If there are no stats for the card's type and level, the indicator keeps its default
        // scale and ShowBar is not called.
        if (stat) {
            // K9 cards size the circle from the rush_max_range stat instead of the general Range.
            if (sourceButton._card.Type == CharacterManager.SquadTypes.CARD_K9) {
                rangeObj.SetRange(stat.GetFloat("rush_max_range", 20));
            }
            else {
                rangeObj.SetRange(stat.Range);
            }
            rangeObj.ShowBar();
        }
    }

    private static void CommandRangeIndicatorObj(CardSelectionButton sourceButton, RangeIndicator3D rangeObj) {
        CommandModule.CommandStat stat = CommandModule.CommandManager.GetCommandStats(sourceButton._command.Type, sourceButton._command.Level);

        // The command's radius stat becomes the circle's range, which SetRange doubles into the
        // scale.
        rangeObj.SetRange(stat.CommandRadius);
        rangeObj.ShowBar();
    }

    #endregion
}
