/*
 * Hands out the Transactions adapter and starts DeKlarit transactions, at a chosen or default
 * isolation level.
 */
using System.Data;
using Deklarit.Data;

namespace SelbeVel
{
    public interface IConnectedDataAdapterFactory
    {
        ITransactionsDataAdapter GetTransactionsDataAdapter();

        IDeklaritTransaction GetDeklaritTransaction(IsolationLevel level);

        IDeklaritTransaction GetDeklaritTransaction();
    }
}
