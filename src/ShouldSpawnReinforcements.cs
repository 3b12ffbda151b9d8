/*
 * Decides when a building earns extra reinforcements: the health it has lost, counted in steps of
 * its ExtraUnitPercentage, is compared with how many extras have already been counted. Each time
 * the step count is ahead, the counter rises by one and the task succeeds. OnStart fetches the
 * CommandAgent, and each update reads the Building on the same object.
 */
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using CharacterModule;
using UnityEngine;

/// <summary>
/// Task which tells whether the given building should spawn reinforcements based on the health it has lost.
/// </summary>
[TaskCategory("NG")]
public class ShouldSpawnReinforcements : Action
{
    private CommandAgent ownAgent;

    public SharedInt ExtraReinforcementsSpawned = 0; 
    public SharedGameObject ownGameObject;
    private GameObject prevGameObject;

    public override void OnStart()
    {
        // cache the owner's components
        var defaultGameObject = GetDefaultGameObject(ownGameObject.Value);
        if (defaultGameObject != prevGameObject) {
            prevGameObject = defaultGameObject;
        }

        ownAgent = prevGameObject.GetComponent<CommandAgent>();
    }

    private void SpawnReinforcements()
    {
        if (MatchManager.instance == null || Squad.playerInstance == null || (ownAgent != null && !ownAgent.hasAuthority)) {
            return;
        }
    }

    public override TaskStatus OnUpdate()
    {
        // With health 0.55 and ExtraUnitPercentage 0.2, floor(0.45/0.2) = 2; starting from 0 the
        // task succeeds and the counter becomes 1, succeeds again and it becomes 2, then fails
        // until more health is lost.
        float percent = Mathf.Floor((1f - ownAgent.GetComponent<Building>().healthPercentage) / ownAgent.GetComponent<Building>().BuildingStats.ExtraUnitPercentage);
        bool result = percent > ExtraReinforcementsSpawned.Value;
        if (result) {
            ExtraReinforcementsSpawned.Value += 1;
            return TaskStatus.Success;
        } else {
            return TaskStatus.Failure;
        }
    }
}
