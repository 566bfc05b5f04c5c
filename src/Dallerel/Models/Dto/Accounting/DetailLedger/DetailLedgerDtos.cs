/*
 * Data shapes for detail ledgers: DetailLedgerDto reads a ledger together with its kind's title,
 * CreateOrUpdateDetailLedgerDto saves one, DetailLedgerGetByFilterDto searches, and
 * GetNextDetailLedgerCodeOfDetailLedgerKindDto asks for the next code within a kind.
 */
namespace Dallerel.Models.Dto.Accounting.DetailLedger
{
    public class DetailLedgerDto
    {
        public int Id { get; set; }
        /// <summary>
        /// Long, matching the DetailLedger entity's Code column.
        /// </summary>
        public long Code { get; set; }
        public string Title { get; set; }
        public string LatinTitle { get; set; }
        public string Comment { get; set; }
        /// <summary>
        /// Nullable like the entity's Active column, so a ledger can hold no value here.
        /// </summary>
        public bool? Active { get; set; }
        public int DetailLedgerKindId { get; set; }
        /// <summary>Flattened from DetailLedger.DetailLedgerKind.Title.</summary>
        public string DetailLedgerKindTitle { get; set; }
    }

    public class CreateOrUpdateDetailLedgerDto
    {
        public int Id { get; set; }
        public long Code { get; set; }
        public string Title { get; set; }
        public string LatinTitle { get; set; }
        public string Comment { get; set; }
        public int DetailLedgerKindId { get; set; }
        public int DetailLedgerLength { get; set; }
        public int DetailLedgerKindLength { get; set; }
    }

    public class DetailLedgerGetByFilterDto
    {
        /// <summary>
        /// All three filters are nullable, so each one can be left unset on its own.
        /// </summary>
        public string Title { get; set; }
        public bool? Active { get; set; }
        public int? DetailLedgerKindId { get; set; }
    }

    public class GetNextDetailLedgerCodeOfDetailLedgerKindDto
    {
        public int DetailLedgerKindId { get; set; }
        public int DetailLedgerLength { get; set; }
        public int DetailLedgerKindLength { get; set; }
    }
}
