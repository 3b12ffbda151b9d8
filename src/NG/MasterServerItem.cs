/*
 * One master server the client may connect to, as listed in the server config.
 */
namespace NG
{
    public class MasterServerItem
    {
        public string m_Name;
        public string m_Ip;
        public int m_Port;

        internal MasterServerItem(JSONObject json)
        {
            m_Name = json.GetString("name", string.Empty);
            m_Ip = json.GetString("ip", "127.0.0.1");
            m_Port = json.GetInt("port", 5000);
        }

        public void DebugPrint()
        {
            Debug.Log("Master server " + m_Name + " at " + m_Ip + ":" + m_Port);
        }
    }
}
