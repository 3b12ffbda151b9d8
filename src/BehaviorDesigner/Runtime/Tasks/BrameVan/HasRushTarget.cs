/*
 * Picks the nearest living, non-vehicle character from another team whose distance lies between
 * the rush minimum and maximum, writes it to targetGameObject and succeeds, or fails when none
 * qualifies. OnStart must run before OnUpdate because it caches the character, its team and both
 * ranges, and it reloads them only when the Character on this object changes.
 */
using UnityEngine;
using CharacterModule;

namespace BehaviorDesigner.Runtime.Tasks.BrameVan
{
    [TaskDescription(
        "Task which finds whether or not this entity has a target to rush against."
    )]
    [TaskCategory("NG")]
    public class HasRushTarget : Conditional
    {
        private Character ownCharacter;

        private float _rushMaxDistance = 0f;
        private float _rushMinDistance = 0f;

        private int team = -1;
        public SharedGameObject targetGameObject;

        public HasRushTarget() { }

        public override void OnStart()
        {
            base.OnStart();

            Character currentCharacter = GetComponent<Character>();
            if (currentCharacter != ownCharacter)
            {
                ownCharacter = currentCharacter;
                team = ownCharacter.team;

                CharacterStat _characterStats = ownCharacter.CharacterLevelStat;
                // Returning here leaves both ranges at their previous values, which are zero on
                // first use.
                if (_characterStats == null) return;

                _rushMaxDistance = _characterStats.GetFloat("rush_max_range", 10f, true);
                _rushMinDistance = _characterStats.GetFloat("rush_min_range", 5f, true);
            }
        }

        public override TaskStatus OnUpdate()
        {
            Vector3 targetPosition = Vector3.zero;

            Character foundCharacter = null;
            // Starting at the maximum makes that bound inclusive, and the bound then shrinks to
            // each accepted distance, so the nearest candidate is kept. With ranges 5 to 10 and
            // enemies at 3, 7 and 12, only the one at 7 passes.
            float foundDistance = _rushMaxDistance;
            for(int i = 0; i < Character.allInstances.Count; i++)
            {
                Character character = Character.allInstances[i];
                if (character == null || !character.isAlive || character.IsVehicle) continue;

                if (character.team == team) continue;

                float distance = Vector3.Distance(ownCharacter.cachedTransform.position, character.cachedTransform.position);
                if (distance > foundDistance || distance < _rushMinDistance) continue;
                foundDistance = distance;
                foundCharacter = character;
            }

            if(foundCharacter == null)
            {
                return TaskStatus.Failure;
            }

            targetGameObject.Value = foundCharacter.gameObject;
            return TaskStatus.Success;
        }
    }
}
