/*
 * Maps the accounting tables that tell voucher generation which account each point-of-sale record
 * posts to, and which purchase orders and sale batches have already been posted. Each link row
 * pairs one point-of-sale key with a DetailLedgerId or SubLedgerId. The mapping declares no
 * relation or uniqueness, so whether one record can have several links rests with the database.
 * The two sync registers record, per branch and fiscal year, the voucher made for a purchase order
 * or a batch, and the branch register is consulted only for whether it has rows.
 */
using System;
using System.Data.Linq.Mapping;

namespace MSPOSL2S
{
    // Links from point-of-sale records to the detail ledger used when vouchers are generated.

    [Table(Name = "Accounting.VoucherEngineBanks")]
    public class VoucherEngineBanks
    {
        /// <summary>
        /// Identity key: the database assigns it on insert and LINQ to SQL copies it back into the
        /// object; the same holds for every Id in these classes.
        /// </summary>
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        /// <summary>
        /// Plain int keys with no association attributes, so the link to the point-of-sale row and
        /// to the ledger is by value only; deleting either side leaves this row in place unless the
        /// database prevents it.
        /// </summary>
        [Column]
        public int BankTenderId { get; set; }

        [Column]
        public int DetailLedgerId { get; set; }
    }

    [Table(Name = "Accounting.VoucherEngineCustomer")]
    public class VoucherEngineCustomer
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int CustomerId { get; set; }

