/*
 * Shapes for sub ledgers: SubLedgerDto holds one ledger with its general ledger's title,
 * SubLedgerFullDto is a row of the SubLedgerFull view, and a filter is carried both on its own and
 * inside a paged list input.
 */
using Dallerel.Models.Dto.Common;

namespace Dallerel.Models.Dto.Accounting.SubLedger
{
    public class SubLedgerDto
    {
        public int Id { get; set; }
        public int GeneralLedgerID { get; set; }
        public int Code { get; set; }
        public string Title { get; set; }
        public string LatinTitle { get; set; }
        public string Comment { get; set; }
        public int BalanceKindID { get; set; }
        /// <summary>
        /// Nullable on both this DTO and the entity, so a sub ledger may have no opposite sub
        /// ledger.
        /// </summary>
        public int? OppositeSubLedgerID { get; set; }
        /// <summary>
        /// The four flags are nullable here, although the entity stores them as plain bools.
        /// </summary>
        public bool? Active { get; set; }
        public bool? HasTrackNo { get; set; }
        public bool? IsBudget { get; set; }
        public bool? RequireTrackNo { get; set; }
        /// <summary>Flattened from SubLedger.GeneralLedger.Title.</summary>
        public string GeneralLedgerTitle { get; set; }
    }

    /// <summary>
    /// A row of the SubLedgerFull view: the sub ledger with its general and group ledgers' codes and titles.
    /// </summary>
    public class SubLedgerFullDto
    {
        public int Id { get; set; }
        public int GeneralLedgerID { get; set; }
        public int Code { get; set; }
        public string Title { get; set; }
        public string LatinTitle { get; set; }
        public string Comment { get; set; }
        public int BalanceKindID { get; set; }
        /// <summary>
        /// Plain bool here, unlike SubLedgerDto.Active.
        /// </summary>
        public bool Active { get; set; }
        public int GeneralLedgerCode { get; set; }
        public string GeneralLedgerTitle { get; set; }
        public int GroupLedgerCode { get; set; }
        public string GroupLedgerTitle { get; set; }
    }

    public class SubLedgerGetByFilterDto
    {
        public string Title { get; set; }
        public bool? Active { get; set; }
        public int? DetailLedgerKindId { get; set; }
        public int? DetailLevelKind { get; set; }
    }

    public class GetListOfAllSubLedgerInputDto : PagedAndFilteredInputDto
    {
        /// <summary>
        /// ModelFilter gives the filter as a typed object, in addition to what
        /// PagedAndFilteredInputDto already carries.
        /// </summary>
        public SubLedgerGetByFilterDto ModelFilter { get; set; }
    }
}
