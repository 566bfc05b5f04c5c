// Stands in for System.Data.SqlClient.SqlConnection: takes a SQL Server connection string
// (Data Source=host,port;Initial Catalog=...;User ID=...;Password=...), connects to MariaDB through
// MySqlConnector and reports a SQL Server 2008 version so LINQ to SQL uses its 2008 dialect.
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Transactions;
using MySqlConnector;
using IsolationLevel = System.Data.IsolationLevel;

namespace Stubs.SqlServer
{
    public sealed class SqlServerStandInConnection : DbConnection
    {
        private string _connectionString = string.Empty;
        private string _dataSource = string.Empty;
        private Transaction _enlisted;

        public SqlServerStandInConnection()
        {
            Inner = new MySqlConnection();
        }

        internal MySqlConnection Inner { get; }

        public override string ConnectionString
        {
            get => _connectionString;
            set
            {
                _connectionString = value ?? string.Empty;
                // Only Data Source, Initial Catalog, User ID and Password are carried over. Other
                // keys, such as Integrated Security or Connect Timeout, are ignored, unlike
                // SqlConnection, which applies them.
                var sql = new SqlConnectionStringBuilder(_connectionString);
                _dataSource = sql.DataSource;
                var dataSource = sql.DataSource.Split(',');
                var mySql = new MySqlConnectionStringBuilder
                {
                    Server = dataSource[0].Trim(),
                    Port = dataSource.Length > 1 ? uint.Parse(dataSource[1].Trim()) : 3306,
                    Database = sql.InitialCatalog,
                    UserID = sql.UserID,
                    Password = sql.Password,
                    UseAffectedRows = false,
                    AllowUserVariables = true,
                    ConvertZeroDateTime = true,
                };
                Inner.ConnectionString = mySql.ConnectionString;
            }
        }

        public override string Database => Inner.Database;

        public override string DataSource => _dataSource;

        /// <summary>
        /// This is a fixed version whatever server is reached, where SqlConnection reports the
        /// server's own version.
        /// </summary>
        public override string ServerVersion => "10.50.0000";

        public override ConnectionState State => Inner.State;

        public override void ChangeDatabase(string databaseName)
        {
            Inner.ChangeDatabase(databaseName);
        }

        // MySqlConnector enlists in the ambient transaction on Open, as SqlConnection does.
        public override void Open()
        {
            Inner.Open();
            _enlisted = Transaction.Current;
        }

        public override void Close()
        {
            Inner.Close();
            _enlisted = null;
        }

        // LINQ to SQL enlists again in the transaction the connection was opened in; that is
        // already done.
        public override void EnlistTransaction(Transaction transaction)
        {
            if (transaction != null && transaction.Equals(_enlisted))
            {
                return;
            }
            Inner.EnlistTransaction(transaction);
            _enlisted = transaction;
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return new SqlServerStandInTransaction(this, Inner.BeginTransaction(isolationLevel));
        }

        protected override DbCommand CreateDbCommand()
        {
            return new SqlServerStandInCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
