// Stand-in for SQL Server, which can't be had here: a connection, command and transaction (and their
// factory for Web.config) that hand LINQ to SQL's T-SQL to SQLite, rewriting what SQLite does not take.
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

public class SqlServerStandInFactory : DbProviderFactory
{
    public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

    public override DbConnection CreateConnection() { return new SqlServerStandInConnection(); }
}

public class SqlServerStandInConnection : DbConnection
{
    internal SqliteConnection Inner = new SqliteConnection();

    public override string ConnectionString { get { return Inner.ConnectionString; } set { Inner.ConnectionString = value; } }
    public override string Database { get { return Inner.Database; } }
    public override string DataSource { get { return Inner.DataSource; } }
    public override string ServerVersion { get { return Inner.ServerVersion; } }
    public override ConnectionState State { get { return Inner.State; } }
    public override void ChangeDatabase(string databaseName) { Inner.ChangeDatabase(databaseName); }
    public override void Open() { Inner.Open(); }
    public override void Close() { Inner.Close(); }

    protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
    {
        return new SqlServerStandInTransaction { Owner = this, Inner = Inner.BeginTransaction() };
    }

    protected override DbCommand CreateDbCommand() { return new SqlServerStandInCommand { Connection = this }; }
}

public class SqlServerStandInTransaction : DbTransaction
{
    internal DbConnection Owner;
    internal SqliteTransaction Inner;

    protected override DbConnection DbConnection { get { return Owner; } }
    public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
    public override void Commit() { Inner.Commit(); }
    public override void Rollback() { Inner.Rollback(); }
}

public class SqlServerStandInCommand : DbCommand
{
    private SqlServerStandInConnection connection;
    private SqlServerStandInTransaction transaction;
    private SqliteCommand inner = new SqliteCommand();

    public override string CommandText { get; set; }
    public override int CommandTimeout { get; set; }
    public override CommandType CommandType { get; set; }
    public override bool DesignTimeVisible { get; set; }
    public override UpdateRowSource UpdatedRowSource { get; set; }
    protected override DbParameterCollection DbParameterCollection { get { return inner.Parameters; } }

    protected override DbConnection DbConnection
    {
        get { return connection; }
        set
        {
            connection = (SqlServerStandInConnection)value;
            inner.Connection = connection.Inner;
        }
    }

    protected override DbTransaction DbTransaction
    {
        get { return transaction; }
        set
        {
            transaction = (SqlServerStandInTransaction)value;
            inner.Transaction = transaction == null ? null : transaction.Inner;
        }
    }

    public override void Cancel() { inner.Cancel(); }
    /// <summary>
    /// Does nothing here, whereas SqlCommand.Prepare creates a prepared version of the command on
    /// the server.
    /// </summary>
    public override void Prepare() { }
    protected override DbParameter CreateDbParameter() { return inner.CreateParameter(); }
    public override int ExecuteNonQuery() { return Rewritten().ExecuteNonQuery(); }
    public override object ExecuteScalar() { return Rewritten().ExecuteScalar(); }
    protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return Rewritten().ExecuteReader(behavior); }

    /// <summary>
    /// Unlike SqlCommand, which runs T-SQL as written, this changes two forms before SQLite sees
    /// them: a SCOPE_IDENTITY select becomes last_insert_rowid(), and a leading "SELECT TOP (1) "
    /// (15 characters, hence Substring(15)) becomes a trailing LIMIT 1. All other text passes
    /// unchanged.
    /// </summary>
    private SqliteCommand Rewritten()
    {
        string sql = Regex.Replace(CommandText, @"\s*SELECT CONVERT\(Int,SCOPE_IDENTITY\(\)\)", "; SELECT last_insert_rowid()");
        if (sql.StartsWith("SELECT TOP (1) "))
            sql = "SELECT " + sql.Substring(15) + " LIMIT 1";
        inner.CommandText = sql;
        return inner;
    }
}
