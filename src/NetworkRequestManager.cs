/*
 * Sends the game's HTTP requests to a versioned server address and hands the decoded response text
 * to callbacks. It also downloads and caches images. Each public entry point starts a coroutine on
 * the single live instance. Those coroutines add player and device headers, wrap any JSON body in
 * an AES-encrypted envelope, and decrypt the reply with a key built from the player id. Awake must
 * run first: it sets the instance and the server address that every request uses. It also
 * registers a low-memory handler that drops the image cache.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Linq;
using System.Text;

public class NetworkRequestManager : MonoBehaviour
{
    /// <summary>
    /// Filled in by Awake as "v" plus the application version.
    /// </summary>
    private static string API_VERSION = string.Empty;
    /// <summary>
    /// Read once when the class loads; the environment variable wins over the built-in default.
    /// </summary>
    private static string BASE_URL = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "https://api.game.example";
    private static NetworkRequestManager _instance;
    /// <summary>
    /// Built in Awake; every request URL is this prefix plus the caller's relative path.
    /// </summary>
    private static string SERVER_URL;

    /// <summary>
    /// Textures are found by their name, which ImageRequestRoutine sets to the source URL;
    /// OnLowMemory replaces the list.
    /// </summary>
    private List<Texture2D> _imageCache = new List<Texture2D>();

    public static NetworkRequestManager Instance
    {
        // Null until Awake runs; if several instances wake, the last one is returned.
        get { return _instance; }
    }

    void Awake()
    {
        _instance = this;

        // For example, version 1.2.3 gives "v1.2.3" and a server address of BASE_URL + "/v1.2.3".
        API_VERSION = "v"+Application.version;
        SERVER_URL = BASE_URL + "/" + API_VERSION;
        UnityEngine.Debug.Log("Server: " + SERVER_URL);
        Application.lowMemory += OnLowMemory;
    }

    /// <summary>
    /// Encodes the JSON's ToString form as UTF-8 bytes.
    /// </summary>
    internal static byte[] ConvertJSONtoByteData(JSONObject bundle)
    {
        UTF8Encoding encoding = new UTF8Encoding();
        return encoding.GetBytes(bundle.ToString());
    }

    /// <summary>
    /// Starts from the profile headers and adds the JSON content type; Dictionary.Add throws if
    /// that key is already present.
    /// </summary>
    internal static Dictionary<string, string> GetWWWHeader(JSONObject bundle)
    {
        Dictionary<string, string> header = ProfileManager.GetWWWHeader();
        header.Add("Content-Type", "application/json");
        return header;
    }

    /// <summary>
    /// With no body, RequestRoutine issues a GET with the profile's player id and token.
    /// </summary>
    internal void Request(string url, Action<string> callback)
    {
        StartCoroutine(RequestRoutine(url, (JSONObject)null, (Dictionary<string,string>) null, callback));
    }

    internal void Request(string url, JSONObject postData, Dictionary<string, string> header, Action<string> callback)
    {
        StartCoroutine(RequestRoutine(url, postData, header, callback));
    }

    /// <summary>
    /// Uses the given id and token in place of the ProfileManager values, for both headers and the
    /// encryption key.
    /// </summary>
    internal void Request(string url, JSONObject postData, Dictionary<string, string> header, string id, string token, Action<string> callback)
    {
        StartCoroutine(RequestRoutine(url, postData, header, id, token, callback));
    }

    /// <summary>
    /// The header dictionary must be non-null and must not already hold the x-encrypted, x-user or
    /// x-client keys, since LegacyRequestRoutine adds them.
    /// </summary>
    internal void LegacyRequest(string url, byte[] postData, Dictionary<string, string> header, Action<string> callback)
    {
        StartCoroutine(LegacyRequestRoutine(url, postData, header, callback));
    }

    internal void RequestImage(string url, Action<Texture2D> callback)
    {
        // Without a callback there is nowhere to deliver a texture, so no download starts.
        if (callback == null)
            return;

        if (string.IsNullOrEmpty(url))
        {
            callback(null);
            return;
        }
        // Linear search by texture name; a hit is returned at once with no network call.
        Texture2D img = _imageCache.Find(x => x.name == url);
        if (img != null)
        {
            callback(img);
            return;
        }

        StartCoroutine(ImageRequestRoutine(url, callback));
    }

    IEnumerator ImageRequestRoutine(string url, Action<Texture2D> callback)
    {
        if (string.IsNullOrEmpty(url))
        {
            if (callback != null)
                callback(null);
            yield break;
        }
        var req = UnityWebRequestTexture.GetTexture(url);
        // Yields until the download finishes or fails.
        yield return req.Send();
        if (!string.IsNullOrEmpty(req.error))
        {
            Debug.LogError(req.error);
            if (callback != null)
                callback(null);
        } 
        else
        {
            var tex = ((DownloadHandlerTexture)req.downloadHandler).texture;
            if(callback != null)
            {
                // The Unity object check treats a missing or destroyed texture as false.
                if (tex)
                {
                    // Naming the texture after its URL is what lets RequestImage find it in the
                    // cache later.
                    tex.name = url;
                    _imageCache.Add(tex);
                    callback(tex);
                }
                else
                {
                    callback(null);
                }
            }
        }
        req.Dispose();
    }

    IEnumerator RequestRoutine(string url, JSONObject postData, Dictionary<string, string> header, Action<string> callback)
    {
        string playerId = ProfileManager.m_PlayerId;
        // A POST starts with an empty body; the upload handler set below replaces it with the
        // encrypted envelope.
        UnityWebRequest req = postData == null ? UnityWebRequest.Get(SERVER_URL + url) : UnityWebRequest.Post(SERVER_URL + url, string.Empty);
        req.SetRequestHeader("x-token", ProfileManager.m_ServerToken);
        req.SetRequestHeader("x-dev",SystemInfo.deviceUniqueIdentifier);
        req.SetRequestHeader("x-encrypted", "true");
        req.SetRequestHeader("x-user", playerId);
        req.SetRequestHeader("x-client", Application.version);
        if (postData != null)
        {
            string key = playerId + playerId;
            string encrypted = ObfuscateBody(postData.print(false), key);
            // The body becomes {"_":"<base64 ciphertext>"}; Base64 has no quotes or backslashes,
            // so no escaping is needed.
            req.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes("{\"_\":\"" + encrypted + "\"}"));
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/json");
        }
        // Caller headers are applied after the standard ones.
        if (header != null)
        {
            foreach (KeyValuePair<string, string> h in header)
            {
                req.SetRequestHeader(h.Key, h.Value);
            }
        }
        yield return req.Send();
        // Only transport failures and status 498 take the error path, and the callback is not
        // called there. Any other HTTP status, 500 for example, falls through and its body is
        // decrypted.
        if (req.isNetworkError || req.responseCode == 498)
        {
            Debug.LogError("Request: ERROR RESPONSE " + url + ": " + req.error);
            
            if (req.responseCode != 404)
                GUIManager.ShowNetworkErrorDialog(I2.Loc.ScriptLocalization.Get("MoW/NET_ERROR"));
        }
        else
        {
            string key = playerId + playerId;
            string decrypted = DeobfuscateBody(req.downloadHandler.text, key);
            if (callback != null)
            {            
                callback(decrypted);
            }
        }
        req.Dispose();
    }

    /// <summary>
    /// Unlike the overload above, status 498 is not treated as an error here, and header entries
    /// with null values are skipped.
    /// </summary>
    IEnumerator RequestRoutine(string url, JSONObject postData, Dictionary<string, string> header, string playerId, string token, Action<string> callback)
    {
        UnityWebRequest req = postData == null ? UnityWebRequest.Get(SERVER_URL + url) : UnityWebRequest.Post(SERVER_URL + url, string.Empty);
        req.SetRequestHeader("x-token", token);
        req.SetRequestHeader("x-dev", SystemInfo.deviceUniqueIdentifier);
        req.SetRequestHeader("x-encrypted", "true");
        req.SetRequestHeader("x-user", playerId);
        req.SetRequestHeader("x-client", Application.version);
        if (postData != null)
        {
            string key = playerId + playerId;
            string encrypted = ObfuscateBody(postData.print(false), key);
            req.uploadHandler = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes("{\"_\":\"" + encrypted + "\"}"));
            req.downloadHandler = new DownloadHandlerBuffer();
            req.SetRequestHeader("Content-Type", "application/json");
        }
        if (header != null)
        {
            foreach (KeyValuePair<string, string> h in header)
            {
                if (h.Value == null)
                    continue;

                req.SetRequestHeader(h.Key, h.Value);
            }
        }
        yield return req.Send();
        if (req.isNetworkError)
        {            
            Debug.LogError("Request: ERROR RESPONSE " + url + ": " + req.error);
            if (req.responseCode != 404)
                GUIManager.ShowNetworkErrorDialog(I2.Loc.ScriptLocalization.Get("MoW/NET_ERROR"));
        }
        else
        {
            string key = playerId + playerId;
            string decrypted = DeobfuscateBody(req.downloadHandler.text, key);
            if (callback != null)
            {
                callback(decrypted);
            }
        }
        req.Dispose();
    }

    /// <summary>
    /// Older WWW-based path: the raw byte body is decoded as UTF-8, encrypted and rewrapped in the
    /// same envelope as RequestRoutine.
    /// </summary>
    IEnumerator LegacyRequestRoutine(string url, byte[] postData, Dictionary<string, string> header, Action<string> callback)
    {
        string playerId = ProfileManager.m_PlayerId;
        if (postData != null)
        {
            string key = playerId + playerId;
            string encrypted = ObfuscateBody(Encoding.UTF8.GetString(postData), key);
            postData = Encoding.UTF8.GetBytes("{\"_\":\"" + encrypted + "\"}");
        }
        // These keys are added to the caller's dictionary itself, so passing the same dictionary
        // twice makes Add throw.
        header.Add("x-encrypted", "true");
        header.Add("x-user", playerId);
        header.Add("x-client", Application.version);
        WWW www = new WWW(SERVER_URL + url, postData, header);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            // Any error message containing "403" shows the maintenance dialog instead of the
            // generic network error.
            bool maintenace = www.error.Contains("403");

            if (maintenace)
                GUIManager.ShowNetworkErrorDialog(I2.Loc.ScriptLocalization.Get("MoW/MAINTENANCE"));
            else
                GUIManager.ShowNetworkErrorDialog(I2.Loc.ScriptLocalization.Get("MoW/NET_ERROR"));

            Debug.LogError("RequestL ERROR RESPONSE " + url + ": " + www.error);
        }
        else
        {
            string key = playerId + playerId;
            string decrypted = DeobfuscateBody(www.text, key);
            // Called without a null check, so LegacyRequest needs a callback.
            callback(decrypted);
        }
        www.Dispose();
        www = null;
        header = null;
        postData = null;
    }

    /// <summary>
    /// Null or empty text is returned as is. If encryption throws, the original text is sent
    /// unencrypted.
    /// </summary>
    internal static string ObfuscateBody(string s, string key)
    {
        if (String.IsNullOrEmpty(s))
        {
            return s;
        }
        try
        {
            s = Obfuscate(s, key);
        }
        catch (Exception) { }
        return s;
    }

    /// <summary>
    /// Null or empty text is returned as is. If decryption throws, for example on non-Base64 input,
    /// the text is returned unchanged.
    /// </summary>
    internal static string DeobfuscateBody(string s, string key)
    {
        if (String.IsNullOrEmpty(s))
        {
            return s;
        }
        try
        {
            s = Deobfuscate(s, key);
        }
        catch (Exception) { }
        return s;
    }

    /// <summary>
    /// AES in CBC mode with PKCS7 padding, using a 32-character key and the key's first 16
    /// characters as the IV. A 5-byte input pads to one 16-byte block, which becomes 24 Base64
    /// characters.
    /// </summary>
    internal static string Obfuscate(string toEncrypt, string key)
    {
        // Keys shorter than 32 characters are replaced by a fixed fallback, so both Substring
        // calls below stay in range.
        if (key == string.Empty || key.Length < 32)
            key = "ENCRYPTION_KEY_PLACEHOLDER_000000000000000000000";
        byte[] keyArray = Encoding.UTF8.GetBytes(key.Substring(0, 32));
        byte[] ivArray = Encoding.UTF8.GetBytes(key.Substring(0, 16));
        byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);
        RijndaelManaged rDel = new RijndaelManaged();
        rDel.Key = keyArray;
        rDel.IV = ivArray;
        rDel.Mode = CipherMode.CBC;
        rDel.Padding = PaddingMode.PKCS7;
        ICryptoTransform cTransform = rDel.CreateEncryptor();
        byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
        return Convert.ToBase64String(resultArray, 0, resultArray.Length);
    }

    internal static string Deobfuscate(string toDecrypt, string key)
    {
        if (key == string.Empty || key.Length < 32)
            key = "DECRYPTION_KEY_PLACEHOLDER_000000000000000000000";
        byte[] keyArray = Encoding.UTF8.GetBytes(key.Substring(0, 32));
        byte[] ivArray = Encoding.UTF8.GetBytes(key.Substring(0, 16));
        byte[] toDecryptArray = Convert.FromBase64String(toDecrypt);
        RijndaelManaged rDel = new RijndaelManaged();
        rDel.Key = keyArray;
        rDel.IV = ivArray;
        rDel.Mode = CipherMode.CBC;
        rDel.Padding = PaddingMode.PKCS7;
        ICryptoTransform cTransform = rDel.CreateDecryptor();
        // The decrypted bytes are read back as UTF-8, matching the encoding used when encrypting.
        byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
        return Encoding.UTF8.GetString(resultArray);
    }

    void OnLowMemory()
    {
        // Server builds skip cache clearing entirely.
        if(NG.GameServer.IsServer)
        {
            return;
        }
        if (MatchManager.instance != null)
        {
            // Dropping the list removes the cache's references, so UnloadUnusedAssets can free
            // textures nothing else holds.
            _imageCache = new List<Texture2D>();
            Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
    }
}
