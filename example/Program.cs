// The example: every job of the library, run against a fresh local database.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using SelbeVel;

class Program
{
    static void Main()
    {
        // Deletes the database file that the connection string's Data Source names, so each run
        // starts from an empty database.
        File.Delete((string)new DbConnectionStringBuilder { ConnectionString = Configuration.ConnectionString }["Data Source"]);
        using (IDbConnection connection = Configuration.Instance.GetConnection())
        {
            connection.Open();
            IDbCommand command = connection.CreateCommand();
            command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Transactions.sql"));
            command.ExecuteNonQuery();
        }
        // The factory's provider is set before the first GetTransactionsDataAdapter call, which
        // every later step depends on.
        DataAdapterFactory.Provider = new SimpleDataAdapterFactory();

        TransactionsDataSet ds = new TransactionsDataSet();
        foreach (string user in new[] { "ann", "bob", "cid" })
            Add(ds, user);
        // A single Update inserts all three added rows. Ids then prints the TransactionID each row
        // holds afterwards; these began as -1, -2 and -3 from the table's negative seed.
        DataAdapterFactory.GetTransactionsDataAdapter().Update(ds);
        Console.WriteLine("Added ids: " + Ids(ds));

        ds = new TransactionsDataSet();
        // A fresh DataSet is filled, so the rows printed and the ids used below come from the
        // database.
        DataAdapterFactory.GetTransactionsDataAdapter().Fill(ds);
        Print("Fill", ds);

        TransactionsDataSet one = new TransactionsDataSet();
        DataAdapterFactory.GetTransactionsDataAdapter().Fill(one, ds.Transactions[1].TransactionID);
        Print("Fill by id " + ds.Transactions[1].TransactionID, one);
        // The catch expects the adapter to throw for an id that this fresh database lacks.
        try
        {
            DataAdapterFactory.GetTransactionsDataAdapter().Fill(new TransactionsDataSet(), 99);
        }
        catch (TransactionsDataAdapter.TransactionsNotFoundException e)
        {
            Console.WriteLine("Fill by id 99: " + e.Message);
        }

        TransactionsDataSet page = new TransactionsDataSet();
        // Asks for startRow 2 and maxRows 2, so at most two of the three stored rows print.
        DataAdapterFactory.GetTransactionsDataAdapter().FillPage(page, 2, 2);
        Print("Second page of two", page);
        Console.WriteLine("Count: " + DataAdapterFactory.GetTransactionsDataAdapter().GetRecordCount());

        TransactionsDataReader reader = new TransactionsDataReader();
        IDataReader rows = reader.Open();
        Console.Write("Streamed:");
        while (rows.Read())
            Console.Write(" " + rows["TransactionID"] + "=" + rows["UserCode"]);
        Console.WriteLine();
        reader.Close();

        // Both changes are made on ds, the DataSet filled above, so the first row is Modified and
        // the second Deleted. One Update then sends both the update and the delete.
        ds.Transactions[0]["UserCode"] = "ann2";
        ds.Transactions[1].Delete();
        DataAdapterFactory.GetTransactionsDataAdapter().Update(ds);
        Print("After changing the first and deleting the second", Reload());

        // The transaction starts before the adapter is fetched and Update runs. Print then shows
        // that the row named kept stayed and the row named dropped was undone.
        Deklarit.Data.IDeklaritTransaction transaction = BusinessFrameworkContext.Instance.GetDeklaritTransaction();
        TransactionsDataSet committed = new TransactionsDataSet();
        Add(committed, "kept");
        DataAdapterFactory.GetTransactionsDataAdapter().Update(committed);
        transaction.Commit();
        transaction = BusinessFrameworkContext.Instance.GetDeklaritTransaction(IsolationLevel.Serializable);
        TransactionsDataSet discarded = new TransactionsDataSet();
        Add(discarded, "dropped");
        DataAdapterFactory.GetTransactionsDataAdapter().Update(discarded);
        transaction.Rollback();
        Print("After a committed and a rolled back transaction", Reload());
    }

    /// <summary>
    /// Sets every column but TransactionID, which auto-increment fills. The fixed time carries 250
    /// ms, so Print's .fff shows whether milliseconds survive storage.
    /// </summary>
    static void Add(TransactionsDataSet ds, string user)
    {
        TransactionsDataSet.TransactionsRow row = ds.Transactions.NewTransactionsRow();
        row["UserCode"] = user;
        row["ItemCode"] = "item-" + user;
        row["DateTimeStamp"] = new DateTime(2026, 12, 18, 10, 30, 15, 250);
        row["TransactionType"] = (short)1;
        row["IsSent"] = false;
        row["IsError"] = false;
        row["TransactionTypeName"] = "Loan";
        ds.Transactions.AddTransactionsRow(row);
    }

    static TransactionsDataSet Reload()
    {
        TransactionsDataSet ds = new TransactionsDataSet();
        DataAdapterFactory.GetTransactionsDataAdapter().Fill(ds);
        return ds;
    }

    static string Ids(TransactionsDataSet ds)
    {
        string ids = "";
        foreach (TransactionsDataSet.TransactionsRow row in ds.Transactions)
            ids += " " + row.TransactionID;
        return ids.Trim();
    }

    static void Print(string title, TransactionsDataSet ds)
    {
        Console.WriteLine(title + ":");
        // Reading a column of a Deleted row throws. Print is only given DataSets fresh from Fill.
        foreach (TransactionsDataSet.TransactionsRow row in ds.Transactions)
            Console.WriteLine("  {0} {1} {2} {3:yyyy-MM-dd HH:mm:ss.fff} {4} {5}", row.TransactionID, row["UserCode"], row["ItemCode"], row["DateTimeStamp"], row["TransactionTypeName"], row["IsSent"]);
    }
}
