/*
 * Base behaviour that looks up its transform and game object once, on first access, and returns
 * the stored references after that.
 */
using UnityEngine;

public partial class NGBehaviour : MonoBehaviour
{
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

	private Transform mTrans;
	private GameObject mGO;
}
