/*
 * Reads and writes the Transactions table through a typed TransactionsDataSet. Every public
 * operation runs as one self-contained cycle. InitializeMembers resets the fields and builds a new
 * data store, then a connection is taken using the adapter's Transaction. The work follows, and
 * Cleanup disposes the store at the end. Loading goes through a scan: a SELECT is built, then each
 * reader row is copied into the shared working row rowTransactions and added to the table. Update
 * walks the changed rows inside one database transaction. For each row it captures the original
 * values, locks and compares the stored row (except for inserts), raises TransactionsUpdating,
 * runs the SQL, then raises TransactionsUpdated.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Threading;
using System.Resources;
using System.Reflection;
using System.Globalization;
using System.Security.Principal;
using System.Security.Permissions;
using System.Runtime.Remoting.Messaging;
namespace SelbeVel
{
	/// <summary>
	/// Keeps per-call state in instance fields, such as the working row, the found flag and the
	/// statement mode. One instance must therefore not run two operations at the same time.
	/// </summary>
	public class TransactionsDataAdapter : IDataAdapter, ITransactionsDataAdapter
	{
		/// <summary>
		/// The data set being loaded or saved. Each Fill, FillPage and Update call replaces it with
		/// the caller's set.
		/// </summary>
		private TransactionsDataSet TransactionsSet;
		/// <summary>
		/// An outer database transaction to join. When it is null, Initialize takes one from the
		/// thread's named data slot instead.
		/// </summary>
		private IDbTransaction daCurrentTransaction;
		/// <summary>
		/// The working row that the scan and save steps read and write. While loading, it is a
		/// detached new row that is filled from the reader and then added to the table.
		/// </summary>
		private TransactionsDataSet.TransactionsRow rowTransactions;
		/// <summary>
		/// Created only by GetFillParameters. Once it exists, Fill(TransactionsDataSet) loads the
		/// single row whose key is in its first parameter, instead of loading every row.
		/// </summary>
		private DbParameter[] fillDataParameters;
		/// <summary>
		/// The column list shared by both scan queries. Its order must stay in step with
		/// ScanLoadTransactions, which reads the columns by ordinal 0 to 7.
		/// </summary>
		private readonly string m_SelectString1 = "TM1.[TransactionID], TM1.[UserCode], TM1.[ItemCode], TM1.[DateTimeStamp], TM1.[TransactionType], TM1.[IsSent], TM1.[IsError], TM1.[TransactionTypeName]";
		/// <summary>
		/// Set to 1 once a reader row has been copied into rowTransactions, 0 otherwise.
		/// FillByTransactionID turns it into its boolean result.
		/// </summary>
		private short RcdFound1;
		private short IsModified;
		private int recordCount;
		private string scmdbuf;
		private string m_WhereString;
		private bool _Gxremove;
		private bool _Condition;
		private Deklarit.Data.DataStore dsDefault;
		private ResourceManager resourceManager;
		private ResourceManager resourceManagerTables;
		private Deklarit.Data.ReadWriteConnection connDefault;
		private Deklarit.Data.ReadWriteCommand cmTransactionsSelect1;
		private IDataReader TransactionsSelect1;
		private Deklarit.Data.ReadWriteCommand cmTransactionsSelect4;
		private IDataReader TransactionsSelect4;
		/// <summary>
		/// The statement kind of the row being processed. It is passed to the event handlers and
		/// decides whether the concurrency check runs.
		/// </summary>
		private StatementType Gx_mode;
		private StatementType sMode1;
		/// <summary>
		/// These fields hold the values the row had when it was loaded. ReadRowTransactions
		/// captures them and CheckOptimisticConcurrencyTransactions compares them with the locked
		/// database row.
		/// </summary>
		private object m__UserCodeOriginal;
		private object m__ItemCodeOriginal;
		private object m__DateTimeStampOriginal;
		private object m__TransactionTypeOriginal;
		private object m__IsSentOriginal;
		private object m__IsErrorOriginal;
		private object m__TransactionTypeNameOriginal;

		public class TransactionsEventArgs : EventArgs
		{
			private StatementType m_statementType;
			private TransactionsDataSet.TransactionsRow m_dataRow;
			/// <summary>
			/// Stores the row and statement type exactly as given. Row is settable, so a handler
			/// can swap the row object that the event carries.
			/// </summary>
			public TransactionsEventArgs(TransactionsDataSet.TransactionsRow row, StatementType
				 statementType)
			{
				m_dataRow = row;
				m_statementType = statementType;
			}

			public StatementType StatementType
			{
				get
				{
					return m_statementType;
				}
			}

			public TransactionsDataSet.TransactionsRow Row
			{
				get
				{
					return m_dataRow;
				}
				set
				{
					m_dataRow = value;
				}
			}
		}

		/// <summary>
		/// The one signature shared by TransactionsUpdating, raised before a row's SQL runs, and
		/// TransactionsUpdated, raised after it.
		/// </summary>
		public delegate void TransactionsUpdateEventHandler(object sender, TransactionsEventArgs
			 e);

		#region Exceptions

		/// <summary>
		/// Thrown by Fill(TransactionsDataSet, long) when no row has the requested key.
		/// </summary>
		[System.Serializable()]
		public class TransactionsNotFoundException : Deklarit.DataNotFoundException
		{
			public TransactionsNotFoundException() : base() {}

			public TransactionsNotFoundException(string message) : base(message) {}

			public TransactionsNotFoundException(string message, Exception inner) : base(message,
				 inner) {}

			protected TransactionsNotFoundException(System.Runtime.Serialization.SerializationInfo
				 info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
			 {}
		}

		/// <summary>
		/// Thrown during the concurrency check when the data store reports the row as locked.
		/// </summary>
		[System.Serializable()]
		public class TransactionsDataLockedException : Deklarit.DataLockedException
		{
			public TransactionsDataLockedException() : base() {}

			public TransactionsDataLockedException(string message) : base(message) {}

			public TransactionsDataLockedException(string message, Exception inner) : base(message,
				 inner) {}

			protected TransactionsDataLockedException(System.Runtime.Serialization.SerializationInfo
				 info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
			 {}
		}

		/// <summary>
		/// Thrown when the stored row is gone or any of its non-key columns differs from the
		/// captured original values.
		/// </summary>
		[System.Serializable()]
		public class TransactionsDataChangedException : Deklarit.DataChangedException
		{
			public TransactionsDataChangedException() : base() {}

			public TransactionsDataChangedException(string message) : base(message) {}

			public TransactionsDataChangedException(string message, Exception inner) : base(message,
				 inner) {}

			protected TransactionsDataChangedException(System.Runtime.Serialization.SerializationInfo
				 info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
			 {}
		}
		#endregion

		/// <summary>
		/// Does no setup. Every operation calls InitializeMembers itself, so a new adapter can be
		/// used straight away.
		/// </summary>
		public TransactionsDataAdapter ()
		{
		}

		/// <summary>
		/// Creates a new data set and data store on every call, using the configured connection
		/// string and the thread slot name. Cleanup later disposes that store, so no store lasts
		/// beyond one operation.
		/// </summary>
		private void InitializeMembers()
		{
			this.TransactionsSet = new TransactionsDataSet();
			Initialize();
			dsDefault = new Deklarit.Data.DataStore(new Deklarit.Data.SqlServer2005Handler(), "System.Data.SqlClient", Configuration.ConnectionString, DeklaritTransaction.TransactionSlotName);
		}

		/// <summary>
		/// Gets or sets the adapter's database transaction
		/// </summary>
		public System.Data.IDbTransaction Transaction
		{
			get
			{
				return daCurrentTransaction;
			}
			set
			{
				daCurrentTransaction = value;
			}
		}

		/// <summary>
		/// The getter always returns Passthrough and the setter discards the value it is given.
		/// </summary>
		public MissingMappingAction MissingMappingAction
		{
			get
			{
				return MissingMappingAction.Passthrough;
			}
			set {}
		}

		/// <summary>
		/// The getter always returns Ignore and the setter discards the value it is given.
		/// </summary>
		public MissingSchemaAction MissingSchemaAction
		{
			get
			{
				return MissingSchemaAction.Ignore;
			}
			set {}
		}

		/// <summary>
		/// Gets a new, empty table mapping collection.
		/// 
		/// <remarks> Required by the IDataAdapter interface, read-only. </remarks>
		/// </summary>
		public ITableMappingCollection TableMappings
		{
			// Returns a new, empty collection on each call, so mappings added through the returned
			// object are not kept.
			get
			{
				return new DataTableMappingCollection();
			}
		}

		/// <summary>
		/// Builds a DataTable to receive data from 
		/// the configured SELECT IDataCommand
		/// 
		/// <remarks> Required by the IDataAdapter interface </remarks>
		/// </summary>
		public virtual DataTable[] FillSchema(DataSet dataSet, SchemaType schemaType)
		{
			// Does not query the database. It copies the data set's existing tables into an array,
			// in collection order, and returns that array.
			DataTable[] DataTables = new DataTable[dataSet.Tables.Count];
			dataSet.Tables.CopyTo(DataTables, 0);
			return DataTables;
		}

		#region IDataAdapter Methods

		/// <summary> Poputates a DataTable with results from an IDataRecord </summary>
		public virtual int Fill(TransactionsDataSet dataSet, IDataRecord dataRecord)
		{
			// The unboxing cast needs the TransactionID value to be a boxed Int64. Any other type,
			// or DBNull, throws InvalidCastException.
			return Fill(dataSet, (long)dataRecord["TransactionID"]);
		}

		/// <summary> Poputates a DataTable with results from a DataRow </summary>
		public virtual int Fill(TransactionsDataSet dataSet, DataRow dataRecord)
		{
			return Fill(dataSet, (long)dataRecord["TransactionID"]);
		}

		/// <summary>
		/// Poputates a DataTable acording to the select parameters
		/// </summary>
		public virtual int Fill(TransactionsDataSet dataSet, long transactionID)
		{
			// A missing key becomes an exception whose message is built from the "inex" resource
			// and the table name. On success the method returns 0, not a row count.
			if (!FillByTransactionID(dataSet, transactionID))
				throw new TransactionsNotFoundException(string.Format(CultureInfo.InvariantCulture,
					 resourceManager.GetString("inex"), resourceManagerTables.GetString("Transactions")));
			return 0;
		}
    
		public virtual int Fill(TransactionsDataSet dataSet)
		{
			// The parameter value goes through ToString and then ToInt64, so a value of 42 becomes
			// "42" and then 42L. A key that does not exist then throws
			// TransactionsNotFoundException.
			if (fillDataParameters != null)
			{
				Fill(dataSet, Convert.ToInt64(fillDataParameters[0].Value.ToString ()));
			}
			else
			{
				try
				{
					// A maxRows of -1 means no limit, because the counter in LoadDataTransactions
					// never reaches -1.
					InitializeMembers();
					connDefault = dsDefault.GetReadWriteConnection (Transaction);
					TransactionsSet = dataSet;
					LoadChildTransactions(0, -1); // 0=>startRow, -1=>maxRows
					// Marks the loaded rows as Unchanged, so a later Update does not treat them as
					// new inserts.
					dataSet.AcceptChanges();
				}
				finally
				{
					Cleanup();
				}
			}
			return 0;
		}

		/// <summary>
		/// Poputates a DataTable with a specific record found by primary key
		/// </summary>
		public virtual bool FillByTransactionID(TransactionsDataSet dataSet, long transactionID)
		{
			// A detached row carries the requested key into ScanByTransactionID, which binds
			// rowTransactions["TransactionID"] as the query parameter.
			InitializeMembers();
			connDefault = dsDefault.GetReadWriteConnection (Transaction);
			TransactionsSet = dataSet;
			rowTransactions = TransactionsSet.Transactions.NewTransactionsRow();
			rowTransactions.TransactionID = transactionID;
			try
			{
				LoadByTransactionID(0, -1); // 0=>startRow, -1=>maxRows
				dataSet.AcceptChanges();
			}
			finally 
			{
				Cleanup();
			}
			
			// LoadDataTransactions leaves RcdFound1 at 1 only if at least one row was added.
			if (RcdFound1 == 0)
				return false;
			else
				return true;
		}

		/// <summary> Fill a System.Data.DataSet with a specific resultset </summary>
		public virtual int Fill(DataSet dataSet)
		{
			// A typed set is filled directly. Any other DataSet receives the rows through Merge
			// from a temporary typed set, so its Transactions table is created or extended by that
			// merge.
			if (dataSet as TransactionsDataSet != null)
			{
				TransactionsSet = dataSet as TransactionsDataSet;
				return Fill(TransactionsSet);
			}
			else
			{
				TransactionsSet = new TransactionsDataSet();
				Fill(TransactionsSet);
				dataSet.Merge(TransactionsSet);
				return 0;
			}
		}
    
		/// <summary>
		/// startRow is a zero-based offset in TransactionID order, and maxRows is the page size.
		/// For example, startRow 20 with maxRows 10 loads the rows numbered 21 to 30.
		/// </summary>
		public virtual int FillPage(TransactionsDataSet dataSet, int startRow, int maxRows)
		{
			InitializeMembers();
			connDefault = dsDefault.GetReadWriteConnection (Transaction);
			TransactionsSet = dataSet;
			try
			{
				LoadChildTransactions(startRow, maxRows);
				dataSet.AcceptChanges();
			}
			finally
			{
				Cleanup();
			}
			return 0;
		}

		/// <summary>
		/// Uses its own data store and connection, and disposes them before returning the count.
		/// </summary>
		public virtual int GetRecordCount()
		{
			int InternalRecordCount;
			try
			{
				InitializeMembers();
				InternalRecordCount = GetInternalRecordCount();
			}
			finally
			{
				Cleanup();
			}
			return InternalRecordCount;
		}

		private int GetInternalRecordCount()
		{
			connDefault = dsDefault.GetReadWriteConnection (Transaction);
			// The NOLOCK hint reads without taking shared locks, so the count can include rows
			// from transactions that have not been committed.
			cmTransactionsSelect1 = connDefault.GetCommand("SELECT COUNT(*) FROM "
				 +
				"[Transactions] WITH (NOLOCK) " +
				" ", false);
			TransactionsSelect1 = cmTransactionsSelect1.FetchData();
			// A NULL result is treated as a count of 0.
			recordCount = TransactionsSelect1.IsDBNull(0) ? 0 : TransactionsSelect1.GetInt32(0);
			TransactionsSelect1.Close();
			return recordCount;
		}

		/// <summary>
		/// Builds a single Int64 parameter named TransactionID on the first call and returns that
		/// same array afterwards. Setting its Value therefore changes what a later
		/// Fill(TransactionsDataSet) loads.
		/// </summary>
		public virtual IDataParameter[] GetFillParameters()
		{
			if (fillDataParameters == null)
			{
				DbProviderFactory factory = DbProviderFactories.GetFactory ("System.Data.SqlClient");
				DbParameter dbParameter = factory.CreateParameter();
				dbParameter.ParameterName = "TransactionID";
				dbParameter.DbType = DbType.Int64;
				fillDataParameters = new DbParameter[] {dbParameter};
			}
			return fillDataParameters;
		}
		#endregion

		#region IDataAdapter Implementation

		/// <summary>
		/// Saves the whole set in one database transaction, and any exception rolls it all back
		/// before being rethrown. Passing anything other than a TransactionsDataSet disposes the
		/// store and throws ArgumentException.
		/// </summary>
		public virtual int Update(DataSet dataSet)
		{
			InitializeMembers();
			TransactionsSet = dataSet as TransactionsDataSet;
			connDefault = dsDefault.GetReadWriteConnection (Transaction);
			if (TransactionsSet != null)
			{
				try
				{
					connDefault.BeginTransaction ();
					foreach (TransactionsDataSet.TransactionsRow row in TransactionsSet.Transactions)
					{
						rowTransactions = row;
						// Rows with no pending change are skipped and send no SQL.
						if (Deklarit.Data.Helpers.IsRowChanged(rowTransactions))
						{
							ReadRowTransactions();
							// Added rows are inserted, and rows that ReadRowTransactions flagged
							// as deleted are deleted. All other changed rows are updated.
							if (rowTransactions.RowState == DataRowState.Added)
							{
								InsertTransactions();
							}
							else if (_Gxremove)
							{
								Delete();
							}
							else
							{
								UpdateTransactions();
							}
						}
					}
					// Accepting changes removes deleted rows from the set and marks the inserted
					// and edited rows as Unchanged.
					dataSet.AcceptChanges();
					connDefault.Commit (); // ends transaction
				}
				catch(Exception)
				{
					connDefault.Rollback();
					throw;
				}
				finally
				{
					Cleanup();
				}
			}
			else
			{
				Cleanup();
				throw new ArgumentException(resourceManager.GetString("nulldset"));
			}
			return 0;
		}

		private void LoadRowTransactions()
		{
			AddRowTransactions();
		}

		private void ReadRowTransactions()
		{
			// Turns the row state into the statement kind that the concurrency check and the
			// events use.
			Gx_mode = Deklarit.Utils.Mode.FromRowState(rowTransactions.RowState);
			if (rowTransactions.RowState != DataRowState.Deleted)
			{
				// Milliseconds are dropped from DateTimeStamp before any comparison or write.
				// Deleted rows are skipped here because ADO.NET throws when the current values of
				// a Deleted row are read.
				rowTransactions["DateTimeStamp"] = Deklarit.Utils.DateTimeUtil.ResetMillisecondsObject (rowTransactions ["DateTimeStamp"]);
			}
			// For modified and deleted rows, the Original version holds the values as they were
			// loaded, and these are what the stored row must still match. Added rows have no
			// Original version, so their current values are taken instead.
			if (rowTransactions.RowState != DataRowState.Added)
			{
				m__UserCodeOriginal = rowTransactions["UserCode", DataRowVersion.Original];
				m__ItemCodeOriginal = rowTransactions["ItemCode", DataRowVersion.Original];
				m__DateTimeStampOriginal = rowTransactions["DateTimeStamp", DataRowVersion.Original];
				m__TransactionTypeOriginal = rowTransactions["TransactionType", DataRowVersion.Original];
				m__IsSentOriginal = rowTransactions["IsSent", DataRowVersion.Original];
				m__IsErrorOriginal = rowTransactions["IsError", DataRowVersion.Original];
				m__TransactionTypeNameOriginal = rowTransactions["TransactionTypeName", DataRowVersion.Original];
			}
			else
			{
				m__UserCodeOriginal = rowTransactions["UserCode"];
				m__ItemCodeOriginal = rowTransactions["ItemCode"];
				m__DateTimeStampOriginal = rowTransactions["DateTimeStamp"];
				m__TransactionTypeOriginal = rowTransactions["TransactionType"];
				m__IsSentOriginal = rowTransactions["IsSent"];
				m__IsErrorOriginal = rowTransactions["IsError"];
				m__TransactionTypeNameOriginal = rowTransactions["TransactionTypeName"];
			}
			// A Deleted row is replaced by a row built from its original values, so the later
			// steps can still read TransactionID from it.
			_Gxremove = rowTransactions.RowState == DataRowState.Deleted;
			if (_Gxremove)
			{
				rowTransactions = (TransactionsDataSet.TransactionsRow)Deklarit.Utils.DataSetUtil.CloneOriginalDataRow (rowTransactions);
			}
		}

		/// <summary>
		/// Reads one row by key without locks and copies every column into rowTransactions.
		/// RcdFound1 records whether the row was found.
		/// </summary>
		private void GetByPrimaryKey()
		{
			IDataReader transactionsByPrimaryKeySelect = null;
			Deklarit.Data.ReadWriteCommand transactionsByPrimaryKeyCommand = connDefault.GetCommand ("SELECT [TransactionID], [UserCode], [ItemCode], [DateTimeStamp], [TransactionType], [IsSent], [IsError], [TransactionTypeName]"
				 +
				" FROM [Transactions] WITH (NOLOCK)" +
				" WHERE [TransactionID] = @TransactionID " +
				" ", false);
			// The parameter is added only when the command has none, so a command that already
			// carries it does not get a second one.
			if (transactionsByPrimaryKeyCommand.IDbCommand.Parameters.Count == 0)
			{
				transactionsByPrimaryKeyCommand.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@TransactionID", DbType.Int64));
			}
			transactionsByPrimaryKeyCommand.SetParameter(0, rowTransactions["TransactionID"]);
			transactionsByPrimaryKeySelect = transactionsByPrimaryKeyCommand.FetchData();
			// HasMoreRows tells whether the key matched a row.
			if (transactionsByPrimaryKeyCommand.HasMoreRows)
			{
				RcdFound1 = 1;
				rowTransactions["TransactionID"] = dsDefault.Db.GetInt64(transactionsByPrimaryKeySelect, 0);
				rowTransactions["UserCode"] = dsDefault.Db.GetString(transactionsByPrimaryKeySelect, 1);
				rowTransactions["ItemCode"] = dsDefault.Db.GetString(transactionsByPrimaryKeySelect, 2);
				rowTransactions["DateTimeStamp"] = dsDefault.Db.GetDateTime(transactionsByPrimaryKeySelect, 3);
				rowTransactions["TransactionType"] = dsDefault.Db.GetInt16(transactionsByPrimaryKeySelect, 4);
				rowTransactions["IsSent"] = dsDefault.Db.GetBoolean(transactionsByPrimaryKeySelect, 5);
				rowTransactions["IsError"] = dsDefault.Db.GetBoolean(transactionsByPrimaryKeySelect, 6);
				rowTransactions["TransactionTypeName"] = dsDefault.Db.GetString(transactionsByPrimaryKeySelect, 7);
				sMode1 = Gx_mode;
				Gx_mode = StatementType.Select;
				Gx_mode = sMode1;
			}
			else
			{
				RcdFound1 = 0;
			}
			transactionsByPrimaryKeySelect.Close ();
		}

		/// <summary>
		/// Runs for updates and deletes, but not inserts. It reads the row WITH (UPDLOCK), so the
		/// row stays locked for the rest of the transaction. A lock report throws DataLocked, and a
		/// missing row or any column that differs from its original value throws DataChanged.
		/// </summary>
		private void CheckOptimisticConcurrencyTransactions()
		{
			Deklarit.Data.ReadWriteCommand transactionsCheckCommand;
			IDataReader transactionsCheckSelect;
			if (Gx_mode != StatementType.Insert)
			{
				transactionsCheckCommand = connDefault.GetCommand("SELECT [TransactionID], [UserCode], [ItemCode], [DateTimeStamp], [TransactionType], [IsSent], [IsError], [TransactionTypeName]"
					 +
					" FROM [Transactions] WITH (UPDLOCK) " +
					" WHERE [TransactionID] = @TransactionID " +
					" ", false);
				if (transactionsCheckCommand.IDbCommand.Parameters.Count == 0)
				{
					transactionsCheckCommand.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@TransactionID", DbType.Int64));
				}
				transactionsCheckCommand.SetParameter(0, rowTransactions["TransactionID"]);
				transactionsCheckSelect = transactionsCheckCommand.FetchData();
				if (transactionsCheckCommand.Locked)
				{
					transactionsCheckSelect.Close();
					throw new TransactionsDataLockedException(string.Format(CultureInfo.InvariantCulture,
						 resourceManager.GetString("lock"), resourceManagerTables.GetString("Transactions")));
				}
				// The comparison is split across two tests. _Condition carries the first half: a
				// missing row, or a difference in UserCode, ItemCode, DateTimeStamp,
				// TransactionType or IsSent. The second test adds IsError and TransactionTypeName.
				// For example, an original IsSent of false against a stored true sets _Condition,
				// and the method throws.
				_Condition = false;
				if (!transactionsCheckCommand.HasMoreRows || !(Deklarit.Utils.StringUtil.ObjectStringEquals (m__UserCodeOriginal, dsDefault.Db.GetString (transactionsCheckSelect, 1)) && Deklarit.Utils.StringUtil.ObjectStringEquals (m__ItemCodeOriginal, dsDefault.Db.GetString (transactionsCheckSelect, 2)) && Deklarit.Utils.DateTimeUtil.ObjectDateTimeEquals (m__DateTimeStampOriginal, dsDefault.Db.GetDateTime (transactionsCheckSelect, 3)) && (Equals (m__TransactionTypeOriginal, dsDefault.Db.GetInt16 (transactionsCheckSelect, 4)) && Equals (m__IsSentOriginal, dsDefault.Db.GetBoolean (transactionsCheckSelect, 5)))))
				{
					_Condition = true;
				}
				// When _Condition is already true the || short-circuits, so no column of a missing
				// row is read.
				if (_Condition || !(Equals (m__IsErrorOriginal, dsDefault.Db.GetBoolean (transactionsCheckSelect, 6)) && Deklarit.Utils.StringUtil.ObjectStringEquals (m__TransactionTypeNameOriginal, dsDefault.Db.GetString (transactionsCheckSelect, 7))))
				{
					transactionsCheckSelect.Close();
					throw new TransactionsDataChangedException(string.Format(CultureInfo.InvariantCulture,
						 resourceManager.GetString("waschg"), resourceManagerTables.GetString("Transactions")));
				}
				transactionsCheckSelect.Close();
			}
		}

		/// <summary>
		/// TransactionID is left out of the INSERT. SELECT SCOPE_IDENTITY() returns the generated
		/// key as a decimal, which is converted to long and written back to the row, so the caller
		/// and the Updated handlers see the new key. The concurrency check returns at once here
		/// because the mode is Insert.
		/// </summary>
		private void InsertTransactions()
		{
			IDataReader transactionsRouteCommandResult;
			Deklarit.Data.ReadWriteCommand transactionsInsertCommand;
			CheckOptimisticConcurrencyTransactions();
			AfterConfirmTransactions();
			transactionsInsertCommand = connDefault.GetCommand ("INSERT INTO [Transactions] ([UserCode], [ItemCode], [DateTimeStamp], [TransactionType], [IsSent], [IsError], [TransactionTypeName]) VALUES (@UserCode, @ItemCode, @DateTimeStamp, @TransactionType, @IsSent, @IsError, @TransactionTypeName); SELECT SCOPE_IDENTITY()", false);
			if (transactionsInsertCommand.IDbCommand.Parameters.Count == 0)
			{
				transactionsInsertCommand.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@UserCode", DbType.AnsiString, 50));
				transactionsInsertCommand.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@ItemCode", DbType.AnsiString, 50));
				transactionsInsertCommand.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@DateTimeStamp", DbType.DateTime));
				transactionsInsertCommand.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@TransactionType", DbType.Int16));
				transactionsInsertCommand.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@IsSent", DbType.Boolean));
				transactionsInsertCommand.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@IsError", DbType.Boolean));
				transactionsInsertCommand.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@TransactionTypeName", DbType.AnsiString, 50));
			}
			transactionsInsertCommand.ErrorMask = transactionsInsertCommand.ErrorMask | Deklarit.Data.ErrorMask.HasRows;
			// The SetParameter ordinals must follow the order in which the parameters were added,
			// which is also their order in the SQL text.
			transactionsInsertCommand.SetParameter(0, rowTransactions["UserCode"]);
			transactionsInsertCommand.SetParameter(1, rowTransactions["ItemCode"]);
			transactionsInsertCommand.SetParameterDateTimeObject(2, rowTransactions["DateTimeStamp"]);
			transactionsInsertCommand.SetParameter(3, rowTransactions["TransactionType"]);
			transactionsInsertCommand.SetParameter(4, rowTransactions["IsSent"]);
			transactionsInsertCommand.SetParameter(5, rowTransactions["IsError"]);
			transactionsInsertCommand.SetParameter(6, rowTransactions["TransactionTypeName"]);
			transactionsRouteCommandResult = transactionsInsertCommand.FetchData ();
			rowTransactions.TransactionID = (long)transactionsRouteCommandResult.GetDecimal (0);
			transactionsRouteCommandResult.Close ();
			OnTransactionsUpdated(new TransactionsEventArgs(rowTransactions, StatementType.Insert));
			EndLevelTransactions();
		}

		private void UpdateTransactions()
		{
			Deklarit.Data.ReadWriteCommand transactionsUpdateCommand;
			CheckOptimisticConcurrencyTransactions();
			AfterConfirmTransactions();
			transactionsUpdateCommand = connDefault.GetCommand ("UPDATE [Transactions] SET [UserCode]=@UserCode, [ItemCode]=@ItemCode, [DateTimeStamp]=@DateTimeStamp, [TransactionType]=@TransactionType, [IsSent]=@IsSent, [IsError]=@IsError, [TransactionTypeName]=@TransactionTypeName  WHERE [TransactionID] = @TransactionID", false);
			if (transactionsUpdateCommand.IDbCommand.Parameters.Count == 0)
			{
				transactionsUpdateCommand.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@UserCode", DbType.AnsiString, 50));
				transactionsUpdateCommand.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@ItemCode", DbType.AnsiString, 50));
				transactionsUpdateCommand.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@DateTimeStamp", DbType.DateTime));
				transactionsUpdateCommand.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@TransactionType", DbType.Int16));
				transactionsUpdateCommand.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@IsSent", DbType.Boolean));
				transactionsUpdateCommand.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@IsError", DbType.Boolean));
				transactionsUpdateCommand.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@TransactionTypeName", DbType.AnsiString, 50));
				transactionsUpdateCommand.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@TransactionID", DbType.Int64));
			}
			transactionsUpdateCommand.SetParameter(0, rowTransactions["UserCode"]);
			transactionsUpdateCommand.SetParameter(1, rowTransactions["ItemCode"]);
			transactionsUpdateCommand.SetParameterDateTimeObject(2, rowTransactions["DateTimeStamp"]);
			transactionsUpdateCommand.SetParameter(3, rowTransactions["TransactionType"]);
			transactionsUpdateCommand.SetParameter(4, rowTransactions["IsSent"]);
			transactionsUpdateCommand.SetParameter(5, rowTransactions["IsError"]);
			transactionsUpdateCommand.SetParameter(6, rowTransactions["TransactionTypeName"]);
			transactionsUpdateCommand.SetParameter(7, rowTransactions["TransactionID"]);
			transactionsUpdateCommand.ExecuteStmt();
			OnTransactionsUpdated(new TransactionsEventArgs(rowTransactions, StatementType.Update));
			EndLevelTransactions();
		}

		private void Delete()
		{
			Deklarit.Data.ReadWriteCommand transactionsDeleteCommand;
			// The mode is set to Delete before the check, so the stored row is locked and compared
			// and the Updating event reports Delete.
			Gx_mode = StatementType.Delete;
			CheckOptimisticConcurrencyTransactions();
			AfterConfirmTransactions();
			transactionsDeleteCommand = connDefault.GetCommand ("DELETE FROM [Transactions]  WHERE [TransactionID] = @TransactionID", false);
			if (transactionsDeleteCommand.IDbCommand.Parameters.Count == 0)
			{
				transactionsDeleteCommand.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@TransactionID", DbType.Int64));
			}
			transactionsDeleteCommand.ErrorMask = transactionsDeleteCommand.ErrorMask | Deklarit.Data.ErrorMask.NotFound;
			transactionsDeleteCommand.SetParameter(0, rowTransactions["TransactionID"]);
			transactionsDeleteCommand.ExecuteStmt();
			OnTransactionsUpdated(new TransactionsEventArgs(rowTransactions, StatementType.Delete));
			// The working row is marked deleted only after the SQL has run and the Updated event
			// has been raised.
			rowTransactions.Delete();
			sMode1 = Gx_mode;
			Gx_mode = StatementType.Delete;
			EndLevelTransactions();
			Gx_mode = sMode1;
		}

		private void EndLevelTransactions()
		{
			IsModified = 0;
		}

		/// <summary>
		/// Builds one of three query shapes, always filtered on the key. A negative maxRows gives
		/// no limit, a startRow of 0 uses TOP, and any other startRow uses a ROW_NUMBER window.
		/// FillByTransactionID passes 0 and -1, which gives the plain shape.
		/// </summary>
		private void ScanByTransactionID(int startRow, int maxRows)
		{
			m_WhereString = " WHERE TM1.[TransactionID] = @TransactionID";
			if (maxRows >= 0)
			{
				if (startRow == 0)
				{
					scmdbuf = "SELECT TOP " + maxRows.ToString() + "  " + m_SelectString1 +
						"  FROM [Transactions] TM1 WITH (NOLOCK)" + m_WhereString + " ORDER BY TM1.[TransactionID]";
				}
				else
				{
					// The page bounds are written into the SQL text as integers. For example,
					// startRow 20 with maxRows 10 gives BETWEEN 21 AND 30.
					scmdbuf = " SELECT * FROM ( SELECT  " + m_SelectString1 +
						", ROW_NUMBER() OVER  (" +
						"  ORDER BY TM1.[TransactionID]" +
						" ) AS DK_PAGENUM" +
						"  FROM [Transactions] TM1 WITH (NOLOCK) " + m_WhereString + " ) AS DK_PAGE" +
						" WHERE DK_PAGENUM BETWEEN " +
						(startRow + 1).ToString() + " AND " +
						(startRow + maxRows).ToString();
				}
			}
			else
			{
				scmdbuf = "SELECT " + m_SelectString1 + " FROM [Transactions] TM1 WITH (NOLOCK)" +
					m_WhereString + " ORDER BY TM1.[TransactionID] ";
			}
			cmTransactionsSelect4 = connDefault.GetCommand(scmdbuf, false);
			if (cmTransactionsSelect4.IDbCommand.Parameters.Count == 0)
			{
				cmTransactionsSelect4.IDbCommand.Parameters.Add(dsDefault.GetDbParameter("@TransactionID", DbType.Int64));
			}
			// The key comes from the row that the caller prepared before the scan.
			cmTransactionsSelect4.SetParameter(0, rowTransactions["TransactionID"]);
			TransactionsSelect4 = cmTransactionsSelect4.FetchData();
			RcdFound1 = 0;
			ScanLoadTransactions();
			LoadDataTransactions(maxRows);
		}

		/// <summary>
		/// Has the same three shapes as ScanByTransactionID, but with an empty WHERE, so every row
		/// in the table can be returned and no parameter is bound.
		/// </summary>
		private void ScanStartTransactions(int startRow, int maxRows)
		{
			m_WhereString = "";
			if (maxRows >= 0)
			{
				if (startRow == 0)
				{
					// A maxRows of 0 produces TOP 0, which returns no rows.
					scmdbuf = "SELECT TOP " + maxRows.ToString() + "  " + m_SelectString1 +
						"  FROM [Transactions] TM1 WITH (NOLOCK)" + m_WhereString + " ORDER BY TM1.[TransactionID]";
				}
				else
				{
					scmdbuf = " SELECT * FROM ( SELECT  " + m_SelectString1 +
						", ROW_NUMBER() OVER  (" +
						"  ORDER BY TM1.[TransactionID]" +
						" ) AS DK_PAGENUM" +
						"  FROM [Transactions] TM1 WITH (NOLOCK) " + m_WhereString + " ) AS DK_PAGE" +
						" WHERE DK_PAGENUM BETWEEN " +
						(startRow + 1).ToString() + " AND " +
						(startRow + maxRows).ToString();
				}
			}
			else
			{
				scmdbuf = "SELECT " + m_SelectString1 + " FROM [Transactions] TM1 WITH (NOLOCK)" +
					m_WhereString + " ORDER BY TM1.[TransactionID] ";
			}
			cmTransactionsSelect4 = connDefault.GetCommand(scmdbuf, false);
			TransactionsSelect4 = cmTransactionsSelect4.FetchData();
			RcdFound1 = 0;
			ScanLoadTransactions();
			LoadDataTransactions(maxRows);
		}

		private void ScanNextTransactions()
		{
			// Stores whether the reader produced another row, so ScanLoadTransactions knows
			// whether there is anything to copy.
			cmTransactionsSelect4.HasMoreRows = TransactionsSelect4.Read();
			RcdFound1 = 0;
			ScanLoadTransactions();
		}

		/// <summary>
		/// Copies the reader's current row into rowTransactions by ordinal. When there is no row,
		/// rowTransactions is left as it is and RcdFound1 keeps the value the caller set.
		/// </summary>
		private void ScanLoadTransactions()
		{
			Gx_mode = StatementType.Select;
			if (cmTransactionsSelect4.HasMoreRows)
			{
				RcdFound1 = 1;
				rowTransactions["TransactionID"] = dsDefault.Db.GetInt64(TransactionsSelect4, 0);
				rowTransactions["UserCode"] = dsDefault.Db.GetString(TransactionsSelect4, 1);
				rowTransactions["ItemCode"] = dsDefault.Db.GetString(TransactionsSelect4, 2);
				rowTransactions["DateTimeStamp"] = dsDefault.Db.GetDateTime(TransactionsSelect4, 3);
				rowTransactions["TransactionType"] = dsDefault.Db.GetInt16(TransactionsSelect4, 4);
				rowTransactions["IsSent"] = dsDefault.Db.GetBoolean(TransactionsSelect4, 5);
				rowTransactions["IsError"] = dsDefault.Db.GetBoolean(TransactionsSelect4, 6);
				rowTransactions["TransactionTypeName"] = dsDefault.Db.GetString(TransactionsSelect4, 7);
			}
		}

		private void ScanEndTransactions()
		{
			TransactionsSelect4.Close();
		}

		/// <summary>
		/// Raised before the SQL runs. An exception thrown by a handler propagates to Update, which
		/// rolls back the whole save.
		/// </summary>
		private void AfterConfirmTransactions()
		{
			OnTransactionsUpdating(new TransactionsEventArgs(rowTransactions, Gx_mode));
		}

		private void CreateNewRowTransactions()
		{
			rowTransactions = TransactionsSet.Transactions.NewTransactionsRow();
		}

		/// <summary>
		/// BeginLoadData suspends notifications, index upkeep and constraint checks while rows are
		/// added. The data set's EnforceConstraints setting is saved and put back afterwards.
		/// </summary>
		private void LoadChildTransactions(int startRow, int maxRows)
		{
			CreateNewRowTransactions();
			bool enforceConstraints = TransactionsSet.EnforceConstraints;
			TransactionsSet.Transactions.BeginLoadData();
			ScanStartTransactions(startRow, maxRows);
			TransactionsSet.Transactions.EndLoadData();
			TransactionsSet.EnforceConstraints = enforceConstraints;
		}

		/// <summary>
		/// Each pass adds the filled row, makes a new detached row and advances the reader into it.
		/// The loop stops when the reader runs out or n reaches maxRows. For example, with maxRows
		/// 3 and 5 matching rows, three rows are added; the fourth is read into the new row but
		/// never added.
		/// </summary>
		private void LoadDataTransactions(int maxRows)
		{
			int n = 0;
			if (RcdFound1 != 0)
			{
				ScanLoadTransactions();
				while (RcdFound1 != 0 && (n != maxRows))
				{
					n++;
					LoadRowTransactions();
					CreateNewRowTransactions();
					ScanNextTransactions();
				}
			}
			// Adding at least one row counts as found, even if the last read found nothing.
			if (n > 0)
			{
				RcdFound1 = 1;
			}
			ScanEndTransactions();
			// After loading, rowTransactions points at the last row in the table rather than the
			// leftover detached row.
			if (TransactionsSet.Transactions.Count > 0)
			{
				rowTransactions = TransactionsSet.Transactions[TransactionsSet.Transactions.Count
					 - 1];
			}
		}

		/// <summary>
		/// Wraps the load the same way as LoadChildTransactions, but keeps the key row that
		/// FillByTransactionID created instead of making a new one.
		/// </summary>
		private void LoadByTransactionID(int startRow, int maxRows)
		{
			bool enforceConstraints = TransactionsSet.EnforceConstraints;
			TransactionsSet.Transactions.BeginLoadData();
			ScanByTransactionID(startRow, maxRows);
			TransactionsSet.Transactions.EndLoadData();
			TransactionsSet.EnforceConstraints = enforceConstraints;
			if (TransactionsSet.Transactions.Count > 0)
			{
				rowTransactions = TransactionsSet.Transactions[TransactionsSet.Transactions.Count
					 - 1];
			}
		}

		private void AddRowTransactions()
		{
			// Attaches the working row to the table. The row must still be detached at this point,
			// which is why a new row is made after each add.
			TransactionsSet.Transactions.AddTransactionsRow (rowTransactions);
		}
		#endregion
		#region Events

		// declaring event for Transactions datarow
		public event TransactionsUpdateEventHandler TransactionsUpdated;

		private void OnTransactionsUpdated(TransactionsEventArgs e)
		{
			// The event is raised only when it has subscribers. Handlers run synchronously, inside
			// the caller's transaction.
			if (TransactionsUpdated != null)
			{
				TransactionsUpdated(this, e);
			}
		}

		// declaring event for Transactions datarow
		public event TransactionsUpdateEventHandler TransactionsUpdating;

		private void OnTransactionsUpdating(TransactionsEventArgs e)
		{
			if (TransactionsUpdating != null)
			{
				TransactionsUpdating(this, e);
			}
		}
		#endregion
		/// <summary>
		/// Disposes the data store built by InitializeMembers. Every public operation calls this on
		/// its way out.
		/// </summary>
		protected void Cleanup()
		{
			dsDefault.Dispose ();
		}

		/// <summary>
		/// Message texts come from a shared resource manager, looked up by the keys "inex", "lock",
		/// "waschg" and "nulldset". Table names come from this assembly's resources. Each
		/// original-value field gets a new object, so it equals no column value until
		/// ReadRowTransactions fills it.
		/// </summary>
		private void Initialize()
		{
			resourceManager = Deklarit.Utils.ResourceManager.Instance;
			resourceManagerTables = new ResourceManager("Deklarit.Tables", System.Reflection.Assembly.GetExecutingAssembly());
			RcdFound1 = 0;
			scmdbuf = "";
			recordCount = 0;
			_Gxremove = false;
			m__UserCodeOriginal = new object();
			m__ItemCodeOriginal = new object();
			m__DateTimeStampOriginal = new object();
			m__TransactionTypeOriginal = new object();
			m__IsSentOriginal = new object();
			m__IsErrorOriginal = new object();
			m__TransactionTypeNameOriginal = new object();
			_Condition = false;
			IsModified = 0;
			m_WhereString = "";
			// A transaction taken from the slot is kept in the field. Later calls on this instance
			// reuse it without looking at the slot again.
			if (Transaction == null)
			{
				Transaction = (System.Data.IDbTransaction)Thread.GetData (Thread.GetNamedDataSlot (DeklaritTransaction.TransactionSlotName));
			}
		}
	}
}
