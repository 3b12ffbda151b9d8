/*
 * Succeeds when the character is in cover, or when it has no living damager and no living assigned
 * target and MatchManager reports it capturing an NML not held by its own team. Every other path
 * fails. OnStart caches the character and team, refreshing them only when the Character on this
 * object changes.
 */
using UnityEngine;
using CharacterModule;

namespace BehaviorDesigner.Runtime.Tasks.BrameVan
{
    [TaskDescription(
        "Finds out if there are any targets in No Mans Land."
    )]
    [TaskCategory("NG")]
    public class IsWithoutTargets : Conditional
    {
        private Character ownCharacter;

        private int team = -1;
        public SharedGameObject targetGameObject;

        public IsWithoutTargets() { }

        public override void OnStart()
        {
            base.OnStart();

            Character currentCharacter = GetComponent<Character>();
            if (currentCharacter != ownCharacter)
            {
                ownCharacter = currentCharacter;
                team = ownCharacter.team;
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (ownCharacter == null) return TaskStatus.Failure;
            if (ownCharacter.IsInCover) return TaskStatus.Success;
            // Order matters here: cover succeeds even when there is a living damager or target,
            // but either of those fails the task before MatchManager is consulted.
            if (ownCharacter.Damager != null && ownCharacter.Damager.isAlive) return TaskStatus.Failure;

            if (targetGameObject.Value != null && HasTargetSet()) return TaskStatus.Failure;

            if (MatchManager.instance == null) return TaskStatus.Failure;
            bool nmlExists = MatchManager.instance.NMLExists;
            // The match manager is checked for null here, like IsCapturing.
            if (nmlExists && MatchManager.instance.NMLOwnerTeam == team) return TaskStatus.Failure;

            bool isCapturing = MatchManager.instance.IsCapturingNML(ownCharacter, false);
            if (isCapturing) return TaskStatus.Success;
            return TaskStatus.Failure;
        }

        /// <summary>
        /// A target counts only if it carries an NGNetworkBehaviour that also implements IHealth
        /// and reports alive. A target without that component, or a dead one, lets the checks
        /// continue.
        /// </summary>
        private bool HasTargetSet()
        {
            NGNetworkBehaviour ngNetworkBehaviour = targetGameObject.Value.GetComponent<NGNetworkBehaviour>();
            if (ngNetworkBehaviour == null) return false;

            IHealth health = ngNetworkBehaviour as IHealth;
            if (health == null) return false;
            if (!health.isAlive) return false;
            return true;
        }

        private bool HasFoundTargets()
        {
            for (int i = 0; i < Character.allInstances.Count; i++)
            {
                Character character = Character.allInstances[i];

                // Don't measure same character, same team or dead
                ITeam iTeam = character as ITeam;
                IHealth iHealth = character as IHealth;
                if (character == null || iTeam.team == team || !iHealth.isAlive) continue;

                if (!character.IsInsideNML) continue;

                return true;
            }

            return false;
        }
    }
}
