/*
 * Gate check for a rush: it fails when the owner has no Character, or is in cover, rallying,
 * already rushing or waiting on the rush cooldown, and succeeds otherwise. The owner and its team
 * are cached in OnStart, which runs before OnUpdate.
 */
using System;
using BehaviorDesigner.Runtime.Tasks;

/// <summary>
/// Task which determines whether or not the owner can rush the given target.
/// </summary>
[TaskDescription("Task which checks whether or not the owner can rush.")]
[TaskCategory("NG")]
public class CanRush : Conditional
{
    private Character ownCharacter;
    private Int32 team = -1;

    public override void OnStart()
    {
        base.OnStart();
        var character = GetComponent<Character>();
        // When GetComponent finds nothing and nothing was cached, both sides are null, the branch
        // is skipped and team stays -1.
        if (character != ownCharacter) {
            ownCharacter = character;
            this.team = ownCharacter.team;
        }
    }

    public override TaskStatus OnUpdate()
    {
        if (!ownCharacter) {
            return TaskStatus.Failure;
        }

        //Inhibitors
        if(ownCharacter.IsInCover) {
            return TaskStatus.Failure;
        }

        if(ownCharacter.IsRallying) {
            return TaskStatus.Failure;
        }

        if(ownCharacter.IsRushing) {
            return TaskStatus.Failure;
        }

        if(ownCharacter.RushCooldownReady == false) {
            return TaskStatus.Failure;
        }
    
        return TaskStatus.Success;
    }
}
