/*
 * Points the targets variable at the opposing team's global health list: team 0 reads the list
 * named for team 1, and team 1 reads the list named for team 0. The owner Character is looked up
 * on every update, and the task fails when there is none.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using UnityEngine;
using Tooltip = BehaviorDesigner.Runtime.Tasks.TooltipAttribute;

[TaskDescription("Select global target list depending on team")]
[TaskCategory("NG")]
public class SelectGlobalTargetList : Action
{
    [Tooltip("Targets")]
    public SharedHealthList targets = null;

    public override TaskStatus OnUpdate()
    {
        // get character
        Character character = GetComponent<Character>();
        if (!character)
        {
            return TaskStatus.Failure;
        }

        // find target team
        int targetTeam = -1;
        // Any other team number gives -1, so the lookup name becomes "HealthList_Team-1".
        switch (character.team)
        {
            case 0:
                targetTeam = 1;
                break;
            case 1:
                targetTeam = 0;
                break;
            default:
                targetTeam = -1;
                break;
        }

        // find correct global
        SharedHealthList target = GlobalVariables.Instance.GetVariable("HealthList_Team" + targetTeam) as SharedHealthList;
        // Success requires a global with that name that is also a SharedHealthList; otherwise
        // targets is left unchanged.
        if (target == null)
        {
            return TaskStatus.Failure;
        }
        targets.Value = target.Value;
        return TaskStatus.Success;
    }
}
