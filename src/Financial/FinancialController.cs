/*
 * Exposes maintenance and reporting endpoints over a point-of-sale database, all reached through
 * one injected data context. The two maintenance actions first check a role and a one-time
 * password, then run raw SQL. One empties transactional tables and resets counters and stock; the
 * other shrinks the database files. The read-only actions total journal amounts for a detail
 * ledger, summarize tender entries and tender totals for a batch, and total or list drop payouts
 * for a batch. Every action logs its exception only when a server setting allows it, then rethrows
 * it unchanged to the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using System.Data.Linq;
using System.Data.SqlClient;
using System.Net.Http;
using System.Web.Http;
using System.IO;
using Gurock.SmartInspect;
using Dallerel.Helper.Setting;
using Dallerel.Models.Dto.Accounting.Financial.TenderInformation;
using Dallerel.EltarelLoggerCore;
using Swashbuckle.Swagger.Annotations;
using SeldaVia.Common.EltarelAttributes;
using MSPOSL2S;
using Dallerel.Models.Dto.Accounting.Financial.ProPaidOut;
using Dallerel.Helper;

namespace SeldaVia.Accounting.Controllers.Financial
{
    /// <summary>
    /// Every action here answers HTTP GET under this prefix and carries the DynamicFilter
    /// attribute. Apart from the data context, each result depends only on the request arguments
    /// and the database.
    /// </summary>
    [RoutePrefix("Api/Accounting/Financial")]
    public class FinancialController : ApiController
    {
        #region Fields


        /// <summary>
        /// This is the only per-instance state. Both the LINQ queries and the raw SQL commands go
        /// through it, and CompressDb also reads its connection string to find the catalog name.
        /// </summary>
        private readonly IMsPosDataClassesDataContext _dataContext;




        #endregion

        #region ctor
        public FinancialController(IMsPosDataClassesDataContext dataContext)
        {
            _dataContext = dataContext;
        }
        #endregion

        #region Compress Database

        /// <summary>
        /// Wipes transactional data in one call. After the role and one-time password checks it
        /// builds one SQL script and stamps missing SyncGUID values. Then, inside a ten-minute
        /// transaction scope, it runs the script, zeroes customer totals, register batch numbers
        /// and serial links, and re-seeds the inventory transfer log from current stock. Returns
        /// true on success; any failure is logged if enabled and rethrown.
        /// </summary>
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Common / Financial / Maintenance" })]
        [Route("ClearAllTransactions/{otp}")]
        [DynamicFilter]
        public bool ClearAllTransactions(
            string otp
        )
        {
            try
            {
                // The role check comes before the password check, so a caller without the role
                // gets the role message even with a correct code. That message asks the user to
                // sign in again if their roles changed recently.
                if (!base.User.IsInRole("Pos.General.AccessManagerView"))
                {
                    throw new UnauthorizedAccessException("#Pos.General.AccessManagerView#\r\nاگر به تازگی تغییر داده اید مجددا وارد شوید");
                }

                var totp = new TotpCreator(123, 123, 123, "TOTP_SECRET_PLACEHOLDER", true);

                // The supplied code is compared as text with the string form of the current
                // password. A mismatch stops the call before any SQL is built or run.
                if (otp != totp.OneTimePassword.ToString())
                {
                    throw new UnauthorizedAccessException("رمز یکبار مصرف نادرست می باشد");
                }

                StringWriter script = new StringWriter();

                // Committed quantity is folded back into on-hand quantity before the next line
                // zeroes it; swapping the two statements would lose the committed amounts.
                // Example: Quantity 10 with QuantityCommitted 3 becomes Quantity 13 with
                // QuantityCommitted 0.
                script.WriteLine("UPDATE [Item] SET [Item].[Quantity] = [Item].[Quantity] + [Item].[QuantityCommitted] ;");

                script.WriteLine("UPDATE [Item] SET [Item].[QuantityCommitted] = 0;");

                // These are dbo tables to be emptied, and each name becomes one YTRUNCATE call in
                // list order. InventoryTransferLog is among them, which is why the log is
                // re-seeded at the end of the method.
                List<string> tables = new List<string>()
                {
                    "Batch",
                    "CustomerAccountPayment",
                    "DailySales",
                    "DropPayout",
                    "InventoryTransferLog",
                    "ItemReceipt",
                    "ItemReceiptEntry",
                    "ItemReceiptEntryDetail",
                    "Journal",
                    "KitEntry",
                    "NonTenderTransaction",
                    "OrderState",
                    "Order",
                    "OrderEntry",
                    "OrderEntryDetail",
                    "OrderHistory",
                    "OrderTaxAuthority",
                    "Payment",
                    "PurchaseOrder",
                    "PurchaseOrderEntry",
                    "PurchaseOrderEntryDetail",
                    "Shipping",
                    "TaxEntry",
                    "TaxTotals",
                    "TenderEntry",
                    "PaymentAuthorization",
                    "PaymentBatch",
                    "TenderTotals",
                    "TimeCard",
                    "TimeClock",
                    "Transaction",
                    "TransactionEntry",
                    "TransactionEntryDetail",
                    "TransactionHold",
                    "TransactionHoldEntry",
                    "Voucher",
                    "VoucherEntry",
                    "PhysicalInventoryEntry",
                    "PhysicalInventory",
                    //Accounting
                    "AS_ReceiptDetail",
                    "AS_ReceiptMaster"
                };

                foreach (var table in tables)
                {

                    // For "Batch" this writes the line EXEC YTRUNCATE 'dbo','Batch'; to the
                    // script.
                    script.WriteLine("EXEC YTRUNCATE 'dbo','{0}';", table);

                }



                // The same variable is reused for tables in the stock schema. In this list each
                // Serials or Detail table comes before the List or Header table it is named after.
                tables = new List<string>()
                {
                    "ItemManufactureDetail",
                    "ItemManufactureList",
                    "ItemTransferDetailSerials",
                    "ItemTransferDetail",
                    "ItemTransferList",
                    "PurchaseOrderDetailSerials",
                    "PurchaseOrderDetail",
                    "PurchaseOrderHeader"
                };

                foreach (var table in tables)
                {

                    script.WriteLine("EXEC YTRUNCATE 'stock','{0}';", table);
                }


                // This runs on its own, before the transaction scope exists, so it is not part of
                // the scoped work. It also runs under the context's current command timeout, not
                // the 600 seconds set below. It gives every ItemReceipt and ItemReceiptEntry row
                // that lacks a SyncGUID a new one.
                _dataContext.ExecuteCommand("-- Update [dbo].[ItemReceipt] table\r\nUPDATE [dbo].[ItemReceipt]\r\nSET [SyncGUID] = NEWID()\r\nWHERE [SyncGUID] IS NULL;\r\n\r\n-- Update [dbo].[ItemReceiptEntry] table\r\nUPDATE [dbo].[ItemReceiptEntry]\r\nSET [SyncGUID] = NEWID()\r\nWHERE [SyncGUID] IS NULL;\r\n");

                using TransactionScope transactionScope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.FromMinutes(10));

                {
                    // Ten minutes, as for the scope, because the whole clearing script goes to
                    // the server as one batch and can run long on large tables.
                    _dataContext.CommandTimeout = 600;
                    // The whole script, the two Item updates followed by every YTRUNCATE call, is
                    // sent here as a single command.
                    _dataContext.ExecuteCommand(script.ToString());

                    // Customer balances and counters are zeroed rather than truncated, so the
                    // customer rows themselves remain.
                    _dataContext.ExecuteCommand("UPDATE Customer SET LastClosingBalance = 0, AccountBalance = 0, TotalSales = 0, TotalVisits = 0, TotalSavings = 0");

                    // Register batch counters restart from zero, alongside the emptied Batch
                    // table.
                    _dataContext.ExecuteCommand("UPDATE Register SET CurrentBatchNumber = 0, ZZBatchNumber = 0");

                    // Serial rows stay, but their link to a transaction entry is set to 0 because
                    // the TransactionEntry table has been emptied.
                    _dataContext.ExecuteCommand("UPDATE Serial SET TransactionEntryID = 0");

                    // This runs after the script has emptied InventoryTransferLog, so the new rows
                    // are not wiped. It writes one row per Item with LocationID 0 and one per
                    // LocationItem with that row's location. Each row gets Type 12, the current
                    // date, and a ReferenceID equal to the source row's ID. Example: an item
                    // stocked at two locations yields three rows.
                    _dataContext.ExecuteCommand("insert into dbo.InventoryTransferLog (ItemID, Quantity, DateTransferred, ReferenceID, Type, Cost, LocationID)\r\n\r\nselect ID ItemID, Quantity, GETDATE() DateTransferred, ID ReferenceID, 12 Type, Cost, 0 LocationID\r\nfrom dbo.Item\r\n\r\nunion all\r\n\r\nselect I.ID ItemID, LI.Quantity, GETDATE() DateTransferred, LI.ID ReferenceID, 12 Type, I.Cost, LI.LocationID\r\nfrom dbo.LocationItem LI\r\n\tinner join dbo.Item I on I.ID = LI.ItemID\r\n");
                    // Complete marks the scope to commit. The using declaration disposes the scope
                    // when the try block exits, so if any command above throws, Complete is never
                    // reached and the enlisted work is rolled back.
                    transactionScope.Complete();
                }
                return true;
            }
            catch (Exception ex)
            {
                // Logging depends on a server setting, but the rethrow below runs either way, so
                // the caller receives an exception whether or not it was logged.
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("FinancialController").LogException("ClearAllTransactions", ex);

                throw;
            }
        }


        /// <summary>
        /// Shrinks the database named in the context's connection string, after the same role and
        /// one-time password checks as ClearAllTransactions. There is no transaction scope here;
        /// the three DBCC statements go to the server as one command.
        /// </summary>
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Common / Financial / Maintenance" })]
        [Route("CompressDb/{otp}")]
        [DynamicFilter]
        public bool CompressDb(
            string otp
        )
        {
            try
            {
                if (!base.User.IsInRole("Pos.General.AccessManagerView"))
                {
                    throw new UnauthorizedAccessException("#Pos.General.AccessManagerView#\r\nاگر به تازگی تغییر داده اید مجددا وارد شوید");
                }

                var totp = new TotpCreator(123, 123, 123, "TOTP_SECRET_PLACEHOLDER", true);

                if (otp != totp.OneTimePassword.ToString())
                {
                    throw new UnauthorizedAccessException("رمز یکبار مصرف نادرست می باشد");
                }

                // The catalog name comes from the connection string, so the command acts on
                // whichever database this context is connected to.
                SqlConnectionStringBuilder connectionStringBuilder = new SqlConnectionStringBuilder(_dataContext.Connection.ConnectionString);

                StringWriter script = new StringWriter();

                // Example: for catalog Shop, the script shrinks database Shop, then the logical
                // files Shop and Shop_log with TRUNCATEONLY. The file names are built from the
                // catalog name, so they must match the database's logical file names.
                script.WriteLine("DBCC SHRINKDATABASE(N'" + connectionStringBuilder.InitialCatalog + "' );");
                script.WriteLine("DBCC SHRINKFILE (N'" + connectionStringBuilder.InitialCatalog + "' , 0, TRUNCATEONLY);");
                script.WriteLine("DBCC SHRINKFILE (N'" + connectionStringBuilder.InitialCatalog + "_log' , 0, TRUNCATEONLY);");
                // The script is logged before it runs, so it is recorded even when execution
                // fails.
                LogHelper.Instance.GetSmartSession("FinancialController").LogSql("Shrink Query", script.ToString());

                _dataContext.ExecuteCommand(script.ToString());

                // This message goes to a different session name from the rest of this controller,
                // and it reports that the operation finished successfully.
                LogHelper.Instance.GetSmartSession("FrmOptions").LogMessage("عملیات با موفقیت به پایان رسید");

                return true;
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("FinancialController").LogException("CompressDb", ex);

                throw;
            }
        }

        #endregion

        #region Account Balance

        /// <summary>
        /// دریافت باقی مانده حساب مشتری 
        /// </summary>
        /// <param name="customerDetailLedgerId"></param>
        /// <returns></returns>
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Common / Financial / Account Balance" })]
        [Route("GetAccountBalanceByDetailLedgerId/{customerDetailLedgerId}")]
        [DynamicFilter]
        public decimal GetAccountBalanceByDetailLedgerId(int customerDetailLedgerId)
        {
            try
            {
                var id = customerDetailLedgerId;
                // A journal row counts if the ledger ID appears in any of its fifteen detail
                // ledger slots. A row that matches in two slots is still one row, so its Price is
                // added once.
                var q = _dataContext.JournalVoucherDetail.Where(x =>
                    x.DetailLedger1ID == id || x.DetailLedger2ID == id || x.DetailLedger3ID == id || x.DetailLedger4ID == id || x.DetailLedger5ID == id ||
                    x.DetailLedger6ID == id || x.DetailLedger7ID == id || x.DetailLedger8ID == id || x.DetailLedger9ID == id || x.DetailLedger10ID == id ||
                    x.DetailLedger11ID == id || x.DetailLedger12ID == id || x.DetailLedger13ID == id || x.DetailLedger14ID == id || x.DetailLedger15ID == id);
                // Any runs first so that an empty set returns 0 instead of summing no rows; this
                // costs two queries. Example: matching rows with Price 100 and -40 give 60.
                return q.Any() ? q.Sum(x => x.Price) : 0M;
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("FinancialController").LogException("GetAccountBalanceByDetailLedgerId", ex);
                throw;

            }
        }

        #endregion

        #region Tender

        /// <summary>
        /// گرفتن اطلاعات سند برداشت حسابی یا نماینده ازطریق شماره دسته بندی
        /// </summary>
        /// <param name="batchId"></param>
        /// <param name="tenderCode"></param>
        /// <returns></returns>
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Common / Financial / TenderInformation" })]
        [Route("GetTenderInformationOfBatchId/{batchId}/{tenderCode}")]
        [DynamicFilter]
        public List<OnAccountTenderInformationDto> GetOnAccountTenderInformationOfBatchId(
            int batchId,
            string tenderCode
        )
        {
            try
            {
                // The batch ID and tender code are passed as the {0} and {1} arguments of
                // ExecuteQuery rather than written into the SQL text. Rows are grouped per account
                // number and employee flag, and amounts are summed over that account's entries in
                // the batch. MAX picks one customer ID and the tender code for each group.
                // Example: entries of 100 and 50 from one account give a single row with Amount
                // 150. The inner joins drop entries that lack a matching transaction, customer or
                // tender.
                var q = _dataContext.ExecuteQuery(typeof(OnAccountTenderInformationDto), @"SELECT 
    Customer.AccountNumber,
    MAX(Customer.ID) AS CustomerID,
    MAX(Tender.Code) AS TenderCode,
    SUM(TenderEntry.Amount) AS Amount,
    Customer.Employee AS IsEmployee 
FROM TenderEntry
INNER JOIN [Transaction] ON TenderEntry.TransactionID = [Transaction].ID
INNER JOIN Customer ON Customer.ID = [Transaction].CustomerID
INNER JOIN Tender ON Tender.ID = TenderEntry.TenderId
WHERE TenderEntry.BatchId = {0} AND Tender.Code = {1}
GROUP BY Customer.AccountNumber, Customer.Employee", batchId, tenderCode);


                // The untyped result is cast to the DTO type and turned into a list, which is when
                // the query actually runs.
                return q.Cast<OnAccountTenderInformationDto>().ToList();
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("FinancialController").LogException("GetOnAccountTenderInformationOfBatchId", ex);

                throw;
            }
        }


        /// <summary>
        /// گرفتن اطلاعات واسطه های پرداخت
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns></returns>
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Common / Financial / TenderInformation" })]
        [Route("GetTenderInformationOfBatchId/{batchId}")]
        [DynamicFilter]
        public List<TenderInformationDto> GetTenderInformationOfBatchId(
            int batchId
        )
        {
            try
            {
                List<TenderInformationDto> eTenderInformations = new List<TenderInformationDto>();

                // Only TenderTotals rows of the given batch are taken. The three queries compose
                // into one, and nothing runs until the loop below enumerates it.
                var tTenderTotals =
                    from t1 in _dataContext.TenderTotals
                    where t1.BatchID == batchId
                    select new
                    {
                        t1.Id,
                        t1.TenderID,
                        Open = t1.Open,
                        Close = t1.Close,
                        OpenForeign = t1.OpenForeign,
                        CloseForeign = t1.CloseForeign
                    };

                // This is a left join, so a totals row whose TenderID has no Tender is still kept,
                // with the tender fields empty. Note that TenderEntryId carries the TenderTotals
                // row Id, not an ID from TenderEntry.
                var qTenders = from t1 in tTenderTotals
                               join t2 in _dataContext.Tender on t1.TenderID equals t2.Id into joiningQ
                               from j in joiningQ.DefaultIfEmpty()
                               select new
                               {
                                   j.Description,
                                   j.Code,
                                   j.CurrencyID,
                                   j.AdditionalDetailType,
                                   t1.TenderID,
                                   TenderEntryId = t1.Id,
                                   t1.Open,
                                   t1.Close,
                                   t1.OpenForeign,
                                   t1.CloseForeign
                               };

                // A second left join adds the currency description, code and exchange rate,
                // matched on the tender's CurrencyID. Tenders with no matching currency still
                // produce a row.
                var qCurrencies = from t1 in qTenders
                                  join t2 in _dataContext.Currency on t1.CurrencyID equals t2.Id into joiningQ
                                  from j in joiningQ.DefaultIfEmpty()
                                  select new
                                  {
                                      CurrencyDesc = j.Description,
                                      CurrencyCode = j.Code,
                                      ExchangeRate = j.ExchangeRate,
                                      t1.Description,
                                      t1.Code,
                                      t1.CurrencyID,
                                      t1.TenderID,
                                      t1.TenderEntryId,
                                      t1.Open,
                                      t1.Close,
                                      t1.OpenForeign,
                                      t1.CloseForeign,
                                      t1.AdditionalDetailType
                                  };

                // Creates one DTO per totals row of the batch. The tender's Description and the
                // currency's description go to separate fields, Description and CurrencyDesc.
                foreach (var item in qCurrencies)
                {
                    eTenderInformations.Add(new()
                    {
                        AdditionalDetailType = item.AdditionalDetailType,
                        Close = item.Close,
                        CloseForeign = item.CloseForeign,
                        Code = item.Code,
                        CurrencyCode = item.CurrencyCode,
                        CurrencyDesc = item.CurrencyDesc,
                        CurrencyId = item.CurrencyID,
                        Description = item.Description,
                        ExchangeRate = item.ExchangeRate,
                        Open = item.Open,
                        OpenForeign = item.OpenForeign,
                        TenderEntryId = item.TenderEntryId,
                        TenderId = item.TenderID
                    });
                }

                return eTenderInformations;
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("FinancialController").LogException("GetTenderInformationOfBatchId", ex);

                throw;
            }
        }

        #endregion

        #region Pro Paid Out


        /// <summary>
        /// محاسبه مجموع پول های برداشت حسابی
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns></returns>
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Common / Financial / ProPaidOut" })]
        [Route("GetTotalOfProPaidOut/{batchId}")]
        [DynamicFilter]
        public decimal GetTotalOfProPaidOut(
            int batchId
        )
        {
            try
            {
                // Only payouts in the batch whose Recipient contains an @ are counted.
                // GetListOfProPaidOut uses the same filter, so this total equals the sum of that
                // list's prices, and the two filters must change together. Example: recipients a@b
                // for 20 and cash for 5 give 20.
                var q = from x in _dataContext.DropPayout
                        where x.Recipient.Contains("@") && x.BatchID == batchId
                        select x;

                // As in the balance query, Any handles the empty case, so a batch with no matching
                // payouts returns 0.
                return q.Any() ? q.Sum(x => x.Amount) : 0M;
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("FinancialController").LogException("GetTotalOfProPaidOut", ex);

                throw;
            }
        }

        /// <summary>
        /// دریافت لیست پول های برداشت حسابی
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns></returns>
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Common / Financial / ProPaidOut" })]
        [Route("GetListOfProPaidOut/{batchId}")]
        [DynamicFilter]
        public List<PaidOutDetailDto> GetListOfProPaidOut(
            int batchId
        )
        {
            try
            {
                List<PaidOutDetailDto> ePaidOutDetailDtos = new List<PaidOutDetailDto>();

                // This is the same filter as in GetTotalOfProPaidOut, so the listed rows are
                // exactly the ones that total sums.
                var q = from x in _dataContext.DropPayout
                        where x.Recipient.Contains("@") && x.BatchID == batchId
                        select x;


                // Each matching payout becomes one DTO, with Amount copied into Price.
                foreach (var item in q)
                {
                    ePaidOutDetailDtos.Add(new()
                    {
                        Recipient = item.Recipient,
                        Comment = item.Comment,
                        Price = item.Amount
                    });
                }

                return ePaidOutDetailDtos;
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("FinancialController").LogException("GetListOfProPaidOut", ex);

                throw;
            }
        }

        #endregion
    }
}
