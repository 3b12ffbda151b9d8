/*
 * Network behaviour that only forwards serialization and deserialization to its base class, adding
 * no synced state of its own.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Networking;
using Random = UnityEngine.Random;
using AI;
using Tier;

public class CharacterAI : NGNetworkBehaviour
{
	#region UNET

	private void UNetVersion()
	{
	}
	
	public override bool OnSerialize ( UnityEngine.Networking.NetworkWriter writer, bool forceAll )
	{
		var result = default( bool );
		// The base call sits left of the or, so it always runs; with result starting false, the
		// base's answer is returned unchanged.
		result = base.OnSerialize(writer, forceAll) || result;
		return result;
	}
	
	public override void OnDeserialize ( UnityEngine.Networking.NetworkReader reader, bool initialState )
	{
		base.OnDeserialize(reader, initialState);
	
	}
    #endregion
}
