/*
 * Succeeds when the character is in cover or MatchManager reports it capturing the NML. It fails
 * with no match manager, an active tutorial FTUE, no character, or the NML already owned by the
 * character's own team. OnStart caches the character and team, refreshing them only when the
 * Character on this object changes.
 */
using UnityEngine;
using CharacterModule;

namespace BehaviorDesigner.Runtime.Tasks.BrameVan
{
    [TaskDescription(
        "Task which finds attack target"
    )]
    [TaskCategory("NG")]
    public class IsCapturing : Conditional
    {
        private Character ownCharacter;

        private int team = -1;

        public IsCapturing() { }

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
            // The checks run in this order and the first match decides, so cover succeeds even
            // when the character's team already owns the NML.
            if (MatchManager.instance == null || MatchManager.instance.TutorialFTUEIsActive) return TaskStatus.Failure;
            if (!ownCharacter) return TaskStatus.Failure;
            if (ownCharacter.IsInCover) return TaskStatus.Success;

            bool nmlExists = MatchManager.instance.NMLExists;
            if (nmlExists && MatchManager.instance.NMLOwnerTeam == team) return TaskStatus.Failure;

            bool isCapturing = MatchManager.instance.IsCapturingNML(ownCharacter, false);
            if (isCapturing)
            {
                float firstSectionDistance = Vector3.Distance(ownCharacter.cachedTransform.position, MatchManager.instance.FirstNMLSectionPosition);
                float secondSectionDistance = Vector3.Distance(ownCharacter.cachedTransform.position, MatchManager.instance.SecondNMLSectionPosition);
                return TaskStatus.Success;
            }
            return TaskStatus.Failure;
        }
    }
}
