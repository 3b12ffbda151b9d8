/*
 * Room connector that joins a game server over UNET using a RoomAccessPacket. ConnectToGame
 * restarts the WaitForConnection coroutine. That coroutine points NGNetworkManager at the room's
 * address and port and retries StartClient up to a configured number of times, each attempt with
 * its own timeout. On failure it invokes onConnectFailed. On success it sends the access token as
 * an AccessMsgType message, invokes onConnected, and then stays alive until the client
 * disconnects.
 */
using UnityEngine;
using System.Collections;
using Barebones.MasterServer;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using Barebones.Logging;

namespace NG
{
    public class NGRoomConnector : Barebones.MasterServer.RoomConnector
    {
        public bool IsConnecting { get; private set; }
        public System.Action onConnectFailed;
        public System.Action onConnected;
        protected Coroutine WaitConnectionCoroutine;

        protected override void Awake()
        {
            base.Awake();
            IsConnecting = false;
        }

        public LogLevel LogLevel = LogLevel.Warn;
        protected BmLogger Logger = Msf.Create.Logger(typeof(UnetRoomConnector).Name);


        protected void Start()
        {
            Logger.LogLevel = LogLevel;
        }

        public override void ConnectToGame(RoomAccessPacket access)
        {
            Logger.Debug("Trying to connect to server at address: " + access.RoomIp + ":" + access.RoomPort);

            // Only one connection coroutine runs at a time. A new request stops the previous one,
            // even if it is only waiting for a disconnect.
            if (WaitConnectionCoroutine != null)
                StopCoroutine(WaitConnectionCoroutine);

            WaitConnectionCoroutine = StartCoroutine(WaitForConnection(access));
        }

        public IEnumerator WaitForConnection(RoomAccessPacket access)
        {
            var networkManager = NGNetworkManager.instance;
            networkManager.networkAddress = access.RoomIp;
            networkManager.networkPort = access.RoomPort;

            Logger.Debug("Connecting to game server... " + networkManager.networkAddress + ":" + networkManager.networkPort);

            networkManager.maxConnections = 999;

            IsConnecting = true;

            // Try to connect 5 times
            int attempts = GameConfig.GetConfigValue("ROOM_CONNECTION_COUNT", 5);

            networkManager.Disconnect();

            // A configured count of zero or less skips every attempt.
            while (attempts > 0 && !networkManager.IsClientConnected())
            {
                Logger.Info("Trying to connect to " + access);

                // Default timeout is 5 seconds
                var timeUntilTimeout = GameConfig.GetConfigValue("ROOM_CONNECTION_TIMEOUT", 5f);

                networkManager.StartClient();

                while (!networkManager.IsClientConnected())
                {
                    yield return null;

                    // Uses unscaled time, so the timeout keeps running when timeScale is 0.
                    timeUntilTimeout -= Time.unscaledDeltaTime;

                    if (timeUntilTimeout < 0f)
                    {
                        Logger.Info("Timed out while connecting.");
                        networkManager.Disconnect();
                        break;
                    }
                }

                attempts--;
            }

            IsConnecting = false;

            if (!networkManager.IsClientConnected())
            {
                Logger.Warn("Client failed to connect to game server: " + access);

				if (onConnectFailed != null) {
					onConnectFailed();
				}

                WaitConnectionCoroutine = null;
                yield break;
            }

            Logger.Info("Connected to game server, about to send access");

            // Send access
            if (networkManager.client != null)
            {
                networkManager.client.connection.Send(UnetGameRoom.AccessMsgType, new StringMessage(access.Token));
            }

			if (onConnected != null) {
				onConnected();
			}
            
            // Wait until disconnected
            while (networkManager.IsClientConnected())
                yield return null;

            Logger.Info("Disconnected from game server.");
        }
    }
}
