/*
 * Stand-in for the DeKlarit runtime, written for this project from SelbeVel's calls: only the
 * members that SelbeVel calls. DataStore opens its connections through SqlServer2005Handler, which
 * connects to the SQL Server stand-in in SqlServer.cs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Runtime.Serialization;
using Mono.Data.Sqlite;

namespace Deklarit
{
    [Serializable]
    public class DataNotFoundException : Exception
    {
        public DataNotFoundException() {}
        public DataNotFoundException(string message) : base(message) {}
        public DataNotFoundException(string message, Exception inner) : base(message, inner) {}
        protected DataNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }

    [Serializable]
    public class DataLockedException : Exception
    {
        public DataLockedException() {}
        public DataLockedException(string message) : base(message) {}
        public DataLockedException(string message, Exception inner) : base(message, inner) {}
        protected DataLockedException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }

    [Serializable]
    public class DataChangedException : Exception
    {
        public DataChangedException() {}
        public DataChangedException(string message) : base(message) {}
        public DataChangedException(string message, Exception inner) : base(message, inner) {}
        protected DataChangedException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }
}

namespace Deklarit.Configuration
{
    public enum DatabaseEngineType { SQLServer }

    public interface IConfigurationProvider
    {
        string ConnectionString { get; }
    }

    public interface IDeklaritConfiguration
    {
        IConfigurationProvider ConfigurationProvider { get; set; }
        string ConnectionString { get; }
        DatabaseEngineType DatabaseEngineType { get; }
        IDbConnection GetConnection();
    }

    public abstract class BusinessFrameworkContextBase
    {
        public abstract IDeklaritConfiguration DeklaritConfiguration { get; }
        public abstract object EnterpriseLibraryConfigurationSource { get; }
        public abstract object DataAdapterFactory { get; }
        public abstract Data.IDeklaritTransaction GetDeklaritTransaction();
        public abstract Data.IDeklaritTransaction GetDeklaritTransaction(IsolationLevel isolationLevel);
    }
}

namespace Deklarit.Data
{
    public interface IDeklaritTransaction
    {
        void Commit();
        void Rollback();
    }

    public interface IDbmsHandler
    {
        IDbConnection NewConnection(string connectionString, string providerName);
    }

    public class SqlServer2005Handler : IDbmsHandler
    {
        // No SQL Server runs here: every connection goes to the stand-in, whatever the provider.
        public IDbConnection NewConnection(string connectionString, string providerName)
        {
            return new SqlServerStandIn.SqlServerConnection(connectionString);
        }
    }

    [Flags]
    public enum ErrorMask { None = 0, NotFound = 1, HasRows = 2 }

    public static class Helpers
    {
        public static bool IsRowChanged(DataRow row)
        {
            return row.RowState == DataRowState.Added || row.RowState == DataRowState.Modified || row.RowState == DataRowState.Deleted;
        }
    }

    /// <summary> Reads a column, giving the type's empty value for NULL. </summary>
    public class Db
    {
        public long GetInt64(IDataReader reader, int i) { return reader.IsDBNull(i) ? 0 : reader.GetInt64(i); }
        public short GetInt16(IDataReader reader, int i) { return reader.IsDBNull(i) ? (short)0 : reader.GetInt16(i); }
        public bool GetBoolean(IDataReader reader, int i) { return !reader.IsDBNull(i) && reader.GetBoolean(i); }
        public string GetString(IDataReader reader, int i) { return reader.IsDBNull(i) ? "" : reader.GetString(i); }
        public DateTime GetDateTime(IDataReader reader, int i) { return reader.IsDBNull(i) ? DateTime.MinValue : reader.GetDateTime(i); }
    }

    /// <summary>
    /// Hands out connections: one that joins a given transaction, or one of its own that Dispose
    /// closes. The slot name is not read here: callers pass the slot's transaction in.
    /// </summary>
    public class DataStore : IDisposable
    {
        private readonly IDbmsHandler m_Handler;
        private readonly string m_ProviderName;
        private readonly string m_ConnectionString;
        private readonly List<ReadWriteConnection> m_Connections = new List<ReadWriteConnection>();
        private readonly Db m_Db = new Db();

        public DataStore(IDbmsHandler handler, string providerName, string connectionString, string transactionSlotName)
        {
            m_Handler = handler;
            m_ProviderName = providerName;
            m_ConnectionString = connectionString;
        }

        public Db Db { get { return m_Db; } }

        public ReadWriteConnection GetReadWriteConnection(IDbTransaction transaction)
        {
            ReadWriteConnection connection;
            if (transaction != null)
            {
                connection = new ReadWriteConnection(transaction.Connection, transaction);
            }
            else
            {
                IDbConnection own = m_Handler.NewConnection(m_ConnectionString, m_ProviderName);
                own.Open();
                connection = new ReadWriteConnection(own, null);
            }
            m_Connections.Add(connection);
            return connection;
        }

        public DbParameter GetDbParameter(string name, DbType type)
        {
            return GetDbParameter(name, type, 0);
        }

        public DbParameter GetDbParameter(string name, DbType type, int size)
        {
            return new SqliteParameter(name, type, size);
        }

        public void Dispose()
        {
            foreach (ReadWriteConnection connection in m_Connections)
                connection.Close();
            m_Connections.Clear();
        }
    }

    /// <summary>
    /// A connection and its transaction: a joined one, which it never commits, rolls back or
    /// closes, else a local one that BeginTransaction starts.
    /// </summary>
    public class ReadWriteConnection
    {
        private readonly IDbConnection m_Connection;
        private readonly IDbTransaction m_JoinedTransaction;
        private IDbTransaction m_LocalTransaction;

        public ReadWriteConnection(IDbConnection connection, IDbTransaction joinedTransaction)
        {
            m_Connection = connection;
            m_JoinedTransaction = joinedTransaction;
        }

        public ReadWriteCommand GetCommand(string commandText, bool cached)
        {
            IDbCommand command = m_Connection.CreateCommand();
            command.CommandText = commandText;
            command.Transaction = m_JoinedTransaction ?? m_LocalTransaction;
            return new ReadWriteCommand(command);
        }

        public void BeginTransaction()
        {
            if (m_JoinedTransaction == null)
                m_LocalTransaction = m_Connection.BeginTransaction();
        }

        public void Commit()
        {
            if (m_LocalTransaction != null)
                m_LocalTransaction.Commit();
            m_LocalTransaction = null;
        }

        public void Rollback()
        {
            if (m_LocalTransaction != null)
                m_LocalTransaction.Rollback();
            m_LocalTransaction = null;
        }

        public void Close()
        {
            if (m_JoinedTransaction == null)
                m_Connection.Close();
        }
    }

    public class ReadWriteCommand
    {
        private readonly IDbCommand m_Command;

        public ReadWriteCommand(IDbCommand command)
        {
            m_Command = command;
        }

        public IDbCommand IDbCommand { get { return m_Command; } }
        public bool HasMoreRows { get; set; }
        /// <summary> Set when the database refused the read because another transaction holds a lock. </summary>
        public bool Locked { get; private set; }
        public ErrorMask ErrorMask { get; set; }

        public void SetParameter(int index, object value)
        {
            ((IDataParameter)m_Command.Parameters[index]).Value = value ?? DBNull.Value;
        }

        /// <summary> The empty date, as Db.GetDateTime gives it for NULL, is stored as NULL. </summary>
        public void SetParameterDateTimeObject(int index, object value)
        {
            SetParameter(index, DateTime.MinValue.Equals(value) ? DBNull.Value : value);
        }

        /// <summary> Runs the query and moves to its first row. </summary>
        public IDataReader FetchData()
        {
            try
            {
                IDataReader reader = m_Command.ExecuteReader();
                HasMoreRows = reader.Read();
                return reader;
            }
            catch (SqliteException e) when (e.ErrorCode == SQLiteErrorCode.Busy || e.ErrorCode == SQLiteErrorCode.Locked)
            {
                Locked = true;
                HasMoreRows = false;
                return new DataTable().CreateDataReader();
            }
        }

        public IDataReader ExecuteReader(CommandBehavior behavior)
        {
            return m_Command.ExecuteReader(behavior);
        }

        public int ExecuteStmt()
        {
            return m_Command.ExecuteNonQuery();
        }
    }
}

namespace Deklarit.Utils
{
    public static class Mode
    {
        public static StatementType FromRowState(DataRowState state)
        {
            switch (state)
            {
                case DataRowState.Added: return StatementType.Insert;
                case DataRowState.Modified: return StatementType.Update;
                case DataRowState.Deleted: return StatementType.Delete;
                default: return StatementType.Select;
            }
        }
    }

    public static class DateTimeUtil
    {
        public static object ResetMillisecondsObject(object value)
        {
            if (!(value is DateTime))
                return value;
            DateTime date = (DateTime)value;
            return date.AddTicks(-(date.Ticks % TimeSpan.TicksPerSecond));
        }

        public static bool ObjectDateTimeEquals(object value, DateTime date)
        {
            return (value is DateTime ? (DateTime)value : DateTime.MinValue) == date;
        }
    }

    public static class StringUtil
    {
        public static bool ObjectStringEquals(object value, string text)
        {
            return Convert.ToString(value, CultureInfo.InvariantCulture) == (text ?? "");
        }
    }

    public static class DataSetUtil
    {
        /// <summary> A row of the same type, in a copy of the row's table, that holds its original values. </summary>
        public static DataRow CloneOriginalDataRow(DataRow row)
        {
            DataTable table = row.Table.Clone();
            DataRow copy = table.NewRow();
            foreach (DataColumn column in row.Table.Columns)
                copy[column.ColumnName] = row[column, DataRowVersion.Original];
            table.Rows.Add(copy);
            copy.AcceptChanges();
            return copy;
        }
    }

    /// <summary> The runtime's message texts; {0} is the table's name. </summary>
    public class ResourceManager : System.Resources.ResourceManager
    {
        public static readonly ResourceManager Instance = new ResourceManager();

        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            { "inex", "No {0} record with that key exists." },
            { "lock", "The {0} record is locked by another user." },
            { "waschg", "The {0} record was changed by another user after it was read." },
            { "nulldset", "The DataSet is not of the type that this adapter fills." },
        };

        public override string GetString(string name, CultureInfo culture)
        {
            string text;
            return Texts.TryGetValue(name, out text) ? text : null;
        }
    }
}
