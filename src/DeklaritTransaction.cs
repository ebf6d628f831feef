/*
 * A database transaction that adapters and readers created after it on the same thread join: it
 * opens its own connection through Configuration.Instance and keeps its transaction in the
 * thread's named slot until Commit or Rollback ends it.
 */
using System.Data;
using System.Threading;

namespace SelbeVel
{
    #region DeklaritTransaction Class
    public class DeklaritTransaction : Deklarit.Data.IDeklaritTransaction
    {
        public const string TransactionSlotName = "SelbeVel.DeklaritTransaction";

        private IDbConnection m_Connection;
        private IDbTransaction m_Transaction;

        public DeklaritTransaction() : this(IsolationLevel.Unspecified)
        {
        }

        public DeklaritTransaction(IsolationLevel isolationLevel)
        {
            m_Connection = Configuration.Instance.GetConnection();
            m_Connection.Open();
            m_Transaction = m_Connection.BeginTransaction(isolationLevel);
            Thread.SetData(Thread.GetNamedDataSlot(TransactionSlotName), m_Transaction);
        }

        public void Commit()
        {
            try { m_Transaction.Commit(); }
            finally { End(); }
        }

        public void Rollback()
        {
            try { m_Transaction.Rollback(); }
            finally { End(); }
        }

        private void End()
        {
            Thread.SetData(Thread.GetNamedDataSlot(TransactionSlotName), null);
            m_Connection.Close();
        }
    }
    #endregion

}
