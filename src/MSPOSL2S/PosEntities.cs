/*
 * Maps point-of-sale tables of the dbo schema onto small classes for LINQ to SQL, each exposing
 * only the key and the few columns the accounting code reads. A [Column] without a Name binds its
 * property to the column of the same name, so renaming such a property rebinds it to another
 * column. Every key is an identity column: an insert leaves Id out and reads the value the
 * database assigned back into the object after the row is saved.
 */
using System.Data.Linq.Mapping;

namespace MSPOSL2S
{
    // Point-of-sale tables of the dbo schema, with the columns the accounting code reads.

    [Table(Name = "dbo.Employee")]
    public class Employee
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        /// <summary>
        /// Reference-type columns default to nullable, so a NULL Number reads as null rather than
        /// failing the row.
        /// </summary>
        [Column]
        public string Number { get; set; }
    }

    [Table(Name = "dbo.Tender")]
    public class Tender
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public string Code { get; set; }

        [Column]
        public string Description { get; set; }

        /// <summary>
        /// Nullable (with AdditionalDetailType) because FinancialController reads them through a left join
        /// that may find no tender.
        /// </summary>
        [Column]
        public int? CurrencyID { get; set; }

        [Column]
        public int? AdditionalDetailType { get; set; }
    }

    [Table(Name = "dbo.Department")]
    public class Department
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public string Code { get; set; }
    }

    [Table(Name = "dbo.Category")]
    public class Category
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public string Code { get; set; }
    }

    [Table(Name = "dbo.Customer")]
    public class Customer
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public string AccountNumber { get; set; }
    }

    [Table(Name = "dbo.Item")]
    public class Item
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public string ItemLookupCode { get; set; }
    }

    [Table(Name = "dbo.Supplier")]
    public class Supplier
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public string Code { get; set; }
    }

    /// <summary>
    /// Opening and closing amount of one tender in one batch.
    /// </summary>
    [Table(Name = "dbo.TenderTotals")]
    public class TenderTotals
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        /// <summary>
        /// BatchID, TenderID and the four amounts are non-nullable value types, so a NULL in any of
        /// these columns makes reading the row throw.
        /// </summary>
        [Column]
        public int BatchID { get; set; }

        [Column]
        public int TenderID { get; set; }

        [Column]
        public decimal Open { get; set; }

        [Column]
        public decimal Close { get; set; }

        [Column]
        public decimal OpenForeign { get; set; }

        [Column]
        public decimal CloseForeign { get; set; }
    }

    [Table(Name = "dbo.Currency")]
    public class Currency
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public string Code { get; set; }

        [Column]
        public string Description { get; set; }

        /// <summary>
        /// Nullable because FinancialController reads it through a left join that may find no currency.
        /// </summary>
        [Column]
        public double? ExchangeRate { get; set; }
    }

    [Table(Name = "dbo.DropPayout")]
    public class DropPayout
    {
        [Column(Name = "ID", IsPrimaryKey = true, IsDbGenerated = true)]
        public int Id { get; set; }

        [Column]
        public int BatchID { get; set; }

        [Column]
        public string Recipient { get; set; }

        [Column]
        public string Comment { get; set; }

        /// <summary>
        /// Amount is a non-nullable decimal like the TenderTotals amounts, while Recipient and
        /// Comment can come back null.
        /// </summary>
        [Column]
        public decimal Amount { get; set; }
    }
}
