/*
 * Hands out data access objects. One is a transactions adapter created through Enterprise Library
 * Policy Injection, so configured call handlers can wrap its calls. The others are DeKlarit
 * transactions at a chosen or default isolation level. The two settable properties read and write
 * the shared Enterprise Library configuration context and DeKlarit configuration instances, so
 * setting them through any factory affects every caller.
 */
using System;
using Deklarit.Configuration;
using System.Data;
using Deklarit.Data;
using Microsoft.Practices.EnterpriseLibrary.Common;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.PolicyInjection;

namespace SelbeVel
{
    #region SimpleDataAdapterFactory Class
    /// <summary>
    /// Implementация за фабрикат за обекли от клас DataAdapter.
    /// </summary>
    public class SimpleDataAdapterFactory : 
           IDataAdapterFactory, IConnectedDataAdapterFactory
    {
        #region IConnectedDataAdapterFactory Members

        /// <summary>
        /// Връща обект от клас DataAdapter.
        /// </summary>
        /// <returns></returns>
        public virtual ITransactionsDataAdapter GetTransactionsDataAdapter()
        {
            // The adapter is typed as ITransactionsDataAdapter so that policies can be applied
            // through that interface; each call creates a new instance.
            return PolicyInjection.Create<TransactionsDataAdapter,
            ITransactionsDataAdapter>();
        }

        /// <summary>
        /// Връща обект от клас DeklaritTransaction.
        /// </summary>
        /// <returns></returns>
        public IDeklaritTransaction GetDeklaritTransaction(IsolationLevel level)
        {
            return new DeklaritTransaction(level);
        }

        /// <summary>
        /// Връща обект от клас DeklaritTransaction с стойност на
        /// IsolationLevel по подразбиране.
        /// </summary>
        /// <returns></returns>
        public IDeklaritTransaction GetDeklaritTransaction()
        {
            return new DeklaritTransaction();
        }

        #endregion

        #region IDataAdapterFactory Members

        public Object EnterpriseLibraryConfigurationContext
        {
            get { return EnterpriseLibrary.Instance.ConfigurationContext; }
            set 
            {
                // Throws InvalidCastException when the value is not an IConfigurationSource.
                EnterpriseLibrary.Instance.ConfigurationContext = (IConfigurationSource)value; 
            }
        }

        public IDeklaritConfiguration IDeklaritConfiguration
        {
            get { return Configuration.Instance; }
            set { Configuration.Instance = value; }
        }

        #endregion

    }
    #endregion

}
