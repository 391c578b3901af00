// Stand-in for SQL Server's ADO.NET provider: LINQ to SQL writes only T-SQL, so these classes hand
// its commands on to PostgreSQL through Npgsql, with [name] turned into "name" and
// SELECT TOP (n) ... into SELECT ... LIMIT n. A program registers PgSqlFactory in its App.config
// under <system.data><DbProviderFactories> and names it in the "DBRefProvider" appSetting.
namespace SqlServerStandIn
{
    using System.Data;
    using System.Data.Common;
    using System.Text.RegularExpressions;
    using Npgsql;

    public sealed class PgSqlFactory : DbProviderFactory
    {
        public static readonly PgSqlFactory Instance = new PgSqlFactory();

        /// <summary>
        /// Only CreateConnection is overridden, so CreateCommand, CreateParameter and the rest keep
        /// DbProviderFactory's null, unlike SqlClientFactory, which returns SqlClient objects.
        /// </summary>
        public override DbConnection CreateConnection() { return new PgSqlConnection(); }
    }

    public sealed class PgSqlConnection : DbConnection
    {
        internal readonly NpgsqlConnection Inner = new NpgsqlConnection();

        public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
        public override string Database { get { return Inner.Database; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
        public override void Open() { Inner.Open(); }
        public override void Close() { Inner.Close(); }
        protected override DbCommand CreateDbCommand() { return new PgSqlCommand { Connection = this }; }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new PgSqlTransaction(this, Inner.BeginTransaction(isolationLevel));
        }
    }

    /// <summary>LINQ to SQL checks that a transaction's Connection is the connection it opened.</summary>
    public sealed class PgSqlTransaction : DbTransaction
    {
        readonly PgSqlConnection _connection;
        internal readonly NpgsqlTransaction Inner;

        internal PgSqlTransaction(PgSqlConnection connection, NpgsqlTransaction inner) { _connection = connection; Inner = inner; }

        protected override DbConnection DbConnection { get { return _connection; } }
        public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
        public override void Commit() { Inner.Commit(); }
        public override void Rollback() { Inner.Rollback(); }
    }

    public sealed class PgSqlCommand : DbCommand
    {
        readonly NpgsqlCommand _inner = new NpgsqlCommand();
        PgSqlConnection _connection;
        PgSqlTransaction _transaction;

        public override string CommandText { get; set; }
        public override int CommandTimeout { get { return _inner.CommandTimeout; } set { _inner.CommandTimeout = value; } }
        public override CommandType CommandType { get { return _inner.CommandType; } set { _inner.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return _inner.Parameters; } }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { _connection = (PgSqlConnection)value; _inner.Connection = _connection == null ? null : _connection.Inner; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set { _transaction = (PgSqlTransaction)value; _inner.Transaction = _transaction == null ? null : _transaction.Inner; }
        }

        public override void Cancel() { _inner.Cancel(); }
        /// <summary>
        /// Does nothing in this stub, whereas SqlCommand.Prepare creates a prepared version of the
        /// command on the server.
        /// </summary>
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return _inner.CreateParameter(); }
        public override int ExecuteNonQuery() { return Translated().ExecuteNonQuery(); }
        public override object ExecuteScalar() { return Translated().ExecuteScalar(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return Translated().ExecuteReader(behavior); }

        NpgsqlCommand Translated()
        {
            // Unlike SqlCommand, which sends CommandText as it is, the text is rewritten on each
            // execute: only bracketed word-character names are quoted, and only a statement that
            // begins with SELECT TOP (n) gets LIMIT.
            string sql = Regex.Replace(CommandText, @"\[(\w+)\]", "\"$1\"");
            _inner.CommandText = Regex.Replace(sql, @"^SELECT TOP \((\d+)\) (.*)$", "SELECT $2 LIMIT $1", RegexOptions.Singleline);
            return _inner;
        }
    }
}
