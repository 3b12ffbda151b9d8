// Stand-in for the engine's WWW and WWWForm. WWW runs a UnityWebRequest (see UnityWebRequest.cs) and is a
// CustomYieldInstruction: `yield return www` waits until the response is in. error is null on success,
// "HTTP/1.1 <code> <reason>" for a status >= 400, or the connection failure.
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using UnityEngine.Networking;

namespace UnityEngine
{
	public partial class WWW : CustomYieldInstruction, IDisposable
	{
		readonly UnityWebRequest m_Request;
		Texture2D m_Texture;

		public WWW(string url) : this(url, null, null) { }
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			m_Request = new UnityWebRequest(url, postData == null ? UnityWebRequest.kHttpVerbGET : UnityWebRequest.kHttpVerbPOST,
				new DownloadHandlerBuffer(), postData == null ? null : new UploadHandlerRaw(postData) { contentType = "application/x-www-form-urlencoded" });
			if (headers != null) foreach (var h in headers) m_Request.SetRequestHeader(h.Key, h.Value);
			m_Request.SendWebRequest();
		}

		public override bool keepWaiting { get { return !m_Request.isDone; } }
		public bool isDone { get { return m_Request.isDone; } }
		public string url { get { return m_Request.url; } }
		public float progress { get { return m_Request.downloadProgress; } }
		public float uploadProgress { get { return m_Request.uploadProgress; } }
		public int bytesDownloaded { get { return (int)m_Request.downloadedBytes; } }
		public string error { get { return m_Request.isDone ? m_Request.error : null; } }
		public byte[] bytes { get { return m_Request.downloadHandler.data ?? new byte[0]; } }
		public string text { get { return m_Request.isDone ? m_Request.downloadHandler.text ?? "" : ""; } }
		/// <summary>Response headers, with the status line under "STATUS" as the engine gives it.</summary>
		public Dictionary<string, string> responseHeaders
		{
			get
			{
				var d = new Dictionary<string, string>();
				if (!m_Request.isDone) return d;
				var h = m_Request.GetResponseHeaders();
				if (h != null) foreach (var kv in h) d[kv.Key.ToUpperInvariant()] = kv.Value;
				if (m_Request.statusLine != null) d["STATUS"] = m_Request.statusLine;
				return d;
			}
		}
		/// <summary>The body as an image; an 8x8 placeholder when it is none.</summary>
		public Texture2D texture
		{
			get
			{
				if (m_Texture == null)
				{
					m_Texture = new Texture2D(8, 8);
					if (isDone) LoadImageIntoTexture(m_Texture);
				}
				return m_Texture;
			}
		}
		public void LoadImageIntoTexture(Texture2D tex) { if (isDone && m_Request.downloadHandler.data != null) tex.LoadImage(m_Request.downloadHandler.data); }
		public void Dispose() { m_Request.Dispose(); }

		public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }
		public static string EscapeURL(string s, Encoding e) { return s == null ? null : HttpUtility.UrlEncode(s, e); }
	}

	/// <summary>Stand-in for the engine's WWWForm: fields sent url-encoded.</summary>
	public partial class WWWForm
	{
		readonly StringBuilder m_Body = new StringBuilder();
		public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
		public void AddField(string fieldName, string value, Encoding e)
		{
			if (m_Body.Length > 0) m_Body.Append('&');
			m_Body.Append(WWW.EscapeURL(fieldName, e)).Append('=').Append(WWW.EscapeURL(value ?? "", e));
		}
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(m_Body.ToString()); } }
		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
	}
}
