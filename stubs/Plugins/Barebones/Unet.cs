// Stand-in for the Barebones master server's UNET room scripts (UnetGameRoom, UnetRoomConnector): a game room
// component naming its map and the access message type; no room is ever registered with a master.
using Barebones.MasterServer;
using UnityEngine;
using UnityEngine.Networking;

public class UnetGameRoom : MonoBehaviour
{
	public const short AccessMsgType = 3000;
	public static UnetGameRoom ActiveUnetGameRoom;
	public string MapName;

	protected virtual void Awake() { ActiveUnetGameRoom = this; }
	protected virtual void OnDestroy() { if (ActiveUnetGameRoom == this) ActiveUnetGameRoom = null; }

	public virtual void ClientDisconnected(NetworkConnection connection) { }
}

public class UnetRoomConnector : RoomConnector
{
	public override void ConnectToGame(RoomAccessPacket access) { }
}
