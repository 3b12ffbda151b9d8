/*
 * Network behaviour base that syncs no state of its own: OnSerialize writes nothing and returns
 * false, so it reports no update data, and OnDeserialize reads nothing. It also caches the
 * transform, game object and BehaviorTree on first use.
 */
using BehaviorDesigner.Runtime;
using UnityEngine;
using UnityEngine.Networking;

public partial class NGNetworkBehaviour : UnityEngine.Networking.NetworkBehaviour
{
	private void UNetVersion()
	{
	}

	public override bool OnSerialize(NetworkWriter writer, bool forceAll)
	{
		bool result = false;
		return result;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
	}

	public BehaviorTree cachedBehaviourTree
	{
		get
		{
			if (this.mBehaviourTree == null)
			{
				// If no BehaviorTree is attached, the field stays null and the lookup repeats on
				// every access.
				this.mBehaviourTree = base.GetComponent<BehaviorTree>();
			}
			return this.mBehaviourTree;
		}
	}

	public Transform cachedTransform
	{
		get
		{
			if (this.mTrans == null)
			{
				this.mTrans = base.transform;
			}
			return this.mTrans;
		}
	}

	public GameObject cachedGameObject
	{
		get
		{
			if (this.mGO == null)
			{
				this.mGO = base.gameObject;
			}
			return this.mGO;
		}
	}

	private BehaviorTree mBehaviourTree;

	private Transform mTrans;

	private GameObject mGO;
}
