/*
 * Shapes for journal vouchers on their way into and out of the accounting layer. JournalVoucherDto
 * and JournalVoucherDetailDto mirror the JournalVoucherHeader and JournalVoucherDetail entities,
 * and the header carries its lines in JournalVoucherDetailList. JournalVoucherGetByFilterDto and
 * GetListOfAllJournalVoucherInputDto describe searches. The two View DTOs are rows of database
 * views whose names and titles are already resolved, and the last two types carry inputs for daily
 * numbering and for bulk state changes.
 */
using System;
using System.Collections.Generic;
using Dallerel.Models.Dto.Common;

namespace Dallerel.Models.Dto.Accounting.JournalVoucher
{
    public class JournalVoucherDto
    {
        public int Id { get; set; }
        public int BranchID { get; set; }
        public int StateKind { get; set; }
        /// <summary>
        /// VoucherDate and CreationDate are nullable here, while the entity's columns are plain
        /// DateTime.
        /// </summary>
        public DateTime? VoucherDate { get; set; }
        public DateTime? CreationDate { get; set; }
        public int SystemKind { get; set; }
        public int JournalVoucherKindID { get; set; }
        /// <summary>
        /// Short, the same width as the entity's FiscalYear column and the FiscalYears filter list.
        /// </summary>
        public short FiscalYear { get; set; }
        public int FiscalMonth { get; set; }
        public int WriterID { get; set; }
        public int? EditorID { get; set; }
        public int? InspectorID { get; set; }
        public int? ConfirmerID { get; set; }
        public int? ApproverID { get; set; }
        public int VoucherNo { get; set; }
        public int FixNo { get; set; }
        public int? SlaveNo { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Decimal like every amount in these shapes, which keeps values free of binary
        /// floating-point rounding.
        /// </summary>
        public decimal TotalPrice { get; set; }
        /// <summary>
        /// The header's lines; each JournalVoucherDetailDto also names its header through
        /// JournalVoucherHeaderID.
        /// </summary>
        public List<JournalVoucherDetailDto> JournalVoucherDetailList { get; set; }
    }

    public class JournalVoucherDetailDto
    {
        public int Id { get; set; }
        public int JournalVoucherHeaderID { get; set; }
        public int RowNo { get; set; }
        public int? BranchID { get; set; }
        public int SubLedgerID { get; set; }
        /// <summary>
        /// The first two detail ledger ids are required ints and the third through fifteenth are
        /// nullable, the same split as on the JournalVoucherDetail entity.
        /// </summary>
        public int DetailLedger1ID { get; set; }
        public int DetailLedger2ID { get; set; }
        public int? DetailLedger3ID { get; set; }
        public int? DetailLedger4ID { get; set; }
        public int? DetailLedger5ID { get; set; }
        public int? DetailLedger6ID { get; set; }
        public int? DetailLedger7ID { get; set; }
        public int? DetailLedger8ID { get; set; }
        public int? DetailLedger9ID { get; set; }
        public int? DetailLedger10ID { get; set; }
        public int? DetailLedger11ID { get; set; }
        public int? DetailLedger12ID { get; set; }
        public int? DetailLedger13ID { get; set; }
        public int? DetailLedger14ID { get; set; }
        public int? DetailLedger15ID { get; set; }
        public string Comment { get; set; }
        public string LatinComment { get; set; }
        /// <summary>
        /// A line has no separate debit or credit field, so the direction lives in the sign of
        /// Price, as on the entity.
        /// </summary>
        public decimal Price { get; set; }
        public int? CurrencyID { get; set; }
        public decimal? CurrencyPrice { get; set; }
        public string FixArticle { get; set; }
        public int? ReferenceVoucherKindID { get; set; }
        public DateTime? TrackDate { get; set; }
        public string TrackNo { get; set; }
        public int? TrackMonth { get; set; }
        public int? TrackYear { get; set; }
        public int? TreasuryMapID { get; set; }
    }

