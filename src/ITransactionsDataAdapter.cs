/*
 * Extends IDataAdapter with fills of the typed DataSet: all rows, one id, a key taken from a
 * record or row, or a page. It also gives a row count and a settable transaction.
 */
using System.Data;

namespace SelbeVel
{
    public interface ITransactionsDataAdapter : IDataAdapter
    {
        IDbTransaction Transaction { get; set; }
        int Fill(TransactionsDataSet dataSet);
        int Fill(TransactionsDataSet dataSet, long transactionID);
        int Fill(TransactionsDataSet dataSet, IDataRecord dataRecord);
        int Fill(TransactionsDataSet dataSet, DataRow dataRecord);
        bool FillByTransactionID(TransactionsDataSet dataSet, long transactionID);
        int FillPage(TransactionsDataSet dataSet, int startRow, int maxRows);
        int GetRecordCount();
    }
}
