using UnityEngine;

using CharacterModule;

#if UNITY_5 || BEHAVIOR_DESIGNER
using BehaviorDesigner.Runtime.Tasks;
using BehaviorDesigner.Runtime;
#endif

namespace BehaviorDesigner.Runtime.Tasks.BrameVan
{
    [TaskDescription("Conditional task which determines if the match is still running.")]
    [TaskCategory("NG")]
    public class IsMatchOver : Conditional
    {
        public SharedAnimationController AnimationController;

        private Animator _prevAnimationController = null;
        private Animator _animator = null;
        public SharedVector3 VelocityVector;
        private Vector3 _velocityVector;
        public IsMatchOver()
        {
            _velocityVector = Vector3.zero;
        }

        public override void OnStart()
        {
            Animator animationController = AnimationController.Value;
            if (_prevAnimationController != animationController)
            {
                _prevAnimationController = animationController;
                _animator = animationController;
            }

            if (VelocityVector != null)
            {
                _velocityVector = VelocityVector.Value;
            }
        }

        public override TaskStatus OnUpdate()
        {
            if (MatchManager.instance == null) return TaskStatus.Failure;

            if (TutorialManager.Instance != null && TutorialManager.Instance.IsInTutorial() && TutorialManager.Instance.TutorialPaused)
            {
                StopActions();
                return TaskStatus.Failure;
            }

            if (MatchManager.instance.resultSequence)
            {
                StopActions();
                return TaskStatus.Failure;
            }

            return TaskStatus.Success;
        }

        private void StopActions()
        {
            if(_animator != null)
            {
                _animator.SetBool("aiming", false);
                _animator.SetBool("stopped", true);
            }

            if(_velocityVector != Vector3.zero)
            {
                _velocityVector = Vector3.zero;
            }

            if(VelocityVector != null && VelocityVector.Value != Vector3.zero)
            {
                VelocityVector.Value = Vector3.zero;
            }
        }
    }
}
