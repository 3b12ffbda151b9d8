using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Inherit from this script to create hooks that are called at specific points in the matchmaking process.
/// </summary>

public abstract class LobbyHook : MonoBehaviour
{
	/// <summary>
	/// Called on the server when the lobby and game scenes have been loaded for a player.
	/// </summary>

	public virtual void OnLobbyServerSceneLoadedForPlayer (NetworkManager manager, GameObject lobbyPlayer, GameObject gamePlayer) { }
}
