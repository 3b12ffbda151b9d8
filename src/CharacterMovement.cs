/*
 * Network behaviour that only forwards serialization to its base class, writing and reading no
 * fields of its own.
 */
using Photon;
using UnityEngine;
using UnityEngine.Networking;
using Pathfinding;
using UnityStandardAssets.CrossPlatformInput;
using UnityEngine.AI;
using Tier;


public class CharacterMovement : NGNetworkBehaviour
{

	#region UNet
	private void UNetVersion()
	{
	}
	
	public override bool OnSerialize ( UnityEngine.Networking.NetworkWriter writer, bool forceAll )
	{
		var result = default( bool );
		// The base call runs first in the or, so its answer alone decides the result.
		result = base.OnSerialize(writer, forceAll) || result;
		return result;
	}
	
	public override void OnDeserialize ( UnityEngine.Networking.NetworkReader reader, bool initialState )
	{
		base.OnDeserialize(reader, initialState);
	
	}

    #endregion
}
