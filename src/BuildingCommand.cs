/*
 * A MonoBehaviour base class whose virtual Init does nothing unless a subclass overrides it.
 */
using UnityEngine;

	public class BuildingCommand : MonoBehaviour
	{
		public virtual void Init()
		{
		}
	}
