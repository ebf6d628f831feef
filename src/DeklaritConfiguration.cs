/*
 * Supplies the DeKlarit runtime with SQL Server settings. The connection string comes from a
 * configuration provider that can be replaced, and connections are opened through a SQL Server
 * 2005 handler with the SqlClient provider.
 */
using System.Configuration;
using System.Data;
using Deklarit.Data;

namespace SelbeVel
{
    #region DeklaritConfiguration Class
	public class DeklaritConfiguration : 
           Deklarit.Configuration.IDeklaritConfiguration
	{
        /// <summary>
        /// Defaults to DefaultConfigurationProvider, so ConnectionString answers before any
        /// provider is assigned; every read goes through whichever provider is current.
        /// </summary>
        private Deklarit.Configuration.IConfigurationProvider m_ConfigurationProvider = new DefaultConfigurationProvider();
        public DeklaritConfiguration()
        {
        }

        #region IDeklaritConfiguration Members

        public Deklarit.Configuration.IConfigurationProvider
               ConfigurationProvider
        {
            get { return this.m_ConfigurationProvider; }
            set { this.m_ConfigurationProvider = value; }
        }

       
        public string ConnectionString
        {
            get { return m_ConfigurationProvider.ConnectionString; }
        }

        public Deklarit.Configuration.DatabaseEngineType DatabaseEngineType
        {
            get{    return Deklarit.Configuration.DatabaseEngineType.SQLServer;}
        }

       

        /// <summary>
        /// Builds a new connection on every call from the current ConnectionString, so a swapped
        /// provider takes effect on the next call.
        /// </summary>
        public IDbConnection GetConnection()
        {
            IDbmsHandler oSQL = new SqlServer2005Handler();
            return oSQL.NewConnection(ConnectionString, "System.Data.SqlClient");
        }

        #endregion

    }
    #endregion

}
