// Stand-in for the game's REST server: an HTTP server on 127.0.0.1 that keeps the players, their cards,
// companies and matches in memory and answers the client's endpoints from that state. It speaks the client's
// body cipher (NetworkRequestManager.Obfuscate/Deobfuscate) both ways. Endpoints live in the Server.*.cs files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

namespace GameServer
{
    public class Req
    {
        public string Method, Path, User, Token, Device;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public JsonNode Body;                // the decrypted body (a form post's fields)
        public JsonObject Bundle => Body?["bundle"] as JsonObject ?? Body as JsonObject ?? new JsonObject();
        public string[] Args;                // the path's captured parts
        public JsonObject Player => Server.FindPlayer(User);
        public int Status = 200;
        public bool Plain;                   // answer without the cipher (the sign-in service)
        public byte[] Image;                 // answer with this PNG instead (the news pictures)
    }

    public static partial class Server
    {
        static readonly List<(string method, Regex path, Func<Req, JsonNode> handler)> routes = new();
        static readonly object gate = new object();
        static readonly Regex versionPrefix = new Regex(@"^/v[0-9][^/]*");

        public static readonly Dictionary<string, JsonObject> Players = new();
        public static readonly Random Rng = new Random();

        static Server()
        {
            StaticRoutes();
            PlayerRoutes();
            CardRoutes();
            ChestRoutes();
            CompanyRoutes();
            SocialRoutes();
            EventRoutes();
            ShopRoutes();
            MatchRoutes();
        }

        /// <summary>Adds a route; `{x}` in the pattern captures one path segment.</summary>
        static void On(string method, string pattern, Func<Req, JsonNode> handler)
        {
            var re = new Regex("^" + Regex.Escape(pattern).Replace(@"\{x}", "([^/]*)") + "/?$");
            routes.Add((method, re, handler));
        }

        /// <summary>Starts listening on 127.0.0.1:port; requests are answered on a background thread.</summary>
        public static HttpListener Start(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var thread = new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); } catch { return; }
                    ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
                }
            }) { IsBackground = true };
            thread.Start();
            return listener;
        }

        static void Serve(HttpListenerContext ctx)
        {
            var req = new Req { Method = ctx.Request.HttpMethod, Path = versionPrefix.Replace(ctx.Request.Url.AbsolutePath, "") };
            foreach (string k in ctx.Request.Headers.AllKeys) req.Headers[k] = ctx.Request.Headers[k];
            req.Headers.TryGetValue("x-user", out req.User);
            req.Headers.TryGetValue("x-token", out req.Token);
            req.Headers.TryGetValue("x-dev", out req.Device);
            string key = (req.User ?? "") + (req.User ?? "");
            string reply;
            try
            {
                string text = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                if (text.TrimStart().StartsWith("{") || text.TrimStart().StartsWith("["))
                {
                    var node = JsonNode.Parse(text);
                    if (node is JsonObject o && o["_"] is JsonValue v && v.TryGetValue(out string sealedBody))
                        node = JsonNode.Parse(Decrypt(sealedBody, key));
                    req.Body = node;
                }
                else if (ctx.Request.ContentType?.StartsWith("application/x-www-form-urlencoded") == true)
                {
                    var form = System.Web.HttpUtility.ParseQueryString(text);
                    req.Body = new JsonObject(form.AllKeys.Where(k => k != null).Select(k => KeyValuePair.Create(k, (JsonNode)form[k])));
                }
                JsonNode answer = null;
                var route = routes.FirstOrDefault(r => (r.method == req.Method || r.method == "*") && r.path.IsMatch(req.Path));
                if (route.handler == null)
                    req.Status = 404;
                else
                {
                    req.Args = route.path.Match(req.Path).Groups.Cast<Group>().Skip(1).Select(g => Uri.UnescapeDataString(g.Value)).ToArray();
                    lock (gate) answer = route.handler(req);
                }
                reply = answer == null ? "{}" : answer.ToJsonString();
                Console.WriteLine("[server] " + req.Method + " " + req.Path + " -> " + req.Status);
            }
            catch (KeyNotFoundException e)
            {
                req.Status = 404;
                reply = new JsonObject { ["msg"] = e.Message }.ToJsonString();
                Console.WriteLine("[server] " + req.Method + " " + req.Path + " -> 404 " + e.Message);
            }
            catch (Exception e)
            {
                req.Status = 500;
                reply = new JsonObject { ["error"] = e.Message }.ToJsonString();
                Console.WriteLine("[server] " + req.Method + " " + req.Path + " failed: " + e);
            }
            byte[] bytes = req.Image ?? Encoding.UTF8.GetBytes(req.Status == 200 && !req.Plain ? Encrypt(reply, key) : reply);
            ctx.Response.StatusCode = req.Status;
            ctx.Response.ContentType = req.Image != null ? "image/png" : "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        // The client encrypts with NetworkRequestManager.Obfuscate and decrypts with Deobfuscate: each falls back
        // to its own placeholder key when playerId+playerId is shorter than 32 characters.
        public static string Decrypt(string text, string key) =>
            Crypt(Convert.FromBase64String(text), key.Length < 32 ? "ENCRYPTION_KEY_PLACEHOLDER_000000000000000000000" : key, false);

        public static string Encrypt(string text, string key) =>
            Crypt(Encoding.UTF8.GetBytes(text), key.Length < 32 ? "DECRYPTION_KEY_PLACEHOLDER_000000000000000000000" : key, true);

        static string Crypt(byte[] data, string key, bool encrypt)
        {
            using var aes = Aes.Create();
            aes.Key = Encoding.UTF8.GetBytes(key.Substring(0, 32));
            aes.IV = Encoding.UTF8.GetBytes(key.Substring(0, 16));
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            using var t = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor();
            byte[] result = t.TransformFinalBlock(data, 0, data.Length);
            return encrypt ? Convert.ToBase64String(result) : Encoding.UTF8.GetString(result);
        }

        public static JsonObject FindPlayer(string id) => id != null && Players.TryGetValue(id, out var p) ? p : null;

        public static string NewId() => Guid.NewGuid().ToString("N").Substring(0, 24);

        public static string Now() => DateTime.UtcNow.ToString("o");

        /// <summary>Reads a data file shipped beside the server (Data/NAME.json).</summary>
        public static JsonNode Data(string name) =>
            JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name + ".json")));

        static int Int(JsonNode n, int fallback = 0)
        {
            if (n is JsonValue v)
            {
                if (v.TryGetValue(out int i)) return i;
                if (v.TryGetValue(out double d)) return (int)d;
                if (v.TryGetValue(out string s) && int.TryParse(s, out i)) return i;
            }
            return fallback;
        }

        static string Str(JsonNode n) => n is JsonValue v && v.TryGetValue(out string s) ? s : n?.ToJsonString();
    }
}
