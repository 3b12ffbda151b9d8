// Test harness: one server stand-in for the whole run, a fresh device and PlayerPrefs file per test, the game
// booted through Start (Loader -> Lobby -> profile load), frame stepping with a bounded wait, the requests the
// server answered, server answers replaced per test, and reflection for the few private members tests read.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class Harness
    {
        public static string Url;

        /// <summary>The engine log of the running test (every Debug.Log*, exceptions included), one entry a line.</summary>
        public static readonly List<string> Log = new();

        /// <summary>Runs when the test assembly loads, before any game type is touched.</summary>
        [ModuleInitializer]
        internal static void Init()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Routes.Insert(0, ("*", new Regex("^/"), Recorder));
            GameServer.Server.Start(port);
            Url = "http://127.0.0.1:" + port;
            Environment.SetEnvironmentVariable("GAME_SERVER_URL", Url);
            Environment.SetEnvironmentVariable("SELLETRO_URL", Url + "/Authentication/Authenticate");
            FrameLoop.BeforeFrame += AwaitReplies;
            Application.logMessageReceivedThreaded += (text, stack, type) => { lock (Log) Log.Add(type + ": " + text
                + (type == LogType.Exception ? " at " + string.Join(" / ", stack.Split('\n').Take(3).Select(l => l.Trim())) : "")); };
        }

        static readonly List<UnityEngine.Networking.UnityWebRequest> Pending =
            Get<List<UnityEngine.Networking.UnityWebRequest>>(typeof(UnityEngine.Networking.UnityWebRequest), "s_Pending");

        /// <summary>Before each frame, waits (2 s at most) for the replies in flight: game time runs ~30x real time in
        /// tests, so a reply would otherwise take the game seconds, and the game's fixed delays would outrun it.</summary>
        static void AwaitReplies()
        {
            for (var clock = System.Diagnostics.Stopwatch.StartNew(); clock.ElapsedMilliseconds < 2000; System.Threading.Thread.Sleep(1))
                lock (Pending) if (Pending.All(r => Get<System.Threading.Tasks.Task>(r, "m_Task").IsCompleted)) return;
        }

        /// <summary>Every request of this test's device that the server stand-in answered: "METHOD /path" (no version prefix)
        /// and its answer.</summary>
        public static readonly List<(string Request, JsonNode Answer)> Served = new();

        /// <summary>Makes the server stand-in answer METHOD PATH ("{x}" = one path segment) with the handler,
        /// ahead of its own route, until the test ends (GameTest.Dispose drops it).</summary>
        public static void Answer(string method, string path, Func<GameServer.Req, JsonNode> handler)
        {
            lock (Routes) { Routes.Insert(1, (method, Pattern(path), handler)); overrides++; }
        }

        internal static void DropAnswers() { lock (Routes) { Routes.RemoveRange(1, overrides); overrides = 0; } lock (Served) Served.Clear(); }

        static int overrides;
        static Regex Pattern(string path) => new Regex("^" + Regex.Escape(path).Replace(@"\{x}", "([^/]*)") + "/?$");
        static readonly List<(string method, Regex path, Func<GameServer.Req, JsonNode> handler)> Routes =
            Get<List<(string, Regex, Func<GameServer.Req, JsonNode>)>>(typeof(GameServer.Server), "routes");

        /// <summary>First route: records the request, then hands it to the route that would have answered it.</summary>
        static JsonNode Recorder(GameServer.Req r)
        {
            var route = Routes.Skip(1).FirstOrDefault(x => (x.method == r.Method || x.method == "*") && x.path.IsMatch(r.Path));
            if (route.handler == null) { r.Status = 404; return null; }
            r.Args = route.path.Match(r.Path).Groups.Cast<Group>().Skip(1).Select(g => Uri.UnescapeDataString(g.Value)).ToArray();
            JsonNode answer = route.handler(r);
            if (r.Device == Environment.GetEnvironmentVariable("DEVICE_ID"))   // not a late answer to an earlier test
                lock (Served) Served.Add((r.Method + " " + r.Path, answer?.DeepClone()));
            return answer;
        }

        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

        /// <summary>Reads a field or property (internal ones too) of an object, or of a type when given a Type.</summary>
        public static T Get<T>(object target, string name)
        {
            var (type, obj) = target is Type t ? (t, null) : (target.GetType(), target);
            for (; type != null; type = type.BaseType)
            {
                if (type.GetField(name, All) is FieldInfo f) return (T)f.GetValue(obj);
                if (type.GetProperty(name, All) is PropertyInfo p) return (T)p.GetValue(obj);
            }
            throw new MissingMemberException(name);
        }

        /// <summary>Calls a method (internal ones too) by name and argument count.</summary>
        public static object Call(object target, string name, params object[] args)
        {
            var (type, obj) = target is Type t ? (t, null) : (target.GetType(), target);
            var m = type.GetMethods(All).First(x => x.Name == name && x.GetParameters().Length == args.Length
                && x.GetParameters().Zip(args, (p, a) => a == null || p.ParameterType.IsInstanceOfType(a)).All(ok => ok));
            return m.Invoke(obj, args);
        }
    }

    /// <summary>Base of every test: its own device id and PlayerPrefs file (so the server makes a new player), a clean frame loop.</summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string Device = "test-" + Guid.NewGuid().ToString("N");
        readonly string prefs = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid().ToString("N") + ".json");

        protected GameTest()
        {
            Environment.SetEnvironmentVariable("DEVICE_ID", Device);
            Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", prefs);
            TearDown();
            PurchaseManager.store = null;   // an interface-typed static: a destroyed store would not read as null
            I2.Loc.LocalizationManager.CurrentLanguage = "ENG";   // the plug-in's static: a language chosen in an earlier test
            lock (Harness.Log) Harness.Log.Clear();
            cursor = 0;
        }

        public void Dispose()
        {
            TearDown();
            Harness.DropAnswers();
            File.Delete(prefs);
        }

        /// <summary>Stops a local host as leaving a match does, destroys every object as a quitting game would (OnDisable/
        /// OnDestroy run, so components drop their subscriptions to the game's static events), then resets the frame loop
        /// and the network statics, which outlive it.</summary>
        static void TearDown()
        {
            if (UnityEngine.Networking.NetworkServer.active) { UnityEngine.Networking.NetworkManager.singleton?.StopHost(); Frames(3); }
            foreach (var go in Harness.Get<List<GameObject>>(typeof(FrameLoop), "s_Objects").ToArray())
                if (go != null && go.transform.parent == null)
                    UnityEngine.Object.DestroyImmediate(go);
            FrameLoop.Reset();
            UnityEngine.Networking.NetworkServer.Reset();
            UnityEngine.Networking.NetworkClient.ShutdownAll();
            NetworkPlayerHub.ClearNetworkPlayers();
        }

        /// <summary>Steps frames until the condition holds; fails the test after maxFrames frames.</summary>
        protected static void Until(Func<bool> done, int maxFrames = 900, string what = null)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return;
                FrameLoop.Step();
                System.Threading.Thread.Sleep(1);   // game time runs ~30x real time: leaves the server time to answer
            }
            string log;
            lock (Harness.Log) log = string.Join("\n", Harness.Log.Where(l => !l.StartsWith("Log:")).TakeLast(20));
            Assert.Fail("timed out after " + maxFrames + " frames waiting for " + (what ?? "the condition") + "; last errors:\n" + log);
        }

        /// <summary>Steps until the server stand-in has answered a request starting with `request` ("POST /player/update/"),
        /// then 10 frames more so the game handles the reply; returns the server's answer.</summary>
        protected static JsonNode Served(string request, int maxFrames = 900)
        {
            JsonNode answer = null;
            Until(() =>
            {
                lock (Harness.Served)
                {
                    int i = Harness.Served.FindIndex(cursor, x => x.Request.StartsWith(request));
                    if (i < 0) return false;
                    answer = Harness.Served[i].Answer;
                    cursor = i + 1;
                    return true;
                }
            }, maxFrames, request);
            Frames(10);   // the reply reaches the game in the next frame (AwaitReplies), which handles it
            return answer;
        }

        static int cursor;   // Served() looks only at requests after the one it returned last

        /// <summary>Fails with the exceptions of this test's engine log, if any.</summary>
        protected static void AssertNoException()
        {
            string e;
            lock (Harness.Log) e = string.Join("\n", Harness.Log.Where(l => l.StartsWith("Exception")));
            Assert.True(e == "", e);
        }

        protected static void Frames(int n) { for (int i = 0; i < n; i++) FrameLoop.Step(); }

        protected static bool Loaded => ProfileManager.Instance != null && ProfileManager.Instance.Loaded;

        /// <summary>The server's stored document of the player on this test's device (null before the first /player).</summary>
        protected JsonObject ServerPlayer => GameServer.Server.Players.Values.FirstOrDefault(p => (string)p["_device"] == Device);

        /// <summary>Creates this device's player on the server and lets the test change it before the game loads it.</summary>
        protected JsonObject PresetPlayer(Action<JsonObject> change)
        {
            using var http = new System.Net.Http.HttpClient();
            var req = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, Harness.Url + "/v" + Application.version + "/player");
            req.Headers.Add("x-dev", Device);
            http.Send(req).EnsureSuccessStatusCode();
            var p = ServerPlayer;
            change(p);
            return p;
        }

        /// <summary>Boots the game as the start does and steps until the profile is loaded. A player who finished the
        /// tutorial (the default: tutorial flags set, a name) lands in the main menu; `settle` then also waits for the
        /// main-menu sequence (its last step opens the daily operations of a new day) and for the battle deck, and
        /// goes back to the main menu. A new player gets the tutorial match. `change` edits the stored player first.</summary>
        protected void Boot(bool tutorialDone = true, Action<JsonObject> change = null, bool settle = true)
        {
            if (tutorialDone || change != null)
                PresetPlayer(p =>
                {
                    if (tutorialDone)
                    {
                        foreach (var k in p.Select(kv => kv.Key).Where(k => k.StartsWith("tutorial_")).ToList()) p[k] = true;
                        p["name"] = "Tester";   // an unnamed player is saved at once
                    }
                    change?.Invoke(p);
                });
            Start.Program.Boot();
            Until(() => Loaded, 3000, "the profile load");
            if (!tutorialDone || !settle) return;
            Until(() => GUIManager.CurrentPanel == GUIManager.Panel.DailyOperationDaily, what: "the main-menu sequence");
            Until(() => PlayerUnitsModule.PlayerUnitsManager.playerBattleDeckLoaded, what: "the battle deck");
            GUIManager.instance.ChangeTo(GUIManager.Panel.MainMenu);
        }
    }
}
