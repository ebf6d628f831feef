/*
 * Stand-in for SQL Server: an ADO.NET connection, command and transaction over SQLite
 * (Mono.Data.Sqlite) on the file that the connection string's Data Source names. Commands run the
 * T-SQL that SelbeVel sends, translated where SQLite's dialect differs.
 */
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class SqlServerConnection : DbConnection
    {
        internal readonly SqliteConnection Inner = new SqliteConnection();
        private string m_ConnectionString;

        public SqlServerConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return m_ConnectionString; }
            set
            {
                m_ConnectionString = value;
                // Only Data Source is kept; keys such as Initial Catalog or credentials are
                // dropped, unlike SqlConnection, which uses them.
                Inner.ConnectionString = "Data Source=" + new DbConnectionStringBuilder { ConnectionString = value }["Data Source"];
            }
        }

        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }
        protected override DbCommand CreateDbCommand() { return new SqlServerCommand(this); }

        /// <summary> SQLite takes two levels: the ones that keep what was read stable begin at once, the others on first use. </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel level)
        {
            bool stable = level == IsolationLevel.RepeatableRead || level == IsolationLevel.Serializable || level == IsolationLevel.Snapshot;
            return new SqlServerTransaction(this, Inner.BeginTransaction(stable ? IsolationLevel.Serializable : IsolationLevel.ReadCommitted));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public class SqlServerTransaction : DbTransaction
    {
        internal readonly SqliteTransaction Inner;
        private readonly SqlServerConnection m_Connection;

        public SqlServerTransaction(SqlServerConnection connection, SqliteTransaction inner)
        {
            m_Connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection { get { return m_Connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }
    }

    public class SqlServerCommand : DbCommand
    {
        private readonly SqliteCommand m_Inner = new SqliteCommand();
        private SqlServerConnection m_Connection;
        private SqlServerTransaction m_Transaction;

        public SqlServerCommand(SqlServerConnection connection)
        {
            DbConnection = connection;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get { return m_Inner.CommandTimeout; } set { m_Inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return m_Inner.CommandType; } set { m_Inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return m_Inner.Parameters; } }

        protected override DbConnection DbConnection
        {
            get { return m_Connection; }
            set { m_Connection = (SqlServerConnection)value; m_Inner.Connection = m_Connection == null ? null : m_Connection.Inner; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return m_Transaction; }
            set { m_Transaction = (SqlServerTransaction)value; m_Inner.Transaction = m_Transaction == null ? null : m_Transaction.Inner; }
        }

        public override void Cancel() { m_Inner.Cancel(); }
        /// <summary>
        /// Does nothing, unlike SqlCommand.Prepare, which prepares the statement on the server.
        /// </summary>
        public override void Prepare() {}
        /// <summary>
        /// Gives a SQLite parameter where SqlCommand would give a SqlParameter.
        /// </summary>
        protected override DbParameter CreateDbParameter() { return m_Inner.CreateParameter(); }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            m_Inner.CommandText = Translate(CommandText);
            return m_Inner.ExecuteReader(behavior);
        }

        public override int ExecuteNonQuery()
        {
            m_Inner.CommandText = Translate(CommandText);
            return m_Inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            m_Inner.CommandText = Translate(CommandText);
            return m_Inner.ExecuteScalar();
        }

        /// <summary> T-SQL to SQLite: table hints dropped, TOP n as LIMIT n, SCOPE_IDENTITY(), IDENTITY columns. </summary>
        private static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"WITH\s*\(\s*(NOLOCK|UPDLOCK)\s*\)", "", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"SCOPE_IDENTITY\(\)", "last_insert_rowid()", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\w+\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", RegexOptions.IgnoreCase);
            Match top = Regex.Match(sql, @"^\s*SELECT\s+TOP\s+(\d+)\s(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return top.Success ? "SELECT " + top.Groups[2].Value + " LIMIT " + top.Groups[1].Value : sql;
        }
    }
}
