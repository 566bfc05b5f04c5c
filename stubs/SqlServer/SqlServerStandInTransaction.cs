// Stands in for System.Data.SqlClient.SqlTransaction: a MySqlConnector transaction whose
// Connection is the stand-in connection, as LINQ to SQL checks.
using System.Data;
using System.Data.Common;
using MySqlConnector;

namespace Stubs.SqlServer
{
    /// <summary>
    /// Forwards commit, rollback and disposal to a MySqlConnector transaction; Connection stays set
    /// afterwards, whereas SqlTransaction's becomes null.
    /// </summary>
    public sealed class SqlServerStandInTransaction : DbTransaction
    {
        private readonly SqlServerStandInConnection _connection;

        internal SqlServerStandInTransaction(SqlServerStandInConnection connection, MySqlTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        internal MySqlTransaction Inner { get; }

        public override IsolationLevel IsolationLevel => Inner.IsolationLevel;

        protected override DbConnection DbConnection => _connection;

        public override void Commit()
        {
            Inner.Commit();
        }

        public override void Rollback()
        {
            Inner.Rollback();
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
