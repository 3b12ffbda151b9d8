/*
 * Lets keyboard keys drive the NetworkManager on this object. S starts a server, H a host and C a
 * client while nothing is running and no matchmaker is set; X stops a running host. Turning
 * showGUI off disables every key.
 */
using System.ComponentModel;
using UnityEngine;

namespace UnityEngine.Networking
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    [AddComponentMenu("Network/NetworkManagerHUD2")]
    public class NetworkManagerHUD2 : MonoBehaviour
    {
        public NetworkManager manager;
        [SerializeField] public bool showGUI = true;
        [SerializeField] public int offsetX;
        [SerializeField] public int offsetY;

        private bool showServer;


        private void Awake()
        {
            // Overwrites any manager assigned in the inspector with the one on this GameObject.
            manager = GetComponent<NetworkManager>();
        }

        private void Update()
        {
            if (!showGUI)
                return;

            if (!NetworkClient.active && !NetworkServer.active && manager.matchMaker == null)
            {
                if (UnityEngine.Input.GetKeyDown(KeyCode.S))
                {
                    manager.StartServer();
                }
                if (UnityEngine.Input.GetKeyDown(KeyCode.H))
                {
                    manager.StartHost();
                }
                if (UnityEngine.Input.GetKeyDown(KeyCode.C))
                {
                    manager.StartClient();
                }
            }
            // Both being active means this process is a host; a client-only or server-only session
            // ignores X.
            if (NetworkServer.active && NetworkClient.active)
            {
                if (UnityEngine.Input.GetKeyDown(KeyCode.X))
                {
                    manager.StopHost();
                }
            }
        }
    }
}
