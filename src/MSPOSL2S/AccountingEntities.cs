/*
 * LINQ to SQL mappings for the Accounting schema: each class is one table, and its properties bind
 * to columns of the same name, except Id, which maps to ID. The ledger chart runs from GroupLedger
 * to GeneralLedger to SubLedger through foreign key associations, DetailLedger belongs to a
 * DetailLedgerKind, and SubLedgerDetailLedgerKind links sub ledgers to kinds. JournalVoucherHeader
 * owns its JournalVoucherDetail lines through an EntitySet. The DataContext fetches the entities
 * behind EntityRef and EntitySet when they are first read, unless its load options say otherwise.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MSPOSL2S
{
    [Table(Name = "Accounting.GroupLedger")]
    public class GroupLedger
    {
        /// <summary>
        /// IsDbGenerated means the database assigns ID on insert and LINQ to SQL writes it back
        /// after SubmitChanges, so a new row's Id stays zero until then.
        /// </summary>
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int Code { get; set; }

        /// <summary>
        /// CanBeNull = false marks Title as non-nullable in the mapping; every Title column in
        /// these tables is mapped the same way.
        /// </summary>
        [Column(CanBeNull = false)]
        public string Title { get; set; }

        [Column]
        public string LatinTitle { get; set; }

        [Column]
        public string Comment { get; set; }

        /// <summary>
        /// Kind is a plain int with no association to another table.
        /// </summary>
        [Column]
        public int Kind { get; set; }
    }

    [Table(Name = "Accounting.GeneralLedger")]
    public class GeneralLedger
    {
        /// <summary>
        /// Backing store for the GroupLedger association; an EntityRef is a struct, usable without
        /// initialization, and it loads its target on first access.
        /// </summary>
        private EntityRef<GroupLedger> _groupLedger;

        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int GroupLedgerID { get; set; }

        [Column]
        public int Code { get; set; }

        [Column(CanBeNull = false)]
        public string Title { get; set; }

        [Column]
        public string LatinTitle { get; set; }

        [Column]
        public string Comment { get; set; }

        /// <summary>
        /// ThisKey GroupLedgerID is matched to GroupLedger.Id, and IsForeignKey marks this side as
        /// the one that holds the key.
        /// </summary>
        [Association(Storage = "_groupLedger", ThisKey = "GroupLedgerID", OtherKey = "Id", IsForeignKey = true)]
        public GroupLedger GroupLedger
        {
            get { return _groupLedger.Entity; }
            set { _groupLedger.Entity = value; }
        }
    }

    [Table(Name = "Accounting.SubLedger")]
    public class SubLedger
    {
        private EntityRef<GeneralLedger> _generalLedger;

        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int GeneralLedgerID { get; set; }

        [Column]
        public int Code { get; set; }

        [Column(CanBeNull = false)]
        public string Title { get; set; }

        [Column]
        public string LatinTitle { get; set; }

        [Column]
        public string Comment { get; set; }

        /// <summary>
        /// BalanceKindID is a plain int with no mapped association here.
        /// </summary>
        [Column]
        public int BalanceKindID { get; set; }

        /// <summary>
        /// Nullable, so a sub ledger can exist without an opposite sub ledger; no association is
        /// mapped for this column.
        /// </summary>
        [Column]
        public int? OppositeSubLedgerID { get; set; }

        /// <summary>
        /// Active and the three flags below are non-nullable bools here, unlike the nullable ones
        /// on SubLedgerDto.
        /// </summary>
        [Column]
        public bool Active { get; set; }

        [Column]
        public bool HasTrackNo { get; set; }

        [Column]
        public bool IsBudget { get; set; }

        [Column]
        public bool RequireTrackNo { get; set; }

        /// <summary>
        /// Same pattern as GeneralLedger.GroupLedger: GeneralLedgerID is matched to
        /// GeneralLedger.Id.
        /// </summary>
        [Association(Storage = "_generalLedger", ThisKey = "GeneralLedgerID", OtherKey = "Id", IsForeignKey = true)]
        public GeneralLedger GeneralLedger
        {
            get { return _generalLedger.Entity; }
            set { _generalLedger.Entity = value; }
        }
    }

    [Table(Name = "Accounting.DetailLedgerKind")]
    public class DetailLedgerKind
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int Code { get; set; }

        [Column(CanBeNull = false)]
        public string Title { get; set; }

        [Column]
        public string LatinTitle { get; set; }
    }

    [Table(Name = "Accounting.DetailLedger")]
    public class DetailLedger
    {
        private EntityRef<DetailLedgerKind> _detailLedgerKind;

        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int DetailLedgerKindID { get; set; }

        /// <summary>
        /// Code is a long here, while the GroupLedger, GeneralLedger, SubLedger and
        /// DetailLedgerKind codes are ints.
        /// </summary>
        [Column]
        public long Code { get; set; }

        [Column(CanBeNull = false)]
        public string Title { get; set; }

        [Column]
        public string LatinTitle { get; set; }

        [Column]
        public string Comment { get; set; }

        /// <summary>
        /// Active is nullable on this table, unlike SubLedger.Active.
        /// </summary>
        [Column]
        public bool? Active { get; set; }

        /// <summary>
        /// Links DetailLedgerKindID to DetailLedgerKind.Id, the key through which DetailLedgerDto's
        /// flattened kind title is read.
        /// </summary>
        [Association(Storage = "_detailLedgerKind", ThisKey = "DetailLedgerKindID", OtherKey = "Id", IsForeignKey = true)]
        public DetailLedgerKind DetailLedgerKind
        {
            get { return _detailLedgerKind.Entity; }
            set { _detailLedgerKind.Entity = value; }
        }
    }

    /// <summary>
    /// Which detail ledger kinds a sub ledger takes, and at which detail level.
    /// </summary>
    [Table(Name = "Accounting.SubLedgerDetailLedgerKind")]
    public class SubLedgerDetailLedgerKind
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        /// <summary>
        /// SubLedgerID and DetailLedgerKindID carry no mapped associations, so no navigation
        /// property reaches either table from here.
        /// </summary>
        [Column]
        public int SubLedgerID { get; set; }

        [Column]
        public int DetailLedgerKindID { get; set; }

        [Column]
        public int DetailLevelKind { get; set; }
    }

    [Table(Name = "Accounting.FiscalYear")]
    public class FiscalYear
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        /// <summary>
        /// Year is a short, the same width as JournalVoucherHeader.FiscalYear.
        /// </summary>
        [Column]
        public short Year { get; set; }

        /// <summary>
        /// StartYear and EndYear are non-nullable DateTimes.
        /// </summary>
        [Column]
        public DateTime StartYear { get; set; }

        [Column]
        public DateTime EndYear { get; set; }
    }

    [Table(Name = "Accounting.JournalVoucherHeader")]
    public class JournalVoucherHeader
    {
        /// <summary>
        /// Created together with the object and never reassigned, so JournalVoucherDetailList is
        /// never null, even before any details are loaded.
        /// </summary>
        private EntitySet<JournalVoucherDetail> _journalVoucherDetailList = new EntitySet<JournalVoucherDetail>();

        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int BranchID { get; set; }

        [Column]
        public int StateKind { get; set; }

        [Column]
        public int SystemKind { get; set; }

        [Column]
        public int JournalVoucherKindID { get; set; }

        [Column]
        public DateTime VoucherDate { get; set; }

        [Column]
        public DateTime CreationDate { get; set; }

        [Column]
        public short FiscalYear { get; set; }

        [Column]
        public int FiscalMonth { get; set; }

        /// <summary>
        /// VoucherNo, FixNo and DailyNo are separate non-nullable ints; only SlaveNo may be null.
        /// </summary>
        [Column]
        public int VoucherNo { get; set; }

        [Column]
        public int FixNo { get; set; }

        [Column]
        public int DailyNo { get; set; }

        [Column]
        public int? SlaveNo { get; set; }

        [Column]
        public string Comment { get; set; }

        [Column]
        public decimal TotalPrice { get; set; }

        [Column]
        public int WriterID { get; set; }

        [Column]
        public int EditorID { get; set; }

        [Column]
        public int? InspectorID { get; set; }

        [Column]
        public int? ConfirmerID { get; set; }

        [Column]
        public int? ApproverID { get; set; }

        /// <summary>
        /// The one-to-many side, holding the details whose JournalVoucherHeaderID equals this Id;
        /// it has no IsForeignKey because the key column lives on JournalVoucherDetail.
        /// </summary>
        [Association(Storage = "_journalVoucherDetailList", ThisKey = "Id", OtherKey = "JournalVoucherHeaderID")]
        public EntitySet<JournalVoucherDetail> JournalVoucherDetailList
        {
            get { return _journalVoucherDetailList; }
            // Assign replaces the contents of the existing set with the given sequence instead of
            // swapping in a new EntitySet, so the tracked instance stays the same.
            set { _journalVoucherDetailList.Assign(value); }
        }
    }

    [Table(Name = "Accounting.JournalVoucherDetail")]
    public class JournalVoucherDetail
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        /// <summary>
        /// JournalVoucherHeaderID is the key that the header's JournalVoucherDetailList matches on;
        /// no reverse association is mapped here.
        /// </summary>
        [Column]
        public int JournalVoucherHeaderID { get; set; }

        [Column]
        public int RowNo { get; set; }

        [Column]
        public int? BranchID { get; set; }

        [Column]
        public int SubLedgerID { get; set; }

        /// <summary>
        /// DetailLedger1ID and DetailLedger2ID are required ints; DetailLedger3ID through
        /// DetailLedger15ID may be null.
        /// </summary>
        [Column]
        public int DetailLedger1ID { get; set; }

        [Column]
        public int DetailLedger2ID { get; set; }

        [Column]
        public int? DetailLedger3ID { get; set; }

        [Column]
        public int? DetailLedger4ID { get; set; }

        [Column]
        public int? DetailLedger5ID { get; set; }

        [Column]
        public int? DetailLedger6ID { get; set; }

        [Column]
        public int? DetailLedger7ID { get; set; }

        [Column]
        public int? DetailLedger8ID { get; set; }

        [Column]
        public int? DetailLedger9ID { get; set; }

        [Column]
        public int? DetailLedger10ID { get; set; }

        [Column]
        public int? DetailLedger11ID { get; set; }

        [Column]
        public int? DetailLedger12ID { get; set; }

        [Column]
        public int? DetailLedger13ID { get; set; }

        [Column]
        public int? DetailLedger14ID { get; set; }

        [Column]
        public int? DetailLedger15ID { get; set; }

        /// <summary>
        /// Signed amount: debit positive, credit negative, so a balanced voucher sums to zero.
        /// </summary>
        [Column]
        public decimal Price { get; set; }

        /// <summary>
        /// CurrencyID and CurrencyPrice are both nullable, beside the non-nullable Price.
        /// </summary>
        [Column]
        public int? CurrencyID { get; set; }

        [Column]
        public decimal? CurrencyPrice { get; set; }

        [Column]
        public string Comment { get; set; }

        [Column]
        public string LatinComment { get; set; }

        [Column]
        public string FixArticle { get; set; }

        [Column]
        public int? ReferenceVoucherKindID { get; set; }

        /// <summary>
        /// The Track columns are all nullable: TrackNo as text, TrackDate as a date, and TrackMonth
        /// and TrackYear as ints.
        /// </summary>
        [Column]
        public string TrackNo { get; set; }

        [Column]
        public DateTime? TrackDate { get; set; }

        [Column]
        public int? TrackMonth { get; set; }

        [Column]
        public int? TrackYear { get; set; }

        [Column]
        public int? TreasuryMapID { get; set; }
    }

    [Table(Name = "Accounting.JournalVoucherKind")]
    public class JournalVoucherKind
    {
        /// <summary>
        /// The three kind tables share this shape, an id and a required Title, and no association
        /// is mapped to them from the header columns with similar names.
        /// </summary>
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column(CanBeNull = false)]
        public string Title { get; set; }
    }

    [Table(Name = "Accounting.JournalVoucherStateKind")]
    public class JournalVoucherStateKind
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column(CanBeNull = false)]
        public string Title { get; set; }
    }

    [Table(Name = "Accounting.JournalVoucherSystemKind")]
    public class JournalVoucherSystemKind
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column(CanBeNull = false)]
        public string Title { get; set; }
    }
}