        [Column]
        public int DetailLedgerId { get; set; }
    }

    [Table(Name = "Accounting.VoucherEngineEmployee")]
    public class VoucherEngineEmployee
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int EmployeeId { get; set; }

        [Column]
        public int DetailLedgerId { get; set; }
    }

    [Table(Name = "Accounting.VoucherEngineItem")]
    public class VoucherEngineItem
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int ItemId { get; set; }

        [Column]
        public int DetailLedgerId { get; set; }
    }

    [Table(Name = "Accounting.VoucherEngineCategory")]
    public class VoucherEngineCategory
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int CategoryId { get; set; }

        [Column]
        public int DetailLedgerId { get; set; }
    }

    [Table(Name = "Accounting.VoucherEngineDepartment")]
    public class VoucherEngineDepartment
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int DepartmentId { get; set; }

        [Column]
        public int DetailLedgerId { get; set; }
    }

    [Table(Name = "Accounting.VoucherEngineSupplier")]
    public class VoucherEngineSupplier
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int SupplierId { get; set; }

        [Column]
        public int DetailLedgerId { get; set; }
    }

    // Links from tenders, categories and departments to the sub ledger used when vouchers are
    // generated, one table per kind of amount (sale, return, discount, cost, stock).

    [Table(Name = "Accounting.VoucherEngineTenders")]
    public class VoucherEngineTenders
    {
        /// <summary>
        /// All sub ledger link classes share this two-key shape, so the table a row lives in is the
        /// only thing that tells which kind of amount its SubLedgerId receives.
        /// </summary>
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int TenderId { get; set; }

        [Column]
        public int SubLedgerId { get; set; }
    }

    [Table(Name = "Accounting.VoucherEngineSaleCategory")]
    public class VoucherEngineSaleCategory
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int CategoryId { get; set; }

        [Column]
        public int SubLedgerId { get; set; }
    }

    [Table(Name = "Accounting.VoucherEngineReturnCategory")]
    public class VoucherEngineReturnCategory
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int CategoryId { get; set; }

        [Column]
        public int SubLedgerId { get; set; }
    }

    [Table(Name = "Accounting.VoucherEngineDiscountCategory")]
    public class VoucherEngineDiscountCategory
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int CategoryId { get; set; }

        [Column]
        public int SubLedgerId { get; set; }
    }

    [Table(Name = "Accounting.VoucherEngineCostCategory")]
    public class VoucherEngineCostCategory
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int CategoryId { get; set; }

        [Column]
        public int SubLedgerId { get; set; }
    }

    [Table(Name = "Accounting.VoucherEngineAvailCategory")]
    public class VoucherEngineAvailCategory
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int CategoryId { get; set; }

        [Column]
        public int SubLedgerId { get; set; }
    }

    [Table(Name = "Accounting.VoucherEngineSaleDepartment")]
    public class VoucherEngineSaleDepartment
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int DepartmentId { get; set; }

        [Column]
        public int SubLedgerId { get; set; }
    }

    [Table(Name = "Accounting.VoucherEngineReturnDepartment")]
    public class VoucherEngineReturnDepartment
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int DepartmentId { get; set; }

        [Column]
        public int SubLedgerId { get; set; }
    }

    [Table(Name = "Accounting.VoucherEngineDiscountDepartment")]
    public class VoucherEngineDiscountDepartment
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int DepartmentId { get; set; }

        [Column]
        public int SubLedgerId { get; set; }
    }

    [Table(Name = "Accounting.VoucherEngineCostDepartment")]
    public class VoucherEngineCostDepartment
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int DepartmentId { get; set; }

        [Column]
        public int SubLedgerId { get; set; }
    }

    [Table(Name = "Accounting.VoucherEngineAvailDepartment")]
    public class VoucherEngineAvailDepartment
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int DepartmentId { get; set; }

        [Column]
        public int SubLedgerId { get; set; }
    }

    // Which purchase orders and sale batches already became vouchers; -1 voucher fields mark a
    // skipped one.

    [Table(Name = "Accounting.VoucherEnginePOSync")]
    public class VoucherEnginePOSync
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        /// <summary>
        /// Together with FiscalYear this places the row in one branch's year; the mapping sets no
        /// uniqueness over these columns.
        /// </summary>
        [Column]
        public int BranchNumber { get; set; }

        /// <summary>
        /// short, the same type the FnGetNewFixNo and FnGetNewVoucherNo calls take for a fiscal
        /// year.
        /// </summary>
        [Column]
        public short FiscalYear { get; set; }

        [Column]
        public int POId { get; set; }

        [Column]
        public int POFixNo { get; set; }

        /// <summary>
        /// VoucherId, VoucherNumber and VoucherFixNumber are non-nullable ints, so a skipped
        /// purchase order carries -1 in them rather than NULL.
        /// </summary>
        [Column]
        public int VoucherId { get; set; }

        [Column]
        public int VoucherNumber { get; set; }

        [Column]
        public int VoucherFixNumber { get; set; }

        [Column]
        public int UserId { get; set; }

        /// <summary>
        /// Non-nullable, so a row built without setting InsertDt carries DateTime.MinValue.
        /// </summary>
        [Column]
        public DateTime InsertDt { get; set; }
    }

    [Table(Name = "Accounting.VoucherEngineVoucherSync")]
    public class VoucherEngineVoucherSync
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int BranchNumber { get; set; }

        [Column]
        public short FiscalYear { get; set; }

        [Column]
        public int BatchId { get; set; }

        [Column]
        public int VoucherId { get; set; }

        [Column]
        public int VoucherNumber { get; set; }

        /// <summary>
        /// An unnamed [Column] binds by property name, so changing the spelling of VocherFixNumber
        /// changes the column it binds to and the name-based pairing in the mapping profile.
        /// </summary>
        [Column]
        public int VocherFixNumber { get; set; }

        [Column]
        public int UserId { get; set; }

        [Column]
        public DateTime InsertDt { get; set; }
    }

    /// <summary>
    /// Registered branches; while it has any row, sale batches count as synced whichever branch
    /// sent them.
    /// </summary>
    [Table(Name = "Accounting.VoucherEngineBranchRegister")]
    public class VoucherEngineBranchRegister
    {
        /// <summary>
        /// Only the key is mapped, which is all an existence check needs; reading any other column
        /// requires adding a property with its own [Column].
        /// </summary>
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }
    }
}
