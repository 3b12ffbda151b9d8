/*
 * Snaps to a source transform's position every frame, and also copies its rotation when
 * copyRotation is set.
 */
using UnityEngine;

public class FollowTransform : NGBehaviour
{
	public Transform sourceTransform;
	public bool copyRotation;

	void Update()
	{
		if(sourceTransform != null)
		{
			cachedTransform.position = sourceTransform.position;
			if(copyRotation) cachedTransform.rotation = sourceTransform.rotation;
		}
	}
}
