/*
 * Five link shapes of identical form, one each for Avail, Cost, Disc, Return and Sale, each
 * mapping a CategoryId to a SubLedgerId under its own Id. Because they are separate types, one
 * category can point to a different sub ledger in each of them.
 */
namespace Dallerel.Models.Dto.Accounting.Mapping.SubLedger.Category
{
    public class VoucherEngineSubAvailCatDto
    {
        public int Id { get; set; }
        public int CategoryId { get; set; }
        public int SubLedgerId { get; set; }
    }

    public class VoucherEngineSubCostCatDto
    {
        public int Id { get; set; }
        public int CategoryId { get; set; }
        public int SubLedgerId { get; set; }
    }

    public class VoucherEngineSubDiscCatDto
    {
        public int Id { get; set; }
        public int CategoryId { get; set; }
        public int SubLedgerId { get; set; }
    }

    public class VoucherEngineSubReturnCatDto
    {
        public int Id { get; set; }
        public int CategoryId { get; set; }
        public int SubLedgerId { get; set; }
    }

    public class VoucherEngineSubSaleCatDto
    {
        public int Id { get; set; }
        public int CategoryId { get; set; }
        public int SubLedgerId { get; set; }
    }
}
