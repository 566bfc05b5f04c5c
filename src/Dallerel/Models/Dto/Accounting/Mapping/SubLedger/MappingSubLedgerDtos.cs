/*
 * Links a TenderId to a SubLedgerId, one row per Id.
 */
namespace Dallerel.Models.Dto.Accounting.Mapping.SubLedger
{
    public class VoucherEngineSubTenderDto
    {
        public int Id { get; set; }
        public int TenderId { get; set; }
        public int SubLedgerId { get; set; }
    }
}
