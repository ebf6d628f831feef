/*
 * Tests a generated data layer for a Transactions table: configuration, the adapter factory, the
 * shared context, filling, paging, counting and updating through the adapter, a streaming reader,
 * and thread transactions. The constructor resets the global Configuration.Instance and
 * DataAdapterFactory.Provider, then drops and recreates the table, so each test starts empty with
 * IDs from 1. The helpers Save, All and Rows build on that state: Save inserts one row per user
 * code, All reads every row back, and Rows turns a set into text to compare. The tests share these
 * globals and one database file, so parallel runs are turned off for the assembly.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Deklarit.Data;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using SelbeVel;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One test a job, then the rules they rest on, on a fresh table made from the shipped schema.
public class JobTests
{
    /// <summary>
    /// Serves only as a distinct object for Assert.Same checks that a configuration source is
    /// stored and handed back unchanged.
    /// </summary>
    class Source : IConfigurationSource {}

    /// <summary>
    /// Lets a test give a DeklaritConfiguration a connection string other than the default, to show
    /// GetConnection reads from whichever provider is set.
    /// </summary>
    class FixedProvider : Deklarit.Configuration.IConfigurationProvider
    {
        public string ConnectionString { get; set; }
    }

    /// <summary>
    /// xUnit builds a new instance per test, so this runs before every test and undoes globals a
    /// previous test replaced, such as Configuration.Instance set through
    /// factory.IDeklaritConfiguration.
    /// </summary>
    public JobTests()
    {
        Configuration.Instance = new DeklaritConfiguration();
        DataAdapterFactory.Provider = new SimpleDataAdapterFactory();
        using (IDbConnection connection = Configuration.Instance.GetConnection())
        {
            connection.Open();
            IDbCommand command = connection.CreateCommand();
            // The script creates the table, so any old copy has to go first; this also restarts
            // the IDs at 1.
            command.CommandText = "DROP TABLE IF EXISTS [Transactions]";
            command.ExecuteNonQuery();
            // The script is read from the test binaries' folder, so Transactions.sql must be
            // copied to the output.
            command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Transactions.sql"));
            command.ExecuteNonQuery();
        }
    }

    static ITransactionsDataAdapter Adapter()
    {
        return DataAdapterFactory.GetTransactionsDataAdapter();
    }

    /// <summary>
    /// The returned set holds the IDs the update wrote back, which the update test reads before
    /// changing rows.
    /// </summary>
    static TransactionsDataSet Save(params string[] users)
    {
        TransactionsDataSet ds = new TransactionsDataSet();
        foreach (string user in users)
        {
            TransactionsDataSet.TransactionsRow row = ds.Transactions.NewTransactionsRow();
            // Values follow the table's column order; the leading null leaves TransactionID to the
            // database, and the 250 ms are later shown to be dropped in storage.
            row.ItemArray = new object[] { null, user, "item", new DateTime(2026, 12, 18, 10, 30, 15, 250), (short)1, false, false, "Loan" };
            ds.Transactions.AddTransactionsRow(row);
        }
        Adapter().Update(ds);
        return ds;
    }

    static TransactionsDataSet All()
    {
        TransactionsDataSet ds = new TransactionsDataSet();
        Adapter().Fill(ds);
        return ds;
    }

    /// <summary>
    /// For rows (1, "a") and (2, "b") this gives "1 a,2 b"; a plain DataSet works too, as long as
    /// its table is named Transactions.
    /// </summary>
    static string Rows(DataSet ds)
    {
        return string.Join(",", ds.Tables["Transactions"].Rows.Cast<DataRow>().Select(r => r["TransactionID"] + " " + r["UserCode"]));
    }

    [Fact]
    public void ConnectionSettingsComeFromTheCurrentProvider()
    {
        Assert.Equal("Data Source=talratix-tests.db", Configuration.ConnectionString);
        DeklaritConfiguration configuration = new DeklaritConfiguration();
        configuration.ConfigurationProvider = new FixedProvider { ConnectionString = "Data Source=other.db" };
        Assert.Equal("Data Source=other.db", configuration.GetConnection().ConnectionString);
        // Each GetConnection call returns a new connection rather than a shared one.
        Assert.NotSame(configuration.GetConnection(), configuration.GetConnection());
    }

    [Fact]
    public void FactoryMakesNewAdaptersAndSetsSharedInstances()
    {
        Assert.NotSame(Adapter(), Adapter());
        SimpleDataAdapterFactory factory = new SimpleDataAdapterFactory();
        Source source = new Source();
        factory.EnterpriseLibraryConfigurationContext = source;
        // A value set on one factory is seen through a new factory, so the context is shared, not
        // per instance.
        Assert.Same(source, new SimpleDataAdapterFactory().EnterpriseLibraryConfigurationContext);
        // The setter takes any object and casts it, so a value that is not a configuration source
        // fails with InvalidCastException.
        Assert.Throws<InvalidCastException>(() => factory.EnterpriseLibraryConfigurationContext = "not a source");
        DeklaritConfiguration configuration = new DeklaritConfiguration();
        factory.IDeklaritConfiguration = configuration;
        // Setting the factory's configuration replaces the global Configuration.Instance; the
        // constructor restores it for the next test.
        Assert.Same(configuration, Configuration.Instance);
    }

    [Fact]
    public void ContextGivesTheCurrentInstances()
    {
        Source source = new Source();
        EnterpriseLibrary.Instance.ConfigurationContext = source;
        Assert.Same(source, BusinessFrameworkContext.Instance.EnterpriseLibraryConfigurationSource);
        Assert.Same(Configuration.Instance, BusinessFrameworkContext.Instance.DeklaritConfiguration);
        Assert.Same(DataAdapterFactory.Provider, BusinessFrameworkContext.Instance.DataAdapterFactory);
    }

    [Fact]
    public void FillReadsAllRowsInIdOrderIntoTypedOrPlainDataSets()
    {
        Save("a", "b", "c");
        Assert.Equal("1 a,2 b,3 c", Rows(All()));
        DataSet plain = new DataSet();
        // Filling a plain DataSet creates a table named Transactions, which Rows depends on.
        Adapter().Fill(plain);
        Assert.Equal("1 a,2 b,3 c", Rows(plain));
    }

    [Fact]
    public void FillByIdFindsOneRowOrSaysItIsMissing()
    {
        Save("a", "b");
        TransactionsDataSet ds = new TransactionsDataSet();
        Assert.True(Adapter().FillByTransactionID(ds, 2));
        Assert.Equal("2 b", Rows(ds));
        // A missing key gives false here, while the Fill overload with a key throws instead.
        Assert.False(Adapter().FillByTransactionID(new TransactionsDataSet(), 9));
        Exception e = Assert.Throws<TransactionsDataAdapter.TransactionsNotFoundException>(() => Adapter().Fill(new TransactionsDataSet(), 9));
        Assert.Equal("No Transactions record with that key exists.", e.Message);

        TransactionsDataSet byRow = new TransactionsDataSet();
        Adapter().Fill(byRow, ds.Transactions[0]);
        Assert.Equal("2 b", Rows(byRow));
        ITransactionsDataAdapter adapter = Adapter();
        // Setting the first fill parameter (a long) to 1 makes a later parameterless Fill return
        // only row 1.
        adapter.GetFillParameters()[0].Value = 1L;
        TransactionsDataSet byParameter = new TransactionsDataSet();
        adapter.Fill(byParameter);
        Assert.Equal("1 a", Rows(byParameter));
    }

    [Fact]
    public void FillPageReadsTheFirstPageByTopAndLaterOnesByRowNumber()
    {
        Save("a", "b", "c");
        TransactionsDataSet first = new TransactionsDataSet();
        Adapter().FillPage(first, 0, 2);
        Assert.Equal("1 a,2 b", Rows(first));
        TransactionsDataSet later = new TransactionsDataSet();
        // The second argument is a zero-based row offset, not a page number: offset 1 with size 2
        // gives rows 2 and 3, overlapping the first call.
        Adapter().FillPage(later, 1, 2);
        Assert.Equal("2 b,3 c", Rows(later));
    }

    [Fact]
    public void GetRecordCountCountsTheRows()
    {
        Save("a", "b");
        Assert.Equal(2, Adapter().GetRecordCount());
    }

    [Fact]
    public void UpdateInsertsChangesAndDeletesRaisingEventsPerRow()
    {
        TransactionsDataSet ds = Save("a", "b");
        Assert.Equal("1 a,2 b", Rows(ds));
        ds.Transactions[0]["UserCode"] = "a2";
        ds.Transactions[1].Delete();
        TransactionsDataAdapter adapter = new TransactionsDataAdapter();
        string seen = "";
        // For each row Updating fires first with the statement type, then Updated with the row,
        // giving "Update a2 Delete b ".
        adapter.TransactionsUpdating += (sender, e) => seen += e.StatementType + " ";
        adapter.TransactionsUpdated += (sender, e) => seen += e.Row["UserCode"] + " ";
        adapter.Update(ds);
        Assert.Equal("Update a2 Delete b ", seen);
        TransactionsDataSet saved = All();
        Assert.Equal("1 a2", Rows(saved));
        // The stored timestamp has lost the 250 ms that Save wrote.
        Assert.Equal(new DateTime(2026, 12, 18, 10, 30, 15), saved.Transactions[0]["DateTimeStamp"]);
    }

    [Fact]
    public void UpdateOfARowChangedSinceItWasReadSavesNothingOfTheBatch()
    {
        Save("a", "b");
        TransactionsDataSet stale = All();
        TransactionsDataSet other = All();
        other.Transactions[1]["UserCode"] = "changed";
        Adapter().Update(other);
        stale.Transactions[0]["UserCode"] = "a2";
        stale.Transactions[1]["UserCode"] = "b2";
        // Row 2 was changed by another set after stale read it, so that update conflicts and the
        // whole batch fails; row 1's edit is not kept either.
        Assert.Throws<TransactionsDataAdapter.TransactionsDataChangedException>(() => Adapter().Update(stale));
        Assert.Equal("1 a,2 changed", Rows(All()));
    }

    [Fact]
    public void UpdateOfAnUntypedDataSetIsRefused()
    {
        // Fill accepts a plain DataSet, but Update accepts only the typed one.
        Exception e = Assert.Throws<ArgumentException>(() => Adapter().Update(new DataSet()));
        Assert.Equal("The DataSet is not of the type that this adapter fills.", e.Message);
    }

    [Fact]
    public void ReaderStreamsRowsAndClosesThem()
    {
        Save("a", "b");
        TransactionsDataReader reader = new TransactionsDataReader();
        IDataReader rows = reader.Open();
        Assert.True(rows.Read());
        Assert.Equal("a", rows["UserCode"]);
        Assert.True(rows.Read());
        Assert.False(rows.Read());
        // Closing the reader also closes the IDataReader it handed out.
        reader.Close();
        Assert.True(rows.IsClosed);

        reader = new TransactionsDataReader();
        rows = reader.OpenByTransactionID(2);
        Assert.True(rows.Read());
        TransactionsDataSet ds = new TransactionsDataSet();
        // The reader is already on row 2; after Fill that row is in the set and no rows remain to
        // read.
        Adapter().Fill(ds, rows);
        Assert.Equal("2 b", Rows(ds));
        Assert.False(rows.Read());
        reader.Dispose();

        // Disposing a reader that was never opened does not throw.
        new TransactionsDataReader().Dispose();
    }

    [Fact]
    public void AdaptersAndReadersJoinTheThreadsTransactionAndCommitKeepsTheirWork()
    {
        // The transaction is taken before Save, so the adapter and reader created afterwards join
        // it without being passed it.
        IDeklaritTransaction transaction = BusinessFrameworkContext.Instance.GetDeklaritTransaction();
        Save("a");
        TransactionsDataReader reader = new TransactionsDataReader();
        Assert.True(reader.Open().Read());
        reader.Close();
        transaction.Commit();
        Assert.Equal("1 a", Rows(All()));
    }

    [Fact]
    public void RollbackDiscardsWhatAdaptersDidAtEveryIsolationLevel()
    {
        foreach (IsolationLevel level in new[] { IsolationLevel.ReadUncommitted, IsolationLevel.ReadCommitted, IsolationLevel.RepeatableRead, IsolationLevel.Serializable, IsolationLevel.Snapshot })
        {
            // Each pass opens a new transaction at the given level; Save finding a count of 1 each
            // time shows the previous pass's rollback removed its row.
            IDeklaritTransaction transaction = new SimpleDataAdapterFactory().GetDeklaritTransaction(level);
            Save("a");
            Assert.Equal(1, Adapter().GetRecordCount());
            transaction.Rollback();
        }
        Assert.Equal(0, Adapter().GetRecordCount());
    }
}
