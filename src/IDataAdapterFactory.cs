/*
 * Hands out the Transactions adapter and holds, settable, the Enterprise Library context and the
 * DeKlarit configuration.
 */
using Deklarit.Configuration;

namespace SelbeVel
{
    public interface IDataAdapterFactory
    {
        ITransactionsDataAdapter GetTransactionsDataAdapter();

        object EnterpriseLibraryConfigurationContext { get; set; }

        IDeklaritConfiguration IDeklaritConfiguration { get; set; }
    }
}
