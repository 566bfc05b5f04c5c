/*
 * One row linking a SubLedgerID to a DetailLedgerKindID at a DetailLevelKind, matching the entity
 * of the same name.
 */
namespace Dallerel.Models.Dto.Accounting.SubLedgerDetailLedgerKind
{
    public class SubLedgerDetailLedgerKindDto
    {
        public int Id { get; set; }
        public int SubLedgerID { get; set; }
        public int DetailLedgerKindID { get; set; }
        public int DetailLevelKind { get; set; }
    }
}
