/*
 * On-screen log for server builds. While enabled, it listens to Unity's log event and shows the
 * last 50 queued entries in m_LogLabel. Each message is prefixed with its log type and cut to 200
 * characters. Exceptions add their stack trace as a separate entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace NG
{
    public class ScreenLogger : MonoBehaviour
    {
        public Text m_LogLabel;
        private string m_Log;
        private Queue m_LogQueue = new Queue();

        private void Awake()
        {
            // Deactivates itself on anything that is not the server.
            if (!GameServer.IsServer)
                gameObject.SetActive(false);
        }

        private void OnEnable()
        {
            if (m_LogLabel == null)
                return;

            // The log event fires on the main thread, where the handler writes to the
            // UI label.
            Application.logMessageReceived += HandleLog;
        }

        private void OnDisable()
        {
            Application.logMessageReceived -= HandleLog;

            if (m_LogLabel != null)
                m_LogLabel.text = string.Empty;

            m_LogQueue.Clear();
        }

        void HandleLog(string logString, string stackTrace, LogType type)
        {
            string newString = "[" + type + "]: " + logString;

            // The 200-character limit includes the "[Type]: " prefix.
            if (newString.Length > 200)
                newString = newString.Substring(0, 200);

            m_LogQueue.Enqueue(newString + "\n");

            if (type == LogType.Exception)
            {
                newString = stackTrace + "\n";
                m_LogQueue.Enqueue(newString);
            }

            // Removes entries until the queue holds at most
            // 50.
            while (m_LogQueue.Count > 50)
            {
                m_LogQueue.Dequeue();
            }

            m_LogLabel.text = string.Empty;
            // The label is rebuilt from the whole queue on every message, oldest entry first.
            foreach (string logItem in m_LogQueue)
            {
                m_LogLabel.text += logItem;
            }
        }
    }
}
