using System;
using System.Data.Linq.Mapping;

namespace MSPOSL2S
{
    // Read-only views of the Accounting schema (db/schema.sql defines them).

    /// <summary>
    /// A group ledger with the title of its kind.
    /// </summary>
    [Table(Name = "Accounting.GroupLedgerWithLookup")]
    public class GroupLedgerWithLookup
    {
        [Column(Name = "ID", IsPrimaryKey = true)]
        public int Id { get; set; }

        [Column]
        public int Code { get; set; }

        [Column]
        public string Title { get; set; }

        [Column]
        public string LatinTitle { get; set; }

        [Column]
        public string Comment { get; set; }

        [Column]
        public int Kind { get; set; }

        [Column]
        public string KindTitle { get; set; }
    }

    /// <summary>
    /// A general ledger with the code and title of its group.
    /// </summary>
    [Table(Name = "Accounting.GeneralLedgerFull")]
    public class GeneralLedgerFull
    {
        [Column(Name = "ID", IsPrimaryKey = true)]
        public int Id { get; set; }

        [Column]
        public int Code { get; set; }

        [Column]
        public string Title { get; set; }

        [Column]
        public string LatinTitle { get; set; }

        [Column]
        public string Comment { get; set; }

        [Column]
        public int GroupLedgerID { get; set; }

        [Column]
        public int GroupLedgerCode { get; set; }

        [Column]
        public string GroupLedgerTitle { get; set; }
    }

    /// <summary>
    /// A sub ledger with the codes and titles of its general ledger and group.
    /// </summary>
    [Table(Name = "Accounting.SubLedgerFull")]
    public class SubLedgerFull
    {
        [Column(Name = "ID", IsPrimaryKey = true)]
        public int Id { get; set; }

        [Column]
        public int GeneralLedgerID { get; set; }

        [Column]
        public int Code { get; set; }

        [Column]
        public string Title { get; set; }

        [Column]
        public string LatinTitle { get; set; }

        [Column]
        public string Comment { get; set; }

        [Column]
        public int BalanceKindID { get; set; }

        [Column]
        public bool Active { get; set; }

        [Column]
        public int GeneralLedgerCode { get; set; }

        [Column]
        public string GeneralLedgerTitle { get; set; }

        [Column]
        public int GroupLedgerCode { get; set; }

        [Column]
        public string GroupLedgerTitle { get; set; }
    }

    /// <summary>
    /// The chart of accounts as rows of group, general and sub ledger; a group without general
    /// ledgers, or a general ledger without sub ledgers, has one row with the lower levels null.
    /// </summary>
    [Table(Name = "Accounting.ViewAccountingCodingTree")]
    public class ViewAccountingCodingTree
    {
        [Column]
        public int GroupCode { get; set; }

        [Column]
        public string GroupTitle { get; set; }

        [Column]
        public int? GeneralCode { get; set; }

        [Column]
        public string GeneralTitle { get; set; }

        [Column]
        public int? SubCode { get; set; }

        [Column]
        public string SubTitle { get; set; }
    }

    /// <summary>
    /// A voucher header with its kind, state and system titles, its dates in the Persian
    /// calendar, and its debit and credit totals.
    /// </summary>
    [Table(Name = "Accounting.ViewAccountingJournalVoucherHeaderList")]
    public class ViewAccountingJournalVoucherHeaderList
    {
        [Column(Name = "ID", IsPrimaryKey = true)]
        public int Id { get; set; }

        [Column]
        public int VoucherNo { get; set; }

        [Column]
        public int FixNo { get; set; }

        [Column]
        public int? SlaveNo { get; set; }

        [Column]
        public int DailyNo { get; set; }

        [Column]
        public short FiscalYear { get; set; }

        [Column]
        public DateTime VoucherDate { get; set; }

        [Column]
        public string VoucherShamsiDate { get; set; }

        [Column]
        public string CreationShamsiDate { get; set; }

        [Column]
        public string VoucherKind { get; set; }

        [Column]
        public string Branch { get; set; }

        [Column]
        public int StoreNumber { get; set; }

        [Column]
        public string VoucherState { get; set; }

        [Column]
        public string VoucherSystem { get; set; }

        [Column]
        public decimal Amount { get; set; }

        [Column]
        public string VoucherWriter { get; set; }

        [Column]
        public string VoucherInspector { get; set; }

        [Column]
        public string VoucherConfirmer { get; set; }

        [Column]
        public string VoucherApprover { get; set; }

        [Column]
        public string LatestEditor { get; set; }

        [Column]
        public string Comment { get; set; }

        [Column]
        public decimal? TotalDebit { get; set; }

        [Column]
        public decimal? TotalCredit { get; set; }
    }

    /// <summary>
    /// A voucher line with the code and title of its sub ledger and the titles of its first two
    /// detail ledgers.
    /// </summary>
    [Table(Name = "Accounting.ViewAccountingJournalVoucherDetailList")]
    public class ViewAccountingJournalVoucherDetailList
    {
        [Column(Name = "ID", IsPrimaryKey = true)]
        public int Id { get; set; }

        [Column]
        public int JournalVoucherHeaderID { get; set; }

        [Column]
        public int RowNo { get; set; }

        [Column]
        public int SubLedgerID { get; set; }

        [Column]
        public int? SubLedgerCode { get; set; }

        [Column]
        public string SubLedgerTitle { get; set; }

        [Column]
        public int DetailLedger1ID { get; set; }

        [Column]
        public string DetailLedger1Title { get; set; }

        [Column]
        public int DetailLedger2ID { get; set; }

        [Column]
        public string DetailLedger2Title { get; set; }

        [Column]
        public string Comment { get; set; }

        [Column]
        public decimal Price { get; set; }
    }
}