    public class JournalVoucherGetByFilterDto
    {
        /// <summary>
        /// Every member is a nullable value or a list, so a filter can leave any criterion unset.
        /// </summary>
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public int? FromNo { get; set; }
        public int? ToNumber { get; set; }
        public List<short> FiscalYears { get; set; }
        public List<int> BranchList { get; set; }
        /// <summary>
        /// System, type, own and kind choices arrive as strings, unlike the short and int lists
        /// used for fiscal years and branches.
        /// </summary>
        public List<string> SystemList { get; set; }
        public List<string> TypeList { get; set; }
        public List<string> OwnList { get; set; }
        public List<string> KindList { get; set; }
    }

    /// <summary>
    /// A row of the ViewAccountingJournalVoucherHeaderList view; the text members name the kind,
    /// branch, state, source system and people of the voucher.
    /// </summary>
    public class ViewAccountingJournalVoucherHeaderDto
    {
        public int Id { get; set; }
        public int VoucherNo { get; set; }
        public int FixNo { get; set; }
        public int? SlaveNo { get; set; }
        public int DailyNo { get; set; }
        public short FiscalYear { get; set; }
        /// <summary>
        /// Plain DateTime here, while the Shamsi dates come as already formatted strings.
        /// </summary>
        public DateTime VoucherDate { get; set; }
        public string VoucherShamsiDate { get; set; }
        public string CreationShamsiDate { get; set; }
        public string VoucherKind { get; set; }
        public string Branch { get; set; }
        public int StoreNumber { get; set; }
        public string VoucherState { get; set; }
        public string VoucherSystem { get; set; }
        public decimal Amount { get; set; }
        public string VoucherWriter { get; set; }
        public string VoucherInspector { get; set; }
        public string VoucherConfirmer { get; set; }
        public string VoucherApprover { get; set; }
        public string LatestEditor { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// TotalDebit and TotalCredit are nullable, unlike Amount.
        /// </summary>
        public decimal? TotalDebit { get; set; }
        public decimal? TotalCredit { get; set; }
    }

    /// <summary>
    /// A row of the ViewAccountingJournalVoucherDetailList view: a voucher line with its ledgers' codes and titles.
    /// </summary>
    public class ViewAccountingJournalVoucherDetailDto
    {
        public int Id { get; set; }
        public int JournalVoucherHeaderID { get; set; }
        public int RowNo { get; set; }
        public int SubLedgerID { get; set; }
        /// <summary>
        /// SubLedgerCode is nullable here, although SubLedgerID is not.
        /// </summary>
        public int? SubLedgerCode { get; set; }
        public string SubLedgerTitle { get; set; }
        public int DetailLedger1ID { get; set; }
        public string DetailLedger1Title { get; set; }
        public int DetailLedger2ID { get; set; }
        public string DetailLedger2Title { get; set; }
        public string Comment { get; set; }
        public decimal Price { get; set; }
    }

    /// <summary>
    /// Adds no members to PagedAndFilteredInputDto.
    /// </summary>
    public class GetListOfAllJournalVoucherInputDto : PagedAndFilteredInputDto
    {
    }

    /// <summary>
    /// The JSON carried in GetListOfAllJournalVoucherInputDto.Filter.
    /// </summary>
    public class GetListOfAllJournalVoucherFilterDto
    {
        public string Comment { get; set; }
    }

    public class GetMaxDailyNumberInputDto
    {
        /// <summary>
        /// Pairs a voucher date with a store number, the same two values that a
        /// ViewAccountingJournalVoucherHeaderDto row shows beside its DailyNo.
        /// </summary>
        public DateTime VoucherDateTime { get; set; }
        public int StoreNumber { get; set; }
    }

    public class SetStateKindByIdsDto
    {
        /// <summary>
        /// Carries one StateId together with a list of header ids, rather than one state per
        /// header.
        /// </summary>
        public List<int> HeaderIds { get; set; }
        public int StateId { get; set; }
    }
}
