// Stands in for System.Data.SqlClient.SqlClientFactory: the ADO.NET provider factory that the
// connection string's providerName names, handing out connections to MariaDB (via MySqlConnector)
// that accept the SQL Server dialect LINQ to SQL and the product's own SQL speak.
using System.Data.Common;

namespace Stubs.SqlServer
{
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        private SqlServerStandInFactory()
        {
        }

        public override DbConnection CreateConnection()
        {
            return new SqlServerStandInConnection();
        }
    }
}
