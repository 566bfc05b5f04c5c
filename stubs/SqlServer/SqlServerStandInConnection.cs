// Stands in for System.Data.SqlClient.SqlConnection: takes a SQL Server connection string
// (Data Source=host,port;Initial Catalog=...;User ID=...;Password=...), connects to MariaDB through
// MySqlConnector and reports a SQL Server 2008 version so LINQ to SQL uses its 2008 dialect.
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using MySqlConnector;

namespace Stubs.SqlServer
{
    public sealed class SqlServerStandInConnection : DbConnection
    {
        private string _connectionString = string.Empty;
        private string _dataSource = string.Empty;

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
                    ConnectionTimeout = (uint)sql.ConnectTimeout,
                    Pooling = sql.Pooling,
                    UseAffectedRows = false,
                    AllowUserVariables = true,
                    ConvertZeroDateTime = true,
                };
                Inner.ConnectionString = mySql.ConnectionString;
            }
        }

        public override string Database => Inner.Database;

        public override string DataSource => _dataSource;

        public override string ServerVersion => "10.50.0000";

        public override ConnectionState State => Inner.State;

        public override void ChangeDatabase(string databaseName)
        {
            Inner.ChangeDatabase(databaseName);
        }

        public override void Open()
        {
            Inner.Open();
        }

        public override void Close()
        {
            Inner.Close();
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
