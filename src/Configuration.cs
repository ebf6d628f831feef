/*
 * The DeKlarit configuration that the adapters and readers use. Instance starts as a
 * DeklaritConfiguration and can be replaced.
 */
using System.Data;

namespace SelbeVel
{
    #region Configuration Class
    public class Configuration
    {
        private static Deklarit.Configuration.IDeklaritConfiguration m_Instance = new DeklaritConfiguration();

        public static Deklarit.Configuration.IDeklaritConfiguration Instance
        {
            get { return m_Instance; }
            set { m_Instance = value; }
        }

        public static string ConnectionString
        {
            get { return m_Instance.ConnectionString; }
        }

        /// <summary>
        /// Used by a reader that owns its connection: closing the reader closes the connection.
        /// </summary>
        public static CommandBehavior ReaderCommandBehavior
        {
            get { return CommandBehavior.CloseConnection; }
        }
    }
    #endregion

}
