/*
 * Two identical shapes for a detail ledger kind, one for reading and one for create or update,
 * each mirroring the DetailLedgerKind entity's Id, int Code, Title and LatinTitle columns.
 */
namespace Dallerel.Models.Dto.Accounting.DetailLedgerKind
{
    public class DetailLedgerKindDto
    {
        public int Id { get; set; }
        public int Code { get; set; }
        public string Title { get; set; }
        public string LatinTitle { get; set; }
    }

    public class CreateOrUpdateDetailLedgerKindDto
    {
        public int Id { get; set; }
        public int Code { get; set; }
        public string Title { get; set; }
        public string LatinTitle { get; set; }
    }
}
