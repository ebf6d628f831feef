/*
 * Reads rows of the Transactions table, either all of them or the one with a given TransactionID,
 * ordered by TransactionID, and returns the live data reader to the caller. Each Open call builds
 * a fresh DataStore. It joins the transaction set on Transaction or, when none is set, the one in
 * the thread's DeKlarit transaction slot. After reading, the caller calls Dispose or Close, which
 * releases the reader, the connection and the data store in that order.
 */
using System;
using System.Data;
using System.Threading;
using Deklarit.Data;

namespace SelbeVel
{
    #region TransactionsDataReader Class
    public class TransactionsDataReader : IDisposable
    {
        private IDbTransaction daCurrentTransaction;
        private string scmdbuf;
        private bool m_Disposed;
        private bool m_Closed;
        private DataStore dsDefault;
        private ReadWriteConnection connDefault;
        private ReadWriteCommand cmTransactionsSelect;
        private IDataReader TransactionsSelect;

        /// <summary>
        /// NOLOCK lets the query read uncommitted rows. The trailing space is needed because the
        /// Open methods append their WHERE and ORDER BY text directly.
        /// </summary>
        private const string SelectTransactions = "SELECT TM1.[TransactionID], TM1.[UserCode], TM1.[ItemCode], TM1.[DateTimeStamp], TM1.[TransactionType], TM1.[IsSent], TM1.[IsError], TM1.[TransactionTypeName] FROM [Transactions] TM1 WITH (NOLOCK) ";

        public TransactionsDataReader()
        {
        }

        private void init_reader()
        {
            // Releases what an earlier Open left, since the fields below are overwritten.
            Dispose();
            Initialize();
            dsDefault = new DataStore(new SqlServer2005Handler(), "System.Data.SqlClient", Configuration.ConnectionString, DeklaritTransaction.TransactionSlotName);
            m_Disposed = false;
            // Counts as closed until an Open method clears the flag, so Dispose does not try to
            // close a reader that was never opened.
            m_Closed = true;
        }

        public IDbTransaction Transaction
        {
            get { return daCurrentTransaction; }
            set { daCurrentTransaction = value; }
        }

        private CommandBehavior ReaderBehavior
        {
            get { return daCurrentTransaction == null ? Configuration.ReaderCommandBehavior : CommandBehavior.Default; }
        }

        public IDataReader Open()
        {
            init_reader();
            m_Closed = false;
            connDefault = dsDefault.GetReadWriteConnection(daCurrentTransaction);
            cmTransactionsSelect = connDefault.GetCommand(SelectTransactions + "ORDER BY TM1.[TransactionID] ", false);
            TransactionsSelect = cmTransactionsSelect.ExecuteReader(ReaderBehavior);
            return TransactionsSelect;
        }

        public IDataReader OpenByTransactionID(long transactionID)
        {
            init_reader();
            m_Closed = false;
            connDefault = dsDefault.GetReadWriteConnection(daCurrentTransaction);
            cmTransactionsSelect = connDefault.GetCommand(SelectTransactions + "WHERE TM1.[TransactionID] = @TransactionID ORDER BY TM1.[TransactionID] ", false);
            // The parameter is added only when the command has none, so a command that already
            // holds @TransactionID does not get it twice. SetParameter(0, ...) relies on it being
            // the first parameter.
            if (cmTransactionsSelect.IDbCommand.Parameters.Count == 0)
            {
                cmTransactionsSelect.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@TransactionID", DbType.Int64));
            }
            cmTransactionsSelect.SetParameter(0, transactionID);
            TransactionsSelect = cmTransactionsSelect.ExecuteReader(ReaderBehavior);
            return TransactionsSelect;
        }

        public void Dispose()
        {
            if (m_Disposed)
            {
                return;
            }
            m_Disposed = true;
            try
            {
                // Closes the reader only if Open ran and it is still open; setting m_Closed first
                // prevents a second close.
                if (!m_Closed && TransactionsSelect != null)
                {
                    m_Closed = true;
                    TransactionsSelect.Close();
                }
            }
            finally
            {
                try
                {
                    // The nested finally blocks make sure the connection and then the data store
                    // are closed even when an earlier step throws.
                    connDefault?.Close();
                }
                finally
                {
                    Cleanup();
                }
            }
        }

        public void Close()
        {
            Dispose();
        }

        protected void Cleanup()
        {
            dsDefault?.Dispose();
        }

        private void Initialize()
        {
            m_Disposed = false;
            m_Closed = false;
            scmdbuf = "";
            if (Transaction == null)
            {
                // Takes the transaction stored in the thread's named DeKlarit slot, so a reader
                // opened inside an ambient DeklaritTransaction joins it without being passed it.
                Transaction = (IDbTransaction)Thread.GetData(Thread.GetNamedDataSlot(DeklaritTransaction.TransactionSlotName));
            }
        }
    }
    #endregion

}
