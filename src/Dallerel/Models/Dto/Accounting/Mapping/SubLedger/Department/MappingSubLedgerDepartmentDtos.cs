/*
 * Five link shapes of identical form, one each for Avail, Cost, Disc, Return and Sale, each
 * mapping a DepartmentId to a SubLedgerId under its own Id. Because they are separate types, one
 * department can point to a different sub ledger in each of them.
 */
namespace Dallerel.Models.Dto.Accounting.Mapping.SubLedger.Department
{
    public class VoucherEngineSubAvailDepDto
    {
        public int Id { get; set; }
        public int DepartmentId { get; set; }
        public int SubLedgerId { get; set; }
    }

    public class VoucherEngineSubCostDepDto
    {
        public int Id { get; set; }
        public int DepartmentId { get; set; }
        public int SubLedgerId { get; set; }
    }

    public class VoucherEngineSubDiscDepDto
    {
        public int Id { get; set; }
        public int DepartmentId { get; set; }
        public int SubLedgerId { get; set; }
    }

    public class VoucherEngineSubReturnDepDto
    {
        public int Id { get; set; }
        public int DepartmentId { get; set; }
        public int SubLedgerId { get; set; }
    }

    public class VoucherEngineSubSaleDepDto
    {
        public int Id { get; set; }
        public int DepartmentId { get; set; }
        public int SubLedgerId { get; set; }
    }
}
