/*
 * Succeeds once the target is inside the owner's forward field of view and AimingTime has passed
 * since OnStart. It runs while either condition is unmet and fails with no target.
 */
using UnityEngine;

namespace BehaviorDesigner.Runtime.Tasks.BrameVan
{
    [TaskDescription(
        "Task which finds whether or not the turret entity is able to shoot."
    )]
    [TaskCategory("NG")]
    public class TurretIsAbleToShoot : Conditional
    {
        public SharedFloat fieldOfView = 15f;
        public SharedFloat AimingTime;

        private Transform _ownerTransform = null;

        private float _waitStartTime;
        public SharedGameObject ownGameObject, targetGameObject;

        public override void OnStart()
        {
            if (ownGameObject.Value == null)
            {
                _ownerTransform = GetDefaultGameObject(ownGameObject.Value).transform;
            }
            else
            {
                _ownerTransform = ownGameObject.Value.transform;
            }

            _waitStartTime = Time.time;
        }

        public override TaskStatus OnUpdate()
        {

            if (targetGameObject.Value == null)
            {
                return TaskStatus.Failure;
            }

            Vector3 targetDir = targetGameObject.Value.transform.position;
            // Setting the target to the owner's height makes the angle horizontal, so height
            // differences never count as off-aim.
            targetDir.y = _ownerTransform.position.y;

            Vector3 dir = (targetDir - _ownerTransform.position).normalized;

            var angle = ToolKit.Angle(dir, _ownerTransform.forward);

            // A field of view of 360 or more skips the cone; with 15, the target must be within
            // 7.5 degrees.
            if (fieldOfView.Value < 360f)
            {
                if (angle > fieldOfView.Value * 0.5f)
                {
                    return TaskStatus.Running;
                }
            }

            // The timer starts in OnStart, so time spent outside the cone also counts toward
            // AimingTime.
            if (_waitStartTime + AimingTime.Value < Time.time)
            {
                return TaskStatus.Success;
            }

            return TaskStatus.Running;
        }
    }
}
