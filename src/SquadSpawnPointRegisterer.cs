/*
 * Registers a team spawn point with MatchManager on the server, polling each frame until the
 * manager exists and its match is starting; non-server clients destroy the object.
 */
using System.Collections;
using UnityEngine.Networking;

public class SquadSpawnPointRegisterer : NGNetworkBehaviour
{
	public int TeamIndex;

	public override void OnStartClient()
	{
		base.OnStartClient();

		if(!isServer)
		{
			Destroy(gameObject);
			return;
		}
	}

	[ServerCallback]
	private IEnumerator Start()
	{
		if(!NetworkServer.active)
		{
			yield break;
		}

		while (!MatchManager.instance || !MatchManager.instance.matchStarting)
		{
			yield return null;
		}

		MatchManager.instance.RegisterTeamSquadSpawnPoint(gameObject, TeamIndex);
	}
}
