/*
 * Serves HTTP endpoints that create, update, read, delete, number and change the state of journal
 * vouchers, each stored as one header row with its detail rows through a LINQ to SQL data context.
 * Writes run inside a TransactionScope in a fixed order: the header is saved first so its Id is
 * known, then the details are deleted and inserted again, and when an existing voucher moves to
 * another date or branch, SpFixDailyNo repairs the daily numbers of both the old and the new date
 * and branch. Reads either load the header and detail tables and map them with AutoMapper, or
 * query view tables and project them into view DTOs. The bulk endpoints take a Base64 zipped JSON
 * body and handle each id on its own, so one failing voucher does not stop the rest. They return a
 * zipped JSON dictionary of id to error message. Every endpoint logs the exception when
 * ShowClientRequestLogOnServer is set and then rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Transactions;
using System.Web.Http;
using System.Web.Http.Description;
using AutoMapper;
using CodeSmith.Data.Linq;
using MSPOSL2S;
using Dallerel.Helper.Setting;
using Dallerel.Helper.HelperClasses;
using Dallerel.EltarelLoggerCore;
using Dallerel.Models.Dto.Accounting.JournalVoucher;
using Dallerel.Models.Dto.Common;
using Dallerel.Models.Exceptions;
using Newtonsoft.Json;
using Swashbuckle.Swagger.Annotations;
using SeldaVia.Common;
using SeldaVia.Common.EltarelAttributes;

namespace SeldaVia.Accounting.Controllers.JournalVoucher
{
    /// <summary>
    /// All routes sit under Api/Accounting/JournalVoucher, and each action also carries
    /// DynamicFilter and AccountingFilter. The controller keeps no state of its own beyond the two
    /// injected services, so every action works only through the context it was given.
    /// </summary>
    [ApiExplorerSettings(IgnoreApi = false)]
    [RoutePrefix("Api/Accounting/JournalVoucher")]
    public class JournalVoucherController :
        ApiController,
        Common.ApiBaseOperations<JournalVoucherDto>
    {
        /// <summary>
        /// The context tracks every entity a method loads or queues. Each SubmitChanges call writes
        /// all pending inserts, updates and deletes at once, so where the SubmitChanges calls sit
        /// decides the order of database writes.
        /// </summary>
        private readonly IMsPosDataClassesDataContext _dataContext;
        /// <summary>
        /// Turns entities and view rows into DTOs in the read endpoints. The write endpoints copy
        /// fields by hand instead.
        /// </summary>
        private readonly IMapper _mapper;
        /// <summary>
        /// Both dependencies are stored without a null check, so a missing registration only shows
        /// up at the first call that uses it.
        /// </summary>
        public JournalVoucherController(IMsPosDataClassesDataContext dataContext, IMapper mapper)
        {
            _dataContext = dataContext;
            _mapper = mapper;
        }

        //http://localhost/Api/Accounting/JournalVoucher/CreateOrUpdate
        [HttpPost]
        [SwaggerOperation(Tags = new[] { "Accounting / JournalVoucher" })]
        [Route("CreateOrUpdate")]
        [DynamicFilter]
        [AccountingFilter]
        public JournalVoucherDto CreateOrUpdate(
            [FromBody]JournalVoucherDto input
        )
        {
            // The outer try only logs and rethrows, so the caller sees the original exception.
            // Rollback is handled by the inner catch blocks around each TransactionScope.
            try
            {
                // Renumbers detail rows 1..n in the order of their incoming RowNo, which closes
                // gaps and removes duplicates. For example, rows sent as 5, 2, 9 become 2→1, 5→2,
                // 9→3. OrderBy is stable, so two rows with the same RowNo keep their list order.
                if (input.JournalVoucherDetailList != null && input.JournalVoucherDetailList.Any())
                {
                    var rowNo = 1;
                    // OrderBy buffers and sorts the whole list on the first iteration, so changing
                    // RowNo inside the loop does not reorder rows that are still to come.
                    foreach (var item in input.JournalVoucherDetailList.OrderBy(d => d.RowNo))
                    {
                        // The new numbers are written into the DTO objects themselves, so the
                        // entity copies below and the returned input both carry them.
                        item.RowNo = rowNo++;
                    }
                }


                // Logs the whole incoming DTO, including the renumbered rows, before any
                // validation runs.
                LogHelper.Instance.GetSmartSession("JournalVoucherController").LogObject("VoucherObject", input);
                // An Id above zero means update. Zero or a negative Id falls through to the insert
                // path, which then overwrites input.Id with the new header's Id.
                if (input.Id > 0)
                {
                    // The header update, the detail replacement and the daily-number repair share
                    // one ambient transaction. If Complete is not reached, every one of those
                    // writes rolls back when the scope ends.
                    using (var transactionScope = new TransactionScope())
                    {
                        try
                        {
                            // Loads the header as a tracked entity, so the field assignments below
                            // become an UPDATE at the next SubmitChanges.
                            var query = _dataContext.JournalVoucherHeader
                                .Where(x => x.Id == input.Id);
                            var header = query.FirstOrDefault();

                            // A missing row throws instead of being recreated, so an update never
                            // quietly turns into an insert.
                            if (header == null)
                                throw new Exception("سند به شيوه ديگري از بانك اطلاعاتي حذف شده است");

                            // oldDate stays null unless the date or branch changes. Its HasValue
                            // later decides whether the daily numbers are repaired.
                            DateTime? oldDate = null;
                            var oldBranchId = 0;
                            // IF you change the voucher date or branch, you should maintain the daily number of both old and new bundle
                            if (header.VoucherDate != input.VoucherDate || header.BranchID != input.BranchID)
                            {
                                // This branch runs when the full DateTime values differ, so
                                // changing only the time of day also counts and gets a fresh
                                // DailyNo. The old date and branch are saved so their group can be
                                // renumbered after the move.
                                oldDate = header.VoucherDate;
                                oldBranchId = header.BranchID;

                                // The new daily number is taken for the incoming date and branch
                                // before the header fields are overwritten, while the header still
                                // belongs to its old group.
                                header.DailyNo = _dataContext.UfnJournalVoucherHeaderGetMaxDailyNo(input.VoucherDate,
                                    input.BranchID);
                            }

                            // Unlike the insert path, this copy leaves CreationDate, InspectorID,
                            // ConfirmerID and ApproverID as they are stored.
                            header.BranchID = input.BranchID;
                            header.StateKind = input.StateKind;
                            // A null incoming date is stored as the current server time.
                            header.VoucherDate = input.VoucherDate ?? DateTime.Now;
                            header.SystemKind = input.SystemKind;
                            header.JournalVoucherKindID = input.JournalVoucherKindID;
                            header.FiscalYear = input.FiscalYear;
                            header.FiscalMonth = input.FiscalMonth;
                            header.WriterID = input.WriterID;
                            // A null EditorID is stored as 0.
                            header.EditorID = input.EditorID ?? 0;
                            header.VoucherNo = input.VoucherNo;
                            header.FixNo = input.FixNo;
                            header.Comment = input.Comment;
                            header.SlaveNo = input.SlaveNo;
                            header.TotalPrice = input.TotalPrice;

                            // ContinueOnConflict makes LINQ to SQL try every pending change and
                            // collect the conflicts before throwing. Any exception here reaches
                            // the catch below and rolls the whole scope back.
                            _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);


                            // All existing details of the voucher are deleted and submitted before
                            // the new rows go in. Rows are replaced as a whole rather than
                            // matched, so the old detail ids are not kept.
                            var deleteData = _dataContext.JournalVoucherDetail.Where(x => x.JournalVoucherHeaderID == input.Id);
                            _dataContext.JournalVoucherDetail.DeleteAllOnSubmit(deleteData);
                            _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);

                            // A null detail list is treated as empty, which leaves the voucher
                            // with no details once the delete above has run.
                            foreach (JournalVoucherDetailDto item in input.JournalVoucherDetailList ?? new List<JournalVoucherDetailDto>())
                            {
                                // Each DTO is copied into a new entity linked by input.Id, using
                                // the RowNo assigned at the top of the method.
                                var detail = new JournalVoucherDetail
                                {
                                    JournalVoucherHeaderID = input.Id,
                                    DetailLedger1ID = item.DetailLedger1ID,
                                    DetailLedger2ID = item.DetailLedger2ID,
                                    DetailLedger3ID = item.DetailLedger3ID,
                                    DetailLedger4ID = item.DetailLedger4ID,
                                    DetailLedger5ID = item.DetailLedger5ID,
                                    DetailLedger6ID = item.DetailLedger6ID,
                                    DetailLedger7ID = item.DetailLedger7ID,
                                    DetailLedger8ID = item.DetailLedger8ID,
                                    DetailLedger9ID = item.DetailLedger9ID,
                                    DetailLedger10ID = item.DetailLedger10ID,
                                    DetailLedger11ID = item.DetailLedger11ID,
                                    DetailLedger12ID = item.DetailLedger12ID,
                                    DetailLedger13ID = item.DetailLedger13ID,
                                    DetailLedger14ID = item.DetailLedger14ID,
                                    DetailLedger15ID = item.DetailLedger15ID,
                                    Comment = item.Comment,
                                    BranchID = item.BranchID,
                                    CurrencyID = item.CurrencyID,
                                    CurrencyPrice = item.CurrencyPrice,
                                    FixArticle = item.FixArticle,
                                    LatinComment = item.LatinComment,
                                    Price = item.Price,
                                    ReferenceVoucherKindID = item.ReferenceVoucherKindID,
                                    RowNo = item.RowNo,
                                    SubLedgerID = item.SubLedgerID,
                                    TrackDate = item.TrackDate,
                                    TrackNo = item.TrackNo,
                                    TrackMonth = item.TrackMonth,
                                    TrackYear = item.TrackYear,
                                    TreasuryMapID = item.TreasuryMapID,
                                };

                                // Logs the incoming DTO of the row before its ledger checks.
                                LogHelper.Instance.GetSmartSession("JournalVoucherController").LogString("Detail",
                                    JsonConvert.SerializeObject(item));
                                // Ledgers 1 and 2 must be non-zero. The first failing row throws,
                                // and because the detail deletion and the earlier queued rows are
                                // in the same scope, the voucher is left as it was before the
                                // call.
                                if (item.DetailLedger1ID == 0)
                                {
                                    throw new Exception("DetailLedger1 Should be set!");
                                }

                                if (item.DetailLedger2ID == 0)
                                {
                                    throw new Exception("DetailLedger2 Should be set!");
                                }

                                // The row is only queued here. All rows are written together by
                                // the next SubmitChanges.
                                _dataContext.JournalVoucherDetail.InsertOnSubmit(detail);
                            }




                            // One submit inserts every queued detail row.
                            _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);

                            // The daily numbers are repaired only when the date or branch changed.
                            // The old group is fixed first to close the gap the voucher left, then
                            // the new group. Both calls run after the details are saved and inside
                            // the same transaction.
                            if (oldDate.HasValue)
                            {
                                _dataContext.SpFixDailyNo(oldDate, oldBranchId);
                                _dataContext.SpFixDailyNo(input.VoucherDate, input.BranchID);
                            }

                            // Complete marks the scope to commit, and the commit happens when the
                            // using block ends. The returned input has the renumbered rows and
                            // keeps its original Id.
                            transactionScope.Complete();
                            return input;
                        }
                        catch
                        {
                            // Ending the scope without Complete rolls back every write made in it.
                            // The rethrow passes the original exception and stack trace to the
                            // outer catch.
                            transactionScope.Dispose();
                            throw;
                        }
                    }
                }

                // Insert path, reached when input.Id is zero or negative.
                using (var transactionScope = new TransactionScope())
                {
                    try
                    {
                        // The detail list is read once before the header is built and drives the
                        // insert loop below.
                        var journalVoucherDetailList = input.JournalVoucherDetailList;
                        // Unlike the update path, the new header also takes CreationDate,
                        // defaulting to now, and the inspector, confirmer and approver ids.
                        // DailyNo is fetched from the database function for the incoming date and
                        // branch while the initializer runs.
                        var journalVoucherHeader = new JournalVoucherHeader
                        {
                            BranchID = input.BranchID,
                            StateKind = input.StateKind,
                            VoucherDate = input.VoucherDate ?? DateTime.Now,
                            CreationDate = input.CreationDate ?? DateTime.Now,
                            SystemKind = input.SystemKind,
                            JournalVoucherKindID = input.JournalVoucherKindID,
                            FiscalYear = input.FiscalYear,
                            FiscalMonth = input.FiscalMonth,
                            WriterID = input.WriterID,
                            EditorID = input.EditorID ?? 0,
                            VoucherNo = input.VoucherNo,
                            FixNo = input.FixNo,
                            Comment = input.Comment,
                            SlaveNo = input.SlaveNo,
                            TotalPrice = input.TotalPrice,
                            InspectorID = input.InspectorID,
                            ConfirmerID = input.ConfirmerID,
                            ApproverID = input.ApproverID,
                            DailyNo = _dataContext.UfnJournalVoucherHeaderGetMaxDailyNo(input.VoucherDate,
                                input.BranchID)
                        };

                        // The header is only queued, and its Id is not set until the submit below.
                        _dataContext.JournalVoucherHeader.InsertOnSubmit(journalVoucherHeader);
                        // Because this runs before the submit, the logged header still shows the
                        // default Id.
                        LogHelper.Instance.GetSmartSession("JournalVoucherController").LogString("Header",
                            JsonConvert.SerializeObject(journalVoucherHeader));

                        // The header is written on its own first, because the detail rows below
                        // need the Id that this submit fills in.
                        _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);

                        // The new Id is written back into the input so the caller receives it. If
                        // a detail row later fails, the exception propagates and input is not
                        // returned.
                        input.Id = journalVoucherHeader.Id;

                        // A null detail list saves a header with no details.
                        foreach (JournalVoucherDetailDto item in journalVoucherDetailList ?? new List<JournalVoucherDetailDto>())
                        {

                            // Links each row to the freshly generated header Id rather than
                            // input.Id, which was only just assigned from it.
                            var detail = new JournalVoucherDetail
                            {
                                JournalVoucherHeaderID = journalVoucherHeader.Id,
                                DetailLedger1ID = item.DetailLedger1ID,
                                DetailLedger2ID = item.DetailLedger2ID,
                                DetailLedger3ID = item.DetailLedger3ID,
                                DetailLedger4ID = item.DetailLedger4ID,
                                DetailLedger5ID = item.DetailLedger5ID,
                                DetailLedger6ID = item.DetailLedger6ID,
                                DetailLedger7ID = item.DetailLedger7ID,
                                DetailLedger8ID = item.DetailLedger8ID,
                                DetailLedger9ID = item.DetailLedger9ID,
                                DetailLedger10ID = item.DetailLedger10ID,
                                DetailLedger11ID = item.DetailLedger11ID,
                                DetailLedger12ID = item.DetailLedger12ID,
                                DetailLedger13ID = item.DetailLedger13ID,
                                DetailLedger14ID = item.DetailLedger14ID,
                                DetailLedger15ID = item.DetailLedger15ID,
                                Comment = item.Comment,
                                BranchID = item.BranchID,
                                CurrencyID = item.CurrencyID,
                                CurrencyPrice = item.CurrencyPrice,
                                FixArticle = item.FixArticle,
                                LatinComment = item.LatinComment,
                                Price = item.Price,
                                ReferenceVoucherKindID = item.ReferenceVoucherKindID,
                                RowNo = item.RowNo,
                                SubLedgerID = item.SubLedgerID,
                                TrackDate = item.TrackDate,
                                TrackNo = item.TrackNo,
                                TrackMonth = item.TrackMonth,
                                TrackYear = item.TrackYear,
                                TreasuryMapID = item.TreasuryMapID,
                            };


                            // Logs the built entity here, whereas the update path logs the DTO.
                            LogHelper.Instance.GetSmartSession("JournalVoucherController").LogString("Detail",
                                JsonConvert.SerializeObject(detail));
                            // The same ledger checks apply. A failure here also rolls back the
                            // header inserted above, since both are in one scope.
                            if (item.DetailLedger1ID == 0)
                            {
                                throw new Exception("DetailLedger1 Should be set!");
                            }

                            if (item.DetailLedger2ID == 0)
                            {
                                throw new Exception("DetailLedger2 Should be set!");
                            }

                            _dataContext.JournalVoucherDetail.InsertOnSubmit(detail);
                        }

                        // One submit writes all detail rows.
                        _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);


                        // The transaction commits when the using block ends.
                        transactionScope.Complete();

                        return input;
                    }
                    catch
                    {
                        // Ending the scope without Complete undoes both the header insert and any
                        // detail inserts before the rethrow.
                        transactionScope.Dispose();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs only when the setting is on, then rethrows unchanged, so callers always see
                // the original error.
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("JournalVoucherController").LogException("CreateOrUpdate", ex);
                throw;
            }
        }

        //http://localhost/Api/Accounting/JournalVoucher/CreateOrUpdateZipped
        [HttpPost]
        [SwaggerOperation(Tags = new[] { "Accounting / JournalVoucher" })]
        [Route("CreateOrUpdateZipped")]
        [DynamicFilter]
        [AccountingFilter]
        public JournalVoucherDto CreateOrUpdateZipped(
            [FromBody]byte[] body
        )
        {
            // Same create-or-update logic as CreateOrUpdate, but the body is compressed UTF-8
            // JSON. It does not renumber detail rows, so each row keeps the RowNo the client sent.
            try
            {
                // The raw request bytes are decompressed and then decoded as UTF-8 text.
                var json = Encoding.UTF8.GetString(CompressionManager.Decompress(body));
                // If the JSON is the literal null, input is null and the Id check below throws,
                // and the outer catch logs and rethrows that error.
                var input = JsonConvert.DeserializeObject<JournalVoucherDto>(json);
                // Logs the decompressed JSON text rather than the deserialized object.
                LogHelper.Instance.GetSmartSession("AccountingManager").LogString("Decompressed VoucherObject", json);

                // An Id above zero updates an existing voucher. Any other value inserts a new one.
                if (input.Id > 0)
                {
                    // Everything written for the update below commits or rolls back together.
                    using (var transactionScope = new TransactionScope())
                    {
                        try
                        {
                            var query = _dataContext.JournalVoucherHeader
                                .Where(x => x.Id == input.Id);
                            var header = query.FirstOrDefault();

                            // A header missing from the database stops the update instead of
                            // creating a new voucher.
                            if (header == null)
                                throw new Exception("سند به شيوه ديگري از بانك اطلاعاتي حذف شده است");

                            // oldDate stays null unless the voucher moves to another date or
                            // branch.
                            DateTime? oldDate = null;
                            var oldBranchId = 0;
                            // IF you change the voucher date or branch, you should maintain the daily number of both old and new bundle
                            if (header.VoucherDate != input.VoucherDate || header.BranchID != input.BranchID)
                            {
                                // Reached when the full DateTime values or the branch differ. The
                                // old pair is kept so its numbering can be repaired afterwards.
                                oldDate = header.VoucherDate;
                                oldBranchId = header.BranchID;

                                // The daily number for the target date and branch is computed
                                // before the header is changed.
                                header.DailyNo = _dataContext.UfnJournalVoucherHeaderGetMaxDailyNo(input.VoucherDate,
                                    input.BranchID);
                            }

                            // CreationDate and the inspector, confirmer and approver ids are not
                            // touched on update.
                            header.BranchID = input.BranchID;
                            header.StateKind = input.StateKind;
                            // A null date is stored as the current server time.
                            header.VoucherDate = input.VoucherDate ?? DateTime.Now;
                            header.SystemKind = input.SystemKind;
                            header.JournalVoucherKindID = input.JournalVoucherKindID;
                            header.FiscalYear = input.FiscalYear;
                            header.FiscalMonth = input.FiscalMonth;
                            header.WriterID = input.WriterID;
                            // A null EditorID is stored as 0.
                            header.EditorID = input.EditorID ?? 0;
                            header.VoucherNo = input.VoucherNo;
                            header.FixNo = input.FixNo;
                            header.Comment = input.Comment;
                            header.SlaveNo = input.SlaveNo;
                            header.TotalPrice = input.TotalPrice;

                            // The header update is flushed before the details are replaced.
                            _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);


                            // Every existing detail row is deleted and submitted before the new
                            // rows are inserted.
                            var deleteData = _dataContext.JournalVoucherDetail.Where(x => x.JournalVoucherHeaderID == input.Id);
                            _dataContext.JournalVoucherDetail.DeleteAllOnSubmit(deleteData);
                            _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);

                            // A null list means the voucher ends up with no details.
                            foreach (JournalVoucherDetailDto item in input.JournalVoucherDetailList ?? new List<JournalVoucherDetailDto>())
                            {
                                // The rows keep the client's RowNo values, because this endpoint
                                // skips renumbering.
                                var detail = new JournalVoucherDetail
                                {
                                    JournalVoucherHeaderID = input.Id,
                                    DetailLedger1ID = item.DetailLedger1ID,
                                    DetailLedger2ID = item.DetailLedger2ID,
                                    DetailLedger3ID = item.DetailLedger3ID,
                                    DetailLedger4ID = item.DetailLedger4ID,
                                    DetailLedger5ID = item.DetailLedger5ID,
                                    DetailLedger6ID = item.DetailLedger6ID,
                                    DetailLedger7ID = item.DetailLedger7ID,
                                    DetailLedger8ID = item.DetailLedger8ID,
                                    DetailLedger9ID = item.DetailLedger9ID,
                                    DetailLedger10ID = item.DetailLedger10ID,
                                    DetailLedger11ID = item.DetailLedger11ID,
                                    DetailLedger12ID = item.DetailLedger12ID,
                                    DetailLedger13ID = item.DetailLedger13ID,
                                    DetailLedger14ID = item.DetailLedger14ID,
                                    DetailLedger15ID = item.DetailLedger15ID,
                                    Comment = item.Comment,
                                    BranchID = item.BranchID,
                                    CurrencyID = item.CurrencyID,
                                    CurrencyPrice = item.CurrencyPrice,
                                    FixArticle = item.FixArticle,
                                    LatinComment = item.LatinComment,
                                    Price = item.Price,
                                    ReferenceVoucherKindID = item.ReferenceVoucherKindID,
                                    RowNo = item.RowNo,
                                    SubLedgerID = item.SubLedgerID,
                                    TrackDate = item.TrackDate,
                                    TrackNo = item.TrackNo,
                                    TrackMonth = item.TrackMonth,
                                    TrackYear = item.TrackYear,
                                    TreasuryMapID = item.TreasuryMapID,
                                };

                                LogHelper.Instance.GetSmartSession("JournalVoucherController").LogString("Detail",
                                    JsonConvert.SerializeObject(item));
                                // A zero ledger 1 or 2 on any row aborts the whole update through
                                // the rollback below.
                                if (item.DetailLedger1ID == 0)
                                {
                                    throw new Exception("DetailLedger1 Should be set!");
                                }

                                if (item.DetailLedger2ID == 0)
                                {
                                    throw new Exception("DetailLedger2 Should be set!");
                                }

                                // The row is only queued and is written by the next submit.
                                _dataContext.JournalVoucherDetail.InsertOnSubmit(detail);
                            }




                            // All new detail rows are inserted in one submit.
                            _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);

                            // After a move, both the old and the new date and branch groups are
                            // renumbered inside the same transaction.
                            if (oldDate.HasValue)
                            {
                                _dataContext.SpFixDailyNo(oldDate, oldBranchId);
                                _dataContext.SpFixDailyNo(input.VoucherDate, input.BranchID);
                            }

                            // The update is committed when the scope is disposed at the end of the
                            // using block.
                            transactionScope.Complete();
                            return input;
                        }
                        catch
                        {
                            // Leaving without Complete undoes the header update, the detail
                            // deletion and the inserts.
                            transactionScope.Dispose();
                            throw;
                        }
                    }
                }

                // Insert path for the decompressed voucher.
                using (var transactionScope = new TransactionScope())
                {
                    try
                    {
                        var journalVoucherDetailList = input.JournalVoucherDetailList;
                        // DailyNo comes from the database function for the incoming date and
                        // branch. A null date or creation date becomes the current time.
                        var journalVoucherHeader = new JournalVoucherHeader
                        {
                            BranchID = input.BranchID,
                            StateKind = input.StateKind,
                            VoucherDate = input.VoucherDate ?? DateTime.Now,
                            CreationDate = input.CreationDate ?? DateTime.Now,
                            SystemKind = input.SystemKind,
                            JournalVoucherKindID = input.JournalVoucherKindID,
                            FiscalYear = input.FiscalYear,
                            FiscalMonth = input.FiscalMonth,
                            WriterID = input.WriterID,
                            EditorID = input.EditorID ?? 0,
                            VoucherNo = input.VoucherNo,
                            FixNo = input.FixNo,
                            Comment = input.Comment,
                            SlaveNo = input.SlaveNo,
                            TotalPrice = input.TotalPrice,
                            InspectorID = input.InspectorID,
                            ConfirmerID = input.ConfirmerID,
                            ApproverID = input.ApproverID,
                            DailyNo = _dataContext.UfnJournalVoucherHeaderGetMaxDailyNo(input.VoucherDate,
                                input.BranchID)
                        };

                        _dataContext.JournalVoucherHeader.InsertOnSubmit(journalVoucherHeader);
                        LogHelper.Instance.GetSmartSession("JournalVoucherController").LogString("Header",
                            JsonConvert.SerializeObject(journalVoucherHeader));

                        // This submit fills in the generated header Id that the detail rows need.
                        _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);

                        // The new Id is written back into the deserialized input, which becomes
                        // the response.
                        input.Id = journalVoucherHeader.Id;

                        // A null list saves a header with no details.
                        foreach (JournalVoucherDetailDto item in journalVoucherDetailList ?? new List<JournalVoucherDetailDto>())
                        {

                            var detail = new JournalVoucherDetail
                            {
                                JournalVoucherHeaderID = journalVoucherHeader.Id,
                                DetailLedger1ID = item.DetailLedger1ID,
                                DetailLedger2ID = item.DetailLedger2ID,
                                DetailLedger3ID = item.DetailLedger3ID,
                                DetailLedger4ID = item.DetailLedger4ID,
                                DetailLedger5ID = item.DetailLedger5ID,
                                DetailLedger6ID = item.DetailLedger6ID,
                                DetailLedger7ID = item.DetailLedger7ID,
                                DetailLedger8ID = item.DetailLedger8ID,
                                DetailLedger9ID = item.DetailLedger9ID,
                                DetailLedger10ID = item.DetailLedger10ID,
                                DetailLedger11ID = item.DetailLedger11ID,
                                DetailLedger12ID = item.DetailLedger12ID,
                                DetailLedger13ID = item.DetailLedger13ID,
                                DetailLedger14ID = item.DetailLedger14ID,
                                DetailLedger15ID = item.DetailLedger15ID,
                                Comment = item.Comment,
                                BranchID = item.BranchID,
                                CurrencyID = item.CurrencyID,
                                CurrencyPrice = item.CurrencyPrice,
                                FixArticle = item.FixArticle,
                                LatinComment = item.LatinComment,
                                Price = item.Price,
                                ReferenceVoucherKindID = item.ReferenceVoucherKindID,
                                RowNo = item.RowNo,
                                SubLedgerID = item.SubLedgerID,
                                TrackDate = item.TrackDate,
                                TrackNo = item.TrackNo,
                                TrackMonth = item.TrackMonth,
                                TrackYear = item.TrackYear,
                                TreasuryMapID = item.TreasuryMapID,
                            };


                            LogHelper.Instance.GetSmartSession("JournalVoucherController").LogString("Detail",
                                JsonConvert.SerializeObject(detail));
                            // A failing row also undoes the header inserted above.
                            if (item.DetailLedger1ID == 0)
                            {
                                throw new Exception("DetailLedger1 Should be set!");
                            }

                            if (item.DetailLedger2ID == 0)
                            {
                                throw new Exception("DetailLedger2 Should be set!");
                            }

                            _dataContext.JournalVoucherDetail.InsertOnSubmit(detail);
                        }

                        // Writes all detail rows in one submit.
                        _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);


                        transactionScope.Complete();

                        return input;
                    }
                    catch
                    {
                        // Rolls back both the header and the detail inserts before rethrowing.
                        transactionScope.Dispose();
                        throw;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs under the CreateOrUpdate label only when the setting is on, then rethrows.
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("JournalVoucherController").LogException("CreateOrUpdate", ex);
                throw;
            }
        }

        //http://localhost/Api/Accounting/JournalVoucher/DeleteById/5
        [HttpDelete]
        [SwaggerOperation(Tags = new[] { "Accounting / JournalVoucher" })]
        [Route("DeleteById/{id}")]
        [DynamicFilter]
        [AccountingFilter]
        public IHttpActionResult DeleteById(int id)
        {
            // Deletes one voucher and its details in a single transaction and returns 200 OK.
            // Headers in state 1013 or 1014 are refused.
            using (var transactionScope = new TransactionScope())
            {
                try
                {
                    var entity = _dataContext.JournalVoucherHeader
                        .FirstOrDefault(x => x.Id == id);
                    if (entity == null)
                    {
                        // A missing id raises NotFoundException, which the catch below logs and
                        // rethrows.
                        throw new NotFoundException("No JournalVoucher found with id:" + id);
                    }

                    // StateKind 1013 and 1014 block deletion. The message carries the voucher's
                    // VoucherNo.
                    if (entity.StateKind == 1013 || entity.StateKind == 1014)
                    {
                        // Reads the same row again to get VoucherNo. It is found, because the
                        // lookup above just succeeded in the same scope.
                        var voucher = _dataContext.JournalVoucherHeader.First(x => x.Id == id);
                        throw new Exception("سند حسابداری به شماره" + voucher.VoucherNo + " تأیید شده است.");
                    }

                    // The details are deleted and submitted before the header, so the header
                    // delete never runs while detail rows still point at it.
                    var detailEntities = _dataContext.JournalVoucherDetail
                        .Where(x => x.JournalVoucherHeaderID == id);
                    _dataContext.JournalVoucherDetail.DeleteAllOnSubmit(detailEntities);
                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);

                    // The header is deleted through a query and DeleteAllOnSubmit, which removes
                    // every row with this Id.
                    var entityParent = _dataContext.JournalVoucherHeader.Where(x => x.Id == id);
                    _dataContext.JournalVoucherHeader.DeleteAllOnSubmit(entityParent);

                    _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                    // Both deletes commit together when the scope ends.
                    transactionScope.Complete();
                    return Ok();
                }
                catch (Exception ex)
                {
                    // The not-found and state errors also pass through here. They are logged, the
                    // scope ends without Complete so nothing is deleted, and the error is
                    // rethrown.
                    if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                        LogHelper.Instance.GetSmartSession("JournalVoucherController").LogException("DeleteById", ex);
                    transactionScope.Dispose();
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns header view rows, adding each condition only when its filter is set and
        /// combining them with AND, so an empty DTO returns every row. No ordering is applied, so
        /// row order is whatever the database returns.
        /// </summary>
        [HttpPost]
        [SwaggerOperation(Tags = new[] { "Accounting / JournalVoucher" })]
        [Route("GetByFilter")]
        [DynamicFilter]
        [AccountingFilter]
        public List<ViewAccountingJournalVoucherHeaderDto> GetByFilter([FromBody] JournalVoucherGetByFilterDto dto)
        {
            try
            {
                // The identity Select gives an IQueryable that the optional filters below can be
                // added to.
                var q = _dataContext.ViewAccountingJournalVoucherHeaderList.Select(x => x);

                // Both date bounds are inclusive and compare full DateTime values, so a ToDate at
                // midnight matches only rows at or before that instant.
                if (dto.FromDate.HasValue)
                    q = q.Where(x => x.VoucherDate >= dto.FromDate.Value);

                if (dto.ToDate.HasValue)
                    q = q.Where(x => x.VoucherDate <= dto.ToDate.Value);

                // The voucher number bounds are also inclusive. For example, FromNo 10 and
                // ToNumber 20 keep VoucherNo 10 through 20.
                if (dto.FromNo.HasValue)
                    q = q.Where(x => x.VoucherNo >= dto.FromNo.Value);

                if (dto.ToNumber.HasValue)
                    q = q.Where(x => x.VoucherNo <= dto.ToNumber.Value);

                // A null list skips the filter. An empty list becomes an IN test that matches no
                // rows.
                if (dto.FiscalYears != null)
                    q = q.Where(x => dto.FiscalYears.Contains(x.FiscalYear));

                // BranchList is matched against the view's StoreNumber column.
                if (dto.BranchList != null)
                    q = q.Where(x => dto.BranchList.Contains(x.StoreNumber));

                if (dto.SystemList != null)
                    q = q.Where(x => dto.SystemList.Contains(x.VoucherSystem));

                // TypeList is matched against VoucherState, and below OwnList against
                // VoucherWriter and KindList against VoucherKind.
                if (dto.TypeList != null)
                    q = q.Where(x => dto.TypeList.Contains(x.VoucherState));

                if (dto.OwnList != null)
                    q = q.Where(x => dto.OwnList.Contains(x.VoucherWriter));

                if (dto.KindList != null)
                    q = q.Where(x => dto.KindList.Contains(x.VoucherKind));

                // The projection runs in SQL. TotalDebit and TotalCredit are always returned as
                // null by this endpoint.
                return q.Select(x => new ViewAccountingJournalVoucherHeaderDto
                {
                    VoucherNo = x.VoucherNo,
                    FixNo = x.FixNo,
                    SlaveNo = x.SlaveNo,
                    VoucherShamsiDate = x.VoucherShamsiDate,
                    VoucherKind = x.VoucherKind,
                    Branch = x.Branch,
                    StoreNumber = x.StoreNumber,
                    VoucherState = x.VoucherState,
                    VoucherSystem = x.VoucherSystem,
                    Amount = x.Amount,
                    VoucherWriter = x.VoucherWriter,
                    VoucherInspector = x.VoucherInspector,
                    VoucherConfirmer = x.VoucherConfirmer,
                    VoucherApprover = x.VoucherApprover,
                    LatestEditor = x.LatestEditor,
                    Comment = x.Comment,
                    VoucherDate = x.VoucherDate,
                    Id = x.Id,
                    DailyNo = x.DailyNo,
                    FiscalYear = x.FiscalYear,
                    TotalDebit = null,
                    TotalCredit = null,
                    CreationShamsiDate = x.CreationShamsiDate

                }).ToList();
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("JournalVoucherController").LogException("GetByFilter", ex);
                throw;
            }
        }

        //http://localhost/Api/Accounting/JournalVoucher/GetById/5
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / JournalVoucher" })]
        [Route("GetById/{id}")]
        [DynamicFilter]
        [AccountingFilter]
        public JournalVoucherDto GetById(int id)
        {
            // Loads one header, fills its detail set explicitly, and maps both into a
            // JournalVoucherDto.
            try
            {
                var entity = _dataContext.JournalVoucherHeader
                    .FirstOrDefault(x => x.Id == id);
                if (entity == null)
                {
                    // A missing header raises NotFoundException, which is logged when enabled and
                    // rethrown.
                    throw new NotFoundException("No JournalVoucher found with id:" + id);
                }


                // The details are materialized with ToList before being added to the header's set.
                var journalVoucherDetails =
                    _dataContext.JournalVoucherDetail.Where(d => d.JournalVoucherHeaderID == entity.Id).ToList();

                // Makes sure the set exists before adding to it.
                if (entity.JournalVoucherDetailList == null)
                    entity.JournalVoucherDetailList = new EntitySet<JournalVoucherDetail>();
                foreach (var detail in journalVoucherDetails)
                {
                    // Each loaded row is added so the mapper sees it in JournalVoucherDetailList.
                    entity.JournalVoucherDetailList.Add(detail);
                }

                return _mapper.Map<JournalVoucherDto>(entity);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("JournalVoucherController").LogException("GetById", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns one page of vouchers, mapped to JournalVoucherDto, together with the total row
        /// count and page count. The only filter applied is an exact match on Comment, read from a
        /// JSON string.
        /// </summary>
        [HttpPost]
        [SwaggerOperation(Tags = new[] { "Accounting / JournalVoucher" })]
        [Route("GetListOfAllPagination")]
        [DynamicFilter]
        [AccountingFilter]
        public PagedAndFilteredOutputDto<JournalVoucherDto> GetListOfAllPagination(
            [FromBody] GetListOfAllJournalVoucherInputDto input
        )
        {
            try
            {
                IQueryable<JournalVoucherHeader> q = _dataContext.JournalVoucherHeader;
                if (!string.IsNullOrEmpty(input.Filter))
                {
                    // Filter is itself a JSON string inside the body and is deserialized here. An
                    // empty or null Filter applies no condition.
                    var filter = JsonConvert.DeserializeObject<GetListOfAllJournalVoucherFilterDto>(input.Filter);
                    if (!string.IsNullOrEmpty(filter.Comment))
                    {
                        // An exact equality match, so a partial comment matches nothing.
                        q = q.Where(x => x.Comment == filter.Comment);
                    }
                }

                // The count is taken before paging, so TotalCount covers every filtered row and
                // not just the returned page.
                var count = q.Count();
                var pageSize = input.PageSize;
                // Rounds up, so any partial page counts as a full one. For example, 45 rows with a
                // page size of 10 give 4.5, which becomes 5 pages, and 0 rows give 0 pages.
                var pageCount = (int)Math.Ceiling((double)count / pageSize);

                q = q.ApplyPaginationAndSorting(input);
                q.Include(x => x.JournalVoucherDetailList);
                // Runs the paged query. Only the rows of the requested page are loaded.
                var headers = q.ToList();

                return new PagedAndFilteredOutputDto<JournalVoucherDto>
                {
                    Result = _mapper.Map<List<JournalVoucherDto>>(headers),
                    TotalCount = count,
                    TotalPages = pageCount
                };
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("JournalVoucherController").LogException("GetListOfAllPagination", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns what the daily-number function gives for the sent date and store number.
        /// CreateOrUpdate uses the same function to set DailyNo when it inserts a header or moves
        /// one to another date or branch.
        /// </summary>
        [HttpPost]
        [SwaggerOperation(Tags = new[] { "Accounting / Numbering" })]
        [Route("GetMaxDailyNumber")]
        [DynamicFilter]
        [AccountingFilter]
        public int GetMaxDailyNumber(
            [FromBody]GetMaxDailyNumberInputDto dto
        )
        {
            try
            {
                // Nothing is written here. The value is only read and returned.
                return _dataContext.UfnJournalVoucherHeaderGetMaxDailyNo(dto.VoucherDateTime, dto.StoreNumber);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("JournalVoucherController").LogException("GetNewFixNumber", ex);
                throw;
            }
        }

        //http://localhost/Api/Accounting/JournalVoucher/GetNewFixNumber/2021
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / Numbering" })]
        [Route("GetNewFixNumber/{fiscalYear}")]
        [DynamicFilter]
        [AccountingFilter]
        public int GetNewFixNumber(short fiscalYear)
        {
            // Returns the database function's fix number for the fiscal year. Nothing is written,
            // and a FixNo is stored only when a client sends it in CreateOrUpdate.
            try
            {
                return _dataContext.FnGetNewFixNo(fiscalYear);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("JournalVoucherController").LogException("GetNewFixNumber", ex);
                throw;
            }
        }

        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / Numbering" })]
        [Route("GetNewVoucherNumber/{fiscalYear}")]
        [DynamicFilter]
        [AccountingFilter]
        public int GetNewVoucherNumber(short fiscalYear)
        {
            // Returns the database function's voucher number for the fiscal year without writing
            // anything. A VoucherNo is stored only when a client sends it in CreateOrUpdate or
            // DoNumbering assigns it.
            try
            {
                return _dataContext.FnGetNewVoucherNo(fiscalYear);
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("JournalVoucherController").LogException("GetNewVoucherNumber", ex);
                throw;
            }
        }

        //http://localhost/Api/Accounting/JournalVoucher/SetStateKindById/{headerId}/{stateKind}
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / VoucherState" })]
        [Route("SetStateKindById/{headerId}/{stateKind}")]
        [DynamicFilter]
        [AccountingFilter]
        public bool SetStateKindById(int headerId, int stateKind)
        {
            // Changes one header's StateKind. A header already at 1013 or 1014 cannot go to 1011
            // or 1012, and a request for 1015 on such a header is stored as 1012. Any target other
            // than 1011 needs the detail prices to sum to zero.
            try
            {
                var entity = _dataContext.JournalVoucherHeader
                    .FirstOrDefault(x => x.Id == headerId);
                if (entity == null)
                {
                    // A missing header raises NotFoundException, which the catch logs and
                    // rethrows.
                    throw new NotFoundException("No JournalVoucher found with id:" + headerId);
                }

                // These checks apply only when the header is currently at 1013 or 1014.
                if (entity.StateKind == 1013 || entity.StateKind == 1014)
                {
                    // Moving from 1013 or 1014 to 1011 or 1012 is refused with a message naming
                    // the VoucherNo.
                    if (stateKind == 1011 || stateKind == 1012)
                    {
                        var voucher = _dataContext.JournalVoucherHeader.First(x => x.Id == headerId);
                        throw new Exception("سند حسابداری به شماره" + voucher.VoucherNo + " تأیید شده است.");
                    }

                    // For example, a header at 1014 asked for 1015 is stored as 1012, and it then
                    // still goes through the balance check below.
                    if (stateKind == 1015)
                        stateKind = 1012;
                }

                // Every target except 1011 requires the details to balance.
                if (stateKind != 1011)
                {
                    var details = _dataContext.JournalVoucherDetail.Where(x => x.JournalVoucherHeaderID == headerId);
                    // A voucher with no detail rows skips the balance check and passes.
                    if (details.Any())
                    {
                        // For example, prices 500 and -500 sum to 0 and pass, while 500 and -400
                        // sum to 100 and throw with the VoucherNo.
                        var total = details.Sum(x => x.Price);
                        if (total != 0)
                        {
                            var voucher = _dataContext.JournalVoucherHeader.First(x => x.Id == headerId);
                            throw new Exception("سند حسابداری به شماره" + voucher.VoucherNo + " تراز نمی باشد.");
                        }
                    }
                }

                // The single field change is submitted on its own, with no TransactionScope around
                // it.
                entity.StateKind = stateKind;
                _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                // True is the only value returned. Every failure surfaces as an exception.
                return true;
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("JournalVoucherController").LogException("SetStateKindById", ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes many vouchers from a Base64 zipped JSON array of header ids, each in its own
        /// transaction. It returns a Base64 zipped JSON object of the ids that failed and their
        /// messages, and successful ids do not appear in it.
        /// </summary>
        [HttpPost]
        [SwaggerOperation(Tags = new[] { "Accounting / JournalVoucher" })]
        [Route("DeleteByIds")]
        [DynamicFilter]
        [AccountingFilter]
        public string DeleteByIds(
            HttpRequestMessage request
        )
        {
            try
            {
                // Reads the raw body synchronously by blocking on Result, because the payload is a
                // compressed string and not a model-bound object.
                var requestString = request.Content.ReadAsStringAsync().Result;
                var json = CompressHelper.UnzipFromBase64(requestString);
                // The unzipped text must be a JSON array of integers, for example [3,7].
                var headerIds = JsonConvert.DeserializeObject<List<int>>(json);
                var output = new Dictionary<int, string>();
                // A repeated id is handled twice. If it is deleted the first time, the second pass
                // records a not-found message. If both passes fail, the second Add throws for the
                // duplicate key, which escapes to the outer catch and ends the request.
                foreach (var headerId in headerIds)
                {
                    // One scope per id, so a failing voucher rolls back only its own deletes and
                    // earlier successes stay committed.
                    using (var transactionScope = new TransactionScope())
                    {
                        try
                        {
                            var entity = _dataContext.JournalVoucherHeader
                                .FirstOrDefault(x => x.Id == headerId);
                            if (entity == null)
                            {
                                throw new NotFoundException("سند حسابداری با این شناسه یافت نشد" + headerId);
                            }

                            // Vouchers in state 1013 or 1014 are refused and end up in the output
                            // with the VoucherNo message.
                            if (entity.StateKind == 1013 || entity.StateKind == 1014)
                            {
                                var voucher = _dataContext.JournalVoucherHeader
                                    .First(x => x.Id == headerId);
                                throw new Exception("سند حسابداری به شماره" + voucher.VoucherNo + " تأیید شده است.");
                            }

                            // The details are deleted and submitted before the header, just as in
                            // DeleteById.
                            var detailEntities = _dataContext.JournalVoucherDetail
                                .Where(x => x.JournalVoucherHeaderID == headerId);
                            _dataContext.JournalVoucherDetail.DeleteAllOnSubmit(detailEntities);
                            _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);

                            var entityParent = _dataContext.JournalVoucherHeader.Where(x => x.Id == headerId);
                            _dataContext.JournalVoucherHeader.DeleteAllOnSubmit(entityParent);
                            _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                            // This id's deletes commit when its scope ends.
                            transactionScope.Complete();
                        }
                        catch (Exception ex)
                        {
                            // The message is recorded and the loop goes on. This scope ends
                            // without Complete, so the voucher stays intact, and per-id failures
                            // are not logged.
                            output.Add(headerId, ex.Message);
                        }
                    }
                }

                // PreserveReferencesHandling.None keeps the output as plain JSON. The dictionary
                // serializes as an object keyed by id text, for example {"7":"..."}, or {} when
                // every id succeeds.
                var response = JsonConvert.SerializeObject(output, new JsonSerializerSettings
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.None
                });
                // The response is zipped and Base64 encoded with the same helper pair that
                // unpacked the request.
                response = CompressHelper.ZipToBase64(response);
                return response;
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("JournalVoucherController").LogException("SetStateKindByIds", ex);
                throw;
            }
        }


        //http://localhost/Api/Accounting/JournalVoucher/SetStateKindByIds
        [HttpPost]
        [SwaggerOperation(Tags = new[] { "Accounting / VoucherState" })]
        [Route("SetStateKindByIds")]
        [DynamicFilter]
        [AccountingFilter]
        public string SetStateKindByIds(
            HttpRequestMessage request
        )
        {
            // Changes the state of many headers from a Base64 zipped SetStateKindByIdsDto. It
            // applies the same rules as SetStateKindById, but with no transaction, so each
            // successful id is saved as soon as it is processed.
            try
            {
                var requestString = request.Content.ReadAsStringAsync().Result;
                var json = CompressHelper.UnzipFromBase64(requestString);
                // The body supplies one target StateId for every id in HeaderIds.
                var body = JsonConvert.DeserializeObject<SetStateKindByIdsDto>(json);
                var output = new Dictionary<int, string>();
                // Each id is handled independently, and a failure adds an entry to the output
                // instead of stopping the loop. Repeated ids are processed again each time.
                foreach (var headerId in body.HeaderIds)
                {
                    try
                    {
                        var entity = _dataContext.JournalVoucherHeader
                            .FirstOrDefault(x => x.Id == headerId);
                        if (entity == null)
                        {
                            throw new NotFoundException("سند حسابداری با این شناسه یافت نشد" + headerId);
                        }

                        // A header at 1013 or 1014 cannot be moved to 1011 or 1012.
                        if (entity.StateKind == 1013 || entity.StateKind == 1014)
                        {
                            if (body.StateId == 1011 || body.StateId == 1012)
                            {
                                var voucher = _dataContext.JournalVoucherHeader.First(x => x.Id == headerId);
                                throw new Exception(
                                    "سند حسابداری به شماره" + voucher.VoucherNo + " تأیید شده است.");
                            }
                        }

                        // The balance check uses the requested StateId before any remapping, so a
                        // request for 1015 is also checked.
                        if (body.StateId != 1011)
                        {
                            var details = _dataContext.JournalVoucherDetail
                                .Where(x => x.JournalVoucherHeaderID == headerId);
                            // Headers without details skip the balance check.
                            if (details.Any())
                            {
                                // A non-zero total of detail prices refuses the change. For
                                // example, 300 and -200 give 100 and are rejected.
                                var total = details.Sum(x => x.Price);
                                if (total != 0)
                                {
                                    var voucher = _dataContext.JournalVoucherHeader
                                        .First(x => x.Id == headerId);
                                    throw new Exception(
                                        "سند حسابداری به شماره" + voucher.VoucherNo + " تراز نمی باشد.");
                                }
                            }
                        }


                        // 1015 becomes 1012 only when the header is at 1013 or 1014. For example,
                        // a header at 1011 asked for 1015 is stored as 1015.
                        if (body.StateId == 1015 && (entity.StateKind == 1013 || entity.StateKind == 1014))
                            entity.StateKind = 1012;
                        else
                            entity.StateKind = body.StateId;

                        // Each id is submitted separately, so earlier successes stay saved even if
                        // a later id fails.
                        _dataContext.SubmitChanges(ConflictMode.ContinueOnConflict);
                    }
                    catch (Exception ex)
                    {
                        // Records the failure message for this id. The exception is not logged.
                        output.Add(headerId, ex.Message);
                    }
                }

                // Failures come back as a zipped JSON object of id to message, and {} means every
                // change succeeded.
                var response = JsonConvert.SerializeObject(output, new JsonSerializerSettings
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.None
                });
                response = CompressHelper.ZipToBase64(response);
                return response;
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("JournalVoucherController").LogException("SetStateKindByIds", ex);
                throw;
            }
        }

        
        //http://localhost/Api/Accounting/JournalVoucher/DoNumbering/5
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / Numbering" })]
        [Route("DoNumbering/{headerId}")]
        [DynamicFilter]
        [AccountingFilter]
        public bool DoNumbering(int headerId)
        {
            // Renumbers VoucherNo, starting from 1, for every header with the given header's
            // branch and fiscal year whose date falls on or before that header's date. Rows are
            // ordered by date, then DailyNo. For example, day 1 with DailyNo 1 and 2, then day 2
            // with DailyNo 1, get VoucherNo 1, 2 and 3.
            try
            {
                // ExecuteCommand sends headerId as a SQL parameter in place of {0}. If the id does
                // not exist, the variables stay NULL, no row matches and nothing is updated.
                // Headers dated after the given one keep their numbers.
                _dataContext.ExecuteCommand(@"declare @ID int = {0}
	, @fiscalYear int, @ToDate datetime, @BranchID int

select @FiscalYear = FiscalYear
		, @BranchID = BranchID
		, @ToDate = CAST(VoucherDate as date)
	from Accounting.JournalVoucherHeader
	where ID = @ID

	update H
	set VoucherNo = HH.RowNo
	from Accounting.JournalVoucherHeader H
		inner join (
			select *
				, ROW_NUMBER() over (order by CAST(VoucherDate as date), DailyNo) RowNo
			from Accounting.JournalVoucherHeader
			where BranchID = @BranchID
				and FiscalYear = @FiscalYear 
				and CAST(VoucherDate as date) <= @ToDate
		) HH on HH.ID = H.ID", headerId);
                // True is returned whether or not any row was renumbered.
                return true;
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("JournalVoucherController").LogException("DoNumbering", ex);
                throw;
            }
        }


        /// <summary>
        /// Returns the detail view rows of one header, mapped to DTOs. A header with no details
        /// gets the same not-found error as a missing header.
        /// </summary>
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / JournalVoucher" })]
        [Route("GetDetailViewByHeaderId/{headerId}")]
        [DynamicFilter]
        [AccountingFilter]
        public List<ViewAccountingJournalVoucherDetailDto> GetDetailViewByHeaderId(int headerId)
        {
            try
            {
                var query = _dataContext.ViewAccountingJournalVoucherDetailList
                    .Where(x => x.JournalVoucherHeaderID == headerId);

                // Any runs one query and ToList below runs a second one.
                if (!query.Any())
                {
                    throw new NotFoundException("No JournalVoucherDetail found with header id:" + headerId);
                }

                return _mapper.Map<List<ViewAccountingJournalVoucherDetailDto>>(query.ToList());
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("JournalVoucherController").LogException("GetDetailViewByHeaderId", ex);
                throw;
            }
        }
        
        /// <summary>
        /// Returns the header view rows with the given Id as a list, or raises NotFoundException
        /// when there are none.
        /// </summary>
        [HttpGet]
        [SwaggerOperation(Tags = new[] { "Accounting / JournalVoucher" })]
        [Route("GetHeaderViewByHeaderId/{headerId}")]
        [DynamicFilter]
        [AccountingFilter]
        public List<ViewAccountingJournalVoucherHeaderDto> GetHeaderViewByHeaderId(int headerId)
        {
            try
            {
                var query = _dataContext.ViewAccountingJournalVoucherHeaderList
                    .Where(x => x.Id == headerId);

                if (!query.Any())
                {
                    throw new NotFoundException("No JournalVoucherHeader found with id:" + headerId);
                }

                // Mapped through AutoMapper, unlike GetByFilter, which projects the same view by
                // hand.
                return _mapper.Map<List<ViewAccountingJournalVoucherHeaderDto>>(query.ToList());
            }
            catch (Exception ex)
            {
                if (SettingHelper.SettingModel.ShowClientRequestLogOnServer)
                    LogHelper.Instance.GetSmartSession("JournalVoucherController").LogException("GetHeaderViewByHeaderId", ex);
                throw;
            }
        }
    }
}
