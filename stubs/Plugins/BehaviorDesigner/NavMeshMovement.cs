// Stand-in for the Behavior Designer Movement pack's NavMeshMovement task (BehaviorDesigner.Runtime.Tasks.Movement):
// the base of movement tasks, steering the object's NavMeshAgent.
using UnityEngine;
using UnityEngine.AI;

namespace BehaviorDesigner.Runtime.Tasks.Movement
{
	public abstract class NavMeshMovement : Action
	{
		public SharedFloat speed = 10f;
		public SharedFloat angularSpeed = 120f;
		public SharedFloat arriveDistance = 0.2f;
		public SharedBool stopOnTaskEnd = true;
		public SharedBool updateRotation = true;

		protected NavMeshAgent navMeshAgent;

		public override void OnAwake() { navMeshAgent = GetComponent<NavMeshAgent>(); }

		public override void OnStart()
		{
			navMeshAgent.speed = speed.Value;
			navMeshAgent.angularSpeed = angularSpeed.Value;
			if (navMeshAgent.enabled && navMeshAgent.isOnNavMesh) navMeshAgent.Resume();
			UpdateRotation(updateRotation.Value);
		}

		protected virtual bool SetDestination(Vector3 destination)
		{
			navMeshAgent.Resume();
			return navMeshAgent.SetDestination(destination);
		}

		protected virtual void UpdateRotation(bool update) { navMeshAgent.updateRotation = update; }

		protected virtual bool HasArrived()
		{
			float remaining = navMeshAgent.pathPending ? float.PositiveInfinity : navMeshAgent.remainingDistance;
			return remaining <= arriveDistance.Value;
		}

		protected virtual void Stop()
		{
			UpdateRotation(updateRotation.Value);
			if (navMeshAgent.hasPath) navMeshAgent.Stop();
		}

		public override void OnEnd()
		{
			if (stopOnTaskEnd.Value) Stop(); else UpdateRotation(updateRotation.Value);
		}

		public override void OnReset()
		{
			speed = 10f;
			angularSpeed = 120f;
			arriveDistance = 0.2f;
			stopOnTaskEnd = true;
			updateRotation = true;
		}
	}
}
