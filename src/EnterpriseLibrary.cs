/*
 * Holds the Enterprise Library configuration source that every factory shares.
 */
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;

namespace SelbeVel
{
    #region EnterpriseLibrary Class
    /// <summary>
    /// Instance is one shared object.
    /// </summary>
    public class EnterpriseLibrary
    {
        public static readonly EnterpriseLibrary Instance = new EnterpriseLibrary();

        private IConfigurationSource m_ConfigurationContext;

        /// <summary>
        /// The context is null until something sets it, and the setter accepts any value, null
        /// included.
        /// </summary>
        public IConfigurationSource ConfigurationContext
        {
            get { return m_ConfigurationContext; }
            set { m_ConfigurationContext = value; }
        }
    }
    #endregion

}
