/*
 * Builds the LINQ to SQL context through which the accounting code reads and writes both the
 * accounting schema and the point-of-sale dbo tables. The constructor takes the connection string
 * as an argument, but the provider behind the connection comes from the configured
 * MsPosConnectionString entry, so the two must agree. Each table property hands out the context's
 * Table<T> for an attribute-mapped entity. The five routine methods pass their arguments to
 * database procedures and scalar functions through ExecuteMethodCall, which reads the mapping from
 * each method's own attributes. Callers hold the IMsPosDataClassesDataContext interface, and
 * queries and submits made through one instance share its change tracker and connection.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Reflection;

namespace MSPOSL2S
{
    /// <summary>
    /// What the controllers use of the data context: its tables and views, the database routines,
    /// and the DataContext members they call (implemented by DataContext itself).
    /// </summary>
    public interface IMsPosDataClassesDataContext : IDisposable
    {
        /// <summary>
        /// Each Table&lt;T&gt; is both a query source and the place where inserts and deletes wait;
        /// nothing reaches the database until SubmitChanges runs.
        /// </summary>
        Table<GroupLedger> GroupLedger { get; }
        Table<GeneralLedger> GeneralLedger { get; }
        Table<SubLedger> SubLedger { get; }
        Table<DetailLedgerKind> DetailLedgerKind { get; }
        Table<DetailLedger> DetailLedger { get; }
        Table<SubLedgerDetailLedgerKind> SubLedgerDetailLedgerKind { get; }
        Table<FiscalYear> FiscalYear { get; }
        Table<JournalVoucherHeader> JournalVoucherHeader { get; }
        Table<JournalVoucherDetail> JournalVoucherDetail { get; }
        Table<JournalVoucherKind> JournalVoucherKind { get; }
        Table<JournalVoucherStateKind> JournalVoucherStateKind { get; }
        Table<JournalVoucherSystemKind> JournalVoucherSystemKind { get; }

        Table<VoucherEngineBanks> VoucherEngineBanks { get; }
        Table<VoucherEngineCustomer> VoucherEngineCustomer { get; }
        Table<VoucherEngineEmployee> VoucherEngineEmployee { get; }
        Table<VoucherEngineItem> VoucherEngineItem { get; }
        Table<VoucherEngineCategory> VoucherEngineCategory { get; }
        Table<VoucherEngineDepartment> VoucherEngineDepartment { get; }
        Table<VoucherEngineSupplier> VoucherEngineSupplier { get; }
        Table<VoucherEngineTenders> VoucherEngineTenders { get; }
        Table<VoucherEngineSaleCategory> VoucherEngineSaleCategory { get; }
        Table<VoucherEngineReturnCategory> VoucherEngineReturnCategory { get; }
        Table<VoucherEngineDiscountCategory> VoucherEngineDiscountCategory { get; }
        Table<VoucherEngineCostCategory> VoucherEngineCostCategory { get; }
        Table<VoucherEngineAvailCategory> VoucherEngineAvailCategory { get; }
        Table<VoucherEngineSaleDepartment> VoucherEngineSaleDepartment { get; }
        Table<VoucherEngineReturnDepartment> VoucherEngineReturnDepartment { get; }
        Table<VoucherEngineDiscountDepartment> VoucherEngineDiscountDepartment { get; }
        Table<VoucherEngineCostDepartment> VoucherEngineCostDepartment { get; }
        Table<VoucherEngineAvailDepartment> VoucherEngineAvailDepartment { get; }
        Table<VoucherEnginePOSync> VoucherEnginePOSync { get; }
        Table<VoucherEngineVoucherSync> VoucherEngineVoucherSync { get; }
        Table<VoucherEngineBranchRegister> VoucherEngineBranchRegister { get; }

        /// <summary>
        /// Read through Table&lt;T&gt; exactly like the tables above; a type needs only its [Table]
        /// mapping to be queried this way.
        /// </summary>
        Table<GroupLedgerWithLookup> GroupLedgerWithLookup { get; }
        Table<GeneralLedgerFull> GeneralLedgerFull { get; }
        Table<SubLedgerFull> SubLedgerFull { get; }
        Table<ViewAccountingCodingTree> ViewAccountingCodingTree { get; }
        Table<ViewAccountingJournalVoucherHeaderList> ViewAccountingJournalVoucherHeaderList { get; }
        Table<ViewAccountingJournalVoucherDetailList> ViewAccountingJournalVoucherDetailList { get; }

        Table<Employee> Employee { get; }
        Table<Tender> Tender { get; }
        Table<Department> Department { get; }
        Table<Category> Category { get; }
        Table<Customer> Customer { get; }
        Table<Item> Item { get; }
        Table<Supplier> Supplier { get; }
        Table<TenderTotals> TenderTotals { get; }
        Table<Currency> Currency { get; }
        Table<DropPayout> DropPayout { get; }

        int UspDetailLedgerMerging(int? dup, int? main);
        int SpFixDailyNo(DateTime? date, int? branchId);
        int UfnJournalVoucherHeaderGetMaxDailyNo(DateTime? date, int? branchId);
        int FnGetNewFixNo(short? fiscalYear);
        int FnGetNewVoucherNo(short? fiscalYear);

        /// <summary>
        /// Supplied by DataContext: SubmitChanges writes every queued change in one transaction
        /// unless the connection already has one, and ConflictMode chooses whether an
        /// optimistic-concurrency conflict stops at the first row or is collected for all rows.
        /// </summary>
        void SubmitChanges(ConflictMode failureMode);
        int ExecuteCommand(string command, params object[] parameters);
        /// <summary>
        /// ExecuteCommand and ExecuteQuery take {0}, {1} placeholders in the SQL text and send the
        /// arguments as parameters; ExecuteQuery fills members of elementType from result columns
        /// of the same name.
        /// </summary>
        IEnumerable ExecuteQuery(Type elementType, string query, params object[] parameters);
        DbConnection Connection { get; }
        /// <summary>
        /// Seconds, applied to every command this context sends, including the routine calls below.
        /// </summary>
        int CommandTimeout { get; set; }
    }

    public partial class MsPosDataClassesDataContext : DataContext, IMsPosDataClassesDataContext
    {
        /// <summary>
        /// Static so every context shares one AttributeMappingSource, which builds the model from
        /// the [Table], [Column] and [Function] attributes once and reuses it for each new
        /// instance.
        /// </summary>
        private static readonly MappingSource mappingSource = new AttributeMappingSource();

        /// <summary>
        /// Opens the connection through the ADO.NET provider that App.config names for
        /// MsPosConnectionString, so configuration picks SQL Server or its stand-in.
        /// </summary>
        public MsPosDataClassesDataContext(string connection)
            : base(CreateConnection(connection), mappingSource)
        {
        }

        /// <summary>
        /// Static because it runs inside the base constructor call, before the instance exists.
        /// Only the provider name comes from configuration; the connection string argument is used
        /// as given. The connection is returned closed, and DataContext opens it around each
        /// command it runs.
        /// </summary>
        private static IDbConnection CreateConnection(string connectionString)
        {
            // ConfigurationManager returns null for an entry it cannot find, so without an
            // MsPosConnectionString entry this line throws a NullReferenceException.
            var providerName = ConfigurationManager.ConnectionStrings["MsPosConnectionString"].ProviderName;
            // GetFactory throws when the provider name is not registered with DbProviderFactories,
            // so a wrong provider fails here, when the context is constructed, rather than at the
            // first query.
            var connection = DbProviderFactories.GetFactory(providerName).CreateConnection();
            connection.ConnectionString = connectionString;
            return connection;
        }

        /// <summary>
        /// GetTable&lt;T&gt; returns the table the context already holds for T, so repeated reads
        /// of a property give the same object and share the context's identity cache; a query
        /// written against it runs only when it is enumerated.
        /// </summary>
        public Table<GroupLedger> GroupLedger => GetTable<GroupLedger>();
        public Table<GeneralLedger> GeneralLedger => GetTable<GeneralLedger>();
        public Table<SubLedger> SubLedger => GetTable<SubLedger>();
        public Table<DetailLedgerKind> DetailLedgerKind => GetTable<DetailLedgerKind>();
        public Table<DetailLedger> DetailLedger => GetTable<DetailLedger>();
        public Table<SubLedgerDetailLedgerKind> SubLedgerDetailLedgerKind => GetTable<SubLedgerDetailLedgerKind>();
        public Table<FiscalYear> FiscalYear => GetTable<FiscalYear>();
        public Table<JournalVoucherHeader> JournalVoucherHeader => GetTable<JournalVoucherHeader>();
        public Table<JournalVoucherDetail> JournalVoucherDetail => GetTable<JournalVoucherDetail>();
        public Table<JournalVoucherKind> JournalVoucherKind => GetTable<JournalVoucherKind>();
        public Table<JournalVoucherStateKind> JournalVoucherStateKind => GetTable<JournalVoucherStateKind>();
        public Table<JournalVoucherSystemKind> JournalVoucherSystemKind => GetTable<JournalVoucherSystemKind>();

        public Table<VoucherEngineBanks> VoucherEngineBanks => GetTable<VoucherEngineBanks>();
        public Table<VoucherEngineCustomer> VoucherEngineCustomer => GetTable<VoucherEngineCustomer>();
        public Table<VoucherEngineEmployee> VoucherEngineEmployee => GetTable<VoucherEngineEmployee>();
        public Table<VoucherEngineItem> VoucherEngineItem => GetTable<VoucherEngineItem>();
        public Table<VoucherEngineCategory> VoucherEngineCategory => GetTable<VoucherEngineCategory>();
        public Table<VoucherEngineDepartment> VoucherEngineDepartment => GetTable<VoucherEngineDepartment>();
        public Table<VoucherEngineSupplier> VoucherEngineSupplier => GetTable<VoucherEngineSupplier>();
        public Table<VoucherEngineTenders> VoucherEngineTenders => GetTable<VoucherEngineTenders>();
        public Table<VoucherEngineSaleCategory> VoucherEngineSaleCategory => GetTable<VoucherEngineSaleCategory>();
        public Table<VoucherEngineReturnCategory> VoucherEngineReturnCategory => GetTable<VoucherEngineReturnCategory>();
        public Table<VoucherEngineDiscountCategory> VoucherEngineDiscountCategory => GetTable<VoucherEngineDiscountCategory>();
        public Table<VoucherEngineCostCategory> VoucherEngineCostCategory => GetTable<VoucherEngineCostCategory>();
        public Table<VoucherEngineAvailCategory> VoucherEngineAvailCategory => GetTable<VoucherEngineAvailCategory>();
        public Table<VoucherEngineSaleDepartment> VoucherEngineSaleDepartment => GetTable<VoucherEngineSaleDepartment>();
        public Table<VoucherEngineReturnDepartment> VoucherEngineReturnDepartment => GetTable<VoucherEngineReturnDepartment>();
        public Table<VoucherEngineDiscountDepartment> VoucherEngineDiscountDepartment => GetTable<VoucherEngineDiscountDepartment>();
        public Table<VoucherEngineCostDepartment> VoucherEngineCostDepartment => GetTable<VoucherEngineCostDepartment>();
        public Table<VoucherEngineAvailDepartment> VoucherEngineAvailDepartment => GetTable<VoucherEngineAvailDepartment>();
        public Table<VoucherEnginePOSync> VoucherEnginePOSync => GetTable<VoucherEnginePOSync>();
        public Table<VoucherEngineVoucherSync> VoucherEngineVoucherSync => GetTable<VoucherEngineVoucherSync>();
        public Table<VoucherEngineBranchRegister> VoucherEngineBranchRegister => GetTable<VoucherEngineBranchRegister>();

        public Table<GroupLedgerWithLookup> GroupLedgerWithLookup => GetTable<GroupLedgerWithLookup>();
        public Table<GeneralLedgerFull> GeneralLedgerFull => GetTable<GeneralLedgerFull>();
        public Table<SubLedgerFull> SubLedgerFull => GetTable<SubLedgerFull>();
        public Table<ViewAccountingCodingTree> ViewAccountingCodingTree => GetTable<ViewAccountingCodingTree>();
        public Table<ViewAccountingJournalVoucherHeaderList> ViewAccountingJournalVoucherHeaderList => GetTable<ViewAccountingJournalVoucherHeaderList>();
        public Table<ViewAccountingJournalVoucherDetailList> ViewAccountingJournalVoucherDetailList => GetTable<ViewAccountingJournalVoucherDetailList>();

        /// <summary>
        /// These dbo types map only some columns; LINQ to SQL selects just the mapped ones, so a
        /// column without a property cannot be read or filtered on through these tables.
        /// </summary>
        public Table<Employee> Employee => GetTable<Employee>();
        public Table<Tender> Tender => GetTable<Tender>();
        public Table<Department> Department => GetTable<Department>();
        public Table<Category> Category => GetTable<Category>();
        public Table<Customer> Customer => GetTable<Customer>();
        public Table<Item> Item => GetTable<Item>();
        public Table<Supplier> Supplier => GetTable<Supplier>();
        public Table<TenderTotals> TenderTotals => GetTable<TenderTotals>();
        public Table<Currency> Currency => GetTable<Currency>();
        public Table<DropPayout> DropPayout => GetTable<DropPayout>();

        /// <summary>
        /// Points every reference to the duplicate detail ledger at the main one and deletes the
        /// duplicate; returns the number of references moved.
        /// </summary>
        [Function(Name = "Accounting.UspDetailLedgerMerging")]
        public int UspDetailLedgerMerging(
            [Parameter(Name = "dup", DbType = "Int")] int? dup,
            [Parameter(Name = "main", DbType = "Int")] int? main)
        {
            // GetCurrentMethod yields this very method, so ExecuteMethodCall reads its [Function]
            // and [Parameter] attributes to build the call, and the arguments must follow the
            // parameter order. Without IsComposable the name is called as a stored procedure, and
            // ReturnValue holds its integer return value. A null argument is sent as database
            // NULL.
            var result = ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), dup, main);
            return (int)result.ReturnValue;
        }

        /// <summary>
        /// Renumbers the daily numbers of one branch's vouchers on one day 1..n.
        /// </summary>
        [Function(Name = "Accounting.SpFixDailyNo")]
        public int SpFixDailyNo(
            [Parameter(Name = "d", DbType = "DateTime")] DateTime? date,
            [Parameter(Name = "branch", DbType = "Int")] int? branchId)
        {
            // Same call path as UspDetailLedgerMerging; a null date or branchId reaches the
            // procedure as NULL in the d and branch parameters.
            var result = ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), date, branchId);
            return (int)result.ReturnValue;
        }

        /// <summary>
        /// IsComposable marks a scalar function: called directly it runs as a single SELECT of the
        /// function and returns the value, while inside a LINQ query against these tables the call
        /// is translated into that query's SQL. The return Parameter attribute gives the SQL type
        /// of the result.
        /// </summary>
        [Function(Name = "Accounting.UfnJournalVoucherHeaderGetMaxDailyNo", IsComposable = true)]
        [return: Parameter(DbType = "Int")]
        public int UfnJournalVoucherHeaderGetMaxDailyNo(
            [Parameter(Name = "d", DbType = "DateTime")] DateTime? date,
            [Parameter(Name = "branch", DbType = "Int")] int? branchId)
        {
            // The boxed result is unboxed to int, so a NULL from the function throws a
            // NullReferenceException at this cast instead of arriving as zero.
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), date, branchId).ReturnValue;
        }

        /// <summary>
        /// The short parameter maps to SmallInt, the same CLR type as the FiscalYear members of the
        /// sync registers; the call path and the unboxing of the result are the same as in
        /// UfnJournalVoucherHeaderGetMaxDailyNo.
        /// </summary>
        [Function(Name = "Accounting.FnGetNewFixNo", IsComposable = true)]
        [return: Parameter(DbType = "Int")]
        public int FnGetNewFixNo(
            [Parameter(Name = "fy", DbType = "SmallInt")] short? fiscalYear)
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), fiscalYear).ReturnValue;
        }

        /// <summary>
        /// Same shape as FnGetNewFixNo; a null fiscalYear reaches the function as NULL in its fy
        /// parameter.
        /// </summary>
        [Function(Name = "Accounting.FnGetNewVoucherNo", IsComposable = true)]
        [return: Parameter(DbType = "Int")]
        public int FnGetNewVoucherNo(
            [Parameter(Name = "fy", DbType = "SmallInt")] short? fiscalYear)
        {
            return (int)ExecuteMethodCall(this, (MethodInfo)MethodInfo.GetCurrentMethod(), fiscalYear).ReturnValue;
        }
    }
}
