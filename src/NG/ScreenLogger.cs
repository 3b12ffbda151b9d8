using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NG
{
    /// <summary>
    /// On-screen log view, kept active only on the server.
    /// </summary>
    public class ScreenLogger : MonoBehaviour
    {
        public Text m_LogLabel;
        private string m_Log;
        private Queue m_LogQueue = new Queue();

        private void Awake()
        {
            if (!GameServer.IsServer)
                gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            if (m_LogLabel == null)
                return;

            // The threaded log event can fire off the main thread, while the handler writes to the
            // UI label.
            Application.logMessageReceivedThreaded += HandleLog;
        }

        private void OnDisable()
        {
            Application.logMessageReceivedThreaded -= HandleLog;

            if (m_LogLabel != null)
                m_LogLabel.text = string.Empty;

            m_LogQueue.Clear();
        }

        void HandleLog(string logString, string stackTrace, LogType type)
        {
            string newString = "[" + type + "]: " + logString;

            // Caps each message at 200 characters; exception stack traces are queued whole after
            // it.
            if (newString.Length > 200)
                newString = newString.Substring(0, 200);

            m_LogQueue.Enqueue(newString + "\n");

            if (type == LogType.Exception)
            {
                newString = stackTrace + "\n";
                m_LogQueue.Enqueue(newString);
            }

            // Removes one entry per call, while an exception adds two, so the queue can grow past
            // 50.
            if (m_LogQueue.Count > 50)
            {
                m_LogQueue.Dequeue();
            }

            m_LogLabel.text = string.Empty;
            foreach (string logItem in m_LogQueue)
            {
                m_LogLabel.text += logItem;
            }
        }
    }
}
