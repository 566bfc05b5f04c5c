// Stands in for System.Data.SqlClient.SqlCommand: runs the SQL Server text it is given on MariaDB
// through MySqlConnector, after TSqlRewriter has turned what MariaDB does not take into its own
// dialect. An EXEC with @RETURN_VALUE becomes a CALL whose one-row, one-column result set (if the
// procedure SELECTs one) is the return value.
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using MySqlConnector;

namespace Stubs.SqlServer
{
    public sealed class SqlServerStandInCommand : DbCommand
    {
        private readonly MySqlCommand _inner = new MySqlCommand();
        private SqlServerStandInConnection _connection;
        private SqlServerStandInTransaction _transaction;

        public override string CommandText { get; set; } = string.Empty;

        public override int CommandTimeout
        {
            get => _inner.CommandTimeout;
            set => _inner.CommandTimeout = value;
        }

        public override CommandType CommandType
        {
            get => _inner.CommandType;
            set => _inner.CommandType = value;
        }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource
        {
            get => _inner.UpdatedRowSource;
            set => _inner.UpdatedRowSource = value;
        }

        protected override DbConnection DbConnection
        {
            get => _connection;
            set
            {
                _connection = (SqlServerStandInConnection)value;
                _inner.Connection = _connection?.Inner;
            }
        }

        protected override DbParameterCollection DbParameterCollection => _inner.Parameters;

        protected override DbTransaction DbTransaction
        {
            get => _transaction;
            set
            {
                _transaction = (SqlServerStandInTransaction)value;
                _inner.Transaction = _transaction?.Inner;
            }
        }

        public override void Cancel()
        {
            _inner.Cancel();
        }

        /// <summary>
        /// Does nothing, unlike SqlCommand.Prepare, which creates a prepared version of the command
        /// on the server.
        /// </summary>
        public override void Prepare()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return _inner.CreateParameter();
        }

        public override int ExecuteNonQuery()
        {
            var returnValue = PrepareInner();
            if (returnValue == null)
            {
                return _inner.ExecuteNonQuery();
            }
            object value = null;
            int affected;
            using (var reader = _inner.ExecuteReader())
            {
                if (reader.FieldCount == 1 && reader.Read())
                {
                    value = reader.GetValue(0);
                }
                while (reader.NextResult())
                {
                }
                affected = reader.RecordsAffected;
            }
            returnValue.Value = value == null || value is DBNull ? 0 : Convert.ToInt32(value);
            return affected;
        }

        public override object ExecuteScalar()
        {
            PrepareInner();
            // The EXEC result parameter that PrepareInner returns is never given a value here,
            // unlike SqlCommand, which fills a return-value parameter after ExecuteScalar.
            return _inner.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var returnValue = PrepareInner();
            if (returnValue != null)
            {
                // The return value is set to 0 before the procedure runs, whereas SqlCommand fills
                // it with the procedure's result once the reader is closed.
                returnValue.Value = 0;
            }
            return _inner.ExecuteReader(behavior);
        }

        // Rewrites the text for MariaDB, cuts DateTime parameter values to the milliseconds that
        // DATETIME(3) columns keep, and returns the parameter an EXEC assigns its result to, if any.
        private MySqlParameter PrepareInner()
        {
            string returnValue = null;
            _inner.CommandText = CommandType == CommandType.Text
                ? TSqlRewriter.Rewrite(CommandText, out returnValue)
                : CommandText;
            foreach (MySqlParameter parameter in _inner.Parameters)
            {
                if (parameter.Value is DateTime dateTime)
                {
                    parameter.Value = new DateTime(dateTime.Ticks - dateTime.Ticks % TimeSpan.TicksPerMillisecond, dateTime.Kind);
                }
            }
            return returnValue == null
                ? null
                : _inner.Parameters.Cast<MySqlParameter>().FirstOrDefault(p => string.Equals(
                    p.ParameterName.TrimStart('@'), returnValue.TrimStart('@'), StringComparison.OrdinalIgnoreCase));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
