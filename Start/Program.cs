// The start: the engine's part of running the game. It hosts the server stand-in on 127.0.0.1 (unless
// GAME_SERVER_URL points elsewhere on this machine), registers the scenes and assets, loads the first
// scene and runs the frame loop in real time until the game quits.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Start
{
    public static class Program
    {
        public static void Main()
        {
            Boot();
            FrameLoop.Run();
        }

        /// <summary>Hosts the server stand-in when no URL is set, registers the scenes and loads the first one.</summary>
        public static void Boot()
        {
            if (Environment.GetEnvironmentVariable("GAME_SERVER_URL") == null)
            {
                int port = int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out var p) ? p : 5080;
                GameServer.Server.Start(port);
                Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + port);
                Environment.SetEnvironmentVariable("SELLETRO_URL", "http://127.0.0.1:" + port + "/Authentication/Authenticate");
            }
            Scenes.Register();
            SceneManager.LoadScene(Scenes.First);
        }
    }
}
