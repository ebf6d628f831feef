/*
 * Typed DataSet for the Transactions table: the eight columns that the adapters read and write,
 * keyed by TransactionID. A new row takes a negative id until the database gives it its own.
 */
using System;
using System.Collections;
using System.Data;

namespace SelbeVel
{
    #region TransactionsDataSet Class
    /// <summary>
    /// The constructor adds the table that the Transactions property finds by name and casts.
    /// </summary>
    public class TransactionsDataSet : DataSet
    {
        public TransactionsDataSet()
        {
            DataSetName = "TransactionsDataSet";
            Tables.Add(new TransactionsDataTable());
        }

        public TransactionsDataTable Transactions
        {
            get { return (TransactionsDataTable)Tables["Transactions"]; }
        }

        /// <summary>
        /// DataTable itself is not IEnumerable. GetEnumerator here is what lets foreach run over
        /// ds.Transactions with a typed row variable.
        /// </summary>
        public class TransactionsDataTable : DataTable, IEnumerable
        {
            public TransactionsDataTable() : base("Transactions")
            {
                DataColumn transactionID = Columns.Add("TransactionID", typeof(long));
                // Seed and step of -1 give rows -1, -2, -3 as NewTransactionsRow is called.
                transactionID.AutoIncrement = true;
                transactionID.AutoIncrementSeed = -1;
                transactionID.AutoIncrementStep = -1;
                Columns.Add("UserCode", typeof(string));
                Columns.Add("ItemCode", typeof(string));
                Columns.Add("DateTimeStamp", typeof(DateTime));
                Columns.Add("TransactionType", typeof(short));
                Columns.Add("IsSent", typeof(bool));
                Columns.Add("IsError", typeof(bool));
                Columns.Add("TransactionTypeName", typeof(string));
                // With TransactionID as the key, adding a row whose id is already present throws
                // ConstraintException.
                PrimaryKey = new DataColumn[] { transactionID };
            }

            /// <summary>
            /// Rows.Count includes rows marked Deleted until changes are accepted.
            /// </summary>
            public int Count
            {
                get { return Rows.Count; }
            }

            public TransactionsRow this[int index]
            {
                get { return (TransactionsRow)Rows[index]; }
            }

            public TransactionsRow NewTransactionsRow()
            {
                return (TransactionsRow)NewRow();
            }

            public void AddTransactionsRow(TransactionsRow row)
            {
                Rows.Add(row);
            }

            public IEnumerator GetEnumerator()
            {
                return Rows.GetEnumerator();
            }

            /// <summary>
            /// Both overrides make NewRow build a TransactionsRow, which the casts in the indexer
            /// and NewTransactionsRow rely on.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(TransactionsRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new TransactionsRow(builder);
            }
        }

        public class TransactionsRow : DataRow
        {
            internal TransactionsRow(DataRowBuilder builder) : base(builder)
            {
            }

            /// <summary>
            /// Unboxes as long, so a DBNull value throws InvalidCastException, and so does reading
            /// a Deleted row.
            /// </summary>
            public long TransactionID
            {
                get { return (long)this["TransactionID"]; }
                set { this["TransactionID"] = value; }
            }
        }
    }
    #endregion

}
