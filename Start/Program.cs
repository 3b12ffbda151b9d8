// The start: the engine's part of running the game. It hosts the server stand-in on 127.0.0.1 (unless
// GAME_SERVER_URL points elsewhere on this machine), registers the scenes and assets, loads the first
// scene and runs the frame loop in real time until the game quits. START_TUTORIAL_DONE=1 starts as a
// player who has finished the tutorial (main menu) instead of a new one (tutorial match).
using System;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Start
{
    public static class Program
    {
        public static void Main()
        {
            Boot(Environment.GetEnvironmentVariable("START_TUTORIAL_DONE") == "1");
            FrameLoop.Run();
        }

        /// <summary>Hosts the server stand-in when no URL is set, registers the scenes and loads the first one
        /// (on the next FrameLoop.Step).</summary>
        public static void Boot(bool tutorialDone = false)
        {
            if (Environment.GetEnvironmentVariable("GAME_SERVER_URL") == null)
            {
                int port = int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out var p) ? p : 5080;
                GameServer.Server.Start(port);
                Environment.SetEnvironmentVariable("GAME_SERVER_URL", "http://127.0.0.1:" + port);
                Environment.SetEnvironmentVariable("SELLETRO_URL", "http://127.0.0.1:" + port + "/Authentication/Authenticate");
            }
            if (tutorialDone)
                FinishTutorial();
            Scenes.Register();
            FrameLoop.BeforeFrame -= LogProgress;
            FrameLoop.BeforeFrame += LogProgress;
            SceneManager.LoadScene(Scenes.First);
        }

        static GUIManager.Panel shown = GUIManager.Panel.None;
        static bool loaded;
        static readonly PropertyInfo profileLoaded = typeof(ProfileManager).GetProperty("Loaded", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>Logs the end of the profile load (and where the player was routed) and each panel GUIManager shows.</summary>
        static void LogProgress()
        {
            var profile = Object.FindObjectOfType<ProfileManager>();
            bool now = profile != null && (bool)profileLoaded.GetValue(profile);
            if (now && !loaded)
            {
                var tutorial = Object.FindObjectOfType<TutorialManager>();
                Debug.Log("Start: profile loaded; " + (tutorial != null && tutorial.IsInTutorial() ? "tutorial running" : "no tutorial running")
                    + ", GUIManager panel " + GUIManager.CurrentPanel);
            }
            loaded = now;
            if (GUIManager.CurrentPanel != shown)
                Debug.Log("Start: GUIManager shows panel " + (shown = GUIManager.CurrentPanel));
        }

        /// <summary>Has the in-process server stand-in create this device's player (DEVICE_ID), as the game's first
        /// /player call would, and marks every tutorial step of it done.</summary>
        public static void FinishTutorial()
        {
            string device = SystemInfo.deviceUniqueIdentifier;
            using (var http = new HttpClient())
            {
                var get = new HttpRequestMessage(HttpMethod.Get, Environment.GetEnvironmentVariable("GAME_SERVER_URL") + "/player");
                get.Headers.Add("x-dev", device);
                http.Send(get).EnsureSuccessStatusCode();
            }
            foreach (var player in GameServer.Server.Players.Values.Where(pl => (string)pl["_device"] == device))
                foreach (var key in player.Select(kv => kv.Key).Where(k => k.StartsWith("tutorial_")).ToList())
                    player[key] = true;
        }
    }
}
