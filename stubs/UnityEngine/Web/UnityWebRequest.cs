// Stand-in for the engine's UnityWebRequest, its handlers and UnityWebRequestTexture: real HTTP through HttpClient,
// run on the thread pool. The result is published on the main thread by a FrameLoop.BeforeFrame poll, which sets
// isDone on the request and on its UnityWebRequestAsyncOperation (so `yield return req.SendWebRequest()` waits).
// Errors as the engine: a connection failure sets isNetworkError and error; a status >= 400 sets isHttpError and
// error "HTTP/1.1 <code> <reason>".
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
	public partial class UnityWebRequest : IDisposable
	{
		public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT",
			kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

		static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
		static readonly List<UnityWebRequest> s_Pending = new List<UnityWebRequest>();
		static bool s_Hooked;

		readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		Dictionary<string, string> m_ResponseHeaders;
		Task<Result> m_Task;
		UnityWebRequestAsyncOperation m_Op;

		public string url { get; set; }
		public string method { get; set; } = kHttpVerbGET;
		public UploadHandler uploadHandler { get; set; }
		public DownloadHandler downloadHandler { get; set; }
		/// <summary>Seconds; 0 waits for ever.</summary>
		public int timeout { get; set; }
		/// <summary>
		/// chunkedTransfer and useHttpContinue are only held in this stub and never reach the
		/// HttpRequestMessage; in Unity they change how the body is sent.
		/// </summary>
		public bool chunkedTransfer { get; set; }
		public bool useHttpContinue { get; set; } = true;
		/// <summary>
		/// redirectLimit is only held in this stub; HttpClient follows redirects by its own handler
		/// settings, whereas Unity stops once this many redirects have been followed.
		/// </summary>
		public int redirectLimit { get; set; } = 32;
		public long responseCode { get; private set; }
		public bool isDone { get; private set; }
		public bool isNetworkError { get; private set; }
		public bool isHttpError { get; private set; }
		public string error { get; private set; }
		/// <summary>
		/// Progress is a fixed 0.5 while the request runs and uploadProgress stays 0 until done,
		/// unlike Unity, which reports the fraction actually transferred.
		/// </summary>
		public float downloadProgress { get { return isDone ? 1f : m_Task != null ? 0.5f : 0f; } }
		public float uploadProgress { get { return isDone ? 1f : 0f; } }
		public ulong downloadedBytes { get; private set; }
		public bool isModifiable { get { return m_Task == null; } }
		internal string statusLine { get; private set; }

		public UnityWebRequest() { }
		public UnityWebRequest(string url) { this.url = url; }
		public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
		public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
		{
			this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
		}

		public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
		public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
		public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }
		public static UnityWebRequest Put(string uri, byte[] body) { return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(body)); }
		public static UnityWebRequest Put(string uri, string body) { return Put(uri, Encoding.UTF8.GetBytes(body)); }
		/// <summary>The string is sent url-encoded as a form body, as the engine does.</summary>
		public static UnityWebRequest Post(string uri, string postData)
		{
			byte[] data = string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(WWW.EscapeURL(postData));
			return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(data) { contentType = "application/x-www-form-urlencoded" });
		}
		public static UnityWebRequest Post(string uri, WWWForm form)
		{
			var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(form.data));
			foreach (var h in form.headers) r.SetRequestHeader(h.Key, h.Value);
			return r;
		}
		public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
		{
			var f = new WWWForm();
			foreach (var kv in formFields) f.AddField(kv.Key, kv.Value);
			return Post(uri, f);
		}

		public void SetRequestHeader(string name, string value) { m_RequestHeaders[name] = value; }
		public string GetRequestHeader(string name) { string v; return m_RequestHeaders.TryGetValue(name, out v) ? v : null; }
		public string GetResponseHeader(string name) { string v; return m_ResponseHeaders != null && m_ResponseHeaders.TryGetValue(name, out v) ? v : null; }
		public Dictionary<string, string> GetResponseHeaders() { return m_ResponseHeaders; }

		public UnityWebRequestAsyncOperation SendWebRequest()
		{
			// A second send hands back the first operation in this stub, whereas Unity throws an
			// InvalidOperationException if a request is sent again.
			if (m_Op != null) return m_Op;
			m_Op = new UnityWebRequestAsyncOperation { webRequest = this };
			m_Task = Run(BuildMessage(), timeout);
			lock (s_Pending)
			{
				s_Pending.Add(this);
				if (!s_Hooked) { s_Hooked = true; FrameLoop.BeforeFrame += Poll; }
			}
			return m_Op;
		}
		[Obsolete("Use SendWebRequest")]
		public UnityWebRequestAsyncOperation Send() { return SendWebRequest(); }

		/// <summary>
		/// Only a flag is set in this stub: the HTTP call keeps running, and its result is replaced
		/// by "Request aborted" at the poll after it completes, whereas Unity stops the transfer as
		/// soon as it can.
		/// </summary>
		public void Abort() { m_Aborted = true; }
		bool m_Aborted;
		public void Dispose() { }

		HttpRequestMessage BuildMessage()
		{
			var msg = new HttpRequestMessage(new HttpMethod(method), url);
			byte[] body = uploadHandler != null ? uploadHandler.data : null;
			if (body != null)
			{
				msg.Content = new ByteArrayContent(body);
				if (!string.IsNullOrEmpty(uploadHandler.contentType)) msg.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
			}
			foreach (var h in m_RequestHeaders)
			{
				if (msg.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
				if (msg.Content == null) msg.Content = new ByteArrayContent(new byte[0]);
				msg.Content.Headers.Remove(h.Key);
				msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
			}
			return msg;
		}

		sealed class Result
		{
			public long code; public byte[] data; public string error, status; public bool network;
			public Dictionary<string, string> headers;
		}

		static async Task<Result> Run(HttpRequestMessage msg, int timeoutSeconds)
		{
			var r = new Result();
			using (var cts = new CancellationTokenSource())
			{
				if (timeoutSeconds > 0) cts.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds));
				try
				{
					using (var resp = await s_Client.SendAsync(msg, cts.Token).ConfigureAwait(false))
					{
						r.code = (long)resp.StatusCode;
						r.data = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
						r.headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						foreach (var h in resp.Headers) r.headers[h.Key] = string.Join(", ", h.Value);
						foreach (var h in resp.Content.Headers) r.headers[h.Key] = string.Join(", ", h.Value);
						r.status = "HTTP/" + resp.Version.ToString(2) + " " + r.code + " " + resp.ReasonPhrase;
						if (r.code >= 400) r.error = r.status;
					}
				}
				catch (OperationCanceledException) { r.network = true; r.error = "Request timeout"; }
				catch (Exception e) { r.network = true; r.error = e is HttpRequestException ? "Cannot connect to destination host" : e.Message; }
			}
			return r;
		}

		static void Poll()
		{
			List<UnityWebRequest> done = null;
			lock (s_Pending)
			{
				for (int i = s_Pending.Count - 1; i >= 0; i--)
					if (s_Pending[i].m_Task.IsCompleted) { (done = done ?? new List<UnityWebRequest>()).Add(s_Pending[i]); s_Pending.RemoveAt(i); }
			}
			if (done != null) for (int i = done.Count - 1; i >= 0; i--) done[i].Finish();
		}

		void Finish()
		{
			Result r = m_Task.Result;
			if (m_Aborted) { r = new Result { network = true, error = "Request aborted" }; }
			responseCode = r.code;
			error = r.error;
			isNetworkError = r.network;
			isHttpError = !r.network && r.code >= 400;
			m_ResponseHeaders = r.headers;
			statusLine = r.status;
			downloadedBytes = (ulong)(r.data != null ? r.data.Length : 0);
			if (downloadHandler != null) downloadHandler.Receive(r.network ? null : r.data);
			isDone = true;
			m_Op.progress = 1f;
			m_Op.isDone = true;
		}
	}

	public partial class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; internal set; }
	}

	public partial class UploadHandler : IDisposable
	{
		public byte[] data { get; protected set; }
		public string contentType { get; set; }
		public float progress { get { return 0f; } }
		public void Dispose() { }
	}

	public partial class UploadHandlerRaw : UploadHandler
	{
		public UploadHandlerRaw(byte[] data) { this.data = data; }
	}

	public partial class DownloadHandler : IDisposable
	{
		byte[] m_Data;
		public bool isDone { get; private set; }
		public byte[] data { get { return m_Data; } }
		/// <summary>The body decoded as UTF-8 (a leading byte-order mark dropped).</summary>
		public string text
		{
			get
			{
				if (m_Data == null) return null;
				int skip = m_Data.Length >= 3 && m_Data[0] == 0xEF && m_Data[1] == 0xBB && m_Data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(m_Data, skip, m_Data.Length - skip);
			}
		}
		internal virtual void Receive(byte[] body) { m_Data = body; isDone = true; }
		public void Dispose() { }
	}

	public partial class DownloadHandlerBuffer : DownloadHandler
	{
		public static string GetContent(UnityWebRequest www) { return www.downloadHandler != null ? www.downloadHandler.text : null; }
	}

	public partial class DownloadHandlerTexture : DownloadHandler
	{
		Texture2D m_Texture;
		public DownloadHandlerTexture() { }
		public DownloadHandlerTexture(bool readable) { }
		/// <summary>The image decoded (size read from the PNG/JPEG header); null when the body is no image.</summary>
		public Texture2D texture { get { return m_Texture; } }
		internal override void Receive(byte[] body)
		{
			base.Receive(body);
			if (body == null) return;
			var t = new Texture2D(2, 2);
			m_Texture = t.LoadImage(body) ? t : null;
		}
		public static Texture2D GetContent(UnityWebRequest www) { var h = www.downloadHandler as DownloadHandlerTexture; return h != null ? h.texture : null; }
	}

	public static partial class UnityWebRequestTexture
	{
		public static UnityWebRequest GetTexture(string uri) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null); }
		/// <summary>
		/// The nonReadable flag is ignored in this stub, so the texture always stays readable; in
		/// Unity, true leaves no CPU-readable copy of the pixels.
		/// </summary>
		public static UnityWebRequest GetTexture(string uri, bool nonReadable) { return GetTexture(uri); }
	}
}
